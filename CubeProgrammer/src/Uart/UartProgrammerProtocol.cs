/*
 * Implements the bootloader commands, each as a fixed exchange. Each one starts with the command
 * id and its complement, waits for the ACK, then sends the address, length and data fields the
 * command needs, closing data blocks with an XOR checksum and usually waiting for a final ACK.
 * Every method returns false at the first step that fails. CMD_ExtendedErase stretches the port's
 * read timeout with the number of items in its request and restores the default afterwards.
 */
using System;
using System.Linq;
using CubeProgrammer.Core;
using MCUDataBase;

namespace CubeProgrammer.Uart
{
    abstract class UartProgrammerProtocol : LinkProgrammerBase
    {
        /// <summary>
        /// CMD_ExtendedErase multiplies this value by the item count.
        /// </summary>
        private const int EraseTime = 50; //The time of erasing spm is 20.36ms, 50 is a safety margin
        public McuInfo MCUInfo { get; internal set; }
        public bool CMD_Get(out byte version, out byte[] cmdlist)
        {
            byte[] buffer = new byte[2];
            version = 0;
            cmdlist = null;

            // The reply gives a count byte and then the version. That count sizes cmdlist, which
            // is read next and followed by an ACK.
            if (SendCommandID(UartCommand.Get) && Read(buffer, 0, 2))
            {
                version = buffer[1];
                cmdlist = new byte[buffer[0]];
                if (Read(cmdlist, 0, cmdlist.Length) && WaitAck())
                {
                    return true;
                }
            }
            return false;
        }

        public bool CMD_GetID(out ushort productid)
        {
            byte[] buffer = new byte[1];
            productid = 0;

            if (SendCommandID(UartCommand.GetID) && Read(buffer, 0, 1))
            {
                // The first reply byte N means N+1 bytes follow. productid is built by MAKEWORD
                // from the first two of them, with buffer[1] passed first.
                buffer = new byte[buffer[0] + 1];
                if (Read(buffer, 0, buffer.Length) && WaitAck())
                {
                    productid = Utils.MAKEWORD(buffer[1],buffer[0]);
                    return true;
                }
            }
            return false;
        }

        public bool CMD_Go(uint addr)
        {
            if (SendCommandID(UartCommand.Go) && SendAddr(addr))
            {
                return true;
            }
            return false;
        }

        public bool CMD_WriteMemory(uint addr, byte[] buffer, int offset, int size)
        {
            byte checksum;
            byte[] param = new byte[size + 1];

            if (size > 256)
            {
                LogError("\"WriteMemory\" UartCommand parameters greater than 0x100");
            }
            else if (SendCommandID(UartCommand.WriteMemory) && SendAddr(addr))
            {
                // The length byte is size minus one, so 256 bytes send 0xFF. It also seeds the
                // checksum, which is XORed over the data and sent after it.
                param[0] = (byte)(size - 1);
                checksum = param[0];
                if (Write(param, 0, 1))
                {
                    Array.Copy(buffer, offset, param, 0, size);
                    checksum = Utils.GetXOR(param, 0, size, checksum);

                    param[param.Length - 1] = checksum;
                    if (Write(param, 0, param.Length) && WaitAck())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool CMD_ExtendedWriteMemory(uint addr, byte[] buffer, int offset, int size)
        {
            byte checksum;
            byte[] param = new byte[size + 1];

            if (SendCommandID(UartCommand.ExtendedWriteMemory) && SendAddr(addr))
            {
                // The length goes as two big-endian bytes of size minus one, so 1024 bytes send 03
                // FF. Their XOR seeds the data checksum.
                param[0] = Utils.HIBYTE((ushort)(size - 1));
                param[1] = Utils.LOBYTE((ushort)(size - 1));
                checksum = (byte)(param[0] ^ param[1]);
                if (Write(param, 0, 2))
                {
                    Array.Copy(buffer, offset, param, 0, size);

                    checksum = Utils.GetXOR(param, 0, size, checksum);
                    param[param.Length - 1] = checksum;

                    if (Write(param, 0, param.Length) && WaitAck())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The count goes as size minus one with its complement. After the ACK, size bytes are read
        /// straight into the caller's buffer at offset.
        /// </summary>
        public bool CMD_ReadMemory(uint addr, byte[] buffer, int offset, int size)
        {
            if (size > 256)
            {
                LogError("\"WriteMemory\" UartCommand parameters greater than 0x100");
            }
            else if (SendCommandID(UartCommand.ReadMemory) &&
                SendAddr(addr) &&
                SendByteAndNByte((byte)(size - 1)) &&
                WaitAck() &&
                Read(buffer, offset, size))
            {
                return true;
            }
            return false;
        }

        public bool CMD_Erase(uint addr, uint size, byte type)
        {
            // The end address is inclusive, so 0x800 bytes at 0x08000000 send 0x08000000 and then
            // 0x080007FF.
            uint addr_end = addr + size - 1;
            if (SendCommandID(UartCommand.Erase) &&
                SendAddr(addr) &&
                SendAddr(addr_end) &&
                SendByteAndNByte(type) &&
                WaitAck())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// send the command for extended erase
        /// </summary>
        /// <param name="buffer">the param about erase info</param>
        /// <param name="size">the param buffer size</param>
        /// <returns></returns>
        public bool CMD_ExtendedErase(byte[] buffer, int offset, int size)
        {
            byte[] param = new byte[size + 1];

            // The first two bytes go out straight after the command ACK. The rest follow together
            // with a checksum over all size bytes. 514 allows the two leading bytes plus 512 more.
            if (size <= 514 && SendCommandID(UartCommand.ExtendedErase) && Write(buffer, offset, 2))
            {

                Array.Copy(buffer, offset, param, 0, size);
                param[size] = Utils.GetXOR(param, 0, size, (size == 1) ? (byte)0xff : (byte)0);

                if (Write(param, 2, param.Length - 2))
                {
                    // The timeout grows with param[1]+1 items. A value of 15 gives 50 * 16 = 800,
                    // and the FF FF whole-chip request gives 50 * 256 = 12800. The default timeout
                    // is restored whether or not the ACK arrives.
                    Port.ReadTimeout = Math.Max(EraseTime * (param[1] + 1), Port.ReadTimeout);
                    if (WaitAck())
                    {
                        Port.ReadTimeout = Port.DefaultReadTimeout;
                        return true;
                    }
                    Port.ReadTimeout = Port.DefaultReadTimeout;
                }
            }
            return false;
        }

        public bool CMD_ReadoutUnprotect()
        {
            // Two ACKs are awaited. Reconnecting afterwards is left to the caller, as TryRemoveRDP
            // does.
            if (SendCommandID(UartCommand.ReadoutUnprotect) && WaitAck())
            {
                return true;
            }
            return false;
        }

        /// <returns>you need to be operated in 250ms</returns>
        public bool CMD_ReadoutProtect()
        {
            if (SendCommandID(UartCommand.ReadoutProtect) && WaitAck())
            {
                return true;
            }
            LogError("Failed to execute \"ReadoutProtect\" command");
            return false;
        }

        public bool CMD_WriteUnprotect()
        {
            if (SendCommandID(UartCommand.WriteUnprotect) && WaitAck())
            {
                return true;
            }
            return false;
        }

        public bool CMD_WriteProtect()
        {
            if (SendCommandID(UartCommand.WriteProtect) && WaitAck())
            {
                return true;
            }
            return false;
        }
    }
}
