// Stand-in for the PY-Link probe (a USB device that can't be had here): it implements IPort in
// memory and answers the link protocol's packets over a target memory held in a dictionary.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using CubeProgrammer.Interfaces;

namespace Stubs
{
    /// <summary>
    /// Write decodes each packet at once and keeps a single reply, which the next Read hands back
    /// and then drops, so a Read without a fresh Write fails. Common subcommands record the Go
    /// address and the flash algorithm's region and sector size. Erase and program only act inside
    /// that region, and fail with the algorithm error until an algorithm is loaded. Target memory
    /// is a dictionary in which unwritten or erased bytes read 0xFF. Verify returns the offset of
    /// the first differing byte, counted within that packet.
    /// </summary>
    public class LinkProbe : IPort
    {
        private const int PackSize = 64;
        private const byte CmdErase = 0x8D, CmdProgram = 0x8E, CmdRead = 0x8F, CmdCommon = 0x90, CmdVerify = 0x91;
        private const byte SubReset = 0x00, SubInit = 0x01, SubUninit = 0x02, SubWriteFlashAlgo = 0x04;
        private const byte ExtMcuArea = 1, IntMcuArea = 3, ResetRun = 2;
        private const byte Success = 0, Failure = 1, ErrorAlgoDownload = 8, ErrorMemCompare = 39;

        private readonly Dictionary<uint, byte> target = new Dictionary<uint, byte>();
        private byte[] reply;
        private uint algoAddr, algoSize, sectorSize;
        private bool algoLoaded;

        /// <summary>
        /// Address of the last Go (a reset into run state), or null.
        /// </summary>
        public uint? GoAddress { get; private set; }

        /// <summary>
        /// How many verify packets the probe has compared.
        /// </summary>
        public int Compares { get; private set; }

        /// <summary>
        /// While set, the probe refuses to take a flash algorithm.
        /// </summary>
        public bool RefuseAlgorithm { get; set; }

        public int DefaultReadTimeout => 1000;
        public int ReadTimeout { get; set; } = 1000;

        public bool Init() => true;
        public bool DeInit() => true;
        public void ClearReadBuffer() => reply = null;
        public void ClearWriteBuffer() { }

        /// <summary>
        /// A target byte; bytes never written read 0xFF.
        /// </summary>
        public byte this[uint address] => target.TryGetValue(address, out var value) ? value : (byte)0xFF;

        public bool Read(byte[] buffer, int offset, int count)
        {
            if (reply == null)
                return false;
            Array.Copy(reply, 0, buffer, offset, Math.Min(count, PackSize));
            reply = null;
            return true;
        }

        public bool Write(byte[] buffer, int offset, int count)
        {
            var packet = new byte[PackSize];
            Array.Copy(buffer, offset, packet, 0, Math.Min(count, PackSize));
            reply = new byte[PackSize];
            reply[0] = packet[0];
            if (packet[0] == 0x00 && packet[1] == 0x04)
            {
                Encoding.ASCII.GetBytes("PY-Link stand-in 1.0").CopyTo(reply, 1);
                return true;
            }
            reply[1] = packet[0] == CmdCommon ? Common(packet) : Memory(packet);
            return true;
        }

        private byte Common(byte[] packet)
        {
            switch (packet[1])
            {
                case SubInit:
                case SubUninit:
                    return Success;
                case SubReset:
                    if (packet[2] == ResetRun)
                        GoAddress = BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(3));
                    return Success;
                case SubWriteFlashAlgo:
                    if (RefuseAlgorithm)
                        return ErrorAlgoDownload;
                    sectorSize = BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(10));
                    algoAddr = BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(18));
                    algoSize = BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(22));
                    algoLoaded = true;
                    return Success;
                default:
                    return Failure;
            }
        }

        private bool InAlgorithm(uint addr, uint size)
        {
            return algoLoaded && algoAddr <= addr && (ulong)addr + size <= (ulong)algoAddr + algoSize;
        }

        private byte Memory(byte[] packet)
        {
            byte area = packet[1];
            uint addr = BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(2));
            int count = packet[6];
            if (packet[0] == CmdProgram && area == IntMcuArea)
                return Success; // algorithm code: kept nowhere, the stand-in runs none
            if (area != ExtMcuArea)
                return Failure;
            switch (packet[0])
            {
                case CmdErase:
                    // addr sits at offset 3 here, after the erase type
                    uint sector = BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(3));
                    if (!InAlgorithm(sector, 1))
                        return ErrorAlgoDownload;
                    uint start = Math.Max(sector - sector % sectorSize, algoAddr);
                    uint end = (uint)Math.Min((ulong)sector - sector % sectorSize + sectorSize, (ulong)algoAddr + algoSize);
                    for (uint a = start; a < end; a++)
                        target.Remove(a);
                    return Success;
                case CmdProgram:
                    if (!InAlgorithm(addr, (uint)count))
                        return ErrorAlgoDownload;
                    for (int i = 0; i < count; i++)
                        target[addr + (uint)i] = packet[7 + i];
                    return Success;
                case CmdRead:
                    for (int i = 0; i < count; i++)
                        reply[2 + i] = this[addr + (uint)i];
                    return Success;
                case CmdVerify:
                    Compares++;
                    for (int i = 0; i < count; i++)
                    {
                        if (this[addr + (uint)i] != packet[7 + i])
                        {
                            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(2), (uint)i);
                            return ErrorMemCompare;
                        }
                    }
                    return Success;
                default:
                    return Failure;
            }
        }
    }
}
