/*
 * Drives a chip's UART bootloader for connect, erase, read, write and jump, using the command
 * methods of UartProgrammerProtocol. SetProgrammerArgs must come first; it stores the port, the
 * MCU description and the options, and resets _app_address. Connect opens the port and runs the
 * handshake, which also picks the extended or legacy erase command, then optionally clears readout
 * protection. Disconnect can jump to the lowest written address when it lies in flash. Erases
 * round their range out to page or sector boundaries and send it in batches, reads and writes go
 * in chunks, and each reports ProgressValue as a fraction from 0 to 1.
 */
using System;
using System.Linq;
using System.Threading;
using CubeProgrammer.Core;
using CubeProgrammer.Interfaces;
using MCUDataBase;

namespace CubeProgrammer.Uart
{
    class UartProgrammer : UartProgrammerProtocol, IConnection, IEraseChip, IEraseBank, IEraseSector, IErasePage, IRead, IWrite, IGoto
    {
        /// <summary>
        /// Starts true and is cleared by HandShake only when the chip lists command 0x43, so erases
        /// use two-byte page or sector numbers unless the older command is reported.
        /// </summary>
        private bool UseExtEraseCmd = true;      // the X parameter is 2 bytes
        public void SetProgrammerArgs(ProgrammerArgs Arguments)
        {
            if (Arguments is UartProgrammerArgs progArgs)
            {
                this.UartProgrammerArgs = progArgs;
                this.Port = progArgs.Port;
                this.MCUInfo = progArgs.MCUInfo;
            }
            else
            {
                throw new ArgumentException(nameof(Arguments));
            }
            // 0xffffffff is the largest uint, so the first Write always lowers it to that write's
            // address, and later writes keep the lowest address seen.
            _app_address = 0xffffffff;
        }
        UartProgrammerArgs UartProgrammerArgs { get; set; }

        private uint _app_address;

        /// <summary>
        /// If base.Connect fails nothing else runs. A failed handshake or protection step goes
        /// through this class's Disconnect before returning false.
        /// </summary>
        public override bool Connect()
        {
            if (!base.Connect())
            {
                return false;
            }
            if (this.HandShake())
            {
                if(this.TryRemoveRDP())
                {
                    return true;
                }
            }
            this.Disconnect();
            return false;
        }

        /// <summary>
        /// when the device connected automatically run the application programe
        /// </summary>
        /// <returns></returns>
        public override bool Disconnect()
        {
            //if Jump to the user application.
            if (MCUInfo.FlashAddr <= _app_address && _app_address < (MCUInfo.FlashAddr + MCUInfo.FlashSize))
            {
                // The jump happens only when the args ask for it, and only after at least one
                // Write has put _app_address inside flash.
                if(this.UartProgrammerArgs.RunToApp)
                {
                    RunToApp();
                }
            }
            return base.Disconnect();
        }

        /// <summary>
        /// size counts bytes of two-byte sector numbers, so the second byte holds count minus one.
        /// For example, 32 bytes hold 16 sectors and give 15. CMD_ExtendedErase sends these two
        /// leading bytes first, then the numbers.
        /// </summary>
        bool CMD_EraseSector(byte[] sectors, int offset, int size)
        {
            byte[] param = new byte[size + 2];

            param[0] = 0x20;
            param[1] = (byte)((size / 2) - 1);

            Utils.Memcpy(param, 2, sectors, offset, size);

            return CMD_ExtendedErase(param, 0, size + 2);
        }

        /// <summary>
        /// This has the same layout as CMD_EraseSector, but with 0x10 as the first byte.
        /// </summary>
        bool CMD_ErasePage(byte[] pages, int offset, int size)
        {
            byte[] param = new byte[size + 2];

            param[0] = 0x10;
            param[1] = (byte)((size / 2) - 1);

            Utils.Memcpy(param, 2, pages, offset, size);

            return CMD_ExtendedErase(param, 0, size + 2);
        }

        /// <summary>
        /// A range inside flash erases all of it, as FF FF with the extended command or as one
        /// CMD_Erase over the full flash with type 0xff. A range reaching outside flash erases
        /// nothing and still returns true.
        /// </summary>
        public bool EraseChip(uint startaddr, uint size)
        {
            if ((startaddr >= MCUInfo.FlashAddr) && ((startaddr + size) <= (MCUInfo.FlashAddr + MCUInfo.FlashSize)))
            {
                if (this.UseExtEraseCmd)
                {
                    byte[] param = { 0xff, 0xff };
                    return CMD_ExtendedErase(param, 0, param.Length);
                }
                else
                {
                    return CMD_Erase(MCUInfo.FlashAddr, MCUInfo.FlashSize, 0xff);
                }
            }
            return true;
        }

