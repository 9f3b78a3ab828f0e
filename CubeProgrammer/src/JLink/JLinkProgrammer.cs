/*
 * Drives a J-Link probe through the native JLinkAPI calls to connect, read, write, erase and start
 * code on a target. SetProgrammerArgs must run before Connect, because Connect and EraseChip read
 * the device name, interface, speed and flash bounds from the stored JLinkProgrammerArgs. Connect
 * makes sure the native library loads, then opens and configures the probe in a fixed order before
 * connecting. Sector erase writes 0xFF bytes through Write, and a jump sets the program counter
 * and resumes the core.
 */
using System;
using System.Linq;
using CubeProgrammer.Core;
using CubeProgrammer.Interfaces;

namespace CubeProgrammer.JLink
{
    using static JLinkAPI;

    internal class JLinkProgrammer : ProgrammerBase, IConnection, IEraseChip, IEraseSector, IRead, IWrite, IGoto
    {
        protected JLinkProgrammerArgs JLinkProgrammerArgs;

        public override bool Connect()
        {
            // Tries to load the native library as is, then after AddEnvironmentPath with the
            // default install path, then with a JLink folder beside the application; it returns
            // false if all three attempts fail.
            if (!TestDll())
            {
                AddEnvironmentPath("C:\\Program Files\\SEGGER\\JLink\\JLinkARM.dll");
                if (!TestDll())
                {
                    AddEnvironmentPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JLink\\JLinkARM.dll"));
                    if (!TestDll())
                    {
                        return false;
                    }
                }
            }

            // Device, interface and speed are set after opening and before JLINKARM_Connect, so
            // the connect attempt uses them.
            JLINKARM_Open();
            JLINKARM_ExecCommand("Device = "+JLinkProgrammerArgs.Name,0, 0);
            JLINKARM_TIF_Select(JLinkProgrammerArgs.TargetInterface);
            JLINKARM_SetSpeed(JLinkProgrammerArgs.Speed);
            JLINKARM_Connect();

            if (JLINKARM_IsConnected())
            {
                return true;
            }
            else
            {
                // Closes the probe when the connection fails, then reports the failure through
                // AssertMethod.
                JLINKARM_Close();
                return AssertMethod(false);
            }
        }

        public override bool Disconnect()
        {
            JLINKARM_Close();
            return true;
        }

        /// <summary>
        /// Reads into a temporary buffer of size bytes, then copies it into data at offset; the
        /// result is true only when the native read returns 0.
        /// </summary>
        public bool Read(UInt32 addr, byte[] data, int offset, int size)
        {
            byte[] tmpdata = new byte[size];
            int error = JLINKARM_ReadMem(addr, (UInt32)size, tmpdata);
            Array.Copy(tmpdata, 0, data, offset, tmpdata.Length);
            return error == 0;
        }

        /// <summary>
        /// Returns true only when the native write reports exactly size bytes written. For
        /// addresses whose top byte is 0x08, a failing 4-byte read first makes it return false
        /// without writing.
        /// </summary>
        public bool Write(UInt32 addr, byte[] data, int offset, int size)
        {
            byte[] tmpdata = new byte[size];
            if(0x08000000 == (addr & 0xff000000))
            {
                if(0 != JLINKARM_ReadMem(addr, 4, tmpdata))
                {
                    return false;
                }
            }

            Array.Copy(data, offset, tmpdata, 0, tmpdata.Length);

            return JLINKARM_WriteMem(addr, (UInt32)size, tmpdata) == size;
        }

        public bool EraseChip(UInt32 startaddr, UInt32 size)
        {
            return JLinkProgrammerArgs.FlashStart > startaddr || (startaddr + size) > JLinkProgrammerArgs.FlashEnd || JLINK_EraseChip() == 0;
        }

        public bool EraseSector(UInt32 startaddr, UInt32 size)
        {
            // For example, size 4 writes FF FF FF FF at startaddr.
            byte[] data = Enumerable.Repeat((byte)0xff, (int)size).ToArray();
            return Write(startaddr, data, 0, (int)size);
        }

        public bool JumpToAddress(uint address)
        {
            // Register 15 is the program counter, where the core resumes.
            if (JLINKARM_WriteReg(15, address) != 0)
            {
                return false;
            }
            JLINKARM_Go();
            return true;
        }

        /// <summary>
        /// Accepts only JLinkProgrammerArgs; any other ProgrammerArgs, including null, throws
        /// ArgumentException.
        /// </summary>
        public void SetProgrammerArgs(ProgrammerArgs Arguments)
        {
            if (Arguments is JLinkProgrammerArgs JLinkProgArgs)
            {
                JLinkProgrammerArgs = JLinkProgArgs;
            }
            else
            {
                throw new ArgumentException(nameof(Arguments));
            }
        }
    }

    /// <summary>
    /// Name goes into the Device command, TargetInterface and Speed configure the probe, and
    /// FlashStart and FlashEnd bound the range that EraseChip checks.
    /// </summary>
    public class JLinkProgrammerArgs : ProgrammerArgs
    {
        public int Speed { get; set; } = 4000;
        public int TargetInterface { get; set; } = 1;
        public string Name { get; set; } = "Cortex-M0";
        public uint FlashStart { get; set; } = 0x08000000;
        public uint FlashEnd { get; set; } = 0x08000000;
    }
}
