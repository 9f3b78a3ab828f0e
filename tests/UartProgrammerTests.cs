/*
 * Tests the serial bootloader path of Programmer against UartBootloader. UartBootloader is an
 * in-memory device that answers either the extended (0x44) or the legacy (0x43) erase command, and
 * can start read-protected or stay silent. The theories repeat downloads and erases for both erase
 * commands. The facts cover verify failure, option bytes, jumping to the application, removing
 * read protection, replacing a live connection and a port that never answers. The last test checks
 * RingBufferManager on its own: wrapping, short reads, writes that are cut or drop old data, and
 * Drop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CubeProgrammer.Core;
using CubeProgrammer.Uart;
using DataManager;
using MCUDataBase;
using Stubs;
using Xunit;

namespace CubeProgrammer.Tests
{
    /// <summary>
    /// Serial bootloader (ToolChain.Uart) over the stand-in bootloader.
    /// </summary>
    public class UartProgrammerTests
    {
        /// <summary>
        /// Command bytes handed to UartBootloader to choose which erase command it answers.
        /// </summary>
        private const byte ExtendedErase = 0x44, LegacyErase = 0x43;
        private readonly McuInfo mcu = Helpers.Mcu();
        /// <summary>
        /// Filled by NewProgrammer with every Info, Warning and Error line.
        /// </summary>
        private List<string> log;

        private Programmer NewProgrammer(UartBootloader bootloader, bool runToApp = false, bool autoRemoveRDP = false)
        {
            // RunToApp and AutoRemoveRDP stay off unless a test asks for them.
            var args = new UartProgrammerArgs { Port = bootloader, MCUInfo = mcu, RunToApp = runToApp, AutoRemoveRDP = autoRemoveRDP };
            return Helpers.NewProgrammer(ToolChain.Uart, args, out log);
        }

        // Both in the first sector, so erasing it for one wipes the other.
        private static Segment[] TwoSegments() => new[]
        {
            new Segment(0x08000800, Helpers.Pattern(0x90, 1)),
            new Segment(0x08000400, Helpers.Pattern(0x100, 2)),
        };

        private static void AssertBlank(UartBootloader bootloader, uint address, int count)
        {
            // Reads the device's memory directly, so an erase is checked without another
            // bootloader read.
            Assert.All(Enumerable.Range(0, count), i => Assert.Equal(0xFF, bootloader[address + (uint)i]));
        }

        [Theory]
        [InlineData(ExtendedErase, EraseMode.Sector)]
        [InlineData(LegacyErase, EraseMode.Sector)]
        [InlineData(ExtendedErase, EraseMode.Chip)]
        public async Task DownloadTwoSegmentsThenReadBack(byte eraseCommand, EraseMode erase)
        {
            var bootloader = new UartBootloader(mcu, eraseCommand);
            var programmer = NewProgrammer(bootloader);
            var segments = TwoSegments();
            Assert.True(await programmer.ProgramMultiRegionAsync(segments, erase, ProgramMode.Page, VerifyMode.Auto));
            // Both segments must read back intact even though they share a sector. The 0x90 bytes
            // at 0x08000800 fill one 0x80 page plus 0x10 bytes of the next, so the last 0x70 bytes
            // up to 0x08000900 are then checked as padding.
            foreach (var segment in segments)
                Assert.Equal(segment.DataList, await Helpers.Read(programmer, segment.StartAddress, segment.DataList.Count));
            // the page written to 0x08000800 was padded with 0xFF
            AssertBlank(bootloader, 0x08000890, 0x70);
        }

        [Theory]
        [InlineData(ExtendedErase)]
        [InlineData(LegacyErase)]
        public async Task PageChipAndBankEraseLeaveTheirRangeBlank(byte eraseCommand)
        {
            var bootloader = new UartBootloader(mcu, eraseCommand);
            var programmer = NewProgrammer(bootloader);
            // 0x2000 bytes fill the first two 0x1000 sectors, so every later erase has patterned
            // data to clear.
            var data = Helpers.Pattern(0x2000, 3);
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.None, ProgramMode.Page, VerifyMode.None));

            // 0x900 bytes from 0x08000880 are 18 pages of 0x80, ending at 0x08001180. The bytes
            // just before and at that end must keep the pattern.
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08000880, null, 0, 0x900, EraseMode.Page, ProgramMode.None, VerifyMode.None));
            AssertBlank(bootloader, 0x08000880, 0x900);
            Assert.Equal(data[0x87F], bootloader[0x0800087F]);
            Assert.Equal(data[0x1180], bootloader[0x08001180]);

            Assert.True(await programmer.ProgramSingleRegionAsync(mcu.FlashAddr, null, 0, (int)mcu.FlashSize, EraseMode.Chip, ProgramMode.None, VerifyMode.None));
            AssertBlank(bootloader, mcu.FlashAddr, (int)mcu.FlashSize);

            // Bank erase is exercised only with the extended erase command.
            if (eraseCommand == ExtendedErase)
            {
                Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.None, ProgramMode.Page, VerifyMode.None));
                Assert.True(programmer.Connect());
                // Bank 0 and the whole-chip form must each succeed; the flash is checked only
                // after the disconnect.
                Assert.True(programmer.EraseBank(0));
                // -1 is the whole-chip form
                Assert.True(programmer.EraseBank(-1));
                programmer.Disconnect();
                AssertBlank(bootloader, mcu.FlashAddr, (int)mcu.FlashSize);

                Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.None, ProgramMode.Page, VerifyMode.None));
                // A 0x90-byte request in EraseMode.Bank still leaves all of flash blank, so bank
                // mode erases the whole bank rather than the requested range.
                Assert.True(await programmer.ProgramSingleRegionAsync(0x08000880, null, 0, 0x90, EraseMode.Bank, ProgramMode.None, VerifyMode.None));
                AssertBlank(bootloader, mcu.FlashAddr, (int)mcu.FlashSize);
            }
        }

        [Fact]
        public async Task VerifyFailsAtTheFirstDifferingAddress()
        {
            var programmer = NewProgrammer(new UartBootloader(mcu));
            var data = Helpers.Pattern(0x200, 4);
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            // Two bytes now differ, at offsets 0x123 and 0x1F0. The log must name 0x08000123, the
            // lower one.
            data[0x123] ^= 0xFF;
            data[0x1F0] ^= 0xFF;
            // With no erase and no programming, only the verify runs, against the flash written
            // above.
            Assert.False(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.None, ProgramMode.None, VerifyMode.Auto));
            Assert.Contains("Error   : Verify at 0x08000123", log);
        }

        [Fact]
        public async Task OptionBytesApplyThenReadBack()
        {
            var programmer = NewProgrammer(new UartBootloader(mcu));
            // OBSize is 0x10 for the default MCU, so the whole option-byte area is written and
            // read back.
            var bytes = Helpers.Pattern((int)mcu.OBSize, 8);
            // as the Option Bytes page's Apply and Read buttons call it
            Assert.True(await programmer.ProgramSingleRegionAsync(mcu.OBAddr, bytes, 0, bytes.Length, EraseMode.Auto, ProgramMode.Page, VerifyMode.None, null));
            Assert.Equal(bytes, await Helpers.Read(programmer, mcu.OBAddr, bytes.Length));
        }

        [Fact]
        public async Task RunToAppJumpsToTheLowestWrittenAddressOnDisconnect()
        {
            var bootloader = new UartBootloader(mcu);
            var programmer = NewProgrammer(bootloader, runToApp: true);
            // The segments start at 0x08000800 and 0x08000400. The jump must go to 0x08000400, the
            // lower start, even though it is second in the list.
            Assert.True(await programmer.ProgramMultiRegionAsync(TwoSegments(), EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            Assert.Equal(0x08000400u, bootloader.GoAddress);
        }

        [Fact]
        public async Task AutoRemoveRdpUnprotectsTheChipBeforeTheDownload()
        {
            // The device starts read-protected, so a download without AutoRemoveRDP fails and the
            // protection stays set.
            var bootloader = new UartBootloader(mcu, readProtected: true);
            var segments = TwoSegments();
            Assert.False(await NewProgrammer(bootloader).ProgramMultiRegionAsync(segments, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            Assert.True(bootloader.ReadProtected);

            // The same device is reused, so the second programmer finds it still protected and has
            // to clear that before writing.
            var programmer = NewProgrammer(bootloader, autoRemoveRDP: true);
            Assert.True(await programmer.ProgramMultiRegionAsync(segments, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            Assert.False(bootloader.ReadProtected);
            Assert.Equal(segments[1].DataList, await Helpers.Read(programmer, 0x08000400, 0x100));
        }

        [Fact]
        public async Task ChoosingTheToolAgainWhileConnectedClosesTheOldConnection()
        {
            var programmer = NewProgrammer(new UartBootloader(mcu));
            Assert.True(programmer.Connect());
            // Choosing the tool again while connected must drop the old connection, and the next
            // download must use the new port.
            var bootloader = new UartBootloader(mcu);
            programmer.SetProgrammer(ToolChain.Uart, new UartProgrammerArgs { Port = bootloader, MCUInfo = mcu });
            Assert.False(programmer.IsConnected);
            var data = Helpers.Pattern(0x80, 9);
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            // The data is checked in the new device's memory, showing the download reached it and
            // not the old one.
            Assert.Equal(data[0], bootloader[0x08000000]);
        }

        [Fact]
        public void ASilentPortFailsToConnect()
        {
            // Silent makes the device never answer, so the connect fails while waiting for an ACK
            // or NACK.
            var programmer = NewProgrammer(new UartBootloader(mcu) { Silent = true });
            Assert.False(programmer.Connect());
            Assert.False(programmer.IsConnected);
            Assert.Contains("Failed to wait ACK or NACK", log);
        }

        [Fact]
        public void RingBufferWrapsReadsShortAndDrops()
        {
            // The capacity is 8, yet Used never goes above 7 below, so one slot always stays free.
            var ring = new RingBufferManager(8);
            ring.Write(new byte[] { 1, 2, 3, 4, 5, 6 });
            var buffer = new byte[10];
            // This reads 1 to 4 and leaves 5 and 6 stored.
            Assert.Equal(4, ring.Read(buffer, 0, 4));
            // wrap-around: the write runs past the end of the array and on from its start
            ring.Write(new byte[] { 7, 8, 9, 10, 11 });
            // Two bytes left plus five written gives 7, and all of them fit.
            Assert.Equal(7, ring.Used);
            // short read: only what is stored
            Assert.Equal(7, ring.Read(buffer, 0, 10));
            Assert.Equal(new byte[] { 5, 6, 7, 8, 9, 10, 11 }, buffer.Take(7));
            Assert.True(ring.IsEmpty);

            // without drop a write is cut to the free space; with drop the oldest bytes make room
            ring.Write(new byte[] { 1, 2, 3, 4, 5, 6 });
            // With 6 bytes stored only one slot is free, so just 7 is kept and Used becomes 7.
            ring.Write(new byte[] { 7, 8, 9 }, 0, 3, false);
            Assert.Equal(7, ring.Used);
            // With drop on, the oldest bytes 1, 2 and 3 are discarded to make room for 10, 11 and
            // 12, and Used stays 7.
            ring.Write(new byte[] { 10, 11, 12 }, 0, 3, true);
            Assert.Equal(7, ring.Used);
            Assert.Equal(7, ring.Read(buffer));
            Assert.Equal(new byte[] { 4, 5, 6, 7, 10, 11, 12 }, buffer.Take(7));

            ring.Write(new byte[] { 1, 2, 3 });
            // Drop(2) discards the two oldest bytes, 1 and 2, leaving only 3.
            ring.Drop(2);
            Assert.Equal(1, ring.Read(buffer));
            Assert.Equal(3, buffer[0]);
        }
    }
}
