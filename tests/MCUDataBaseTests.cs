/*
 * Checks the MCU database loaded by MCU.Init. It covers the list of two known parts, the version
 * strings and the refusal of unknown names. It also checks the memory layout, flash algorithms and
 * option-byte register map of PY32F030x8. The final loop ties the map together by rebuilding each
 * register's low half from the default options of its fields.
 */
using System.Linq;
using MCUDataBase;
using Xunit;

namespace CubeProgrammer.Tests
{
    public class MCUDataBaseTests
    {
        [Fact]
        public void InitListsBothMcusAndRefusesUnknownNames()
        {
            MCU.Init();
            // Assert.Equal compares sequences in order, so the list must come back in exactly this
            // order.
            Assert.Equal(new[] { "PY32F030x8", "PY32F002Ax5" }, MCU.MCUList);
            Assert.False(string.IsNullOrEmpty(MCU.Version));
            Assert.False(string.IsNullOrEmpty(MCU.Update));
            Assert.False(MCU.TryGetMcuInfo("PY32F999", out _));
            Assert.False(MCU.TryGetMap("PY32F999", Package.FlashArea.Ob, out _));
            Assert.True(MCU.TryGetMcuInfo("PY32F002Ax5", out var small));
            Assert.Equal(0x5000u, small.FlashSize);
            Assert.Equal(0xC00u, small.RamSize);
        }

        [Fact]
        public void Py32F030x8LoadsWithItsMapAndAlgorithms()
        {
            var info = Helpers.Mcu();
            Assert.Equal((0x08000000u, 0x10000u, 0x1000u, 0x80u), (info.FlashAddr, info.FlashSize, info.SectorSize, info.PageSize));
            Assert.Equal((0x20000000u, 0x2000u), (info.RamAddr, info.RamSize));
            Assert.Equal((true, 0x1FFF0E80u, 0x10u, false), (info.HasOB, info.OBAddr, info.OBSize, info.HasOTP));

            Assert.True(MCU.TryGetAlgorithmList("PY32F030x8", out var algorithms));
            // The first algorithm covers all 0x10000 bytes of flash with a 0x80-byte program
            // buffer, equal to the page size. The second covers the 0x10 option bytes at
            // 0x1FFF0E80.
            Assert.Equal(new[] { (0x08000000u, 0x10000u, 0x80u), (0x1FFF0E80u, 0x10u, 0x10u) },
                algorithms.Select(a => (a.Addr, a.Size, a.program_target.program_buffer_size)));
            // The flash algorithm loaded for this part carries an empty blob.
            Assert.Empty(algorithms[0].program_target.algo_blob);

            Assert.True(MCU.TryGetMap("PY32F030x8", Package.FlashArea.Ob, out var map));
            var registers = map.Registers.Register;
            Assert.Equal(new[] { ("OPTR", 0u, 0x4F55B0AAu), ("SDKR", 4u, 0xFFE0001Fu), ("Reserved", 8u, 0xFFFF0000u), ("WRPR", 0xCu, 0x0000FFFFu) },
                registers.Select(r => (r.Name, r.AddressOffset, r.ResetValue)));
            var rdp = registers[0].Fields.Field[0];
            Assert.Equal(("RDP", 7, 0), (rdp.Name, rdp.Msb, rdp.Lsb));
            var level0 = rdp.Options.OptionList.Single(o => o.IsDefault);
            Assert.Equal((0xAAu, "Level 0"), (level0.Value, level0.ToString()));
            Assert.Equal(new[] { "RDP", "BOR_EN", "BOR_LEV", "IWDG_SW", "WWDG_SW", "NRST_MODE", "nBOOT1" }, registers[0].Fields.Field.Select(f => f.Name));
            // every field has one default, and the defaults give the reset value
            foreach (var register in registers.Where(r => r.Fields.Field.Count > 0))
            {
                // Each field's default option value is shifted left by its Lsb and ORed in. For
                // OPTR, RDP's default 0xAA at bit 0 fills the low byte.
                uint value = register.Fields.Field.Aggregate(0u, (v, f) => v | f.Options.OptionList.Single(o => o.IsDefault).Value << f.Lsb);
                // Only the low 16 bits are compared; OPTR's reset value 0x4F55B0AA gives 0xB0AA
                // here.
                Assert.Equal(register.ResetValue & 0xFFFF, value);
            }
        }
    }
}
