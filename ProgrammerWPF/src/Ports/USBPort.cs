/*
 * Wraps one USB device, picked by its bus location, as a byte port. Init finds the device, opens
 * it, claims its first HID interface and opens one IN and one OUT endpoint on it. Read and Write
 * then loop over those endpoints until every requested byte has moved, and DeInit closes the
 * device and drops both endpoints. IsInit gates all transfers, so Read and Write return false
 * until Init has succeeded.
 */
using CubeProgrammer.Interfaces;

using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;

namespace ProgrammerWPF.Ports
{
    public class USBPort : IPort
    {
        /// <summary>
        /// One library context shared by every USBPort instance; all device lookups go through it.
        /// </summary>
        public static readonly UsbContext UsbContext = new UsbContext();
        public const int ReadBufferSize = 4096;
        protected IUsbDevice? usbDevice;
        protected UsbEndpointReader? Reader;
        protected UsbEndpointWriter? Writer;
        protected LocationId LocationId;

        public int DefaultReadTimeout => 1000;
        public int ReadTimeout
        {
            get => _ReadTimeout;
            set => _ReadTimeout = value;
        }

        public bool IsInit { get; protected set; }

        protected int _ReadTimeout = 1000;
        public USBPort(LocationId locationId)
        {
            this.LocationId = locationId;
            IsInit = false;
        }

        public virtual bool DeInit()
        {
            usbDevice?.Close();
            usbDevice?.Dispose();
            usbDevice = null;
            Reader = null;
            Writer = null;
            IsInit = false;
            return true;
        }

        public virtual bool Init()
        {
            try
            {
                // A device already set up counts as initialised and is not searched for again;
                // what a failed Init left open is released first.
                if (IsInit)
                    return true;
                DeInit();

                // Any exception from here on lands in the catch below, which calls DeInit and
                // returns false.
                usbDevice = UsbContext.Find(d => d.LocationId == LocationId);
                usbDevice!.Open();

                var usbInterface =
                    usbDevice
                    .Configs
                    .SelectMany(d => d.Interfaces)
                    .FirstOrDefault(i => i.Class == ClassCode.Hid)
                    ;
                if (usbInterface == null)
                    return false;
                usbDevice.ClaimInterface(usbInterface.Number);

                foreach (var endpoint in usbInterface.Endpoints)
                {
                    // Addresses above 0x80 have the direction bit set and are taken as IN. Because
                    // of the ??= assignments, only the first endpoint found in each direction is
                    // kept.
                    if (endpoint.EndpointAddress > 0x80)
                    {
                        // IN Pipe
                        Reader ??= usbDevice.OpenEndpointReader((ReadEndpointID)endpoint.EndpointAddress, ReadBufferSize);
                    }
                    else
                    {
                        // OUT Pipe
                        Writer ??= usbDevice.OpenEndpointWriter((WriteEndpointID)endpoint.EndpointAddress);
                    }
                }

                // Both directions are required. An interface with only one of them leaves IsInit
                // false, while the device stays open and claimed until the next Init or DeInit.
                IsInit = Reader != null && Writer != null;
                return IsInit;
            }
            catch
            {
                DeInit();
                return false;
            }
        }

        /// <summary>
        /// Reads repeatedly until count bytes have arrived, advancing offset by each chunk. Any
        /// non-success error returns false, and the bytes read up to then are already in buffer.
        /// </summary>
        public virtual bool Read(byte[] buffer, int offset, int count)
        {
            if (!IsInit)
                return false;
            while (count > 0)
            {
                if (Reader!.Read(buffer, offset, count, ReadTimeout, out var c) != Error.Success)
                    return false;
                offset += c;
                count -= c;
            }

            return true;
        }
        public virtual bool Write(byte[] buffer, int offset, int count)
        {
            if (!IsInit)
                return false;
            while (count > 0)
            {
                if (Writer!.Write(buffer, offset, count, ReadTimeout, out var c) != Error.Success)
                    return false;
                offset += c;
                count -= c;
            }

            return true;
        }

        public virtual void ClearReadBuffer() { }
        public virtual void ClearWriteBuffer() { }
    }
}
