/*
 * Declares the capability interfaces a backend can opt into: connection, chip, bank, sector and
 * page erase, read, write, verify, jump, and step notification. It also declares the log, port and
 * progress contracts. Programmer tests for each capability with is before calling it, so a backend
 * supports exactly the operations whose interfaces it implements. The same set is declared in two
 * namespaces; these are distinct types, so implementing one does not satisfy the other. Programmer
 * and ProgrammerBase import CubeProgrammer.Interfaces.
 */
namespace CubeProgrammer.Interface
{
    public interface IConnectable
    {
        /// <summary>
        /// 连接
        /// </summary>
        /// <returns></returns>
        bool Connect();

        /// <summary>
        /// 断开
        /// </summary>
        /// <returns></returns>
        bool Disconnect();
    }

    interface IConnection
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="Arguments"></param>
        void SetProgrammerArgs(Core.ProgrammerArgs Arguments);

        /// <summary>
        /// 连接
        /// </summary>
        /// <returns></returns>
        bool Connect();

        /// <summary>
        /// 断开
        /// </summary>
        /// <returns></returns>
        bool Disconnect();
    }

    interface IEraseBank
    {
        bool EraseBank(int index);
    }

    interface IEraseChip
    {
        bool EraseChip(uint startaddr, uint size);
    }

    interface IErasePage
    {
        bool ErasePage(uint startaddr, uint size);
    }

    interface IEraseSector
    {
        bool EraseSector(uint startaddr, uint size);
    }

    interface IGoto
    {
        /// <summary>
        /// 跳转到指定地址
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        bool JumpToAddress(uint address);
    }

    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// 拼接文本
        /// </summary>
        event System.EventHandler<string> Append;

        /// <summary>
        /// 跟踪日志
        /// </summary>
        event System.EventHandler<string> Trace;

        /// <summary>
        /// 信息日志
        /// </summary>
        event System.EventHandler<string> Info;

        /// <summary>
        /// 警告日志
        /// </summary>
        event System.EventHandler<string> Warning;

        /// <summary>
        /// 错误日志
        /// </summary>
        event System.EventHandler<string> Error;
    }

    interface IOperationNotification
    {
        void TotalSteps(int OperationNum);

        void OnStepBegin(int StepIndex);

        void OnStepEnd(int StepIndex);
    }

    // 端口
    public interface IPort
    {
        // 默认读
        int DefaultReadTimeout { get; }
        // 读
        int ReadTimeout { get; set; }
        // 初始化
        bool Init();
        // 反初始化
        bool DeInit();

        // 读
        bool Read(byte[] buffer, int offset, int count);
        // 写
        bool Write(byte[] buffer, int offset, int count);

        // 清除读缓冲
        void ClearReadBuffer();
        // 清除写缓冲
        void ClearWriteBuffer();
    }

    public interface IProgress
    {
        double ProgressValue { get; }
        string ProgressStatus { get; }
    }

    public interface IProgressChanged
    {
        event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;
    }

    public interface IProgressValueChanged
    {
        event System.EventHandler<double> ProgressValueChanged;
    }

    interface IRead
    {
        bool Read(uint addr, byte[] data, int offset, int size);
    }

    interface IVerify
    {
        uint Verify(uint addr, byte[] data, int offset, int size);
    }


    interface IWrite
    {
        bool Write(uint addr, byte[] data, int offset, int size);
    }
}
namespace CubeProgrammer.Interfaces
{
    public interface IConnectable
    {
        /// <summary>
        /// 连接
        /// </summary>
        /// <returns></returns>
        bool Connect();

        /// <summary>
        /// 断开
        /// </summary>
        /// <returns></returns>
        bool Disconnect();
    }

    /// <summary>
    /// Programmer calls SetProgrammerArgs right before every Connect. It treats a false Connect as
    /// failure but ignores the bool returned by Disconnect.
    /// </summary>
    interface IConnection
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="Arguments"></param>
        void SetProgrammerArgs(Core.ProgrammerArgs Arguments);

