/*
 * Shared setup for the test classes. It loads one MCU description and builds a Programmer whose
 * Info, Warning and Error text all land in one list. It also makes repeatable byte patterns and
 * reads target memory back, asserting that the read succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CubeProgrammer.Core;
using MCUDataBase;

namespace CubeProgrammer.Tests
{
    internal static class Helpers
    {
        /// <summary>
        /// Loads the database as the program does at start and returns one MCU.
        /// </summary>
        public static McuInfo Mcu(string name = "PY32F030x8")
        {
            // Init is called before the lookup, so any test can call this helper first without
            // further setup.
            MCU.Init();
            MCU.TryGetMcuInfo(name, out var info);
            return info;
        }

        /// <summary>
        /// A Programmer set to the tool, with every log line collected.
        /// </summary>
        public static Programmer NewProgrammer(ToolChain tool, ProgrammerArgs args, out List<string> log)
        {
            var programmer = new Programmer();
            var lines = new List<string>();
            // All three events feed the same list, so a test can search errors and info lines
            // together, for example with Assert.Contains on an "Error   :" line.
            programmer.Info += (s, e) => lines.Add(e);
            programmer.Warning += (s, e) => lines.Add(e);
            programmer.Error += (s, e) => lines.Add(e);
            // The handlers are attached before SetProgrammer, so any message raised while the tool
            // is chosen is collected too.
            programmer.SetProgrammer(tool, args);
            log = lines;
            return programmer;
        }

        public static byte[] Pattern(int count, int seed)
        {
            // Byte i is i*7+seed cut to 8 bits. For seed 6 the bytes start 6, 13, 20, and index 37
            // gives 265, which wraps to 9.
            return Enumerable.Range(0, count).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        public static async Task<byte[]> Read(Programmer programmer, uint address, int count)
        {
            var buffer = new byte[count];
            // The test fails at once if ReadAsync reports false, so callers only compare the
            // contents of a read that succeeded.
            Xunit.Assert.True(await programmer.ReadAsync(address, buffer, 0, count));
            return buffer;
        }
    }
}
