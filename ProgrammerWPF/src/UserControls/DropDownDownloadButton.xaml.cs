/*
 * A split button: the main button raises Download, while the toggle opens a popup menu whose Read,
 * Save and Verify items close the popup and then raise the matching event. Every event carries
 * this control as sender and empty arguments, so a listener can only tell the actions apart by
 * which event it subscribed to. Events with no subscribers are skipped by the null-conditional
 * call.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProgrammerWPF.UserControls
{
    /// <summary>
    /// Interaction logic for DropDownDownloadButton.xaml
    /// </summary>
    public partial class DropDownDownloadButton : UserControl
    {
        public DropDownDownloadButton()
        {
            InitializeComponent();
        }
        private void toggleButton_Click(object sender, RoutedEventArgs e)
        {
            PopMenu.IsOpen = true;
        }

        private void ClosePopMenu()
        {
            PopMenu.IsOpen = false;
        }

        public event EventHandler<EventArgs> Download;
        public event EventHandler<EventArgs> Read;
        public event EventHandler<EventArgs> Save;
        public event EventHandler<EventArgs> Verify;

        /// <summary>
        /// Unlike the menu items, the main button leaves the popup as it is.
        /// </summary>
        private void btn_Download_Click(object sender, RoutedEventArgs e)
        {
            Download?.Invoke(this, EventArgs.Empty);
        }

        private void MenuItem_Read_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            Read?.Invoke(this, EventArgs.Empty);
        }

        private void MenuItem_Save_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            Save?.Invoke(this, EventArgs.Empty);
        }

        private void MenuItem_Verify_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            Verify?.Invoke(this, EventArgs.Empty);
        }
    }
}
