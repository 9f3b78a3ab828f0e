/*
 * Holds the target MCU's description as display strings for binding. Assigning McuInfo fills the
 * device name and formats the RAM, flash, option-byte and OTP addresses and sizes as eight-digit
 * hex. Regions the MCU lacks show "-". Each property reads and writes one slot of a shared string
 * array, and every slot starts as "-".
 */
using MCUDataBase;
using System;

namespace ProgrammerWPF.ViewModels
{
    public class TargetInfomationControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Twenty slots, but the properties use only indices 0 to 10. Passing an array element by
        /// ref lets SetProperty update it in place and raise the change notification.
        /// </summary>
        private string[] TargetInfo;
        public TargetInfomationControlViewModel()
        {
            TargetInfo = new string[20];
            for(int i = 0; i < TargetInfo.Length; i++)
            {
                TargetInfo[i] = "-";
            }
        }
        public string Device
        {
            get { return TargetInfo[0]; }
            set { SetProperty(ref TargetInfo[0], value); }
        }
        public string Type
        {
            get { return TargetInfo[1]; }
            set { SetProperty(ref TargetInfo[1], value); }
        }
        public string CPU
        {
            get { return TargetInfo[2]; }
            set { SetProperty(ref TargetInfo[2], value); }
        }
        public string RamAddr
        {
            get { return TargetInfo[3]; }
            set { SetProperty(ref TargetInfo[3], value); }
        }
        public string RamSize
        {
            get { return TargetInfo[4]; }
            set { SetProperty(ref TargetInfo[4], value); }
        }
        public string FlashAddr
        {
            get { return TargetInfo[5]; }
            set { SetProperty(ref TargetInfo[5], value); }
        }
        public string FlashSize
        {
            get { return TargetInfo[6]; }
            set { SetProperty(ref TargetInfo[6], value); }
        }
        public string OptAddr
        {
            get { return TargetInfo[7]; }
            set { SetProperty(ref TargetInfo[7], value); }
        }
        public string OptSize
        {
            get { return TargetInfo[8]; }
            set { SetProperty(ref TargetInfo[8], value); }
        }
        public string OtpAddr
        {
            get { return TargetInfo[9]; }
            set { SetProperty(ref TargetInfo[9], value); }
        }
        public string OtpSize
        {
            get { return TargetInfo[10]; }
            set { SetProperty(ref TargetInfo[10], value); }
        }

        McuInfo _McuInfo;
        /// <summary>
        /// The setter stores the value and calls SetInfo but raises no change notification for
        /// McuInfo itself.
        /// </summary>
        public McuInfo McuInfo {
            get { return _McuInfo; }
            set 
            {
                _McuInfo = value;
                SetInfo(_McuInfo);
            }
        }

        private void SetInfo(McuInfo mcuInfo)
        {
            // Reads the McuInfo property, which already holds the value just stored, so this gives
            // the same result as mcuInfo.Name. Type and CPU are not set here.
            Device = McuInfo.Name;
            // X8 pads to eight hex digits, so a RAM address of 0x2000 is shown as "0x00002000".
            RamAddr = $"0x{mcuInfo.RamAddr:X8}";
            RamSize = $"0x{mcuInfo.RamSize:X8}";

            FlashAddr = $"0x{mcuInfo.FlashAddr:X8}";
            FlashSize = $"0x{mcuInfo.FlashSize:X8}";

            // Resetting to "-" when a region is absent stops values from a previously assigned MCU
            // from staying on screen.
            if(mcuInfo.HasOB)
            {
                OptAddr = $"0x{mcuInfo.OBAddr:X8}";
                OptSize = $"0x{mcuInfo.OBSize:X8}";
            }
            else
            {
                OptAddr = OptSize = "-";
            }
            if(mcuInfo.HasOTP)
            {
                OtpAddr = $"0x{mcuInfo.OTPAddr:X8}";
                OtpSize = $"0x{mcuInfo.OTPSize:X8}";
            }
            else
            {
                OtpAddr = OtpSize = "-";
            }
        }
    }
}