        public bool EraseBank(int index)
        {
            var param = new byte[2];
            param[0] = 0xff;
            if (index < -1) throw new ArgumentOutOfRangeException(nameof(index));
            // An index of -1 casts to 0xFF, giving FF FF, the same bytes EraseChip sends. An index
            // of 0 gives FF 00.
            param[1] = (byte)index;
            return CMD_ExtendedErase(param, 0, param.Length);
        }
        /// <summary>
        /// sector only support the window feture for stm32xxxx
        /// so it need to calc the sector number
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool EraseSector(uint startaddr, uint size)
        {
            uint addr_start = startaddr;
            uint addr_end = startaddr + size;

            ProgressValue = 0;
            if(0 == size)
            {
                return true;
            }

            // calc align
            addr_start -= (addr_start % MCUInfo.SectorSize);
            // Both ends round outward to multiples of SectorSize. With 0x800 sectors, 0x300 bytes
            // at 0x08000100 become 0x08000000 to 0x08000800.
            addr_end = (addr_end % MCUInfo.SectorSize == 0) ? addr_end : (addr_end - (addr_end % MCUInfo.SectorSize) + MCUInfo.SectorSize);

            if (UseExtEraseCmd)
            {
                // practive measurement valid
                uint max_sector_num = 32;

                // Sector numbers count from FlashAddr. In the example above this gives sectors 0
                // up to 1, exclusive, so only sector 0 is erased and param holds 00 00.
                addr_start -= MCUInfo.FlashAddr;
                addr_end -= MCUInfo.FlashAddr;


                addr_start /= MCUInfo.SectorSize;
                addr_end /= MCUInfo.SectorSize;

                // Each sector takes two big-endian bytes, with the index cut to ushort.
                byte[] param = new byte[(addr_end - addr_start) * 2];
                for (uint idx = addr_start; idx < addr_end; idx++)
                {
                    param[(idx - addr_start) * 2] = Utils.HIBYTE((ushort)idx);
                    param[(idx - addr_start) * 2 + 1] = Utils.LOBYTE((ushort)idx);
                }

                uint offset = 0;
                uint erase_size = 0;
                double size_t = param.Length;
                double erase_size_t = 0;
                while (offset < (uint)param.Length)
                {
                    // max_sector_num counts bytes of param, so each CMD_EraseSector call carries
                    // at most 16 sector numbers, and progress is measured in bytes of param.
                    erase_size = Math.Min((uint)param.Length - offset, max_sector_num);
                    if (!CMD_EraseSector(param, (int)offset, (int)erase_size))
                    {
                        return false;
                    }
                    offset += erase_size;
                    erase_size_t += erase_size;
                    ProgressValue = erase_size_t / size_t;
                }
                return true;
            }
            else
            {
                // The legacy path sends address ranges of at most 16 sectors, so 40 sectors go out
                // as 16, 16 and 8.
                uint max_sector_size = MCUInfo.SectorSize * 16;
                double erase_size_t = 0;
                double size_t = addr_end - addr_start;
                while (addr_start < addr_end)
                {
                    uint erase_size = Math.Min(addr_end - addr_start, max_sector_size);

                    if (!CMD_Erase(addr_start, erase_size, 0x20))
                    {
                        return false;
                    }
                    addr_start += erase_size;
                    erase_size_t += erase_size;
                    ProgressValue = erase_size_t / size_t;
                }
            }
            return true;
        }
        /// <summary>
        /// Erase the M page
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool ErasePage(uint startaddr, uint size)
        {
            // This follows the same steps as EraseSector, using PageSize, CMD_ErasePage and type
            // 0x10, with the same 16-page batches.
            uint addr_start = startaddr;
            uint addr_end = startaddr + size;

            ProgressValue = 0;
            if (0 == size)
            {
                return true;
            }

            // calc align
            addr_start -= (addr_start % MCUInfo.PageSize);
            addr_end = (addr_end % MCUInfo.PageSize == 0) ? addr_end : (addr_end - (addr_end % MCUInfo.PageSize) + MCUInfo.PageSize);

            if (UseExtEraseCmd)
            {
                uint max_page_num = 32;

                addr_start -= MCUInfo.FlashAddr;
                addr_end -= MCUInfo.FlashAddr;

                addr_start /= MCUInfo.PageSize;
                addr_end /= MCUInfo.PageSize;

                byte[] param = new byte[(addr_end - addr_start) * 2];
                for (uint idx = addr_start; idx < addr_end; idx++)
                {
                    param[(idx - addr_start) * 2] = Utils.HIBYTE((ushort)idx);
                    param[(idx - addr_start) * 2 + 1] = Utils.LOBYTE((ushort)idx);
                }

                uint offset = 0;
                uint erase_size = 0;
                double size_t = param.Length;
                double erase_size_t = 0;
                while (offset < (uint)param.Length)
                {
                    erase_size = Math.Min((uint)param.Length - offset, max_page_num);
                    if (!CMD_ErasePage(param, (int)offset, (int)erase_size))
                    {
                        return false;
                    }
                    offset += erase_size;
                    erase_size_t += erase_size;
                    ProgressValue = erase_size_t / size_t;

                }
                return true;
            }
            else
            {
                uint max_page_size = MCUInfo.PageSize * 16;
                double erase_size_t = 0;
                double size_t = addr_end - addr_start;
                while (addr_start < addr_end)
                {
                    uint erase_size = Math.Min(addr_end - addr_start, max_page_size);
                    if (!CMD_Erase(addr_start, erase_size, 0x10))
                    {
                        return false;
                    }
                    addr_start += erase_size;
                    erase_size_t += erase_size;
                    ProgressValue = erase_size_t / size_t;
                }
            }
            return true;
        }
        /// <summary>
        /// Do the Minimun erase
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool MinErase(uint startaddr, uint size)
        {
            // Rounds the range out to pages first. A range covering exactly the whole flash goes
            // to EraseBank(-1). Otherwise TrimErase erases the partial-sector head and tail page
            // by page, and EraseSector erases the sector-aligned middle. For example, with 0x800
            // pages and 0x4000 sectors from flash start 0x08000000, the range 0x08001000 to
            // 0x08009000 is erased as pages up to 0x08004000, pages from 0x08008000, and sectors
            // in between.
            uint end = startaddr + size;
            startaddr -= (startaddr % MCUInfo.PageSize);
            end = (end % MCUInfo.PageSize == 0) ? end : (end - (end % MCUInfo.PageSize) + MCUInfo.PageSize);
            size = end - startaddr;

            if (startaddr == MCUInfo.FlashAddr && size == MCUInfo.FlashSize)
            {
                if (!EraseBank(-1))
                {
                    return false;
                }
                return true;
            }

            if (!TrimErase(ref startaddr, ref size, MCUInfo.PageSize, MCUInfo.SectorSize, ErasePage))
            {
                return false;
            }

            return EraseSector(startaddr, size);
        }

