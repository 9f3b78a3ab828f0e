using System.Collections.Generic;
using System.Linq;

namespace DataManager
{
    /// <summary>
    /// 数据段：起始地址与连续的数据
    /// </summary>
    public class Segment
    {
        public Segment(uint startAddress, byte[] data)
        {
            StartAddress = startAddress;
            DataList = new List<byte>(data);
        }

        public uint StartAddress { get; set; }

        public List<byte> DataList { get; set; }
    }

    /// <summary>
    /// 内存映像：按地址排列、互不重叠的数据段
    /// </summary>
    public class Memory
    {
        public List<Segment> SegmentList { get; } = new List<Segment>();

        /// <summary>
        /// True for a Memory read from a file, false for one built in memory.
        /// </summary>
        public bool HasAssociatedFile { get; set; }

        public int TotalSize => SegmentList.Sum(s => s.DataList.Count);

        /// <summary>
        /// Standard CRC-32 (reflected polynomial 0xEDB88320) over the segments in address order.
        /// </summary>
        public uint CRC32
        {
            get
            {
                uint crc = 0xFFFFFFFF;
                foreach (var segment in SegmentList.OrderBy(s => s.StartAddress))
                {
                    foreach (var b in segment.DataList)
                    {
                        crc ^= b;
                        for (int i = 0; i < 8; i++)
                        {
                            crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                        }
                    }
                }
                return ~crc;
            }
        }

        /// <summary>
        /// Adds the segment in address order; false, adding nothing, when it overlaps one already there.
        /// </summary>
        public bool TryAddSegment(Segment segment)
        {
            ulong start = segment.StartAddress;
            ulong end = start + (ulong)segment.DataList.Count;
            if (SegmentList.Any(s => start < s.StartAddress + (ulong)s.DataList.Count && s.StartAddress < end))
            {
                return false;
            }
            int index = SegmentList.FindIndex(s => s.StartAddress > segment.StartAddress);
            SegmentList.Insert(index < 0 ? SegmentList.Count : index, segment);
            return true;
        }

        /// <summary>
        /// Builds a memory from single bytes: consecutive addresses join one segment, a gap starts a new one.
        /// </summary>
        internal static Memory FromBytes(SortedDictionary<uint, byte> bytes)
        {
            var memory = new Memory { HasAssociatedFile = true };
            Segment current = null;
            foreach (var pair in bytes)
            {
                if (current == null || current.StartAddress + (ulong)current.DataList.Count != pair.Key)
                {
                    current = new Segment(pair.Key, new byte[0]);
                    memory.SegmentList.Add(current);
                }
                current.DataList.Add(pair.Value);
            }
            return memory;
        }

        /// <summary>
        /// 逐字节写入字典，后写入者覆盖
        /// </summary>
        internal void CopyTo(SortedDictionary<uint, byte> bytes)
        {
            foreach (var segment in SegmentList)
            {
                for (int i = 0; i < segment.DataList.Count; i++)
                {
                    bytes[segment.StartAddress + (uint)i] = segment.DataList[i];
                }
            }
        }
    }
}
