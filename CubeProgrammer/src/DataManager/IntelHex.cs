/*
 * Converts between Intel HEX text files and Memory images. ReadFile checks each line through
 * ParseLine, tracks the base address from extended address records and gathers data bytes by
 * absolute address, which Memory.FromBytes joins into contiguous segments. WriteFile emits records
 * through AppendRecord, and MergeFile chains the two to update a file in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DataManager
{
    /// <summary>
    /// Intel HEX 文件读写
    /// </summary>
    public static class IntelHex
    {
        public static bool IsFileSupported(string name)
        {
            return Path.GetExtension(name).Equals(".hex", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads data, end-of-file and extended segment/linear address records; start-address
        /// records are skipped. A bad checksum or a malformed line throws InvalidDataException.
        /// </summary>
        public static Memory ReadFile(string path)
        {
            // Keyed by absolute address, so a later data record for the same address overwrites an
            // earlier one and out-of-order records still come out sorted.
            var bytes = new SortedDictionary<uint, byte>();
            uint baseAddress = 0;
            int lineNumber = 0;
            foreach (var text in File.ReadLines(path))
            {
                lineNumber++;
                var line = text.Trim();
                if (line.Length == 0)
                    continue;
                var record = ParseLine(line, lineNumber);
                int length = record[0];
                // The 16-bit record offset, stored big-endian, is added to the current base
                // address.
                uint offset = (uint)((record[1] << 8) | record[2]);
                byte type = record[3];
                if (type == 0x00)
                {
                    for (int i = 0; i < length; i++)
                    {
                        bytes[baseAddress + offset + (uint)i] = record[4 + i];
                    }
                }
                else if (type == 0x01)
                {
                    break;
                }
                else if (type == 0x02 || type == 0x04)
                {
                    if (length != 2)
                        throw new InvalidDataException($"Line {lineNumber}: bad address record");
                    uint value = (uint)((record[4] << 8) | record[5]);
                    // Segment records shift by 4 and linear records by 16: a 02 value of 0x1000
                    // gives base 0x10000, a 04 value of 0x0800 gives base 0x08000000.
                    baseAddress = type == 0x02 ? value << 4 : value << 16;
                }
                else if (type != 0x03 && type != 0x05)
                {
                    throw new InvalidDataException($"Line {lineNumber}: unknown record type {type:X2}");
                }
            }
            return Memory.FromBytes(bytes);
        }

        private static byte[] ParseLine(string line, int lineNumber)
        {
            // A valid line is a colon plus an even number of hex digits, hence odd in length, and
            // at least five bytes (count, two offset bytes, type, checksum), hence 11 characters;
            // the count byte must then match the remaining data bytes.
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                throw new InvalidDataException($"Line {lineNumber}: malformed record");
            byte[] record;
            try
            {
                record = Convert.FromHexString(line.AsSpan(1));
            }
            catch (FormatException)
            {
                throw new InvalidDataException($"Line {lineNumber}: malformed record");
            }
            if (record.Length != record[0] + 5)
                throw new InvalidDataException($"Line {lineNumber}: wrong length");
            // The checksum byte makes all record bytes sum to zero modulo 256.
            if ((byte)record.Sum(b => b) != 0)
                throw new InvalidDataException($"Line {lineNumber}: bad checksum");
            return record;
        }

        /// <summary>
        /// Writes bytesPerLine bytes per data record, an extended linear address record wherever
        /// the upper 16 address bits change, and the end-of-file record last.
        /// </summary>
        public static void WriteFile(string path, Memory memory, int bytesPerLine = 16)
        {
            var sb = new StringBuilder();
            // -1 never equals a shifted address, so the first data record is always preceded by an
            // extended linear address record, even below 0x10000.
            long upper = -1;
            foreach (var segment in memory.SegmentList.OrderBy(s => s.StartAddress))
            {
                var data = segment.DataList.ToArray();
                int index = 0;
                while (index < data.Length)
                {
                    uint address = segment.StartAddress + (uint)index;
                    if (address >> 16 != upper)
                    {
                        upper = address >> 16;
                        AppendRecord(sb, 0, 0x04, new[] { (byte)(upper >> 8), (byte)upper });
                    }
                    // A record never crosses a 64 KiB boundary: for 32 bytes at 0x0800FFF8 the
                    // first record holds min(16, 32, 0x10000 - 0xFFF8) = 8 bytes, and the next
                    // starts at 0x08010000 after a new 04 record.
                    int count = Math.Min(Math.Min(bytesPerLine, data.Length - index), 0x10000 - (int)(address & 0xFFFF));
                    AppendRecord(sb, (ushort)address, 0x00, data.AsSpan(index, count).ToArray());
                    index += count;
                }
            }
            AppendRecord(sb, 0, 0x01, new byte[0]);
            File.WriteAllText(path, sb.ToString());
        }

        private static void AppendRecord(StringBuilder sb, ushort offset, byte type, byte[] data)
        {
            var record = new byte[data.Length + 5];
            record[0] = (byte)data.Length;
            record[1] = (byte)(offset >> 8);
            record[2] = (byte)offset;
            record[3] = type;
            data.CopyTo(record, 4);
            // Two's complement of the byte sum: the end-of-file record 00 0000 01 sums to 1, so
            // its checksum is 0xFF and the line reads :00000001FF.
            record[record.Length - 1] = (byte)(0x100 - (byte)record.Sum(b => b));
            sb.Append(':').Append(Convert.ToHexString(record)).Append("\r\n");
        }

        /// <summary>
        /// Reads the file, lays the memory's segments over it (the memory's bytes win) and writes it back.
        /// </summary>
        public static void MergeFile(string path, Memory memory, int bytesPerLine = 16)
        {
            // The file's bytes go in first and the memory's second, so the memory overwrites
            // shared addresses; the file must exist and parse, since ReadFile runs first.
            var bytes = new SortedDictionary<uint, byte>();
            ReadFile(path).CopyTo(bytes);
            memory.CopyTo(bytes);
            WriteFile(path, Memory.FromBytes(bytes), bytesPerLine);
        }
    }
}
