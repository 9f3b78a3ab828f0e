/*
 * Shows link-probe settings bound to a view model that lists attached USB link devices. On
 * request, it builds online programmer arguments from the selected device and the view model's
 * speed, reboot flag and power-on delay. UpdateDevice should be called to refresh the device list
 * before the user picks a port.
 */
using ProgrammerWPF.ViewModels;
using ProgrammerWPF.UserControls;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using CubeProgrammer.Interfaces;
using CubeProgrammer.BriviTo.Online;
using MCUDataBase;
using ProgrammerWPF.SubControls;
using System.Diagnostics.Metrics;
using CubeProgrammer.Core;

namespace ProgrammerWPF.SubControls
{
    /// <summary>
    /// Interaction logic for LinkConfiguration.xaml
    /// </summary>
    public partial class LinkConfiguration : UserControl
    {
        private readonly LinkPortViewModel ViewModel;

        public LinkConfiguration()
        {
            ViewModel = new LinkPortViewModel();
            InitializeComponent();
            DataContext = ViewModel;
        }

        public void UpdateDevice()
        {
            ViewModel.UpdateDevice();
        }

        /// <summary>
        /// Builds a fresh USBPort from the selected device's location on every call. The result is
        /// null when nothing is selected or the item is not a UsbLinkDeviceHelper.
        /// </summary>
        private Ports.USBPort GetPort()
        {
            var device = PortComboBox.SelectedItem as UsbLinkDeviceHelper;
            if (device != null)
                return new Ports.USBPort(device.locationId);
            return null;
        }

        public OnlineProgrammerArgs GetProgrammerArgs()
        {
            // Port can be null here, and callers need to handle that. VccOffDelay is fixed at
            // 10000, while the other values come from the view model.
            return new OnlineProgrammerArgs()
            {
                Port = GetPort(),
                DapSwjClk = ViewModel.SelectSpeed.Speed,
                IsTargetReboot = ViewModel.IsTargetReboot,
                VccOffDelay = 10000,
                VccOnDelay = ViewModel.VccOnDelay,
            };
        }
    }
}
