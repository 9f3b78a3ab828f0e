/*
 * Holds one memory tab's name, its optional file path, the loaded Memory and the DataTable view of
 * that memory used for display.
 */
using System;
using System.Data;

using DataManager;

namespace ProgrammerWPF
{
    internal class MemoryTabResource
    {
        public MemoryTabResource(string name) : this(name, new DataManager.Memory())
        {

        }
        public MemoryTabResource(string name, Memory mem)
        {
            Name = name;
            Data = mem;
            // The table is built once here, so assigning Data later does not rebuild MemDataTable.
            // DataWidthSelect reads the converter's static DataWidth as it stands at construction.
            MemDataTable = MemoryTableConverter.ToTable(Data);
            // Converts the bit width to the width ComboBox's index: 8 gives 0, 16 gives 1, 32 gives 2.
            DataWidthSelect = MemoryTableConverter.DataWidth == 32 ? 2 : MemoryTableConverter.DataWidth / 8 - 1;
        }

        public string? Path { get; set; }
        public string Name { get; private set; }
        public Memory Data { get; set; }

        public DataTable MemDataTable { get; set; }

        public int DataWidthSelect { get; set; }
    }
}
