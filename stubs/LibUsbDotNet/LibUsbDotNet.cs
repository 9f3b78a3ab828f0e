// Replacement for LibUsbDotNet, which the package registry does not serve: only the members that the
// WPF program's USB ports and port view models call, handing on to HidSharp. A HID device shows one
// configuration with one HID interface and its IN (0x81) and OUT (0x01) endpoints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HidSharp;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.Info
{
    /// <summary>
    /// Where a device is attached: here the HID device's path.
    /// </summary>
    public record LocationId(string Path)
    {
        public override string ToString() => Path;
    }
}

namespace LibUsbDotNet.Main
{
    public enum ClassCode : byte
    {
        Hid = 3
    }
}

namespace LibUsbDotNet
{
    public enum Error
    {
        Success = 0,
        IOError = -1,
        Timeout = -7,
    }

    public enum ReadEndpointID : byte
    {
    }

    public enum WriteEndpointID : byte
    {
    }

    public class UsbDeviceInfo
    {
        public string Manufacturer { get; internal set; }
    }

    public class UsbEndpointInfo
    {
        public byte EndpointAddress { get; internal set; }
    }

    public class UsbInterfaceInfo
    {
        public ClassCode Class { get; internal set; }
        public int Number { get; internal set; }
        public List<UsbEndpointInfo> Endpoints { get; } = new List<UsbEndpointInfo>();
    }

    public class UsbConfigInfo
    {
        public List<UsbInterfaceInfo> Interfaces { get; } = new List<UsbInterfaceInfo>();
    }

    public interface IUsbDevice : IDisposable
    {
        LocationId LocationId { get; }
        ushort VendorId { get; }
        ushort ProductId { get; }
        UsbDeviceInfo Info { get; }
        IEnumerable<UsbConfigInfo> Configs { get; }
        void Open();
        bool TryOpen();
        void Close();
        bool ClaimInterface(int interfaceID);
        UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID, int readBufferSize);
        UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);
    }

    /// <summary>
    /// Reads one input report a call and gives its data bytes, without the report ID.
    /// </summary>
    public class UsbEndpointReader
    {
        private readonly HidStream stream;

        internal UsbEndpointReader(HidStream stream)
        {
            this.stream = stream;
        }

        public Error Read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            try
            {
                stream.ReadTimeout = timeout;
                var report = stream.Read();
                transferLength = Math.Min(count, report.Length - 1);
                Array.Copy(report, 1, buffer, offset, transferLength);
                return Error.Success;
            }
            catch (TimeoutException)
            {
                return Error.Timeout;
            }
            catch (IOException)
            {
                return Error.IOError;
            }
        }
    }

    /// <summary>
    /// Writes one output report a call; the transferred length counts the data bytes, without the
    /// report ID.
    /// </summary>
    public class UsbEndpointWriter
    {
        private readonly HidStream stream;
        private readonly int reportLength;

        internal UsbEndpointWriter(HidStream stream, int reportLength)
        {
            this.stream = stream;
            this.reportLength = reportLength;
        }

        public Error Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            try
            {
                stream.WriteTimeout = timeout;
                var report = new byte[reportLength];
                int length = Math.Min(count, reportLength - 1);
                Array.Copy(buffer, offset, report, 1, length);
                stream.Write(report);
                transferLength = length;
                return Error.Success;
            }
            catch (TimeoutException)
            {
                return Error.Timeout;
            }
            catch (IOException)
            {
                return Error.IOError;
            }
        }
    }

    internal class HidUsbDevice : IUsbDevice
    {
        private readonly HidDevice device;
        private HidStream stream;

        public HidUsbDevice(HidDevice device)
        {
            this.device = device;
        }

        public LocationId LocationId => new LocationId(device.DevicePath);
        public ushort VendorId => (ushort)device.VendorID;
        public ushort ProductId => (ushort)device.ProductID;
        public UsbDeviceInfo Info => new UsbDeviceInfo { Manufacturer = device.GetManufacturer() };

        public IEnumerable<UsbConfigInfo> Configs
        {
            get
            {
                var hid = new UsbInterfaceInfo { Class = ClassCode.Hid, Number = 0 };
                hid.Endpoints.Add(new UsbEndpointInfo { EndpointAddress = 0x81 });
                hid.Endpoints.Add(new UsbEndpointInfo { EndpointAddress = 0x01 });
                var config = new UsbConfigInfo();
                config.Interfaces.Add(hid);
                return new[] { config };
            }
        }

        public void Open()
        {
            stream ??= device.Open();
        }

        public bool TryOpen()
        {
            return stream != null || device.TryOpen(out stream);
        }

        public void Close()
        {
            stream?.Dispose();
            stream = null;
        }

        public void Dispose() => Close();

        // The HID stream opened by Open holds the interface.
        public bool ClaimInterface(int interfaceID) => stream != null;

        /// <summary>
        /// The endpoint ID and buffer size are ignored, so every reader and writer shares the one
        /// HID stream, whereas LibUsbDotNet opens the endpoint it is given.
        /// </summary>
        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID, int readBufferSize) => new UsbEndpointReader(stream);

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID) => new UsbEndpointWriter(stream, device.GetMaxOutputReportLength());
    }
}

namespace LibUsbDotNet.LibUsb
{
    /// <summary>
    /// The devices found by a listing; disposing it closes them.
    /// </summary>
    public class UsbDeviceCollection : List<IUsbDevice>, IDisposable
    {
        public void Dispose() => ForEach(d => d.Dispose());
    }

    public class UsbContext : IDisposable
    {
        public UsbDeviceCollection List()
        {
            var devices = new UsbDeviceCollection();
            // Only HID devices are listed, through HidSharp, unlike LibUsbDotNet, whose List gives
            // every USB device libusb finds.
            devices.AddRange(DeviceList.Local.GetHidDevices().Select(d => new HidUsbDevice(d)));
            return devices;
        }

        public IUsbDevice Find(Func<IUsbDevice, bool> predicate) => List().FirstOrDefault(predicate);

        public void Dispose()
        {
        }
    }
}
