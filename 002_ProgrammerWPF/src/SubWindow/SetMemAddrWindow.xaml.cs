using System;
using System.Windows;

namespace ProgrammerWPF.SubWindow;

public partial class SetMemAddrWindow : Window
{
    public uint StartAddress;

    public SetMemAddrWindow(uint Address)
    {
        InitializeComponent();
        StartAddress = Address;
        StartAddressTextBox.Text = StartAddress.ToString("X8");
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        // The text is parsed as hex. An empty or non-hex entry throws, so the dialog stays open
        // with the old StartAddress.
        StartAddress = Convert.ToUInt32(StartAddressTextBox.Text, 16);
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes the window and ShowDialog returns false.
        DialogResult = false;
    }
}
