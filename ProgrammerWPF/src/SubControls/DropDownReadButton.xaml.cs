/*
 * Implements a read button whose every action sits in a popup menu opened by a toggle button. Menu
 * items Read, Save, ReadAll and EraseChip each close the popup first and then raise the matching
 * event with an empty EventArgs. The control holds no state beyond the popup's open flag and does
 * none of the work itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProgrammerWPF.SubControls
{
    /// <summary>
    /// Interaction logic for DropDownReadButton.xaml
    /// </summary>
    public partial class DropDownReadButton : UserControl
    {
        public DropDownReadButton()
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

        /// <summary>
        /// No handler here raises Read from a main button. Every event comes from a menu item
        /// click, and it is skipped silently when nothing subscribes.
        /// </summary>
        public event EventHandler<EventArgs>? Read;
        public event EventHandler<EventArgs>? Save;
        public event EventHandler<EventArgs>? ReadAll;
        public event EventHandler<EventArgs>? EraseChip;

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
        private void MenuItem_ReadAll_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            ReadAll?.Invoke(this, EventArgs.Empty);
        }
        private void MenuItem_EraseChip_Click(object sender, RoutedEventArgs e)
        {
            ClosePopMenu();
            EraseChip?.Invoke(this, EventArgs.Empty);
        }
    }
}
