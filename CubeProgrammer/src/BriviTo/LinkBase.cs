/*
 * Exchanges fixed 64-byte packets with a link whose replies carry a status in their second byte.
 * The Read override accepts a status of 0 or 'y' and logs any other value as a LinkError with its
 * hex code. ReadFwVersion sends a two-byte request padded with zeros and logs the reply as ASCII
 * text.
 */
using System;
using System.Text;
using CubeProgrammer.Core;

namespace CubeProgrammer.BriviTo
{
    abstract class LinkBase : ProgrammerBase
    {
        public static readonly int PackSize = 64;
        public static int MaxPackageSize = 32;
        public bool ReadFwVersion()
        {
            var buffer = new byte[PackSize];
            var offset = 0;
            buffer[offset++] = 0x00;
            buffer[offset++] = 0x04;
            // This calls base.Read, so the reply's status byte is not checked here.
            if (Write(buffer, 0, buffer.Length) && base.Read(buffer, 0, buffer.Length))
            {
                if (buffer[0] == 0x00 && buffer[1] != 0)
                {
                    LogInfo("Device Firmware Version: " + Encoding.ASCII.GetString(buffer));
                }
                return AssertMethod(true);
            }
            return AssertMethod(false);
        }
        protected override bool Read(byte[] buffer, int offset, int count)
        {
            if (base.Read(buffer, offset, count))
            {
                if (buffer[1] == 0 || buffer[1] == 'y') //'y' --> Print verbose information
                {
                    return true;
                }
                LogError($"{(LinkError) buffer[1]}(0x{buffer[1]:X2})");
            }
            return false;
        }
    }
}
