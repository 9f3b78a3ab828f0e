/*
 * Shows USB DFU settings bound to a view model that lists DFU devices. On request, it builds
 * UART-style programmer arguments whose port is a DFUPort for the selected device, plus the
 * run-to-app and auto-remove-RDP flags.
 */
using ProgrammerWPF.Ports;
using ProgrammerWPF.ViewModels;
using CubeProgrammer.Interfaces;
using CubeProgrammer.Uart;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;

namespace ProgrammerWPF.SubControls
{
    /// <summary>
    /// Interaction logic for UsbConfiguration.xaml
    /// </summary>
    public partial class UsbConfiguration : UserControl
    {
        private DFUPortViewModel ViewModel;

        public UsbConfiguration()
        {
            ViewModel = new DFUPortViewModel();
            InitializeComponent();
            this.DataContext = ViewModel;
        }

        public void UpdateDevice()
        {
            ViewModel.UpdateDevice();
        }

        /// <summary>
        /// Returns null when nothing is selected or the item is not a UsbDfuDeviceHelper. Otherwise
        /// it creates a new DFUPort for that device's location on each call.
        /// </summary>
        private IPort? GetPort()
        {
            var device = PortComboBox.SelectedItem as UsbDfuDeviceHelper;
            if (device != null)
                return new DFUPort(device.locationId);
            return null;
        }

        public UartProgrammerArgs GetProgrammerArgs()
        {
            // Reuses UartProgrammerArgs, so the same argument type carries either a serial port or
            // a DFU port.
            return new UartProgrammerArgs()
            {
                Port = GetPort(),
                RunToApp = RunToApp.IsChecked ?? false,
                AutoRemoveRDP = AutoRemoveRDP.IsChecked ?? false
            };
        }
    }
}
