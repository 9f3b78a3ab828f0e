/*
 * Implements connect, read, write, erase and jump for a probe-attached target on top of
 * OnlineProgrammerProtocol. SetProgrammerArgs must run first, because it supplies the port and the
 * args that every other method reads. Connect opens the port, reads the firmware version and calls
 * Init, and Disconnect calls DeInit before the base disconnect. Writes and erases first go through
 * CheckAlgorithm, which finds a flash algorithm in the MCU database whose region covers the range
 * and loads it into the target. The loaded algorithm is kept in a field, and IsTargetFlashInit on
 * the shared args records that it is active.
 */
using System;
using CubeProgrammer.Core;
using CubeProgrammer.Interfaces;
using MCUDataBase;

namespace CubeProgrammer.BriviTo.Online
{
    class OnlineProgrammer: OnlineProgrammerProtocol, IConnection, IRead, IWrite, IEraseChip, IEraseSector, IGoto
    {
        /// <summary>
        /// Set by CheckAlgorithm to the entry it loaded; it is read only while
        /// onlineProgrammerArgs.IsTargetFlashInit is true.
        /// </summary>
        private Algorithm algorithm;
        public void SetProgrammerArgs(ProgrammerArgs Arguments)
        {
            if (Arguments is OnlineProgrammerArgs programmerArgs)
            {
                this.Port = programmerArgs.Port;
                onlineProgrammerArgs = programmerArgs;
            }
            else
            {
                throw new ArgumentException(nameof(Arguments));
            }
        }
        public override bool Disconnect()
        {
            DeInit();
            return base.Disconnect();
        }

        public bool Init()
        {
            if (!Init(onlineProgrammerArgs.DapSwjClk))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each step returns false at once if it fails, so ReadFwVersion and Init run only on an
        /// opened port, and nothing opened here is undone on failure.
        /// </summary>
        public override bool Connect()
        {
            if (!base.Connect())
            {
                return false;
            }
            if (!ReadFwVersion())
            {
                return false;
            }
            if (!Init())
            {
                return false;
            }
            return true;
        }

        public bool JumpToAddress(uint address)
        {
            return Go(address);
        }

        public bool Read(uint addr, byte[] data, int offset, int size)
        {
            return ReadMemory(addr, data, offset, size);
        }

        public bool Write(uint addr, byte[] data, int offset, int size)
        {
            // The data goes to Alignment by ref, with the algorithm's program_buffer_size and
            // 0xFF, only when CheckAlgorithm finds a covering algorithm. Otherwise the write is
            // sent unchanged.
            if (CheckAlgorithm(addr, (uint)size))
            {
                Alignment(ref data, ref offset, ref size, algorithm.program_target.program_buffer_size, 0xFF);
            }
            return WriteMemory(addr, data, offset, size);
        }

        public bool EraseChip(uint startaddr, uint size)
        {
            // A range inside flash widens to the whole flash. For example, with FlashAddr
            // 0x08000000 and FlashSize 0x10000, erasing 0x1000 bytes at 0x08001000 erases all
            // 0x10000 bytes. A range reaching outside flash is erased as given.
            if (onlineProgrammerArgs.MCUInfo.FlashAddr <= startaddr &&
                startaddr + size <= onlineProgrammerArgs.MCUInfo.FlashAddr + onlineProgrammerArgs.MCUInfo.FlashSize)
            {
                return EraseSector(onlineProgrammerArgs.MCUInfo.FlashAddr, onlineProgrammerArgs.MCUInfo.FlashSize);
            }
            return EraseSector(startaddr, size);
        }

        public bool EraseSector(uint startaddr, uint size)
        {
            double size_t = size;
            double erase_size_t = 0;
            ProgressValue = 0;

            if (!CheckAlgorithm(startaddr, size))
            {
                return false;
            }
            // startaddr is not aligned, and one sector is erased per SectorSize step. For example,
            // a size of 0x2800 with 0x1000 sectors erases at offsets 0, 0x1000 and 0x2000. A size
            // of 0 erases nothing but still needs a covering algorithm.
            for (uint i = startaddr; i < (startaddr + size); i += onlineProgrammerArgs.MCUInfo.SectorSize)
            {
                if (!EraseSector(i))
                {
                    return false;
                }
                erase_size_t += onlineProgrammerArgs.MCUInfo.SectorSize;
                ProgressValue = erase_size_t / size_t;
            }
            return true;
        }

        private bool CheckAlgorithm(uint addr, uint size)
        {
            if (!onlineProgrammerArgs.IsTargetFlashInit)
            {
                MCU.TryGetAlgorithmList(onlineProgrammerArgs.MCUInfo.Name, out var algoList);
                foreach (var algo in algoList)
                {
                    var addr1 = algo.Addr;
                    var addr2 = addr1 + algo.Size;
                    // The whole range must fit in the region. An algorithm at 0x08000000 with size
                    // 0x20000 accepts 0x100 bytes at 0x0801FF00, because the end equals the region
                    // end. If no entry matches, the result is false and the flag stays false.
                    if (addr1 <= addr && addr + size <= addr2)
                    {
                        // The first algorithm whose region holds the whole range is loaded; the
                        // probe is torn down and set up again around the load, and the flag is set
                        // only when both succeed.
                        algorithm = algo;
                        DeInit();
                        onlineProgrammerArgs.IsTargetFlashInit = WriteFlashAlgo(onlineProgrammerArgs.MCUInfo, algorithm) && Init();
                        return onlineProgrammerArgs.IsTargetFlashInit;
                    }
                }
            }
            else
            {
                var addr1 = algorithm.Addr;
                var addr2 = addr1 + algorithm.Size;
                // This test also needs addr below the region end and the range end above the
                // region start. So a zero-length range at the region start goes to the reload
                // path.
                if (addr1 <= addr && addr < addr2 && (addr1 < addr + size && addr + size <= addr2))
                {
                    return true;
                }

                // Clearing the flag sends the recursive call into the search branch. Afterwards
                // the flag tells whether a new algorithm was loaded.
                onlineProgrammerArgs.IsTargetFlashInit = false;
                CheckAlgorithm(addr, size);
                if (onlineProgrammerArgs.IsTargetFlashInit)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class OnlineProgrammerArgs: ProgrammerArgs
    {
        public IPort Port { get; set; }
        public McuInfo MCUInfo { get; set; }
        public uint DapSwjClk { get; set; } = 10 * 1000 * 1000;
        public bool IsTargetReboot { get; set; } = true;
        /// <summary>
        /// Starts false, so the first write or erase on a new args object loads an algorithm.
        /// </summary>
        public bool IsTargetFlashInit { get; set; }
        public ushort VccOffDelay { get; set; } = 10 * 1000;
        public ushort VccOnDelay { get; set; } = 1 * 1000;
    }
}
