using System;
using System.Collections.Generic;

namespace CubeProgrammer.Core
{
    /// <summary>
    /// 工具集
    /// 注意：非必要性将方法申明为public类型
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 字节向下按align对齐
        /// </summary>
        /// <param name="size"></param>
        /// <param name="align"></param>
        /// <returns></returns>
        public static uint AlignDown(uint size, uint align)
        {
            // align must be non-zero. Example: AlignDown(0x1234, 0x100) = 0x1200.
            return size - (size % align);
        }

        /// <summary>
        /// 字节向下按align对齐(int)
        /// </summary>
        /// <param name="size"></param>
        /// <param name="align"></param>
        /// <returns></returns>
        public static int AlignDown(int size, int align)
        {
            return size - (size % align);
        }

        /// <summary>
        /// 字节向上按align对齐
        /// </summary>
        /// <param name="size"></param>
        /// <param name="align"></param>
        /// <returns></returns>
        public static uint AlignUp(uint size, uint align)
        {
            // Example: AlignUp(0x1201, 0x100) = 0x1300, and an already aligned size stays
            // unchanged. In the default unchecked context, size + align − 1 wraps for sizes near
            // uint.MaxValue.
            return AlignDown(size + align - 1, align);
        }

        /// <summary>
        /// 字节向上按align对齐(int)
        /// </summary>
        /// <param name="size"></param>
        /// <param name="align"></param>
        /// <returns></returns>
        public static int AlignUp(int size, int align)
        {
            // Same rule for int. A negative size rounds toward zero, because % keeps the sign of
            // size.
            return AlignDown(size + align - 1, align);
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="destinationArray"></param>
        /// <param name="destinationIndex"></param>
        /// <param name="sourceArray"></param>
        /// <param name="sourceIndex"></param>
        /// <param name="length"></param>
        public static void Memcpy(Array destinationArray, int destinationIndex, Array sourceArray, int sourceIndex, int length)
        {
            // Destination comes first, as in C memcpy, which is the reverse of Array.Copy's
            // argument order.
            Array.Copy(sourceArray, sourceIndex, destinationArray, destinationIndex, length);
        }

        /// <summary>
        /// 格式化成 Ushort
        /// </summary>
        /// <param name="lsb"></param>
        /// <param name="msb"></param>
        /// <returns></returns>
        public static UInt16 MAKEWORD(byte lsb, byte msb)
        {
            // Example: MAKEWORD(0x34, 0x12) = 0x1234.
            return (UInt16)((msb << 8) | lsb);
        }

        /// <summary>
        /// 返回高字节位置的值
        /// </summary>
        /// <param name="value">32位整数</param>
        /// <returns></returns>
        public static ushort HIWORD(int value)
        {
            // The mask removes the sign bits that the arithmetic shift fills in. Example: −1 gives
            // 0xFFFF.
            return (ushort)((value >> 16) & 0xFFFF);
        }

        /// <summary>
        /// 返回高字节位置的值（无符号）
        /// </summary>
        /// <param name="value">32位无符号</param>
        /// <returns></returns>
        public static ushort HIWORD(uint value)
        {
            return (ushort)((value >> 16) & 0xFFFF);
        }

        /// <summary>
        /// 返回低字节位置的值
        /// </summary>
        /// <param name="value">32位整数</param>
        /// <returns></returns>
        public static ushort LOWORD(int value)
        {
            return (ushort)(value & 0xFFFF);
        }

        /// <summary>
        /// 返回低字节位置的值（无符号）
        /// </summary>
        /// <param name="value">32位无符号</param>
        /// <returns></returns>
        public static ushort LOWORD(uint value)
        {
            return (ushort)(value & 0xFFFF);
        }

        /// <summary>
        /// 返回高位字节
        /// </summary>
        /// <param name="value">16位无符号</param>
        /// <returns></returns>
        public static byte HIBYTE(ushort value)
        {
            // Example: HIBYTE(0x1234) = 0x12, LOBYTE(0x1234) = 0x34.
            return ((byte)((value >> 8) & 0xFF));
        }

        /// <summary>
        /// 返回低位字节
        /// </summary>
        /// <param name="value">16位无符号</param>
        /// <returns></returns>
        public static byte LOBYTE(ushort value)
        {
            return ((byte)(value & 0xFF));
        }

        /// <summary>
        /// 对一个字节数组的指定位置的count个数进行异或操作
        /// </summary>
        /// <param name="databuffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="basenum"></param>
        /// <returns></returns>
        public static byte GetXOR(byte[] databuffer, int offset, int count, byte basenum = 0)
        {
            for (var i = offset; i < offset + count; i++)
            {
                // basenum seeds the XOR, so a checksum can continue across several calls. A count
                // of 0 returns basenum unchanged.
                basenum = (byte)(basenum ^ databuffer[i]);
            }
            return basenum;
        }

        /// <summary>
        /// 小端模式依次 获取4个字节，转换为一个int类型
        /// </summary>
        /// <param name="arrByte"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static int[] ByteToInt32LSB(byte[] arrByte, int offset, int size)
        {
            List<int> intArr = new List<int>();
            for (int i = offset; i < offset + size; i += 4)
            {
                // Each step reads 4 bytes starting at i. BitConverter uses the machine's byte
                // order.
                intArr.Add(BitConverter.ToInt32(arrByte, i));
            }
            return intArr.ToArray();
        }
    }
}
