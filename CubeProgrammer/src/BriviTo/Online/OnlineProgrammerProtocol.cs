using System;
using System.Buffers.Binary;
using CubeProgrammer.Interfaces;
using MCUDataBase;

namespace CubeProgrammer.BriviTo.Online
{
    /// <summary>
    /// PY-Link link protocol. A request is one packet of PackSize bytes: byte 0 the LinkCommand,
    /// then for CMD_COMMON the LinkSubCommand and its parameters, otherwise the OperateArea, the
    /// address (4 bytes, little-endian), the length and at most MaxPackageSize data bytes. A reply
    /// echoes the command in byte 0, carries a LinkError status in byte 1 and any data from byte 2.
    /// </summary>
    abstract class OnlineProgrammerProtocol : LinkBase, IVerify
    {
        // 数据包头长度：命令、区域、地址、长度
        private const int HeaderSize = 7;

        protected OnlineProgrammerArgs onlineProgrammerArgs;

        private static byte[] NewPacket(LinkCommand command, byte second)
        {
            var packet = new byte[PackSize];
            packet[0] = (byte)command;
            packet[1] = second;
            return packet;
        }

        private static byte[] DataPacket(LinkCommand command, OperateArea area, uint addr, byte[] data, int offset, int count)
        {
            var packet = NewPacket(command, (byte)area);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(2), addr);
            packet[6] = (byte)count;
            if (command != LinkCommand.CMD_READ)
            {
                Array.Copy(data, offset, packet, HeaderSize, count);
            }
            return packet;
        }

        /// <summary>
        /// Sends the packet and reads the reply into it; false on a port failure or an error status.
        /// </summary>
        private bool Transfer(byte[] packet)
        {
            return Write(packet, 0, PackSize) && Read(packet, 0, PackSize);
        }

        private bool TransferData(LinkCommand command, OperateArea area, uint addr, byte[] data, int offset, int size)
        {
            double size_t = size;
            ProgressValue = 0;
            for (int done = 0; done < size; done += MaxPackageSize)
            {
                int count = Math.Min(size - done, MaxPackageSize);
                var packet = DataPacket(command, area, addr + (uint)done, data, offset + done, count);
                if (!Transfer(packet))
                {
                    return false;
                }
                if (command == LinkCommand.CMD_READ)
                {
                    Array.Copy(packet, 2, data, offset + done, count);
                }
                ProgressValue = (done + count) / size_t;
            }
            return true;
        }

        public bool Init(uint clock)
        {
            var packet = NewPacket(LinkCommand.CMD_COMMON, (byte)LinkSubCommand.VendorCommand_Init);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(2), clock);
            packet[6] = (byte)(onlineProgrammerArgs.IsTargetReboot ? 1 : 0);
            BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(7), onlineProgrammerArgs.VccOffDelay);
            BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(9), onlineProgrammerArgs.VccOnDelay);
            return AssertMethod(Transfer(packet));
        }

        public bool DeInit()
        {
            return AssertMethod(Transfer(NewPacket(LinkCommand.CMD_COMMON, (byte)LinkSubCommand.VendorCommand_Uninit)));
        }

        public bool Go(uint address)
        {
            var packet = NewPacket(LinkCommand.CMD_COMMON, (byte)LinkSubCommand.VendorCommand_Reset);
            packet[2] = (byte)TARGET_RESET_STATE.RESET_RUN;
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(3), address);
            return AssertMethod(Transfer(packet));
        }

        public bool ReadMemory(uint addr, byte[] data, int offset, int size)
        {
            return TransferData(LinkCommand.CMD_READ, OperateArea.EXT_MCU_AREA, addr, data, offset, size);
        }

        public bool WriteMemory(uint addr, byte[] data, int offset, int size)
        {
            return TransferData(LinkCommand.CMD_PROGRAMM, OperateArea.EXT_MCU_AREA, addr, data, offset, size);
        }

        /// <summary>
        /// Erases the sector that holds the address.
        /// </summary>
        public bool EraseSector(uint address)
        {
            var packet = NewPacket(LinkCommand.CMD_ERASE, (byte)OperateArea.EXT_MCU_AREA);
            packet[2] = (byte)EraseType.SECTOR_ERASE;
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(3), address);
            return Transfer(packet);
        }

        /// <summary>
        /// Sends the MCU's geometry and the algorithm's region, buffer size and code length, then the
        /// code bytes into the probe's own memory (INT_MCU_AREA).
        /// </summary>
        public bool WriteFlashAlgo(McuInfo mcuInfo, Algorithm algorithm)
        {
            var code = algorithm.program_target.algo_blob;
            var packet = NewPacket(LinkCommand.CMD_COMMON, (byte)LinkSubCommand.VendorCommand_WriteFlashAlgo);
            uint[] fields = { mcuInfo.FlashAddr, mcuInfo.FlashSize, mcuInfo.SectorSize, mcuInfo.PageSize,
                algorithm.Addr, algorithm.Size, algorithm.program_target.program_buffer_size, (uint)code.Length };
            for (int i = 0; i < fields.Length; i++)
            {
                BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(2 + i * 4), fields[i]);
            }
            return AssertMethod(Transfer(packet) && TransferData(LinkCommand.CMD_PROGRAMM, OperateArea.INT_MCU_AREA, 0, code, 0, code.Length));
        }

        /// <summary>
        /// The probe compares the sent bytes with the target; ERROR_MEM_CMP carries the offset of the
        /// first byte that differs in bytes 2 to 5.
        /// </summary>
        public uint Verify(uint addr, byte[] data, int offset, int size)
        {
            for (int done = 0; done < size; done += MaxPackageSize)
            {
                int count = Math.Min(size - done, MaxPackageSize);
                var packet = DataPacket(LinkCommand.CMD_VERIFY, OperateArea.EXT_MCU_AREA, addr + (uint)done, data, offset + done, count);
                if (!Transfer(packet))
                {
                    uint failed = addr + (uint)done;
                    return packet[1] == (byte)LinkError.ERROR_MEM_CMP ? failed + BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(2)) : failed;
                }
            }
            return addr + (uint)size;
        }
    }
}
