using System.ComponentModel;

namespace CubeProgrammer.Core
{
    /// <summary>
    /// 编程器枚举类型
    /// </summary>
    public enum ToolChain
    {
        /// <summary>
        /// PY-Link
        /// </summary>
        [Description("PY-Link")] BriviTo,

        /// <summary>
        /// 串口
        /// </summary>
        Uart,

        /// <summary>
        /// 通过串口模拟USB设备（类似于PY33M10、FryUsb）
        /// </summary>
        USB,

        /// <summary>
        /// PY-Programmer
        /// </summary>
        [Description("PY-Programmer")] PYProgrammer,

        /// <summary>
        /// J-Link
        /// </summary>
        [Description("J-Link")] JLink,
    }

    /// <summary>
    /// 擦除模式
    /// </summary>
    public enum EraseMode
    {
        /// <summary>
        /// 不擦除
        /// </summary>
        None,
        /// <summary>
        /// 擦除(全部例如全片、扇区、页面自动选择）
        /// </summary>
        Auto,
        /// <summary>
        /// 擦除(全部)
        /// </summary>
        Chip,

        /// <summary>
        /// 擦除(分区)
        /// </summary>
        Bank,

        /// <summary>
        /// 擦除(扇区)
        /// </summary>
        Sector,

        /// <summary>
        /// 擦除(页)
        /// </summary>
        Page
    }

    /// <summary>
    /// 烧写模式
    /// </summary>
    public enum ProgramMode
    {
        /// <summary>
        /// 不烧写
        /// </summary>
        None,

        /// <summary>
        /// 按页烧写(当前提供该方式)
        /// </summary>
        Page
    }

    /// <summary>
    /// 校验模式
    /// </summary>
    public enum VerifyMode
    {
        /// <summary>
        /// 不校验
        /// </summary>
        None,

        /// <summary>
        /// 校验内容
        /// </summary>
        Auto
    }
}
