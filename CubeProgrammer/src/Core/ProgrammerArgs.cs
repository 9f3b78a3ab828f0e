namespace CubeProgrammer.Core
{
    /// <summary>
    /// 编程器参数
    /// </summary>
    public class ProgrammerArgs
    {
        /// <summary>
        /// 标记：状态机存储自定义数据
        /// </summary>
        public object Tag { get; set; }
    }
}
