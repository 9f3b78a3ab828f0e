/*
 * Lays a Memory out as a DataTable for display: an Address column, then RowCapacity columns headed
 * by each value's byte offset within the row, each row covering RowCapacity values of DataWidth
 * bits from one segment.
 */
using System.Data;

namespace DataManager
{
    /// <summary>
    /// 内存映像转换为表格：每行 RowCapacity 个值，值宽 DataWidth 位（小端）
    /// </summary>
    public static class MemoryTableConverter
    {
        public static int DataWidth { get; set; } = 8;

        public static int RowCapacity { get; set; } = 16;

        public static DataTable ToTable(Memory memory)
        {
            int valueSize = DataWidth / 8;
            int rowSize = valueSize * RowCapacity;
            var table = new DataTable();
            table.Columns.Add("Address");
            for (int i = 0; i < RowCapacity; i++)
            {
                table.Columns.Add((i * valueSize).ToString("X"));
            }
            foreach (var segment in memory.SegmentList)
            {
                var data = segment.DataList.ToArray();
                for (int rowStart = 0; rowStart < data.Length; rowStart += rowSize)
                {
                    var row = table.NewRow();
                    row[0] = (segment.StartAddress + (uint)rowStart).ToString("X8");
                    // Only whole values are shown, so trailing bytes of a segment shorter than one
                    // value stay out and their cells stay empty.
                    for (int i = 0; i < RowCapacity && rowStart + (i + 1) * valueSize <= data.Length; i++)
                    {
                        uint value = 0;
                        for (int b = valueSize - 1; b >= 0; b--)
                        {
                            // Bytes are read from the highest down, making the value
                            // little-endian: 78 56 34 12 at 32 bits gives 12345678.
                            value = (value << 8) | data[rowStart + i * valueSize + b];
                        }
                        row[i + 1] = value.ToString("X" + valueSize * 2);
                    }
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }
}
