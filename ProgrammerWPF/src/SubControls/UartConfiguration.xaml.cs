/*
 * Shows UART settings and builds UART programmer arguments. A single SerialPort instance lives as
 * long as the control. The RTS and DTR handlers switch its lines at any time, and GetPort later
 * fills in name, baud rate, parity and a fixed 8-N-1 frame before wrapping it in a UartPort.
 * Because that instance is reused, line states set earlier carry over into every port handed out.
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
    /// Interaction logic for UartConfiguration.xaml
    /// </summary>
    public partial class UartConfiguration : UserControl
    {
        private UartPortViewModel ViewModel;
        /// <summary>
        /// Shared by the RTS/DTR handlers and GetPort, so each returned UartPort wraps this same
        /// object.
        /// </summary>
        private SerialPort SerialPort;

        public UartConfiguration()
        {
            ViewModel = new UartPortViewModel();
            SerialPort = new SerialPort();
            InitializeComponent();
            this.DataContext = ViewModel;
        }

        public void UpdateDevice()
        {
            ViewModel.UpdateDevice();
        }

        /// <summary>
        /// Returns null when no port name is selected. Otherwise the baud rate and parity
        /// selections must hold an int and a Parity value, or the casts throw.
        /// </summary>
        private UartPort GetPort()
        {
            var portName = PortSelect.SelectedItem as string;
            if (portName != null)
            {
                SerialPort.PortName = portName;
                SerialPort.BaudRate = (int)BaudrateSelect.SelectedItem;
                SerialPort.Parity = (Parity)ParitySelect.SelectedItem;
                // Data bits and stop bits are fixed here, and only parity and baud rate come from
                // the UI.
                SerialPort.DataBits = 8;
                SerialPort.StopBits = StopBits.One;
                return new UartPort(SerialPort);
            }
            return null;
        }

        public UartProgrammerArgs GetProgrammerArgs()
        {
            return new UartProgrammerArgs()
            {
                Port = GetPort(),
                RunToApp = RunToApp.IsChecked ?? false,
                AutoRemoveRDP = AutoRemoveRDP.IsChecked ?? false
            };
        }

        /// <summary>
        /// Acts on the shared SerialPort immediately, so the choice applies to any port already
        /// returned by GetPort.
        /// </summary>
        private void RTSCtrl_off(object sender, RoutedEventArgs e)
        {
            SerialPort.RtsEnable = false;
        }

        private void RTSCtrl_on(object sender, RoutedEventArgs e)
        {
            SerialPort.RtsEnable = true;
        }

        private void DTRCtrl_off(object sender, RoutedEventArgs e)
        {
            SerialPort.DtrEnable = false;
        }

        private void DTRCtrl_on(object sender, RoutedEventArgs e)
        {
            SerialPort.DtrEnable = true;
        }
    }
}
