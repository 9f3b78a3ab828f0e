using System;
using System.IO;
using System.Linq;

namespace DataManager
{
    /// <summary>
    /// 二进制文件读写
    /// </summary>
    public static class Raw
    {
        public static bool IsFileSupported(string name)
        {
            return Path.GetExtension(name).Equals(".bin", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The whole file becomes one segment at the given address.
        /// </summary>
        public static Memory ReadFile(string path, uint address)
        {
            var memory = new Memory { HasAssociatedFile = true };
            memory.SegmentList.Add(new Segment(address, File.ReadAllBytes(path)));
            return memory;
        }

        /// <summary>
        /// With fill, the gaps between segments are filled with pattern so that the file is the
        /// image from the lowest address on; without it the segments follow each other.
        /// </summary>
        public static void WriteFile(string path, Memory memory, bool fill = false, byte pattern = 0xFF)
        {
            using var stream = File.Create(path);
            var segments = memory.SegmentList.OrderBy(s => s.StartAddress).ToList();
            for (int i = 0; i < segments.Count; i++)
            {
                if (fill && i > 0)
                {
                    long gap = segments[i].StartAddress - (segments[i - 1].StartAddress + segments[i - 1].DataList.Count);
                    for (long g = 0; g < gap; g++)
                    {
                        stream.WriteByte(pattern);
                    }
                }
                stream.Write(segments[i].DataList.ToArray());
            }
        }
    }
}
