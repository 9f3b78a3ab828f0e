/*
 * Plain data holders that describe a chip and how to program it. McuInfo gives the base address
 * and size of the flash and RAM, and of the option-byte and OTP areas that the HasOB and HasOTP
 * flags mark, with the sector and page sizes. Algorithm ties the flash region it programs to the
 * ProgramTarget that goes to the probe. No type here checks or computes anything.
 */
namespace MCUDataBase
{
    /// <summary>
    /// 芯片信息
    /// </summary>
    public class McuInfo
    {
        public string Name { get; set; }
        public uint FlashAddr { get; set; }
        public uint FlashSize { get; set; }
        public uint SectorSize { get; set; }
        public uint PageSize { get; set; }
        public uint RamAddr { get; set; }
        public uint RamSize { get; set; }
        public bool HasOB { get; set; }
        public uint OBAddr { get; set; }
        public uint OBSize { get; set; }
        public bool HasOTP { get; set; }
        public uint OTPAddr { get; set; }
        public uint OTPSize { get; set; }
    }

    /// <summary>
    /// 烧录算法：Addr 与 Size 为其编程的区域
    /// </summary>
    public class Algorithm
    {
        public uint Addr { get; set; }
        public uint Size { get; set; }
        public ProgramTarget program_target { get; set; }
    }

    /// <summary>
    /// 下载到 PY-Link 的算法参数
    /// </summary>
    public class ProgramTarget
    {
        public uint program_buffer_size { get; set; }
        public byte[] algo_blob { get; set; }
    }

    /// <summary>
    /// Package holds nothing but the FlashArea enum, which has a single member.
    /// </summary>
    public static class Package
    {
        /// <summary>
        /// 存储区域
        /// </summary>
        public enum FlashArea
        {
            Ob
        }
    }
}
