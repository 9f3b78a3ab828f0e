using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CubeProgrammer.JLink
{
    /// <summary>
    /// J-Link DLL functions, in the DLL's own C signatures.
    /// </summary>
    internal static class JLinkAPI
    {
        private const string DllName = "JLinkARM.dll";

        /// <summary>
        /// Returns null on success, else an error text.
        /// </summary>
        [DllImport(DllName)]
        public static extern IntPtr JLINKARM_Open();

        [DllImport(DllName)]
        public static extern void JLINKARM_Close();

        [DllImport(DllName)]
        public static extern int JLINKARM_ExecCommand(string sIn, nint sError, int bufferSize);

        [DllImport(DllName)]
        public static extern int JLINKARM_TIF_Select(int interfaceType);

        [DllImport(DllName)]
        public static extern void JLINKARM_SetSpeed(int speed);

        [DllImport(DllName)]
        public static extern int JLINKARM_Connect();

        [DllImport(DllName)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool JLINKARM_IsConnected();

        /// <summary>
        /// Returns 0 on success.
        /// </summary>
        [DllImport(DllName)]
        public static extern int JLINKARM_ReadMem(uint addr, uint numBytes, byte[] data);

        /// <summary>
        /// Returns the number of bytes written.
        /// </summary>
        [DllImport(DllName)]
        public static extern int JLINKARM_WriteMem(uint addr, uint numBytes, byte[] data);

        [DllImport(DllName)]
        public static extern int JLINK_EraseChip();

        /// <summary>
        /// Returns 0 on success.
        /// </summary>
        [DllImport(DllName)]
        public static extern byte JLINKARM_WriteReg(int regIndex, uint data);

        [DllImport(DllName)]
        public static extern void JLINKARM_Go();

        [DllImport(DllName)]
        public static extern uint JLINKARM_GetDLLVersion();

        /// <summary>
        /// True when the DLL loads and answers its version query.
        /// </summary>
        public static bool TestDll()
        {
            try
            {
                JLINKARM_GetDLLVersion();
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the DLL's folder on the process PATH so that the loader finds it.
        /// </summary>
        public static void AddEnvironmentPath(string dllPath)
        {
            var folder = Path.GetDirectoryName(dllPath);
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
        }
    }
}
