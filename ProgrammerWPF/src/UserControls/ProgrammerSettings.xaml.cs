/*
 * Code-behind for a settings panel that only loads its XAML.
 */
using System.Windows.Controls;

namespace ProgrammerWPF.UserControls;

public partial class ProgrammerSettings : UserControl
{
    public ProgrammerSettings()
    {
        InitializeComponent();
    }
}
