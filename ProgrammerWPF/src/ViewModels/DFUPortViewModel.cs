/*
 * Lists USB DFU devices for a port selector. It enumerates devices through LibUsbDotNet and keeps
 * those whose vendor ID and product ID each appear in the fixed lists. UpdateDevice rebuilds the
 * list at construction and on each rescan. It keeps the previous selection if that device is still
 * present and otherwise selects the first entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LibUsbDotNet;
using LibUsbDotNet.LibUsb;
using ProgrammerWPF.Ports;

namespace ProgrammerWPF.ViewModels
{
    /// <summary>
    /// As a record it compares by property values, so a new helper for the same location and name
    /// equals the previously selected one after a rescan, provided LocationId compares equal.
    /// </summary>
    public record UsbDfuDeviceHelper 
    { 
        public LibUsbDotNet.Info.LocationId locationId { get; set; } 
        public override string ToString() => $"[USB{locationId}] {DeviceName}";
        public string DeviceName { get; set; } = "Valdavan DFU Device";
    }

    public class DFUPortViewModel : ViewModelBase
    {
        private ObservableCollection<UsbDfuDeviceHelper> portList;
        private UsbDfuDeviceHelper selectPort;
        private static readonly ushort[] VendorIds = { DFUPort.DFU_VID, 0x36B7 };
        private static readonly ushort[] ProductIds = {DFUPort.DFU_PID_PT100, DFUPort.DFU_PID_PT063, 0x469, 0x105};

        public DFUPortViewModel()
        {
            portList = new ObservableCollection<UsbDfuDeviceHelper>();
            UpdateDevice();
        }

        public ObservableCollection<UsbDfuDeviceHelper> PortList
        {
            get { return portList; }
            set { SetProperty(ref portList, value); }
        }
        public UsbDfuDeviceHelper SelectedPort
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
                // Vendor and product are checked independently, so any pairing of a listed vendor
                // ID with a listed product ID is accepted.
                foreach (var item in usbDevices.Where(d => ProductIds.Contains(d.ProductId) && VendorIds.Contains(d.VendorId)))
                {
                    PortList.Add(new UsbDfuDeviceHelper { locationId = item.LocationId });

                }
            }
            // When no devices are found, SelectedPort keeps its old value even though the list is
            // empty.
            if (PortList.Count > 0)
            {
                if (PortList.Contains(SelectedPort))
                    return;
                SelectedPort = PortList[0];
            }
        }
    }


}
