/*
 * Implements a split download button. The main button raises Download directly. A toggle button
 * opens a popup menu whose items raise EraseChip, EraseSector, Verify or Save. Each menu handler
 * closes the popup before raising its event, so a subscriber's dialog or long operation runs with
 * the menu already hidden. The control does no work itself and only forwards clicks to whoever
 * subscribes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProgrammerWPF.SubControls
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
            // Only opens the popup. Closing happens in each menu item handler through
            // ClosePopMenu.
            PopMenu.IsOpen = true;
        }

        private void ClosePopMenu()
        {
            PopMenu.IsOpen = false;
        }

        /// <summary>
        /// Every event is raised with an empty EventArgs and this control as sender. Subscribers
        /// tell the actions apart only by which event fired.
        /// </summary>
        public event EventHandler<EventArgs>? Download;
        public event EventHandler<EventArgs>? EraseChip;
        public event EventHandler<EventArgs>? EraseSector;
        public event EventHandler<EventArgs>? Verify;
        public event EventHandler<EventArgs>? Save;

        private void btn_Download_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the menu items, this does not touch the popup, because the main button is
            // outside the menu.
            Download?.Invoke(this, EventArgs.Empty);
        }
        private void MenuItem_EraseChip_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            EraseChip?.Invoke(this, EventArgs.Empty);
        }
        private void MenuItem_EraseSector_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            EraseSector?.Invoke(this, EventArgs.Empty);
        }
        private void MenuItem_Verify_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            Verify?.Invoke(this, EventArgs.Empty);
        }
        private void MenuItem_Save_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            Save?.Invoke(this, EventArgs.Empty);
        }
    }
}
