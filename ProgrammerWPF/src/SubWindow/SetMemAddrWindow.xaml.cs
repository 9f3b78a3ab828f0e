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
        // The text is parsed as hex. An empty or non-hex entry keeps the dialog open with the old
        // StartAddress.
        try
        {
            StartAddress = Convert.ToUInt32(StartAddressTextBox.Text, 16);
        }
        catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
        {
            return;
        }
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes the window and ShowDialog returns false.
        DialogResult = false;
    }
}
