/*
 * Nested data classes for a register map such as the option bytes. Each list sits in a wrapper
 * class of its own, so the nesting runs map, registers, register, fields, field, options, option.
 * A Register carries its offset and reset value. A Field spans bits Lsb through Msb and may list
 * the values it can take, one of them marked as the default.
 */
using System.Collections.Generic;

namespace MCUDataBase.Map
{
    /// <summary>
    /// 寄存器映射（例如选项字节）
    /// </summary>
    public class MemoryMap
    {
        public Registers Registers { get; set; }
    }

    public class Registers
    {
        public List<Register> Register { get; set; }
    }

    public class Register
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public uint AddressOffset { get; set; }
        public uint ResetValue { get; set; }
        public Fields Fields { get; set; }
    }

    public class Fields
    {
        public List<Field> Field { get; set; }
    }

    public class Field
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Msb { get; set; }
        public int Lsb { get; set; }
        public Options Options { get; set; }
    }

    public class Options
    {
        public List<Option> OptionList { get; set; }
    }

    public class Option
    {
        public uint Value { get; set; }
        public bool IsDefault { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// An Option shows as its Text wherever it is converted to a string.
        /// </summary>
        public override string ToString() => Text;
    }
}
