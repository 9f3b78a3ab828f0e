/*
 * Lists connected USB devices whose vendor and product IDs match the tables below and keeps one of
 * them selected for binding. Each match is wrapped in a record that shows a device name and its
 * USB location. After every refresh the earlier selection is kept if an equal entry is still
 * present; otherwise the first device is chosen.
 */
using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.LibUsb;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ProgrammerWPF.ViewModels
{
    /// <summary>
    /// As a record it compares by value, so two instances with the same location and name count as
    /// equal.
    /// </summary>
    public record OfflineDeviceHelper
    {
        public LocationId locationId { get; set; }

        public override string ToString()
        {
            return $"{DeviceName} [{locationId}]";
        }

        public string DeviceName { get; set; } = "Valdavan Programmer";
    }

    public class ProgrammerPortViewModel : ViewModelBase
    {
        /// <summary>
        /// A device must match one of these vendor IDs and the single product ID.
        /// </summary>
        private static readonly ushort[] VendorIds = [0x0d28, 0x36B7];
        private static readonly ushort[] ProductIds = [0x0204];

        private ObservableCollection<OfflineDeviceHelper> portList;
        private OfflineDeviceHelper selectPort;

        public ProgrammerPortViewModel()
        {
            portList = new ObservableCollection<OfflineDeviceHelper>();
            UpdateDevice();
        }

        public ObservableCollection<OfflineDeviceHelper> PortList
        {
            get { return portList; }
            set { SetProperty(ref portList, value); }
        }

        public OfflineDeviceHelper SelectedPort
        {
            get { return selectPort; }
            set { SetProperty(ref selectPort, value); }
        }

        public void UpdateDevice()
        {
            PortList.Clear();
            using (UsbContext context = new UsbContext())
            {
                using (var list = context.List())
                {
                    foreach (var dev in list
                        .Where(d => ProductIds.Contains(d.ProductId) && VendorIds.Contains(d.VendorId)))
                        PortList.Add(new OfflineDeviceHelper()
                        {
                            locationId = dev.LocationId,
                        });
                }
            }

            // A new instance with the same location still counts as equal, so the selection
            // survives a refresh. When no device is found, SelectedPort keeps its earlier value.
            if (PortList.Count > 0)
            {
                if (PortList.Contains(SelectedPort))
                    return;
                SelectedPort = PortList[0];
            }
        }
    }
}