        private bool TrimErase(ref uint start, ref uint size, uint smallsize, uint bigsize, Func<uint, uint, bool> EraseFunc)
        {
            uint end = start + size;
            if (0 == size)
            {
                return true;
            }

            // A range outside flash fails before anything is erased. A size of 0 returns earlier,
            // without this check.
            if (size < 0 || start < MCUInfo.FlashAddr || end > (MCUInfo.FlashAddr + MCUInfo.FlashSize))
            {
                return false;
            }

            start -= (start % smallsize);
            end = (end % smallsize == 0) ? end : (end - (end % smallsize) + smallsize);
            size = end - start;

            uint middle; // the nearest bigsize boundary
            if (start % bigsize != 0)
            {
                // The head ends at the next bigsize boundary, clamped to end. So a range within
                // one big block is erased entirely here, and start becomes end.
                middle = start - (start % bigsize) + bigsize;
                middle = (middle > end) ? end : middle;

                if (!EraseFunc(start, middle - start))
                {
                    return false;
                }
                start = middle; // Skip the part that has been erased
            }

            if (end % bigsize != 0)
            {
                middle = end - (end % bigsize);
                // Clamping to start keeps the tail from overlapping the head. When the head
                // already took everything, this calls EraseFunc with size 0, which returns true.
                middle = middle > start ? middle : start;

                if (!EraseFunc(middle, end - middle))
                {
                    return false;
                }
                end = middle;
            }

            size = end - start;
            return true;
        }

        public bool JumpToAddress(uint address)
        {
            return CMD_Go(address);
        }

