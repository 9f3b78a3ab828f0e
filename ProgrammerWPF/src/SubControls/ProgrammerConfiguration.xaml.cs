/*
 * Shows offline-programmer settings bound to a view model that lists attached offline devices. On
 * request, it wraps the selected device's USB location in a new port inside offline programmer
 * arguments. UpdateDevice refreshes the list the combo box shows.
 */
using ProgrammerWPF.Ports;
using ProgrammerWPF.ViewModels;
using CubeProgrammer.Interfaces;
using CubeProgrammer.BriviTo.Offline;
using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.LibUsb;
using MCUDataBase;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProgrammerWPF.SubControls
{
    /// <summary>
    /// Interaction logic for ProgrammerConfiguration.xaml
    /// </summary>
    public partial class ProgrammerConfiguration : UserControl
    {
        private ProgrammerPortViewModel ViewModel;
        public ProgrammerConfiguration()
        {
            ViewModel = new ProgrammerPortViewModel();
            InitializeComponent();
            DataContext = ViewModel;
        }

        public void UpdateDevice()
        {
            ViewModel.UpdateDevice();
        }

        /// <summary>
        /// Returns null when nothing is selected or the selection is not an OfflineDeviceHelper.
        /// Each call creates a new USBPort for the same location.
        /// </summary>
        private Ports.USBPort GetPort()
        {
            var device = PortComboBox.SelectedItem as OfflineDeviceHelper;
            if (device != null)
                return new Ports.USBPort(device.locationId);
            return null;
        }

        public OfflineProgrammerArgs GetProgrammerArgs()
        {
            // Port is the only argument set, so the other OfflineProgrammerArgs members keep their
            // defaults.
            return new OfflineProgrammerArgs()
            {
                Port = GetPort()
            };
        }
    }
}
