/*
 * Provides a text box that accepts only digit characters typed by the user.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProgrammerWPF.SubControls
{
    /// <summary>
    /// Interaction logic for NumberBox.xaml
    /// </summary>
    public partial class NumberBox : UserControl
    {
        public NumberBox()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); 
            // Any typed text with a non-digit character is marked handled, so the box never
            // inserts it.
            e.Handled = regex.IsMatch(e.Text); 
        }
    }
}
