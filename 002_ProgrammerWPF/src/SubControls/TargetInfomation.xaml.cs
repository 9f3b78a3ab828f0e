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
            // Empty view. The constructor only loads the XAML.
            InitializeComponent();
        }
    }
}
