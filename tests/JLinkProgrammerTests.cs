/*
 * Exercises the J-Link path of Programmer. It covers connect and disconnect, a chip-erase download
 * that is verified and read back, and a chip erase checked for 0xFF. It also checks JumpToAddress
 * through two native counters exported by the target library. The native target keeps its memory
 * and counters for the whole run, so the tests compare against values taken before each action or
 * against data they wrote themselves.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using CubeProgrammer.Core;
using CubeProgrammer.JLink;
using Xunit;

namespace CubeProgrammer.Tests
{
    /// <summary>
    /// J-Link over the stand-in JLinkARM library (one in-memory target for the whole test run).
    /// </summary>
    public class JLinkProgrammerTests
    {
        /// <summary>
        /// These exports report the target's run state: how many go requests it has received and
        /// the program counter it was last given.
        /// </summary>
        [DllImport("JLinkARM.dll")]
        private static extern int JLINKSTUB_GoCount();
        [DllImport("JLinkARM.dll")]
        private static extern uint JLINKSTUB_PC();

        private static Programmer NewProgrammer()
        {
            var mcu = Helpers.Mcu();
            // FlashEnd is one past the last flash byte. For the default MCU that is 0x08000000 +
            // 0x10000 = 0x08010000.
            var args = new JLinkProgrammerArgs { Name = mcu.Name, FlashStart = mcu.FlashAddr, FlashEnd = mcu.FlashAddr + mcu.FlashSize };
            return Helpers.NewProgrammer(ToolChain.JLink, args, out _);
        }

        [Fact]
        public async Task ConnectsDownloadsAndReadsBack()
        {
            var programmer = NewProgrammer();
            Assert.True(programmer.Connect());
            Assert.True(programmer.IsConnected);
            Assert.True(programmer.Disconnect());

            var data = Helpers.Pattern(0x300, 6);
            // The programmer is disconnected before this call, so ProgramSingleRegionAsync has to
            // open its own connection for the download.
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08004000, data, 0, data.Length, EraseMode.Chip, ProgramMode.Page, VerifyMode.Auto));
            Assert.Equal(data, await Helpers.Read(programmer, 0x08004000, data.Length));
        }

        [Fact]
        public async Task EraseChipOverTheFlashLeavesItBlank()
        {
            var programmer = NewProgrammer();
            var data = Helpers.Pattern(0x100, 7);
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, data, 0, data.Length, EraseMode.None, ProgramMode.Page, VerifyMode.None));
            // A null buffer with ProgramMode.None makes this an erase-only call over all 0x10000
            // bytes of flash.
            Assert.True(await programmer.ProgramSingleRegionAsync(0x08000000, null, 0, 0x10000, EraseMode.Chip, ProgramMode.None, VerifyMode.None));
            Assert.All(await Helpers.Read(programmer, 0x08000000, 0x10000), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void JumpToAddressStartsTheTarget()
        {
            var programmer = NewProgrammer();
            Assert.True(programmer.Connect());
            // The go count is shared by the whole run, so the test expects one more than the value
            // read just before the jump, not a fixed number.
            int before = JLINKSTUB_GoCount();
            Assert.True(programmer.JumpToAddress(0x08000000));
            Assert.Equal(before + 1, JLINKSTUB_GoCount());
            Assert.Equal(0x08000000u, JLINKSTUB_PC());
        }
    }
}
