/*
 * Defines two exceptions with fixed messages, one for an unsupported tool and one for an
 * unsupported device, plus an address and size pair that describes a memory region. The pair's
 * ToString prints the size in hex, a scaled human-readable size and the address as eight hex
 * digits.
 */
using System;

namespace CubeProgrammer.Core
{
    public class NotSupportedTool : Exception
    {
        public NotSupportedTool() : base("The select tool is not supported") { }
    }

    public class NotSupportedDevice : Exception
    {
        public NotSupportedDevice() : base("The target device is not supported") { }
    }

    public class ProgramDataHelper
    {
        public ProgramDataHelper()
        {

        }

        public ProgramDataHelper(uint address, int size)
        {
            Address = address;
            Size = size;
        }

        /// <summary>
        /// The uint size is cast to int, so Size is always stored as a signed count whichever
        /// constructor is used.
        /// </summary>
        public ProgramDataHelper(uint address, uint size)
        {
            Address = address;
            Size = (int)size;
        }

        public uint Address { get; set; }
        public int Size { get; set; }

        /// <summary>
        /// Divides the size by 1024 until it falls below 1024, which picks the B, KB, MB or GB
        /// suffix; for example, Size 3072 at Address 0x08000000 gives "0xC00 (3.00KB) @
        /// 0x08000000".
        /// </summary>
        public override string ToString()
        {
            var scaledSize = (double)Size;
            if (scaledSize < 1024)
            {
                return string.Format("0x{0:X} ({1:f2}B) @ 0x{2:X8}",
                    Size, scaledSize, Address);
            }
            scaledSize = scaledSize / 1024;
            if (scaledSize < 1024)
            {
                return string.Format("0x{0:X} ({1:f2}KB) @ 0x{2:X8}",
                    Size, scaledSize, Address);
            }
            scaledSize = scaledSize / 1024;
            if (scaledSize < 1024)
            {
                return string.Format("0x{0:X} ({1:f2}MB) @ 0x{2:X8}",
                    Size, scaledSize, Address);
            }
            scaledSize = scaledSize / 1024;
            if (scaledSize < 1024)
            {
                return string.Format("0x{0:X} ({1:f2}GB) @ 0x{2:X8}",
                    Size, scaledSize, Address);
            }
            return string.Format("0x{0:X} @ 0x{1:X8}",
                    Size, Address);
        }
    }
}
