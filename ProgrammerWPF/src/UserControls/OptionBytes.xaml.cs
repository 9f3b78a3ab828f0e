/*
 * Builds an editor for a microcontroller's option-byte registers from a register map and keeps a
 * byte image, _currentBytes, in step with one combo box per bit field. MCUChanged has to run
 * first: it looks up the map, fills the image with 0xFF and then with reset values, builds the
 * expanders and combo boxes, and takes the DefaultMem snapshot. When a selection changes, that
 * field's bits are written into the image. The Memory setter works the other way: it selects
 * options from a byte image, and those selections write back into _currentBytes through the same
 * handler. The buttons merge, save and load files, program or read the device through the view
 * model's programmer, and verify the device's bytes against the current selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CubeProgrammer.Core;
using DataManager;
using Microsoft.Win32;
using MCUDataBase;
using MCUDataBase.Map;
using ProgrammerWPF.ViewModels;

namespace ProgrammerWPF.UserControls;

public partial class OptionBytes : UserControl
{
    /// <summary>
    /// Registers with this name, compared ignoring case, still get their reset value written into
    /// the image but get no expander or combo boxes.
    /// </summary>
    private const string ReservedReg = "Reserved";
    /// <summary>
    /// Holds every combo box that GenOptionBytesView creates, each carrying a RegisterField in its
    /// Tag; it is emptied and its handlers detached on each MCU change.
    /// </summary>
    private readonly List<ComboBox> ComboBoxList = new();
    /// <summary>
    /// Holds OBSize bytes of little-endian 32-bit registers at each register's AddressOffset; it is
    /// edited in place, programmed as is and read into directly.
    /// </summary>
    private byte[] _currentBytes = null!;
    /// <summary>
    /// True when no field of the map reaches above bit 15; each buffer write then also stores the
    /// complement of the low 16 bits in the upper 16 bits.
    /// </summary>
    private bool _completion;
    private MemoryMap _memoryMap = null!;
    /// <summary>
    /// Snapshot of the image right after the view is built, with reset values and default options
    /// applied.
    /// </summary>
    private Memory DefaultMem = null!;

    public OptionBytes()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when DataContext is another type; the members below use it with ! and so need the view
    /// model set.
    /// </summary>
    private CubeProgrammerViewModel? ViewModel => DataContext as CubeProgrammerViewModel;

    public Memory Memory
    {
        // The segment copies the live buffer, so DefaultMem keeps the bytes it was taken with.
        get => new Memory { SegmentList = { new Segment(ViewModel!.McuInfo.OBAddr, _currentBytes) } };

        set
        {
            // Only a segment that starts exactly at OBAddr is used, and any other segments are
            // ignored.
            var segment = value.SegmentList.FirstOrDefault(x => x.StartAddress == ViewModel!.McuInfo.OBAddr);
            if (segment is null)
            {
                MessageBox.Show("Address mismatch");
                return;
            }

            // Fields whose register would run past this array's end are skipped by
            // SetComboBoxFromBuffer, so a short segment updates only the registers it fully
            // covers.
            var buffer = segment.DataList.ToArray();
            foreach (var comboBox in ComboBoxList)
            {
                SetComboBoxFromBuffer(comboBox, buffer);
            }
        }
    }

    /// <summary>
    /// Little-endian: the bytes 78 56 34 12 at offset give 0x12345678; offset + 3 must lie inside
    /// the buffer.
    /// </summary>
    private static uint ReadU32(byte[] buffer, uint offset)
    {
        return (uint)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 |
                      buffer[offset + 3] << 24);
    }

    private static void WriteU32(byte[] buffer, uint offset, uint value)
    {
        buffer[offset] = (byte)(value & 0xff);
        buffer[offset + 1] = (byte)((value >> 8) & 0xff);
        buffer[offset + 2] = (byte)((value >> 16) & 0xff);
        buffer[offset + 3] = (byte)((value >> 24) & 0xff);
    }

    /// <summary>
    /// Read-modify-write that changes only the masked bits: register 0xFFFF00AA with mask 0xFF00
    /// and value 0x5500 becomes 0xFFFF55AA.
    /// </summary>
    private static void ModifyU32(byte[] buffer, uint offset, uint mask, uint value)
    {
        var val = ReadU32(buffer, offset);
        val &= ~mask;
        val |= value & mask;
        WriteU32(buffer, offset, val);
    }

    /// <summary>
    /// The field bits are written first, and then the upper half is rebuilt from the lower half.
    /// This relies on _completion being set only when every field lies in bits 0 to 15.
    /// </summary>
    private static void ModifyU32Low16bit(byte[] buffer, uint offset, uint mask, uint value)
    {
        ModifyU32(buffer, offset, mask, value);
        //write complement code
        var val = ReadU32(buffer, offset);
        // Example: the low half 0x55AA gives the word 0xAA5555AA.
        val = (val & 0xFFFF) | ((~val & 0xFFFF) << 16);
        WriteU32(buffer, offset, val);
    }

    /// <summary>
    /// Links a field to the register that holds it, so the handlers can find the byte offset and
    /// the bit range from a combo box's Tag.
    /// </summary>
    private struct RegisterField
    {
        public Register Register;
        public Field Field;
    }

    /// <summary>
    /// Sets bits Lsb through Msb inclusive: Lsb 4 and Msb 7 give 0xF0, and a single-bit field at 3
    /// gives 0x08.
    /// </summary>
    private static uint GetMask(Field field)
    {
        uint mask = 0;
        for (var i = field.Lsb; i <= field.Msb; i++)
        {
            mask |= 1u << i;
        }

        return mask;
    }

    /// <summary>
    /// Converts the selected option into register-aligned bits: option value 0xA in a field at bits
    /// 7 to 4 gives value 0xA0 and mask 0xF0, and any option bits wider than the field are masked
    /// off. It unboxes SelectedValue, so the caller must make sure an option is selected.
    /// </summary>
    private static void GetComboBoxValue(ComboBox comboBox, out uint offset, out uint mask, out uint value)
    {
        var tag = (RegisterField)comboBox.Tag;
        value = (uint)comboBox.SelectedValue;
        value <<= tag.Field.Lsb;
        offset = tag.Register.AddressOffset;
        mask = GetMask(tag.Field);
        value &= mask;
    }

    private void SetBufferFromComboBox(ComboBox comboBox, byte[] buffer)
    {
        // A register that would extend past the end of the image is left alone.
        if (((RegisterField)comboBox.Tag).Register.AddressOffset + 4u > buffer.Length) return;
        GetComboBoxValue(comboBox, out var offset, out var mask, out var value);
        if (_completion)
        {
            ModifyU32Low16bit(buffer, offset, mask, value);
        }
        else
        {
            ModifyU32(buffer, offset, mask, value);
        }
    }

    /// <summary>
    /// The reverse of SetBufferFromComboBox: it extracts the field's bits and selects the option
    /// with that value. If no option matches and the field is not RDP, the selection and the
    /// image's bits for that field stay as they were.
    /// </summary>
    private static void SetComboBoxFromBuffer(ComboBox comboBox, byte[] buffer)
    {
        var tag = (RegisterField)comboBox.Tag;
        if (tag.Register.AddressOffset + 4u > buffer.Length) return;
        var reg = ReadU32(buffer, tag.Register.AddressOffset);
        // Example: register 0xFFFFAA55 with a field at bits 15 to 8 gives (0xAA00) >> 8 = 0xAA.
        var val = (reg & GetMask(tag.Field)) >> tag.Field.Lsb;
        var selectedOption = tag.Field.Options.OptionList.FirstOrDefault(x => x.Value == val);
        if (selectedOption is not null)
        {
            comboBox.SelectedItem = selectedOption;
        }
        else if ("RDP".Equals(tag.Field.Name))
        {
            // Selects the option whose value is 0x55, or clears the selection when there is none,
            // and the handler ignores a cleared selection.
            comboBox.SelectedItem = tag.Field.Options.OptionList.FirstOrDefault(x => x.Value == 0x55);
        }
    }

    public void MCUChanged()
    {
        RemoveOptionBytesView();
        // When no map is found, a placeholder is shown and the buttons are disabled, while the
        // image, map and DefaultMem keep their earlier values.
        if (MCU.TryGetMap(ViewModel!.McuInfo.Name, Package.FlashArea.Ob, out var map))
        {
            _memoryMap = map;
            // A register with null Fields counts as having no field above bit 15.
            _completion =
                !_memoryMap.Registers.Register.Any(r => r.Fields is not null && r.Fields.Field.Any(f => f.Msb > 15));
            // Filling with 0xFF leaves bytes that no register covers at 0xFF.
            _currentBytes = new byte[ViewModel.McuInfo.OBSize];
            for (var i = 0; i < _currentBytes.Length; i++)
            {
                _currentBytes[i] = 0xff;
            }

            GenOptionBytesView(map);
            // This must come after GenOptionBytesView so that the snapshot holds the reset values
            // and the default options' bits.
            DefaultMem = Memory;
            ButtonStackPanel.IsEnabled = true;
        }
        else
        {
            var textBlock = new TextBlock
            {
                Text = "MCU Not Supported",
                TextAlignment = TextAlignment.Center,
                FontSize = 50,
                Foreground = Brushes.Gray
            };
            StackPanel.Children.Add(textBlock);
            ButtonStackPanel.IsEnabled = false;
        }
    }

    private void RemoveOptionBytesView()
    {
        StackPanel.Children.Clear();
        // Detaching the handlers stops the old combo boxes from writing into a later MCU's image.
        ComboBoxList.ForEach(c => { c.SelectionChanged -= Combobox_SelectionChanged; });
        ComboBoxList.Clear();
    }

    private void GenOptionBytesView(MemoryMap map)
    {
        TextBlock textBlock;
        // Registers are handled in map order, and each reset value is written before that
        // register's combo boxes apply their defaults.
        foreach (var reg in map.Registers.Register)
        {
            //Set default value, unless the register runs past the end of the buffer
            if (reg.AddressOffset + 4u <= _currentBytes.Length) WriteU32(_currentBytes, reg.AddressOffset, reg.ResetValue);
            if (ReservedReg.Equals(reg.Name, StringComparison.OrdinalIgnoreCase)) continue;

            var fieldGrid = new Grid();
            fieldGrid.RowDefinitions.Add(new RowDefinition());
            fieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            fieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            fieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            //Create field titles
            textBlock = new TextBlock
            {
                Text = "Name", FontSize = 15, TextAlignment = TextAlignment.Center, Background = Brushes.LightGray
            };
            fieldGrid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 0);

            textBlock = new TextBlock
            {
                Text = "Description", FontSize = 15, TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center, Background = Brushes.LightGray
            };
            fieldGrid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 1);

            textBlock = new TextBlock
            {
                Text = "Value (Hex)", FontSize = 15, TextAlignment = TextAlignment.Center, Background = Brushes.LightGray
            };
            fieldGrid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 2);

            foreach (var field in reg.Fields.Field)
            {
                // Row 0 holds the column titles, so each field uses the newest row, at index Count
                // - 1.
                fieldGrid.RowDefinitions.Add(new RowDefinition());

                textBlock = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                if (field.Msb == field.Lsb)
                {
                    textBlock.Text = $"{field.Name} [{field.Msb}]";
                }
                else
                {
                    textBlock.Text = $"{field.Name} [{field.Msb}:{field.Lsb}]";
                }

                fieldGrid.Children.Add(textBlock);
                Grid.SetRow(textBlock, fieldGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(textBlock, 0);

                textBlock = new TextBlock
                {
                    Text = field.Description ?? "",
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                fieldGrid.Children.Add(textBlock);
                Grid.SetRow(textBlock, fieldGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(textBlock, 1);

                RegisterField registerField;
                registerField.Register = reg;
                registerField.Field = field;
                var comboBox = new ComboBox
                {
                    Tag = registerField,
                    ItemsSource = field.Options.OptionList,
                    SelectedValuePath = "Value",
                    Margin = new Thickness(5, 2, 5, 2)
                };
                // The handler is attached before SelectedIndex is set, so the default option's
                // bits overwrite the reset value. If no option is marked IsDefault, FindIndex
                // returns -1, nothing is selected and the reset bits stay.
                comboBox.SelectionChanged += Combobox_SelectionChanged;
                comboBox.SelectedIndex = field.Options.OptionList.FindIndex(x => x.IsDefault);
                ComboBoxList.Add(comboBox);
                fieldGrid.Children.Add(comboBox);
                Grid.SetRow(comboBox, fieldGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(comboBox, 2);
            }

            var expander = new Expander
            {
                Header = $"{reg.Description} ({reg.Name}) [0x{reg.AddressOffset:X2}]",
                Content = fieldGrid
            };
            StackPanel.Children.Add(expander);
        }
    }

    /// <summary>
    /// A cleared selection is ignored, and a non-default choice is shown in bold.
    /// </summary>
    private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox comboBox) return;

        if (comboBox.SelectedItem is not Option selectedOption) return;

        SetBufferFromComboBox(comboBox, _currentBytes);
        comboBox.FontWeight = selectedOption.IsDefault ? FontWeights.Normal : FontWeights.Bold;
    }

    private void MergeMenu_Click(object sender, RoutedEventArgs e)
    {
        // Both branches pass the current image as a single segment at OBAddr, and any exception is
        // shown in a message box.
        var dialog = new OpenFileDialog { Filter = "Intel Hex file|*.hex" };
        if (dialog.ShowDialog() is not true) return;

        if (IntelHex.IsFileSupported(dialog.FileName))
        {
            try { IntelHex.MergeFile(dialog.FileName, Memory, 16); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        else if (Raw.IsFileSupported(dialog.FileName))
        {
            try { Raw.WriteFile(dialog.FileName, Memory, true, 0xFF); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }

    private void SaveMenu_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog { Filter = "Intel Hex file|*.hex" };
        if (dialog.ShowDialog() is not true) return;

        if (IntelHex.IsFileSupported(dialog.FileName))
        {
            try { IntelHex.WriteFile(dialog.FileName, Memory, 16); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        else if (Raw.IsFileSupported(dialog.FileName))
        {
            try { Raw.WriteFile(dialog.FileName, Memory, true, 0xFF); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }

    /// <summary>
    /// Loading goes through the Memory setter, so a file without a segment at OBAddr only shows
    /// "Address mismatch".
    /// </summary>
    private void LoadMenu_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Filter = "Intel Hex file|*.hex" };
        if (dialog.ShowDialog() is not true) return;

        if (IntelHex.IsFileSupported(dialog.FileName))
        {
            try { Memory = IntelHex.ReadFile(dialog.FileName); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        else if (Raw.IsFileSupported(dialog.FileName))
        {
            try { Memory = Raw.ReadFile(dialog.FileName, 0); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }

    /// <summary>
    /// The control is disabled for the whole call, and nothing is written when SetProgrammer
    /// returns false.
    /// </summary>
    private async void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
        IsEnabled = false;
        if (ViewModel!.SetProgrammer())
        {
            await ViewModel.Programmer!.ProgramSingleRegionAsync(ViewModel.McuInfo.OBAddr, _currentBytes, 0,
                _currentBytes.Length, EraseMode.Auto, ProgramMode.Page, VerifyMode.None, null);
        }

        IsEnabled = true;
    }

    private async void ReadButton_Click(object sender, RoutedEventArgs e)
    {
        IsEnabled = false;
        if (ViewModel!.SetProgrammer())
        {
            // Reads straight into _currentBytes, and the Memory setter then brings the combo boxes
            // in line with the bytes read.
            if (await ViewModel.Programmer!.ReadAsync(ViewModel.McuInfo.OBAddr, _currentBytes, 0, _currentBytes.Length))
            {
                var mem = new Memory();
                ViewModel.AddLog?.Invoke(
                    string.Join(" ", _currentBytes.Select(x => x.ToString("X2"))),
                    LogBox.Level.Information, true);
                mem.SegmentList.Add(new Segment(ViewModel.McuInfo.OBAddr, _currentBytes));
                Memory = mem;
            }
        }

        IsEnabled = true;
    }

    private void DefButton_Click(object sender, RoutedEventArgs e)
    {
        // DefaultMem holds a copy taken when the view was built, so this restores the defaults.
        Memory = DefaultMem;
    }

    private async void VerifyButton_Click(object sender, RoutedEventArgs e)
    {
        var hasError = false;
        IsEnabled = false;
        if (ViewModel!.SetProgrammer())
        {
            // A separate buffer is used so that verifying leaves the edited image untouched.
            var obBytes = new byte[ViewModel.McuInfo.OBSize];
            // A failed read has logged its error; there is nothing to compare.
            if (!await ViewModel.Programmer!.ReadAsync(ViewModel.McuInfo.OBAddr, obBytes, 0, obBytes.Length))
            {
                IsEnabled = true;
                return;
            }
            ViewModel.AddLog?.Invoke(
                string.Join(" ", obBytes.Select(x => x.ToString("X2"))),
                LogBox.Level.Information, true);
            foreach (var comboBox in ComboBoxList)
            {
                // A field with no option chosen has nothing to compare.
                if (comboBox.SelectedValue is null) continue;
                GetComboBoxValue(comboBox, out var offset, out var mask, out var value);
                // Only each field's own bits are compared: a device word 0xFFFF55AA with mask
                // 0xFF00 and expected 0x5500 passes.
                if ((ReadU32(obBytes, offset) & mask) != value)
                {
                    var tag = (RegisterField)comboBox.Tag;
                    ViewModel.AddLog?.Invoke("Verify failed at " + tag.Field.Name, LogBox.Level.Error, true);
                    hasError = true;
                }
            }

            // The success line is logged only when no field mismatched.
            if (!hasError)
            {
                ViewModel.AddLog?.Invoke(
                    $"Verify Option Bytes Success 0x{obBytes.Length:X} @ 0x{ViewModel.McuInfo.OBAddr:X8}",
                    LogBox.Level.Information, true);
            }
        }

        IsEnabled = true;
    }
}
