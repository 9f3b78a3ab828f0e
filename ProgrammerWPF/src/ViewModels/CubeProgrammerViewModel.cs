/*
 * View model behind the main window. It holds the programmer instance, the tool-chain names, the
 * selected tool-chain index kept in user settings, and string fields describing the chosen MCU.
 * Programmer arguments are not built here: the window supplies a GetProgrammerArgs delegate, and
 * SetProgrammer calls it before configuring the programmer. Setting McuInfo reformats the target
 * fields as hex strings, and TryLoadMemory reads an Intel HEX or raw image from disk into a Memory
 * object, choosing the reader by file name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using CubeProgrammer.Core;
using MCUDataBase;
using DataManager;
using System.IO;
using ProgrammerWPF.SubWindow;
using Programmer.Properties;

namespace ProgrammerWPF.ViewModels// Function class
{
    public class CubeProgrammerViewModel : ViewModelBase
    {
        private int _ToolChainIndex = 0;

        public List<string> ToolChains { get; private set; } = new List<string>();

        internal GetProgrammerArgs? GetProgrammerArgs { get; set; }

        internal OnLog? AddLog { get; set; }

        public CubeProgrammer.Core.Programmer Programmer { get; set; } = new CubeProgrammer.Core.Programmer();

        private string[] TargetInfo;

        public CubeProgrammerViewModel()
        {
            // Names follow the order Enum.GetValues yields, and each uses its Description
            // attribute when present. List index i maps back to a ToolChain value only while the
            // enum's values run 0, 1, 2 and on.
            foreach (var tc in Enum.GetValues<ToolChain>())
            {
                ToolChains.Add(GetEnumDescription(tc));
            }

            // All twenty slots start as "-", so bound fields show a dash until an MCU is set. The
            // properties below use indices 0 to 10.
            this.TargetInfo = new string[20];
            for (int i = 0; i < TargetInfo.Length; i++)
            {
                TargetInfo[i] = "-";
            }
            // The saved index goes into the field directly, bypassing the setter, so nothing is
            // saved or notified at startup.
            _ToolChainIndex = Settings.Default.ToolChain;
        }

        /// <summary>
        /// 设置烧录器参数
        /// </summary>
        /// <returns>是否设置成功</returns>
        public bool SetProgrammer()
        {
            // While connected, the current configuration is kept and true is returned without
            // building new arguments.
            if (Programmer.IsConnected) return true;

            if (GetProgrammerArgs == null || McuInfo == null) return false;

            // The delegate can return null, for example for an unmatched tab, and this then
            // returns false without touching the programmer.
            var args = GetProgrammerArgs();
            if (args == null)
                return false;
            Programmer.SetProgrammer((ToolChain)ToolChainIndex, args);
            return true;
        }

        public bool TryLoadMemory(string path, uint address, out Memory? memory)
        {
            // memory stays null on every false return, including when a reader throws, because it
            // is assigned only after a successful read.
            memory = null;

            if (!File.Exists(path))
                return false;

            System.IO.FileInfo file = new(path);
            bool success;
            // Intel HEX is tried first, then raw binary placed at the given address. A file name
            // that neither reader accepts returns false.
            if (IntelHex.IsFileSupported(file.Name))
            {
                try
                {
                    memory = IntelHex.ReadFile(file.FullName);
                    success = true;
                }
                catch
                {
                    success = false;
                }
            }
            else if (Raw.IsFileSupported(file.Name))
            {
                try
                {
                    memory = DataManager.Raw.ReadFile(file.FullName, address);
                    success = true;
                }
                catch
                {
                    success = false;
                }
            }
            else
                return false;
            return success;
        }

        public bool TryLoadMemory(string path, out Memory? memory)
        {
            memory = null;
            // Unlike the overload above, which checks with File.Exists, the FileInfo constructor
            // throws for a null or empty path instead of returning false.
            System.IO.FileInfo file = new(path);
            if (!file.Exists)
            {
                return false;
            }


            bool success;
            if (IntelHex.IsFileSupported(file.Name))
            {
                try
                {
                    memory = IntelHex.ReadFile(file.FullName);
                    success = true;
                }
                catch
                {
                    success = false;
                }
            }
            else if (Raw.IsFileSupported(file.Name))
            {

                // Raw files carry no address, so the user is asked for one, with 0x08000000 as the
                // default. Closing the dialog without confirming returns false.
                var setAddrDlg = new SetMemAddrWindow(0x08000000u);
                if (setAddrDlg.ShowDialog() == true)
                {
                    try
                    {
                        memory = Raw.ReadFile(file.FullName, setAddrDlg.StartAddress);
                        success = true;
                    }
                    catch
                    {
                        success = false;
                    }
                }
                else
                    return false;
            }
            else
                return false;
            return success;
        }

        public int ToolChainIndex
        {
            get { return _ToolChainIndex; }
            set
            {
                // Settings are saved on every assignment, even when SetProperty found the value
                // unchanged.
                SetProperty(ref _ToolChainIndex, value);
                
                // Save settings
                Settings.Default.ToolChain = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// 反射获取枚举的描述
        /// </summary>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public string GetEnumDescription(Enum enumValue)
        {
            // Looks up the enum member's field by name and returns its DescriptionAttribute text,
            // or the plain name when there is no such attribute.
            string str = enumValue.ToString();

            var field = enumValue.GetType().GetField(str);
            object[] objs = field.GetCustomAttributes(typeof(DescriptionAttribute), false);    //获取描述属性
            if (objs == null || objs.Length == 0)
                return str;
            DescriptionAttribute da = (DescriptionAttribute)objs[0];
            return da.Description;    //返回枚举值的描述
        }

        #region property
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

        private McuInfo _McuInfo;
        /// <summary>
        /// The setter bypasses SetProperty, so no change event is raised for McuInfo itself, only
        /// for the fields SetInfo changes. A null value makes SetInfo throw.
        /// </summary>
        public McuInfo McuInfo
        {
            get { return _McuInfo; }
            set
            {
                _McuInfo = value;
                SetInfo(_McuInfo);
            }
        }

        private void SetInfo(McuInfo mcuInfo)
        {
            // SetInfo does not write Type or CPU, so they keep their current strings.
            Device = McuInfo.Name;
            // X8 pads to eight hex digits: a RAM size of 0x2000 shows as "0x00002000".
            RamAddr = $"0x{mcuInfo.RamAddr:X8}";
            RamSize = $"0x{mcuInfo.RamSize:X8}";
            FlashAddr = $"0x{mcuInfo.FlashAddr:X8}";
            FlashSize = $"0x{mcuInfo.FlashSize:X8}";
            // Option-byte and OTP fields fall back to "-" when the MCU has none, so values from a
            // previously selected MCU are not left behind.
            if (mcuInfo.HasOB)
            {
                OptAddr = $"0x{mcuInfo.OBAddr:X8}";
                OptSize = $"0x{mcuInfo.OBSize:X8}";
            }
            else
            {
                OptAddr = OptSize = "-";
            }
            if (mcuInfo.HasOTP)
            {
                OtpAddr = $"0x{mcuInfo.OTPAddr:X8}";
                OtpSize = $"0x{mcuInfo.OTPSize:X8}";
            }
            else
            {
                OtpAddr = OtpSize = "-";
            }
        }
        #endregion

    }
}
