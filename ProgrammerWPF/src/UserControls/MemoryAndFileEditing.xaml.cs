/*
 * Hosts a tabbed memory editor in which each tab pairs a MemoryTabResource with a radio button in
 * TabStackPanel, and CurrentIndex points at the same position in both, so adding and closing tabs
 * must keep the list and the buttons in step. The read, erase, download and verify handlers pass
 * the current tab's segments to the view model's programmer, disabling the whole control while the
 * call is awaited. Read results and loaded files become a tab's Data. DataChanged then rebuilds
 * that tab's table through MemoryTableConverter, and LoadView binds the grid and text boxes to it.
 * File-backed tabs show download actions and locked address fields, while device-memory tabs show
 * read actions.
 */
using CubeProgrammer.Core;
using DataManager;
using Microsoft.Win32;
using ProgrammerWPF.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProgrammerWPF.UserControls
{
    /// <summary>
    /// MemoryAndFileEditing.xaml 的交互逻辑
    /// </summary>
    public partial class MemoryAndFileEditing : UserControl
    {
        public MemoryAndFileEditing()
        {
            InitializeComponent();

            // The starting tab is a device-memory tab, paired with the first child of
            // TabStackPanel, which is checked so that it starts selected.
            MemoryTabResourceList.Add(new MemoryTabResource("Device memory"));
            ((RadioButton)TabStackPanel.Children[0]).IsChecked = true;
            // Btn_Read and Btn_Download send their EraseChip and Save events to the same handlers,
            // and LoadView decides which of the two groups is visible.
            Btn_Read.Read += Read;
            Btn_Read.ReadAll += ReadAll;
            Btn_Read.EraseChip += EraseChip;
            Btn_Read.Save += Save;
            Btn_Download.Download += Download;
            Btn_Download.EraseChip += EraseChip;
            Btn_Download.EraseSector += EraseSector;
            Btn_Download.Verify += Verify;
            Btn_Download.Save += Save;
        }

        #region ControlStates

        /// <summary>
        /// Disabling the whole user control blocks further clicks while an async programmer call is
        /// in flight; the async handlers pair it with EnableControl.
        /// </summary>
        void DisableControl()
        {
            this.IsEnabled = false;
        }

        void EnableControl()
        {
            this.IsEnabled = true;
        }

        #endregion

        /// <summary>
        /// This is null when DataContext is not a CubeProgrammerViewModel, and the handlers
        /// dereference it without a check, so they require the DataContext to be one.
        /// </summary>
        private CubeProgrammerViewModel ViewModel => DataContext as CubeProgrammerViewModel;

        #region OperationsEvent

        async void Download(object sender, EventArgs e)
        {
            DisableControl();
            Memory mem = MemoryTabResourceList[CurrentIndex].Data;
            // SetProgrammer must return true before any programmer call is made. This call erases
            // by sector, programs by page and verifies automatically across every segment of the
            // current tab.
            if (ViewModel.SetProgrammer() == true)
            {
                await ViewModel.Programmer.ProgramMultiRegionAsync(mem.SegmentList, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto);
            }
            EnableControl();
        }

        async void EraseChip(object sender, EventArgs e)
        {
            DisableControl();
            if (ViewModel.SetProgrammer() == true)
            {
                // Chip erase is given the whole flash range from McuInfo; the null buffer and zero
                // offset go with ProgramMode.None.
                await ViewModel.Programmer.ProgramSingleRegionAsync(ViewModel.McuInfo.FlashAddr, null, 0, (int)ViewModel.McuInfo.FlashSize, EraseMode.Chip, ProgramMode.None, VerifyMode.None);
            }
            EnableControl();
        }

        async void EraseSector(object sender, EventArgs e)
        {
            DisableControl();
            Memory mem = MemoryTabResourceList[CurrentIndex].Data;
            if (ViewModel.SetProgrammer() == true)
            {
                // This uses the same segment list as Download, but only the erase step is
                // requested.
                await ViewModel.Programmer.ProgramMultiRegionAsync(mem.SegmentList, EraseMode.Sector, ProgramMode.None, VerifyMode.None);
            }
            EnableControl();
        }

        async void Verify(object sender, EventArgs e)
        {
            DisableControl();
            Memory mem = MemoryTabResourceList[CurrentIndex].Data;
            if (ViewModel.SetProgrammer() == true)
            {
                // Only the verify step is requested for the current tab's segments.
                await ViewModel.Programmer.ProgramMultiRegionAsync(mem.SegmentList, EraseMode.None, ProgramMode.None, VerifyMode.Auto);
            }
            EnableControl();
        }

        /// <summary>
        /// Reads size bytes from addr into one new buffer and wraps it as a single-segment Memory.
        /// A file-backed tab is not overwritten: the result opens in a new device-memory tab
        /// instead. Otherwise the result replaces the current tab's data and the view is refreshed.
        /// </summary>
        async Task ReadMemory(uint addr, uint size)
        {
            byte[] buffer = new byte[size];
            if (ViewModel.SetProgrammer() == true)
            {
                // ReadAsync reports success as a bool, and on false the tab is left as it was.
                if (await ViewModel.Programmer.ReadAsync(addr, buffer, 0, (int)size))
                {
                    Memory mem = new Memory();
                    mem.SegmentList.Add(new Segment(addr, buffer));
                    if (MemoryTabResourceList[CurrentIndex].Data.HasAssociatedFile)
                    {
                        AddMemoryTab("Device memory", mem);
                    }
                    else
                    {
                        MemoryTabResourceList[CurrentIndex].Data = mem;
                        DataChanged();
                    }
                }
            }
        }

        async void Read(object sender, EventArgs e)
        {
            DisableControl();
            uint addr;
            uint size;
            try
            {
                // Both fields are parsed as hexadecimal, so "08000000" gives address 0x08000000
                // and "400" gives a size of 1024 bytes.
                addr = Convert.ToUInt32(AddressTextBox.Text, 16);
                size = Convert.ToUInt32(SizeTextBox.Text, 16);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                MessageBox.Show("输入字符串非法,需32位对齐");
                // Control is re-enabled here because the early return skips the EnableControl call
                // at the end.
                EnableControl();
                return;
            }
            // Address and size must be multiples of 4. For example, 0x400 passes, while 0x402
            // fails with the same message as a parse error.
            if ((addr % 4 != 0) || (size % 4 != 0))
            {
                MessageBox.Show("输入字符串非法,需32位对齐");
            }
            else
            {
                try
                {
                    await ReadMemory(addr, size);
                }
                catch (Exception ex)
                {
                    // A size too large for one buffer, for example.
                    MessageBox.Show(ex.Message);
                }
            }
            EnableControl();
        }

        async void ReadAll(object sender, EventArgs e)
        {
            DisableControl();
            // Reads the whole flash range given by McuInfo, with no alignment check.
            await ReadMemory(ViewModel.McuInfo.FlashAddr, ViewModel.McuInfo.FlashSize);
            EnableControl();
        }

        void Save(object sender, EventArgs e)
        {
            // PopMenu is closed first so that it is not left open behind the modal dialog.
            ClosePopMenu();
            var dialog = new SaveFileDialog();
            dialog.Filter = "Intel Hex files|*.hex|Binary files|*.bin";
            // ShowDialog returns a nullable bool, and only an explicit true writes the file.
            if (dialog.ShowDialog() == true)
            {
                SaveDataFile(dialog.FileName);
            }
        }

        void SaveDataFile(string path)
        {
            // The extension picks the format. If the Intel Hex write throws, the method shows why
            // and returns without trying the raw writer.
            if (IntelHex.IsFileSupported(path))
            {
                try { IntelHex.WriteFile(path, MemoryTabResourceList[CurrentIndex].Data); }
                catch (Exception ex) { MessageBox.Show(ex.Message); return; }
            }
            // This is not an else: each writer checks the path itself, so a path that neither
            // writer supports writes nothing.
            if (Raw.IsFileSupported(path))
            {
                try { Raw.WriteFile(path, MemoryTabResourceList[CurrentIndex].Data); }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }
        }

        #endregion

        /// <summary>
        /// Position of the selected tab, which is valid in both MemoryTabResourceList and
        /// TabStackPanel.Children because the two are kept parallel.
        /// </summary>
        int CurrentIndex { get; set; } = 0;

        private void ComboBoxItem_8bit_Selected(object sender, RoutedEventArgs e)
        {
            // Each width choice keeps a row at 16 bytes: 16 cells of 8 bits, 8 of 16 bits or 4 of
            // 32 bits.
            MemoryTableConverter.DataWidth = 8;
            MemoryTableConverter.RowCapacity = 16;
            // Only the current tab's table is rebuilt; other tabs keep the table and
            // DataWidthSelect they were last built with.
            DataChanged();
        }

        private void ComboBoxItem_16bit_Selected(object sender, RoutedEventArgs e)
        {
            MemoryTableConverter.DataWidth = 16;
            MemoryTableConverter.RowCapacity = 8;
            DataChanged();
        }

        private void ComboBoxItem_32bit_Selected(object sender, RoutedEventArgs e)
        {
            MemoryTableConverter.DataWidth = 32;
            MemoryTableConverter.RowCapacity = 4;
            DataChanged();
        }

        /// <summary>
        /// Holds one resource per tab, in the same order as the tab radio buttons.
        /// </summary>
        readonly List<MemoryTabResource> MemoryTabResourceList = new();

        void DataChanged()
        {
            // Guards the empty list, where CurrentIndex would have nothing to index.
            if (MemoryTabResourceList.Count > 0)
            {
                MemoryTabResourceList[CurrentIndex].MemDataTable = MemoryTableConverter.ToTable(MemoryTabResourceList[CurrentIndex].Data);
                // DataWidthSelect records the combo box index that matches the width (8 to 0, 16
                // to 1, 32 to 2), so LoadView can restore it when the tab is shown again.
                if (MemoryTableConverter.DataWidth == 8)
                {
                    MemoryTabResourceList[CurrentIndex].DataWidthSelect = 0;
                }
                else if (MemoryTableConverter.DataWidth == 16)
                {
                    MemoryTabResourceList[CurrentIndex].DataWidthSelect = 1;
                }
                else if (MemoryTableConverter.DataWidth == 32)
                {
                    MemoryTabResourceList[CurrentIndex].DataWidthSelect = 2;
                }
                LoadView();
            }
        }

        void AddMemoryTab(string name, Memory? mem = null)
        {
            // Only the last path component is kept as the tab label.
            name = Path.GetFileName(name);
            MemoryTabResource res;
            if (mem == null)
            {
                res = new MemoryTabResource(name);
            }
            else
            {
                res = new MemoryTabResource(name, mem);
            }
            MemoryTabResourceList.Add(res);
            var NewTabRadioButton = new RadioButton() { Content = res.Name };
            // The new button is inserted ahead of the last two panel children, which stay at the
            // end. This keeps each tab button at the same index as its resource in the list.
            TabStackPanel.Children.Insert(TabStackPanel.Children.Count - 2, NewTabRadioButton);
            NewTabRadioButton.Checked += TabRadioButton_Checked;
            // Checking the new button raises TabRadioButton_Checked, which makes it the current
            // tab and loads its view.
            NewTabRadioButton.IsChecked = true;
        }

        void LoadDataFile(string path)
        {
            var fi = new FileInfo(path);
            // If TryLoadMemory rejects the file, no tab is added.
            if (ViewModel.TryLoadMemory(path, out Memory mem))
            {
                AddMemoryTab(fi.FullName, mem);
            }
        }

        void MergeDataFile(string path)
        {
            // The file's segments are folded into the current tab's Memory instead of opening a
            // new tab, and the view is then rebuilt.
            if (ViewModel.TryLoadMemory(path, out Memory mem))
            {
                mem.SegmentList.All(x => MemoryTabResourceList[CurrentIndex].Data.TryAddSegment(x));
                DataChanged();
            }
        }

        #region FileDragDropEvent

        private void MemoryControl_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Copy is offered only for file drops; any other payload gets no drop effect.
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void MemoryControl_Drop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Each dropped file opens in its own tab, in the order given.
            foreach (string file in files)
            {
                LoadDataFile(file);
            }
        }

        #endregion

        #region PopMenu

        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            PopMenu.IsOpen = true;
        }

        void ClosePopMenu()
        {
            PopMenu.IsOpen = false;
        }

        private void MenuItem_OpenFile_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            var dialog = new OpenFileDialog();
            dialog.Filter = "Data files|*.hex;*.bin;*.txt|Intel Hex files|*.hex|Binary files|*.bin|Text files|*.txt";
            if (dialog.ShowDialog() == true)
            {
                LoadDataFile(dialog.FileName);
            }
        }

        private void MenuItem_MergeFile_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            // Merging is offered only for file-backed tabs; on a device-memory tab this menu item
            // does nothing.
            if (MemoryTabResourceList[CurrentIndex].Data.HasAssociatedFile == false)
            {
                return;
            }
            var dialog = new OpenFileDialog();
            dialog.Filter = "Data files|*.hex;*.bin;*.txt|Intel Hex files|*.hex|Binary files|*.bin|Text files|*.txt";
            if (dialog.ShowDialog() == true)
            {
                MergeDataFile(dialog.FileName);
            }
        }

        private void MenuItem_OpenMemTab_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            AddMemoryTab("Device memory");
        }

        #endregion

        #region TabActions

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The owning tab RadioButton is looked up from the clicked close button, and without
            // one the click is ignored.
            RadioButton? tabRadioButton = ControlsSearchHelper.GetParentObject<RadioButton>(sender as Button, "");
            if (tabRadioButton == null)
            {
                return;
            }
            // The button's panel index doubles as its resource index, so both are removed at the
            // same position before the previous tab is checked.
            int index = TabStackPanel.Children.IndexOf(tabRadioButton);
            MemoryTabResourceList.RemoveAt(index);
            TabStackPanel.Children.Remove(tabRadioButton);
            GC.Collect();
            ((RadioButton)TabStackPanel.Children[index - 1]).IsChecked = true;
        }

        private void TabRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not RadioButton radio)
            {
                return;
            }
            // CurrentIndex follows the checked button's panel position, which matches its list
            // position.
            CurrentIndex = TabStackPanel.Children.IndexOf(radio);
            LoadView();
        }

        void LoadView()
        {
            MemoryDataGrid.ItemsSource = MemoryTabResourceList[CurrentIndex].MemDataTable.DefaultView;
            if (MemoryTabResourceList[CurrentIndex].Data.SegmentList.Count == 0)
            {
                // An empty memory shows default read parameters: address 08000000, size 400 hex
                // (1024 bytes) and CRC 0.
                AddressTextBox.Text = "08000000";
                SizeTextBox.Text = "400";
                CRCTextBox.Text = "0";
            }
            else
            {
                // Otherwise the fields show the first segment's start address as eight hex digits,
                // followed by the total size and the CRC32, both in hex.
                AddressTextBox.Text = MemoryTabResourceList[CurrentIndex].Data.SegmentList[0].StartAddress.ToString("X8");
                SizeTextBox.Text = MemoryTabResourceList[CurrentIndex].Data.TotalSize.ToString("X");
                CRCTextBox.Text = MemoryTabResourceList[CurrentIndex].Data.CRC32.ToString("X");
            }
            DataWidthSelectCombobox.SelectedIndex = MemoryTabResourceList[CurrentIndex].DataWidthSelect;
            // A file-backed tab shows the download actions and locks address and size, while a
            // device tab shows the read actions with editable fields.
            if (MemoryTabResourceList[CurrentIndex].Data.HasAssociatedFile)
            {
                Btn_Download.Visibility = Visibility.Visible;
                Btn_Read.Visibility = Visibility.Collapsed;
                AddressTextBox.IsReadOnly = true;
                SizeTextBox.IsReadOnly = true;
            }
            else
            {
                Btn_Read.Visibility = Visibility.Visible;
                Btn_Download.Visibility = Visibility.Collapsed;
                AddressTextBox.IsReadOnly = false;
                SizeTextBox.IsReadOnly = false;
            }
        }

        #endregion

    }
}
