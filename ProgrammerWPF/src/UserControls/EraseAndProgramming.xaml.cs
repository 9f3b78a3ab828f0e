/*
 * Collects erase, program and verify choices from the check and radio buttons, plus a file path
 * and an optional hexadecimal start address, and hands them to the view model for programming. A
 * download parses the address, loads the file into memory segments, sets up the programmer and
 * then programs every segment asynchronously. The control stays disabled while that runs and is
 * enabled again afterwards, even after an error. Any failure is reported in a message box.
 */
using CubeProgrammer.Core;
using ProgrammerWPF.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProgrammerWPF.UserControls
{
    /// <summary>
    /// EraseAndProgramming.xaml 的交互逻辑
    /// </summary>
    public partial class EraseAndProgramming : UserControl
    {
        public EraseAndProgramming()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is not a CubeProgrammerViewModel; Download_Click dereferences
        /// it without a check.
        /// </summary>
        CubeProgrammerViewModel? ViewModel => DataContext as CubeProgrammerViewModel;

        /// <summary>
        /// The page-erase button maps to EraseMode.Auto. If no button is checked, sector erase is
        /// selected on screen and returned, so the display matches the mode used.
        /// </summary>
        private EraseMode GetEraseMode()
        {
            if (ChipEraseRbt.IsChecked == true)
            {
                return EraseMode.Chip;
            }
            else if (SectorEraseRbt.IsChecked == true)
            {
                return EraseMode.Sector;
            }
            else if (PageEraseRbt.IsChecked == true)
            {
                return EraseMode.Auto;
            }
            else if (NotEraseRbt.IsChecked == true)
            {
                return EraseMode.None;
            }
            else
            {
                SectorEraseRbt.IsChecked = true;
                return EraseMode.Sector;
            }
        }
        private ProgramMode GetProgramMode()
        {
            if (ProgramCbt.IsChecked == true)
            {
                return ProgramMode.Page;
            }
            else
            {
                return ProgramMode.None;
            }
        }
        private VerifyMode GetVerifyMode()
        {
            if (VerifyCbt.IsChecked == true)
            {
                return VerifyMode.Auto;
            }
            else
            {
                return VerifyMode.None;
            }
        }




        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "Data files|*.hex;*.bin|Intel Hex files|*.hex|Binary files|*.bin"
            };
            if (dialog.ShowDialog() == true)
            {
                FilePathTextBox.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// The start address box is enabled only while DataManager.Raw.IsFileSupported accepts the
        /// typed path; Download_Click reads the address only when the box is enabled, otherwise it
        /// uses 0.
        /// </summary>
        private void FilePathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataManager.Raw.IsFileSupported(FilePathTextBox.Text))
            {
                StartAddrTb.IsEnabled = true;
            }
            else
            {
                StartAddrTb.IsEnabled = false;
            }
        }

        private async void Download_Click(object sender, RoutedEventArgs e)
        {
            EraseMode eraseMode = GetEraseMode();
            ProgramMode programMode = GetProgramMode();
            VerifyMode verifyMode = GetVerifyMode();
            uint startAddr = 0;
            if (StartAddrTb.IsEnabled)
            {
                try
                {
                    // Base 16 parsing accepts an optional 0x prefix, so "0x08000000" and "8000000"
                    // both give 134217728.
                    startAddr = Convert.ToUInt32(StartAddrTb.Text ?? "0x0", 16);
                }
                catch (Exception ex)
                {
                    // An unparsable address cancels the download with a message, before the
                    // control is disabled.
                    MessageBox.Show(ex.Message);
                    return;
                }
            }

            // Disables the whole control, children included, so a second download can't start
            // while this one is awaited.
            IsEnabled = false;
            try
            {
                // Programming happens only if the memory loads and the programmer is set up; if
                // either step returns false the method just re-enables the control.
                if (ViewModel!.TryLoadMemory(FilePathTextBox.Text, startAddr, out var mem))
                {
                    if (ViewModel.SetProgrammer())
                    {
                        await ViewModel.Programmer!.ProgramMultiRegionAsync(mem.SegmentList, eraseMode, programMode, verifyMode);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Reached also when the programming throws, so the control is never left disabled.
            IsEnabled = true;
        }
    }
}
