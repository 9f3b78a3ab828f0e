/*
 * Tests the DataManager types: reading, writing and merging Intel HEX and raw binary files,
 * Memory's segment order, overlap refusal, size and CRC-32, and the table a memory converts to.
 * Each test works in a temporary folder of its own, which is deleted with its contents afterwards.
 * MemoryOf fails the test if any fixture segment is refused, so every fixture is known to be whole
 * before the call under test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DataManager;
using Xunit;

namespace CubeProgrammer.Tests
{
    public class DataManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder, and
        /// Dispose removes it with all its files.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(folder, true);

        private string PathOf(string name) => Path.Combine(folder, name);

        private static Memory MemoryOf(params Segment[] segments)
        {
            var memory = new Memory();
            foreach (var segment in segments)
                Assert.True(memory.TryAddSegment(segment));
            return memory;
        }

        [Fact]
        public void IntelHexRoundTripAcrossA64KiBBoundary()
        {
            var low = Helpers.Pattern(0x40, 1);
            var high = Helpers.Pattern(5, 2);
            var path = PathOf("image.HEX");
            // The upper-case .HEX extension is accepted, so the extension check ignores case.
            Assert.True(IntelHex.IsFileSupported(path));
            // The higher segment is added first, yet it is read back second, so the address order
            // holds from Memory through the file.
            IntelHex.WriteFile(path, MemoryOf(new Segment(0x08011000, high), new Segment(0x0800FFE0, low)), 16);

            var lines = File.ReadAllLines(path);
            // An extended linear address record for upper address 0x0800 opens the file; its
            // checksum F2 is the two's complement of 02+00+00+04+08+00 = 0x0E.
            Assert.Equal(":020000040800F2", lines[0]);
            // The high segment at 0x08011000 lies above 0x08010000, so a record for upper address
            // 0x0801 must come before its data.
            Assert.Contains(":020000040801F1", lines);
            Assert.Equal(":00000001FF", lines.Last());

            var read = IntelHex.ReadFile(path);
            Assert.True(read.HasAssociatedFile);
            Assert.Equal(new uint[] { 0x0800FFE0, 0x08011000 }, read.SegmentList.Select(s => s.StartAddress));
            Assert.Equal(low, read.SegmentList[0].DataList);
            Assert.Equal(high, read.SegmentList[1].DataList);
        }

        [Fact]
        public void IntelHexRefusesBadChecksumAndMalformedLines()
        {
            var path = PathOf("bad.hex");
            // The byte sum 04+00+00+00+01+02+03+04 = 0x0E needs checksum F2, so F1 is refused.
            File.WriteAllText(path, ":0400000001020304F1\n:00000001FF\n");
            Assert.Throws<InvalidDataException>(() => IntelHex.ReadFile(path));
            // The same record with a correct checksum but no leading colon is refused as
            // malformed.
            File.WriteAllText(path, "0400000001020304F2\n");
            Assert.Throws<InvalidDataException>(() => IntelHex.ReadFile(path));
        }

        [Fact]
        public void IntelHexReadsSegmentAddressesAndSkipsStartRecords()
        {
            var path = PathOf("records.hex");
            // extended segment address 0x1000 (base 0x10000), a start segment address record,
            // two consecutive data records that join, then a gap
            File.WriteAllText(path, string.Join("\n", ":020000021000EC", ":0400000300000000F9",
                ":020000000102FB", ":020002000304F5", ":01001000AA45", ":00000001FF"));
            var read = IntelHex.ReadFile(path);
            // The base is 0x1000 × 16 = 0x10000. The records at offsets 0 and 2 join into one
            // four-byte segment, while the byte at offset 0x10 leaves a gap and starts a second
            // segment.
            Assert.Equal(new uint[] { 0x10000, 0x10010 }, read.SegmentList.Select(s => s.StartAddress));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, read.SegmentList[0].DataList);
        }

        [Fact]
        public void MergeLaysTheMemoryOverTheFile()
        {
            var path = PathOf("merge.hex");
            var original = Helpers.Pattern(16, 0);
            IntelHex.WriteFile(path, MemoryOf(new Segment(0x08000000, original)));
            // The new bytes replace bytes 8 and 9 of the file's segment, and every other byte of
            // the file stays. The 0xCC at 0x08000020 comes back as a segment of its own.
            IntelHex.MergeFile(path, MemoryOf(new Segment(0x08000008, new byte[] { 0xAA, 0xBB }), new Segment(0x08000020, new byte[] { 0xCC })), 16);

            var merged = IntelHex.ReadFile(path);
            var expected = original.ToArray();
            expected[8] = 0xAA;
            expected[9] = 0xBB;
            Assert.Equal(expected, merged.SegmentList[0].DataList);
            Assert.Equal(0x08000020u, merged.SegmentList[1].StartAddress);
            Assert.Equal(new byte[] { 0xCC }, merged.SegmentList[1].DataList);
        }

        [Fact]
        public void RawReadsAtAnAddressAndFillsGapsOnWrite()
        {
            var path = PathOf("image.bin");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            var read = Raw.ReadFile(path, 0x08000100);
            Assert.True(read.HasAssociatedFile);
            Assert.Equal(0x08000100u, read.SegmentList.Single().StartAddress);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.SegmentList[0].DataList);

            var memory = MemoryOf(new Segment(0x104, new byte[] { 3 }), new Segment(0x100, new byte[] { 1, 2 }));
            // The segment at 0x100 ends before 0x102 and the next starts at 0x104. With gap
            // filling on, the free bytes 0x102 and 0x103 are written as 0xEE; without it, the
            // segments' data is written back to back.
            Raw.WriteFile(path, memory, true, 0xEE);
            Assert.Equal(new byte[] { 1, 2, 0xEE, 0xEE, 3 }, File.ReadAllBytes(path));
            Raw.WriteFile(path, memory);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void MemoryKeepsAddressOrderRefusesOverlapAndSumsItsSize()
        {
            // The segments are added out of order: one covers 0x100 to 0x1FF and the other 0x200
            // to 0x203.
            var memory = MemoryOf(new Segment(0x200, new byte[4]), new Segment(0x100, new byte[0x100]));
            // This segment starts at 0x1FF, inside the first segment, and reaches into the second,
            // so it is refused.
            Assert.False(memory.TryAddSegment(new Segment(0x1FF, new byte[2])));
            // 0x203 is the last byte of the second segment.
            Assert.False(memory.TryAddSegment(new Segment(0x203, new byte[1])));
            // A segment at 0x204 only adjoins the others, so it is taken and kept as a segment of
            // its own rather than joined.
            Assert.True(memory.TryAddSegment(new Segment(0x204, new byte[1])));
            Assert.Equal(new uint[] { 0x100, 0x200, 0x204 }, memory.SegmentList.Select(s => s.StartAddress));
            // 0x100 + 4 + 1 = 0x105 bytes.
            Assert.Equal(0x105, memory.TotalSize);
            Assert.False(new Memory().HasAssociatedFile);
        }

        [Fact]
        public void Crc32IsTheStandardOne()
        {
            var memory = MemoryOf(new Segment(0x10, Encoding.ASCII.GetBytes("56789")), new Segment(0, Encoding.ASCII.GetBytes("1234")));
            // Read in address order, the segments give "123456789", the standard CRC-32 check
            // string, so the gap between 0x4 and 0x10 adds nothing to the sum.
            Assert.Equal(0xCBF43926u, memory.CRC32);
        }

        [Fact]
        public void TableShowsRowsAt8And32Bits()
        {
            var memory = MemoryOf(new Segment(0x08000000, Enumerable.Range(0, 20).Select(i => (byte)i).ToArray()));
            try
            {
                var table = MemoryTableConverter.ToTable(memory);
                // A default row holds 16 bytes: an Address column plus columns 0 to F. The 20
                // bytes make one full row and a second row of 4.
                Assert.Equal(17, table.Columns.Count);
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("08000000", table.Rows[0]["Address"]);
                Assert.Equal("0F", table.Rows[0]["F"]);
                Assert.Equal("08000010", table.Rows[1]["Address"]);
                Assert.Equal("13", table.Rows[1]["3"]);
                // Cells past the end of the data are DBNull.
                Assert.Equal(DBNull.Value, table.Rows[1]["4"]);

                MemoryTableConverter.DataWidth = 32;
                MemoryTableConverter.RowCapacity = 4;
                table = MemoryTableConverter.ToTable(memory);
                Assert.Equal(new[] { "Address", "0", "4", "8", "C" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                // At 32-bit width with four words a row, the columns step by 4, and each word
                // reads little-endian: bytes 00 01 02 03 give 03020100.
                Assert.Equal("03020100", table.Rows[0]["0"]);
                Assert.Equal("13121110", table.Rows[1]["0"]);
            }
            finally
            {
                // DataWidth and RowCapacity are static, so they go back to the values the first
                // half of this test relied on, and later tests do not see the changed layout.
                MemoryTableConverter.DataWidth = 8;
                MemoryTableConverter.RowCapacity = 16;
            }
        }
    }
}
