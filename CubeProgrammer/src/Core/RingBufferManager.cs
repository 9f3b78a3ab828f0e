using System;
using System.Threading;

namespace CubeProgrammer.Core
{
    /// <summary>
    /// 环形缓冲区
    /// </summary>
    public class RingBufferManager
    {
        // 数据序列
        private byte[] Data { get; set; }
        // 总容量
        public int Capacity { get { return Data.Length; } }
        // 起始位置
        private int _start = 0;
        /// <summary>
        /// Start and End reduce modulo Capacity on every assignment, so += may run past the end and
        /// still wrap. Example: capacity 8, Start 6, += 3 gives 1.
        /// </summary>
        private int Start
        {
            get { return _start; }
            // 禁止大于等于 Capacity
            set { _start = value % Capacity; }
        }
        // 结束位置
        private int _end = 0;
        private int End
        {
            get { return _end; }
            // 禁止大于等于 Capacity
            set { _end = value % Capacity; }
        }
        // 已使用大小
        public int Used { get { return Remain(); } }
        // 剩余大小：留空一个字节，否则写满时 End 追上 Start，与空无法区分
        public int Empty { get { return Capacity - Used - 1; } }
        // 是否为空
        public bool IsEmpty { get { return Start == End; } }

        /// <summary>
        /// size must be at least 1. With 0, the modulo in the Start setter throws
        /// DivideByZeroException during construction.
        /// </summary>
        public RingBufferManager(int size)
        {
            Data = new byte[size];
            Start = End = 0;
        }

        /// <summary>
        /// 重置为空
        /// </summary>
        public void Reset()
        {
            // Discards unread data by moving Start to End; the bytes in Data are not cleared.
            Start = End;
        }

        /// <summary>
        /// 已使用量
        /// </summary>
        /// <returns></returns>
        private int Remain()
        {
            // 若尾大于头
            if (Start <= End)
            {
                return End - Start;
            }
            // 若头大于尾
            else
            {
                // Wrapped case. Example: capacity 8, Start 6, End 2 gives 8 − 4 = 4 bytes used.
                return Capacity - (Start - End);
            }
        }
        // 丢弃
        public void Drop(int size)
        {
            // Dropping at least everything unread just empties the buffer.
            if (size >= Used)
            {
                Reset();
                return;
            }
            Start += size;
        }

        /// <summary>
        /// 写字节
        /// </summary>
        /// <param name="value"></param>
        public void WriteByte(byte value) => Write(new byte[] { value });

        /// <summary>
        /// 写入数组
        /// </summary>
        /// <param name="buffer">数组</param>
        public void Write(byte[] buffer) => Write(buffer, 0, buffer.Length, false);

        /// <summary>
        /// 写入数组
        /// </summary>
        /// <param name="buffer">数组</param>
        /// <param name="offset">偏移</param>
        /// <param name="count">数量</param>
        /// <param name="drop">是否丢弃</param>
        public void Write(byte[] buffer, int offset, int count, bool drop = false)
        {
            // Throws even when drop is true. At most Capacity - 1 bytes fit.
            if (count >= Capacity)
                throw new ArgumentOutOfRangeException("count");

            // With drop, the oldest unread bytes are discarded to make room. Without it, the write
            // is cut down to the free space and the rest is lost.
            if (Empty < count)
            {
                if (drop) Drop(count - Empty);
                else count = Empty;
            }

            // 当结尾 < 头时
            if (End + count <= Capacity)
            {
                // 原数据下标 从第1位开始复制到序列 End 位置处, 长度为 size
                Array.Copy(buffer, offset, Data, End, count);
                End += count;
            }
            // 当结尾 > 头时
            else
            {
                // Split at the end of the array. Example: capacity 8, End 6, count 4 gives llen 2
                // at indices 6–7. End then wraps to 0, and hlen 2 goes to indices 0–1.
                int hlen = End + count - Capacity, llen = count - hlen;
                // 头起始写
                Array.Copy(buffer, offset, Data, End, llen);
                offset += llen;
                End += llen;
                // 头结尾写
                Array.Copy(buffer, offset, Data, End, hlen);
                End += hlen;
            }
        }

        /// <summary>
        /// 读字节
        /// </summary>
        /// <returns></returns>
        public byte ReadByte()
        {
            // Polls every 100 ms until a byte is available, and blocks for as long as none
            // arrives.
            int ret = 0;
            byte[] value = new byte[1];
            while(ret != 1)
            {
                ret = Read(value);
                Thread.Sleep(100);
            }
            return value[0];
        }

        /// <summary>
        /// 读取数组
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public int Read(byte[] buffer) => Read(buffer, 0, buffer.Length);

        /// <summary>
        /// 读取数组
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            // 数据长度超限
            if (count > Used)
            {
                // Returns fewer bytes than requested when less is stored; 0 when empty.
                count = Used;
            }

            // 当结尾 > 头时
            if (Start + count <= Capacity)
            {
                // 原数据下标 从第1位开始复制到 Data 位置处, 长度为 size
                Array.Copy(Data, Start, buffer, offset, count);
                Start += count;
            }
            // 当结尾 < 头时
            else
            {
                // Same split as in Write: llen bytes up to the end of Data, then the remaining
                // hlen bytes from index 0.
                int hlen = Start + count - Capacity, llen = count - hlen;
                // 尾起始读
                Array.Copy(Data, Start, buffer, offset, llen);
                Start += llen;
                offset += llen;
                // 尾结尾读
                Array.Copy(Data, Start, buffer, offset, hlen);
                Start += hlen;
            }
            return count;
        }
    }
}
