/*
 * Frames the UART bootloader exchange. A command goes out as a byte followed by its bitwise
 * complement and must be answered by one ACK byte. An address goes out as four big-endian bytes
 * plus an XOR checksum, and also needs an ACK. Read only passes through to the base class.
 */
using CubeProgrammer.Core;

namespace CubeProgrammer.Uart
{
    abstract class LinkProgrammerBase : ProgrammerBase
    {
        protected override bool Read(byte[] buffer, int offset, int count)
        {
            if (base.Read(buffer, offset, count))
            {
                return true;
            }
            return false;
        }

        protected bool SendByteAndNByte(byte cmd)
        {
            // For example, a command byte of 0x11 goes out as 0x11 0xEE.
            byte[] buffer = { cmd, (byte)~cmd };
            return Write(buffer, 0, 2);
        }

        protected bool SendCommandID(UartCommand cmd)
        {
            // Drops any leftover bytes before a command so they are not read as its reply.
            Port.ClearReadBuffer();
            return SendByteAndNByte((byte)cmd) && WaitAck();
        }

        protected bool WaitAck()
        {
            byte[] buffer = new byte[1];
            if (Read(buffer, 0, 1) && buffer[0] == (byte)UartRespond.ACK)
            {
                return true;
            }
            LogTrace("Failed to wait ACK");
            return false;
        }

        protected bool SendAddr(uint addr)
        {
            byte[] buffer = new byte[5];
            // The address 0x08001234 goes out as 08 00 12 34, followed by GetXOR over those four
            // bytes seeded with 0.
            buffer[0] = Utils.HIBYTE(Utils.HIWORD(addr));
            buffer[1] = Utils.LOBYTE(Utils.HIWORD(addr));
            buffer[2] = Utils.HIBYTE(Utils.LOWORD(addr));
            buffer[3] = Utils.LOBYTE(Utils.LOWORD(addr));
            buffer[4] = Utils.GetXOR(buffer, 0, 4, 0);
            return Write(buffer, 0, 5) && WaitAck();
        }
    }
}
