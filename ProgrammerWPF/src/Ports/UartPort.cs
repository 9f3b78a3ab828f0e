/*
 * Adapts a System.IO.Ports serial port to the port interface. The constructors fix the line
 * settings, Init and DeInit open and close the port only when needed, and Read and Write turn any
 * exception into a false result. Unless given otherwise, framing is 8 data bits, even parity and
 * one stop bit at 115200 baud. A supplied SerialPort is used with whatever settings it already
 * has.
 */
using System.IO.Ports;

using CubeProgrammer.Interfaces;

namespace ProgrammerWPF.Ports
{
    public class UartPort : IPort
    {
        private readonly SerialPort SerialPort;
        // Calculate ReadTimeout from baudrate
        public int DefaultReadTimeout => CalculateTimeout();
        private static double Clamp(double value, double min, double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        public UartPort(string portname, int baudrate, Parity parity)
        {
            SerialPort = new SerialPort()
            {
                PortName = portname,
                BaudRate = baudrate,
                Parity = parity,
                DataBits = 8,
                StopBits = StopBits.One
            };
        }
        public UartPort(string portname, int baudrate)
        {
            SerialPort = new SerialPort()
            {
                PortName = portname,
                BaudRate = baudrate,
                Parity = Parity.Even,
                DataBits = 8,
                StopBits = StopBits.One
            };
        }
        public UartPort(string portname)
        {
            SerialPort = new SerialPort()
            {
                PortName = portname,
                BaudRate = 115200,
                Parity = Parity.Even,
                DataBits = 8,
                StopBits = StopBits.One
            };
        }
        public UartPort(SerialPort port)
        {
            SerialPort = port;
        }
        public int ReadTimeout
        {
            get => SerialPort.ReadTimeout;
            set => SerialPort.ReadTimeout = value;
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than asked, so the loop keeps reading until count
        /// is reached. A timeout or a closed port throws and yields false, possibly after part of
        /// buffer was filled.
        /// </summary>
        public bool Read(byte[] buffer, int offset, int count)
        {
            try
            {
                while (count > 0)
                {
                    var c = SerialPort.Read(buffer, offset, count);
                    count -= c;
                    offset += c;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Write(byte[] buffer, int offset, int count)
        {
            try
            {
                SerialPort.Write(buffer, offset, count);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An already open port is not opened again, so repeated Init calls succeed.
        /// </summary>
        public bool Init()
        {
            try
            {
                if (!SerialPort.IsOpen)
                    SerialPort.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool DeInit()
        {
            try
            {
                if (SerialPort.IsOpen)
                    SerialPort.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public virtual void ClearReadBuffer() { }
        public virtual void ClearWriteBuffer() { }
        /// <summary>
        /// Six thousand divided by the baud rate, clamped to 0.5–5 and scaled to milliseconds. At
        /// 115200 baud the quotient is 0, raised to 0.5, giving 500 ms; at 1200 baud it is 5,
        /// giving 5000 ms.
        /// </summary>
        private int CalculateTimeout()
        {
            return (int)(Clamp(6000 / SerialPort.BaudRate, 0.5, 5) * 1000);
        }
    }
}
