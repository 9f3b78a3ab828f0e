/*
 * Drives Programmer through the PY-Link and PY-Programmer tools against LinkProbe. LinkProbe is an
 * in-memory target that stores bytes, counts compare requests, records the jump address and can be
 * set to refuse the flash algorithm. Each test downloads flash and option-byte segments through
 * NewProgrammer. It then checks memory either with Programmer reads or by indexing the probe
 * directly. Failure cases check both the false return and the exact log text, such as the first
 * mismatching verify address or the named link error code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CubeProgrammer.BriviTo.Offline;
using CubeProgrammer.BriviTo.Online;
using CubeProgrammer.Core;
using DataManager;
using MCUDataBase;
using Stubs;
using Xunit;

namespace CubeProgrammer.Tests
{
    /// <summary>
    /// PY-Link (ToolChain.BriviTo) and PY-Programmer (ToolChain.PYProgrammer), both over the stand-in probe.
    /// </summary>
    public class LinkProgrammerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own MCU info, probe and
        /// log.
        /// </summary>
        private readonly McuInfo mcu = Helpers.Mcu();
        private readonly LinkProbe probe = new LinkProbe();
        /// <summary>
        /// Set by NewProgrammer to the list that the Programmer's event handlers append to.
        /// </summary>
        private List<string> log;

        private Programmer NewProgrammer(ToolChain tool = ToolChain.BriviTo)
        {
            // PY-Programmer takes offline arguments and every other tool takes online ones; both
            // are given the same probe as Port and the same MCUInfo.
            var args = tool == ToolChain.PYProgrammer ? new OfflineProgrammerArgs() : new OnlineProgrammerArgs();
            args.Port = probe;
            args.MCUInfo = mcu;
            return Helpers.NewProgrammer(tool, args, out log);
        }

        /// <summary>
        /// One 0x100-byte segment at the start of flash and one 0x10-byte segment at the
        /// option-byte address. With seed 2 the option bytes start 2, 9, 16.
        /// </summary>
        private Segment[] FlashAndOptionBytes() => new[]
        {
            new Segment(0x08000000, Helpers.Pattern(0x100, 1)),
            new Segment(mcu.OBAddr, Helpers.Pattern(0x10, 2)),
        };

        [Fact]
        public async Task DownloadToFlashAndOptionBytesThenReadBack()
        {
            var programmer = NewProgrammer();
            var segments = FlashAndOptionBytes();
            Assert.True(await programmer.ProgramMultiRegionAsync(segments, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            // A nonzero compare count shows that VerifyMode.Auto made the probe compare the
            // written data.
            Assert.True(probe.Compares > 0);
            // The download connects and disconnects by itself, so the programmer is left
            // disconnected afterwards.
            Assert.False(programmer.IsConnected);
            foreach (var segment in segments)
                Assert.Equal(segment.DataList, await Helpers.Read(programmer, segment.StartAddress, segment.DataList.Count));
        }

        [Fact]
        public async Task OptionBytesApplyAndReadBackAsTheOptionBytesPageDoes()
        {
            var programmer = NewProgrammer();
            var bytes = Helpers.Pattern(0x10, 8);
            // The trailing null argument matches the call used for option bytes, with the erase
            // choice left to EraseMode.Auto.
            Assert.True(await programmer.ProgramSingleRegionAsync(mcu.OBAddr, bytes, 0, bytes.Length, EraseMode.Auto, ProgramMode.Page, VerifyMode.None, null));
            Assert.Equal(bytes, await Helpers.Read(programmer, mcu.OBAddr, bytes.Length));
        }

        [Fact]
        public async Task EraseChipLeavesTheFlashBlank()
        {
            var programmer = NewProgrammer();
            Assert.True(await programmer.ProgramMultiRegionAsync(FlashAndOptionBytes(), EraseMode.None, ProgramMode.Page, VerifyMode.None));
            Assert.True(await programmer.ProgramSingleRegionAsync(mcu.FlashAddr, null, 0, (int)mcu.FlashSize, EraseMode.Chip, ProgramMode.None, VerifyMode.None));
            // Reads all 0x10000 flash bytes straight from the probe rather than through
            // Programmer.
            Assert.All(Enumerable.Range(0, (int)mcu.FlashSize), i => Assert.Equal(0xFF, probe[mcu.FlashAddr + (uint)i]));
            // The option bytes survive the chip erase: the first one is still 2, the first value
            // of Pattern(0x10, 2).
            Assert.Equal(2, probe[mcu.OBAddr]);
        }

        [Fact]
        public async Task VerifyFailsAtTheFirstDifferingAddress()
        {
            var programmer = NewProgrammer();
            var data = Helpers.Pattern(0x80, 3);
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            // Two bytes now differ, at offsets 0x25 and 0x40. The expected log line names the
            // lower one, 0x08000000 + 0x25.
            data[0x25] ^= 0xFF;
            data[0x40] ^= 0xFF;
            // With no erase and no programming, only the verify runs, against the flash written
            // just above.
            Assert.False(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.None, ProgramMode.None, VerifyMode.Auto));
            Assert.Contains("Error   : Verify at 0x08000025", log);
        }

        [Fact]
        public void JumpToAddressReachesTheProbe()
        {
            var programmer = NewProgrammer();
            Assert.True(programmer.Connect());
            Assert.True(programmer.JumpToAddress(0x08000000));
            Assert.Equal(0x08000000u, probe.GoAddress);
        }

        [Fact]
        public async Task AnErrorStatusFailsTheStepAndNamesTheLinkError()
        {
            var programmer = NewProgrammer();
            var data = Helpers.Pattern(0x20, 4);
            // RAM has no flash algorithm, so the probe refuses to program it
            Assert.False(await programmer.ProgramSingleRegionAsync(mcu.RamAddr, data, 0, data.Length, EraseMode.None, ProgramMode.Page, VerifyMode.None));
            // The probe's failing status appears by name with its code in hex, and the Program
            // step is logged as an error.
            Assert.Contains("ERROR_ALGO_DL(0x08)", log);
            Assert.Contains(log, l => l.StartsWith("Error   : Program"));
        }

        [Fact]
        public async Task AFailedAlgorithmDownloadIsTriedAgain()
        {
            var programmer = NewProgrammer();
            var data = Helpers.Pattern(0x80, 9);
            // The first download fails while the probe refuses. The second passes after the
            // refusal is lifted, so the algorithm is downloaded again rather than assumed present.
            probe.RefuseAlgorithm = true;
            Assert.False(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            probe.RefuseAlgorithm = false;
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
        }

        [Fact]
        public async Task PyProgrammerLogsEachStepOfADownload()
        {
            var programmer = NewProgrammer(ToolChain.PYProgrammer);
            var segments = FlashAndOptionBytes();
            Assert.True(await programmer.ProgramMultiRegionAsync(segments, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            // Two segments give two numbered steps, each followed by its done line, in this order.
            Assert.Equal(new[] { "Step 1/2", "Step 1/2 done", "Step 2/2", "Step 2/2 done" }, log.Where(l => l.StartsWith("Step")));
            // The option bytes written by the offline tool are checked byte for byte in the
            // probe's memory.
            Assert.Equal(segments[1].DataList, Enumerable.Range(0, 0x10).Select(i => probe[mcu.OBAddr + (uint)i]));

            // Clearing the log isolates the next call, whose single region is numbered as one
            // step.
            log.Clear();
            var data = Helpers.Pattern(0x40, 5);
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08002000, data, 0, data.Length, EraseMode.Sector, ProgramMode.Page, VerifyMode.Auto));
            Assert.Equal("Step 1/1", log.First(l => l.StartsWith("Step")));
        }
    }
}
