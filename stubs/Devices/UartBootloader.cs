// Stand-in for an MCU's serial bootloader (a device that can't be had here): it implements IPort in
// memory and answers the bytes that the serial bootloader protocol sends, over the flash, option-byte
// and RAM areas of the McuInfo it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using CubeProgrammer.Core;
using CubeProgrammer.Interfaces;
using MCUDataBase;

namespace Stubs
{
    public class UartBootloader : IPort
    {
        private const byte ACK = 0x79, NACK = 0x1F;
        private const byte Get = 0x00, GetID = 0x02, ReadMemory = 0x11, Go = 0x21, WriteMemory = 0x31,
            ExtendedWriteMemory = 0x32, Erase = 0x43, ExtendedErase = 0x44, ReadoutUnprotect = 0x92;
        // The commands whose start address follows the command, with its checksum.
        private static readonly byte[] AddressedCommands = { ReadMemory, Go, WriteMemory, ExtendedWriteMemory, Erase };

        private readonly McuInfo mcu;
        private readonly byte[] commands;
        private readonly List<(uint Start, byte[] Data)> regions = new List<(uint, byte[])>();
        private readonly Queue<byte> input = new Queue<byte>();
        private readonly Queue<byte> output = new Queue<byte>();
        private IEnumerator<int> device;
        // The bytes handed to the device logic for its last request.
        private byte[] received;

        /// <param name="eraseCommand">0x44 (extended erase) or 0x43 (legacy erase), listed by Get.</param>
        public UartBootloader(McuInfo mcu, byte eraseCommand = ExtendedErase, bool readProtected = false)
        {
            this.mcu = mcu;
            commands = new[] { Get, GetID, ReadMemory, Go, WriteMemory, ExtendedWriteMemory, eraseCommand, ReadoutUnprotect };
            ReadProtected = readProtected;
            regions.Add((mcu.FlashAddr, Blank(mcu.FlashSize)));
            if (mcu.HasOB)
                // the option bytes sit in a flash page of their own
                regions.Add((mcu.OBAddr, Blank(Math.Max(mcu.PageSize, mcu.OBSize))));
            regions.Add((mcu.RamAddr, Blank(mcu.RamSize)));
        }

        /// <summary>
        /// A silent bootloader takes every byte and answers none.
        /// </summary>
        public bool Silent { get; set; }
        public bool ReadProtected { get; private set; }
        public uint? GoAddress { get; private set; }

        public int DefaultReadTimeout => 1000;
        public int ReadTimeout { get; set; } = 1000;

        private static byte[] Blank(uint size) => Enumerable.Repeat((byte)0xFF, (int)size).ToArray();

        public byte this[uint address] => Locate(address, 1, out var data, out var at) ? data[at] : throw new ArgumentOutOfRangeException(nameof(address));

        /// <summary>
        /// Opening the port resets the bootloader: it waits for the 0x7F sync again.
        /// </summary>
        public bool Init()
        {
            input.Clear();
            output.Clear();
            device = Run();
            device.MoveNext();
            return true;
        }

        public bool DeInit() => true;

        // Drops the bytes sent and not yet read, as a port that discards its input does.
        public void ClearReadBuffer() => output.Clear();
        public void ClearWriteBuffer() { }

        public bool Write(byte[] buffer, int offset, int count)
        {
            if (Silent)
                return true;
            for (int i = 0; i < count; i++)
                input.Enqueue(buffer[offset + i]);
            while (input.Count >= device.Current)
            {
                received = new byte[device.Current];
                for (int i = 0; i < received.Length; i++)
                    received[i] = input.Dequeue();
                device.MoveNext();
            }
            return true;
        }

        /// <summary>
        /// Fails, like a read timeout, when fewer bytes than asked for are waiting.
        /// </summary>
        public bool Read(byte[] buffer, int offset, int count)
        {
            if (output.Count < count)
                return false;
            for (int i = 0; i < count; i++)
                buffer[offset + i] = output.Dequeue();
            return true;
        }

        private void Send(params byte[] bytes)
        {
            foreach (var b in bytes)
                output.Enqueue(b);
        }

        private bool Locate(uint address, int count, out byte[] data, out int at)
        {
            foreach (var region in regions)
            {
                if (region.Start <= address && (ulong)address + (ulong)count <= region.Start + (ulong)region.Data.Length)
                {
                    data = region.Data;
                    at = (int)(address - region.Start);
                    return true;
                }
            }
            data = null;
            at = 0;
            return false;
        }

