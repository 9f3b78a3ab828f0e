using System.Windows;
using System.Windows.Controls;

namespace ProgrammerWPF.SubControls
{
    /// <summary>
    /// Interaction logic for TargetInfomation.xaml
    /// </summary>
    public partial class TargetInfomation : UserControl
    {
        public TargetInfomation()
        {
            // The constructor only loads the XAML; the view binds to the inherited DataContext.
            InitializeComponent();
        }
    }
}
