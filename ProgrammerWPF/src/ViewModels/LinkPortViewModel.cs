/*
 * Describes link probes for a port selector. It enumerates USB devices with LibUsbDotNet, keeps
 * those matching the vendor and product ID lists, and then opens each one to check its
 * manufacturer string. It also holds the chosen link speed, whether to reboot the target, and a
 * power-on delay, each a plain setting that raises a change event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LibUsbDotNet;
using LibUsbDotNet.LibUsb;

namespace ProgrammerWPF.ViewModels
{
    /// <summary>
    /// Record equality compares locationId and DeviceName by value, which lets SelectedPort survive
    /// a rescan when the same device reappears.
    /// </summary>
    public record UsbLinkDeviceHelper 
    { 
        public LibUsbDotNet.Info.LocationId locationId { get; set; }
        public override string ToString() => $"[USB{locationId}] {DeviceName}";
        public string DeviceName { get; set; } = "PY-Link";
    }

    public class LinkSpeedHelper
    {
        public string Name { get; set; }
        public uint Speed { get; set; }
        public override string ToString() => Name;
    }

    public class LinkPortViewModel : ViewModelBase
    {
        private LinkSpeedHelper selectspeed;
        private ObservableCollection<UsbLinkDeviceHelper> portList;
        private UsbLinkDeviceHelper selectPort;
        /// <summary>
        /// Defaults are target reboot on and VccOnDelay 1000; as a ushort, the delay can hold at
        /// most 65535.
        /// </summary>
        private bool _IsTargetReboot = true;
        private ushort _VccOnDelay = 1000;

        private static readonly ushort[] VendorIds = { 0xd28, 0x36B7};
        private static readonly ushort[] ProductIds = { 0x0204};

        public LinkPortViewModel()
        {
            portList = new ObservableCollection<UsbLinkDeviceHelper>();

            SpeedList = new LinkSpeedHelper[] {
                new LinkSpeedHelper { Name = "Very High", Speed =8000000 },
                new LinkSpeedHelper { Name = "High", Speed =5000000 },
                new LinkSpeedHelper { Name = "Standard", Speed =1000000 },
                new LinkSpeedHelper { Name = "Low", Speed =500000 },};

            // Speed presets run from 8000000 down to 500000. Index 2, Standard at 1000000, is the
            // default and is set before the first scan.
            SelectSpeed = SpeedList[2];
            UpdateDevice();
        }

        public LinkSpeedHelper[] SpeedList { get; private set; }
        public LinkSpeedHelper SelectSpeed
        {
            get { return selectspeed; }
            set { SetProperty(ref selectspeed, value); }
        }
        public bool IsTargetReboot
        {
            get { return _IsTargetReboot; }
            set { SetProperty(ref _IsTargetReboot, value); }
        }

        public ushort VccOnDelay
        {
            get { return _VccOnDelay; }
            set { SetProperty(ref _VccOnDelay, value); }
        }


        public ObservableCollection<UsbLinkDeviceHelper> PortList
        {
            get { return portList; }
            set { SetProperty(ref portList, value); }
        }
        public UsbLinkDeviceHelper SelectedPort
        {
            get { return selectPort; }
            set { SetProperty(ref selectPort, value); }
        }
        public void UpdateDevice()
        {
            PortList.Clear();

            using (UsbContext context = new UsbContext())
            using (UsbDeviceCollection usbDevices = context.List())
            {
                foreach (var item in usbDevices.Where(d => ProductIds.Contains(d.ProductId) && VendorIds.Contains(d.VendorId)))
                {
                    // Devices that fail to open are skipped before their manufacturer is read. The
                    // rest must contain a fixed manufacturer name, compared without regard to
                    // case.
                    if (!item.TryOpen() || !item.Info.Manufacturer.Contains("Valdavan", StringComparison.OrdinalIgnoreCase)) continue;
                    PortList.Add(new UsbLinkDeviceHelper { locationId = item.LocationId});
                }
            }
            // An empty scan leaves SelectedPort at its old value. Otherwise a selection that is
            // still present is kept, and a missing one is replaced by the first device.
            if (PortList.Count > 0)
            {
                if (PortList.Contains(SelectedPort))
                    return;
                SelectedPort = PortList[0];
            }

        }
    }


}