        private bool EraseRange(uint address, uint size)
        {
            if (!Locate(address, (int)size, out var data, out var at))
                return false;
            Array.Fill(data, (byte)0xFF, at, (int)size);
            return true;
        }

        private uint Address() => (uint)(received[0] << 24 | received[1] << 16 | received[2] << 8 | received[3]);

        private bool AddressValid() => Utils.GetXOR(received, 0, 4) == received[4] && Locate(Address(), 1, out _, out _);

        /// <summary>
        /// The bootloader's logic: each yield asks for that many bytes, which then stand in received.
        /// </summary>
        private IEnumerator<int> Run()
        {
            do
            {
                yield return 1;
            } while (received[0] != 0x7F);
            Send(ACK);
            while (true)
            {
                yield return 2;
                byte cmd = received[0];
                bool allowed = !ReadProtected || cmd == Get || cmd == GetID || cmd == ReadoutUnprotect;
                if ((byte)~cmd != received[1] || !commands.Contains(cmd) || !allowed)
                {
                    Send(NACK);
                    continue;
                }
                Send(ACK);
                uint address = 0;
                if (AddressedCommands.Contains(cmd))
                {
                    yield return 5;
                    if (!AddressValid())
                    {
                        Send(NACK);
                        continue;
                    }
                    address = Address();
                    Send(ACK);
                }
                switch (cmd)
                {
                    case Get:
                        Send((byte)commands.Length, 0x31);
                        Send(commands);
                        Send(ACK);
                        break;
                    case GetID:
                        Send(1, 0x04, 0x40, ACK);
                        break;
                    case ReadMemory:
                        yield return 2;
                        if ((byte)~received[0] != received[1] || !Locate(address, received[0] + 1, out var data, out var at))
                        {
                            Send(NACK);
                            break;
                        }
                        Send(ACK);
                        Send(data.Skip(at).Take(received[0] + 1).ToArray());
                        break;
                    case Go:
                        GoAddress = address;
                        break;
                    case WriteMemory:
                    case ExtendedWriteMemory:
                        yield return cmd == WriteMemory ? 1 : 2;
                        byte seed = Utils.GetXOR(received, 0, received.Length);
                        int count = (cmd == WriteMemory ? received[0] : received[0] << 8 | received[1]) + 1;
                        yield return count + 1;
                        if (Utils.GetXOR(received, 0, count, seed) != received[count] || !Locate(address, count, out data, out at))
                        {
                            Send(NACK);
                            break;
                        }
                        Array.Copy(received, 0, data, at, count);
                        Send(ACK);
                        break;
                    case Erase:
                        yield return 5;
                        if (!AddressValid())
                        {
                            Send(NACK);
                            break;
                        }
                        uint last = Address();
                        Send(ACK);
                        yield return 2;
                        Send((byte)~received[0] == received[1] && last >= address && EraseRange(address, last - address + 1) ? ACK : NACK);
                        break;
                    case ExtendedErase:
                        yield return 2;
                        var head = received;
                        if (head[0] == 0xFF)
                        {
                            // 0xFFFF: the whole chip; 0xFF and an index: that bank (bank 0 is the whole flash)
                            yield return 1;
                            bool valid = Utils.GetXOR(head, 0, 2) == received[0] && (head[1] == 0xFF || head[1] == 0);
                            Send(valid && EraseRange(mcu.FlashAddr, mcu.FlashSize) ? ACK : NACK);
                            break;
                        }
                        // 0x10: a page list, 0x20: a sector list; the second byte is the count less one
                        yield return (head[1] + 1) * 2 + 1;
                        uint unit = head[0] == 0x10 ? mcu.PageSize : mcu.SectorSize;
                        int items = head[1] + 1;
                        bool ok = (head[0] == 0x10 || head[0] == 0x20) && Utils.GetXOR(received, 0, items * 2, Utils.GetXOR(head, 0, 2)) == received[items * 2];
                        for (int i = 0; ok && i < items; i++)
                        {
                            ok = EraseRange(mcu.FlashAddr + (uint)(received[i * 2] << 8 | received[i * 2 + 1]) * unit, unit);
                        }
                        Send(ok ? ACK : NACK);
                        break;
                    case ReadoutUnprotect:
                        EraseRange(mcu.FlashAddr, mcu.FlashSize);
                        ReadProtected = false;
                        Send(ACK);
                        break;
                }
            }
        }
    }
}
