/*
 * Shows J-Link settings bound to its own view model and turns the current speed and interface
 * selections into J-Link programmer arguments.
 */
using System.Windows.Controls;

namespace ProgrammerWPF.SubControls
{
    /// <summary>
    /// Interaction logic for JLinkConfiguration.xaml
    /// </summary>
    public partial class JLinkConfiguration : UserControl
    {
        private readonly ViewModels.JLinkPortViewModel ViewModel;

        public JLinkConfiguration()
        {
            ViewModel = new ViewModels.JLinkPortViewModel();
            InitializeComponent();
            DataContext = ViewModel;
        }

        /// <summary>
        /// Reads both selections when called, so a speed and an interface must be selected by then
        /// or the property access throws.
        /// </summary>
        public CubeProgrammer.JLink.JLinkProgrammerArgs GetProgrammerArgs()
        {
            return new CubeProgrammer.JLink.JLinkProgrammerArgs()
            {
                Speed = ViewModel.SelectSpeed.Speed,
                TargetInterface = ViewModel.SelectInterface.Interface
            };
        }
    }
}