        public bool Write(uint addr, byte[] buffer, int offset, int size)
        {
            if (addr < _app_address)
            {
                _app_address = addr;
            }
            uint PageSize = MCUInfo.PageSize;
            // The buffer is passed to Alignment with PageSize and 0xFF, and the loop then steps
            // one whole page at a time over the result.
            Alignment(ref buffer, ref offset, ref size, PageSize, 0xFF);

            double size_t = size;
            double write_size = 0;
            ProgressValue = 0;

            while (size > 0)
            {
                // Pages that IsBlank reports are skipped, but progress still counts them. Pages
                // larger than 256 bytes need the extended write command.
                if (!IsBlank(buffer, offset, (int)PageSize))
                {
                    if (MCUInfo.PageSize > 256)
                    {
                        if (!CMD_ExtendedWriteMemory(addr, buffer, offset, (int)PageSize))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!CMD_WriteMemory(addr, buffer, offset, (int)PageSize))
                        {
                            return false;
                        }
                    }
                }

                addr += PageSize;
                offset += (int)PageSize;
                size -= (int)PageSize;

                write_size += PageSize;
                ProgressValue = write_size / size_t;

            }
            return true;
        }

        public bool Read(uint addr, byte[] data, int offset, int size)
        {
            int read_size;

            double size_t = size;
            double read_size_t = 0;
            ProgressValue = 0;

            while (size > 0)
            {
                // Reads go in chunks of at most 128 bytes, so 300 bytes are read as 128, 128 and
                // 44. A size of 0 returns true without sending anything.
                read_size = Math.Min(size, 128);
                if (!CMD_ReadMemory(addr, data, offset, read_size))
                {
                    return false;
                }
                size -= read_size;
                addr += (uint)read_size;
                offset += read_size;


                read_size_t += read_size;
                ProgressValue = read_size_t / size_t;
            }
            return true;
        }

        bool HandShake()
        {
            byte[] param = new byte[2];
            int i;

            param[0] = (byte)UartCommand.Request;
            // Each attempt sends the Request byte and waits ConnectTimeout for a reply in
            // param[1]. Either ACK or NACK counts as an answer. Only then is the default timeout
            // restored.
            Port.ReadTimeout = UartProgrammerArgs.ConnectTimeout;
            for (i = 0; i < UartProgrammerArgs.ConnectTryTimes; i++)
			{
                if (this.Write(param, 0, 1))
				{
                    if(this.Read(param, 1, 1))
			        {
                        if(param[1] == (byte)UartRespond.ACK || param[1] == (byte)UartRespond.NACK)
				        {
                            Port.ReadTimeout = Port.DefaultReadTimeout;
                            if (CMD_Get(out byte version, out byte[] commands))
                            {
                                // A chip that lists 0x43 gets the legacy erase command instead of
                                // the extended one.
                                if (commands.Contains((byte)UartCommand.Erase))
                                {
                                    UseExtEraseCmd = false;
                                }

                                // If CMD_Get or CMD_GetID fails, the loop goes on to the next
                                // attempt and sends the Request byte again.
                                if(CMD_GetID(out ushort pidpn))
                                {
                                    return true;
                                }
                            }
                        }
			        }
				}
			}
			LogError("Failed to wait ACK or NACK");
			return false;
        }


        void RunToApp()
        {
            // ldr sp [addr]
            // ldr pc [addr + 4]
            CMD_Go(_app_address);
        }

        public bool TryRemoveRDP()
        {
            if(this.UartProgrammerArgs.AutoRemoveRDP)
            {
                bool active = false;
                byte[] buffer = new byte[4];
                // Reading 4 bytes from the middle of RAM is the probe. With RamAddr 0x20000000 and
                // RamSize 0x5000 it reads at 0x20002800, and a failed read is taken as protection
                // being active.
                if(!CMD_ReadMemory(MCUInfo.RamAddr + MCUInfo.RamSize/2, buffer, 0, buffer.Length))
                {
                    // enabled the rdp, then disconnect and initialize
                    this.CMD_ReadoutUnprotect();
                    base.Disconnect();
                    // Up to 5 reconnects are tried, each after a 200 ms sleep, before the
                    // handshake is run again.
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(200);
                        if(base.Connect())
                        {
                            active = true;
                            break;
                        }
                    }
                    if (!active)
                        return false;
                    if (!HandShake())
                        return false;
                }
            }
            return true;
        }

    }

    public class UartProgrammerArgs : ProgrammerArgs
    {
        public IPort Port { get; set; }

        public McuInfo MCUInfo { get; set; }

        public bool RunToApp { get; set; }
        public bool AutoRemoveRDP { get; set; }
        /// <summary>
        /// ConnectTryTimes is the number of handshake attempts, and ConnectTimeout is assigned to
        /// Port.ReadTimeout for each attempt. RunToApp and AutoRemoveRDP default to false.
        /// </summary>
        public int ConnectTryTimes { get; set; } = 10;
        public int ConnectTimeout { get; set; } = 100;
    }
}
