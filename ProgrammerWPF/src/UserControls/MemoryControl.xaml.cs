/*
 * Wraps a DataGrid and lets callers move focus and selection to a given row, with the grid's first
 * column made current.
 */
using System;
using System.Windows.Controls;

namespace ProgrammerWPF.UserControls
{
    /// <summary>
    /// MemoryControl.xaml 的交互逻辑
    /// </summary>
    public partial class MemoryControl : UserControl
    {
        public MemoryControl()
        {
            InitializeComponent();
        }

        public void SetSelectedItemFirstRow(object selectedItem)
        {
            if (dataGrid == null)
            {
                throw new ArgumentNullException("目标无" + dataGrid + "无法转换为DataGrid");
            }
            // An empty grid is left untouched; otherwise the grid is focused, the item is
            // selected, column 0 is made current and the grid scrolls so that cell is visible.
            if (dataGrid.Items == null || dataGrid.Items.Count < 1)
            {
                return;
            }
            dataGrid.Focus();
            dataGrid.SelectedItem = selectedItem;
            dataGrid.CurrentColumn = dataGrid.Columns[0];
            dataGrid.ScrollIntoView(dataGrid.SelectedItem, dataGrid.CurrentColumn);
        }
    }
}