        /// <summary>
        /// 连接
        /// </summary>
        /// <returns></returns>
        bool Connect();

        /// <summary>
        /// 断开
        /// </summary>
        /// <returns></returns>
        bool Disconnect();
    }

    /// <summary>
    /// Programmer's DoErase always passes index 0.
    /// </summary>
    interface IEraseBank
    {
        bool EraseBank(int index);
    }

    /// <summary>
    /// Receives the start address and byte length of the region being programmed, even though the
    /// whole chip is the target.
    /// </summary>
    interface IEraseChip
    {
        bool EraseChip(uint startaddr, uint size);
    }

    /// <summary>
    /// Like the sector erase, it gets the region's start address and length; AutoErase tries sector
    /// erase first, then page erase, then chip erase.
    /// </summary>
    interface IErasePage
    {
        bool ErasePage(uint startaddr, uint size);
    }

    interface IEraseSector
    {
        bool EraseSector(uint startaddr, uint size);
    }

    /// <summary>
    /// Programmer forwards the result and turns exceptions into false plus an Error message.
    /// </summary>
    interface IGoto
    {
        /// <summary>
        /// 跳转到指定地址
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        bool JumpToAddress(uint address);
    }

    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// 拼接文本
        /// </summary>
        event System.EventHandler<string> Append;

        /// <summary>
        /// 跟踪日志
        /// </summary>
        event System.EventHandler<string> Trace;

        /// <summary>
        /// 信息日志
        /// </summary>
        event System.EventHandler<string> Info;

        /// <summary>
        /// 警告日志
        /// </summary>
        event System.EventHandler<string> Warning;

        /// <summary>
        /// 错误日志
        /// </summary>
        event System.EventHandler<string> Error;
    }

    /// <summary>
    /// TotalSteps comes first; step indices start at 0.
    /// </summary>
    interface IOperationNotification
    {
        /// <summary>
        /// Programmer calls this once per operation: with 1 for a single region, or with the
        /// segment count for multiple regions.
        /// </summary>
        void TotalSteps(int OperationNum);

        void OnStepBegin(int StepIndex);

        void OnStepEnd(int StepIndex);
    }

    // 端口
    public interface IPort
    {
        // 默认读
        int DefaultReadTimeout { get; }
        // 读
        int ReadTimeout { get; set; }
        // 初始化
        bool Init();
        // 反初始化
        bool DeInit();

        // 读
        bool Read(byte[] buffer, int offset, int count);
        // 写
        bool Write(byte[] buffer, int offset, int count);

        // 清除读缓冲
        void ClearReadBuffer();
        // 清除写缓冲
        void ClearWriteBuffer();
    }

    /// <summary>
    /// Programmer exposes progress as a 0–100 percentage and the current stage name, which is empty
    /// after success.
    /// </summary>
    public interface IProgress
    {
        double ProgressValue { get; }
        string ProgressStatus { get; }
    }

    public interface IProgressChanged
    {
        event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;
    }

    /// <summary>
    /// ProgrammerBase raises this with its fraction multiplied by 100.
    /// </summary>
    public interface IProgressValueChanged
    {
        event System.EventHandler<double> ProgressValueChanged;
    }

    /// <summary>
    /// Besides plain reads, Programmer uses this interface for read-back verification when the
    /// backend has no IVerify.
    /// </summary>
    interface IRead
    {
        bool Read(uint addr, byte[] data, int offset, int size);
    }

    /// <summary>
    /// Returns an address rather than a bool: addr + size means every byte matched, and any other
    /// value is taken as the first failing address. Example: addr 0x08000000 with size 0x100
    /// succeeds only on 0x08000100.
    /// </summary>
    interface IVerify
    {
        uint Verify(uint addr, byte[] data, int offset, int size);
    }


    /// <summary>
    /// Called only from DoProgram when ProgramMode.Page is selected; the backend receives the
    /// caller's buffer, offset and size unchanged.
    /// </summary>
    interface IWrite
    {
        bool Write(uint addr, byte[] data, int offset, int size);
    }
}
