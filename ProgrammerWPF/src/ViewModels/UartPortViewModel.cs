/*
 * Supplies the serial settings for binding: the current port names plus fixed lists of baud rates
 * and parity choices. UpdateDevice reads the port names again and replaces the list, which raises
 * a change notification.
 */
using System.IO.Ports;

namespace ProgrammerWPF.ViewModels
{
    public class UartPortViewModel:ViewModelBase
    {
        private string[] portList;

        public UartPortViewModel()
        {
            // A fixed set of common baud rates, from 1200 to 921600.
            BaudRateList = new int[] { 1200,2400,4800,9600,14400,19200,38400,56000,
                57600,115200,230400,460800,921600};
            ParityList = new Parity[] { Parity.None, Parity.Odd, Parity.Even };

            UpdateDevice();
        }

        public void UpdateDevice()
        {
            // A new array is assigned rather than the old one filled, so SetProperty can notify
            // the bound views.
            PortList = SerialPort.GetPortNames();
        }

        public string[] PortList {
            get { return portList; }
            set { SetProperty(ref portList ,value); }
        }

        public int[] BaudRateList { get; private set; }
        public Parity[] ParityList { get; private set; }
    }
}
