/*
 * Wraps one backend programmer chosen by SetProgrammer and offers connect, read, write, erase,
 * verify and jump on top of it. Each operation first tests whether the backend implements the
 * matching capability interface; if it does not, the operation raises Error with "Dose not support
 * ..." and fails. Until SetProgrammer runs, every one of these tests fails. The async methods run
 * on a thread-pool task, connect on demand, pass through DoErase, DoProgram and DoVerify in that
 * order, and disconnect only if they opened the connection. Backend log and progress events are
 * relayed through Subscribe. The shared CanUpdateProgress flag lets read-back verify mute the
 * backend's progress while it reports its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CubeProgrammer.Interfaces;
using CubeProgrammer.BriviTo.Offline;
using CubeProgrammer.BriviTo.Online;
using CubeProgrammer.JLink;
using CubeProgrammer.Uart;
using DataManager;

namespace CubeProgrammer.Core
{
    /// <summary>
    /// Implements ILog and IProgress from CubeProgrammer.Interfaces. ProgressValue, ProgressStatus
    /// and IsConnected raise PropertyChanged through SetProperty, so a bound view can follow an
    /// operation.
    /// </summary>
    public class Programmer : INotifyPropertyChanged, ILog, IProgress
    {
        // 进度
        private string _progressStatus;
        /// <summary>
        /// Percentage from 0 to 100, written either by the backend progress relay or by
        /// ReadBackVerify.
        /// </summary>
        private double _progressValue;

        // 操作成功字符串
        private const string MethodSuccessString = "Success : ";

        // 操作失败字符串
        private const string MethodFailedString = "Error   : ";

        // 实际编程器对象
        private ProgrammerBase InternalProgrammer;

        // 编程器参数
        private ProgrammerArgs ProgrammerArgs;

        // 连接状态
        private bool _isConnected = false;
        /// <summary>
        /// Raised on whichever thread changes the property; inside the Task.Run methods that is a
        /// thread-pool thread, so a UI listener has to marshal back to its own thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Helper

        /// <summary>
        /// Compares with object.Equals, so assigning an equal value raises nothing and returns
        /// false. CallerMemberName fills propertyName with the calling property's name, for example
        /// "ProgressStatus".
        /// </summary>
        protected virtual bool SetProperty<T>(ref T member, T value,
            [CallerMemberName] string propertyName = null)
        {
            // Return if no update required
            if (Equals(member, value)) return false;

            // The field is stored before the event fires, so handlers that read the property see
            // the new value.
            member = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// 属性：进度值
        /// </summary>
        public string ProgressStatus
        {
            get => _progressStatus;
            private set => SetProperty(ref _progressStatus, value);
        }

        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            private set
            {
                // While CanUpdateProgress is false the value is discarded, not deferred; the first
                // write after the gate reopens is the next one that takes effect.
                if (CanUpdateProgress)
                    SetProperty(ref _progressValue, value);
            }
        }

        #region Log

        /// <summary>
        /// 日志：拼接
        /// </summary>
        public event System.EventHandler<string> Append;

        /// <summary>
        /// 日志：跟踪
        /// </summary>
        public event System.EventHandler<string> Trace;

        /// <summary>
        /// 日志：信息
        /// </summary>
        public event System.EventHandler<string> Info;

        /// <summary>
        /// 日志：警告
        /// </summary>
        public event System.EventHandler<string> Warning;

        /// <summary>
        /// 日志：错误
        /// </summary>
        public event System.EventHandler<string> Error;

        #endregion

        /// <summary>
        /// 绑定事件
        /// </summary>
        private void Subscribe()
        {
            // Each relay re-raises with this object as sender, so listeners never see the backend
            // instance. Only the backend created by the latest SetProgrammer is called from here
            // afterwards.
            InternalProgrammer.Append += (sender, e) => { Append?.Invoke(this, e); };
            InternalProgrammer.Trace += (sender, e) => { Trace?.Invoke(this, e); };
            InternalProgrammer.Info += (sender, e) => { Info?.Invoke(this, e); };
            InternalProgrammer.Warning += (sender, e) => { Warning?.Invoke(this, e); };
            InternalProgrammer.Error += (sender, e) => { Error?.Invoke(this, e); };
            // ProgrammerBase has already multiplied the backend's fraction by 100, so a backend
            // value of 0.5 arrives here as 50 and passes through the gated setter.
            InternalProgrammer.ProgressValueChanged += (sender, e) => { ProgressValue = e; };
        }

        /// <summary>
        /// 属性：连接状态
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            private set => SetProperty(ref _isConnected, value);
        }

        /// <summary>
        /// 设置编程器类型
        /// </summary>
        /// <param name="tool">编程器工具枚举</param>
        /// <param name="args">编程器参数</param>
        public void SetProgrammer(ToolChain tool, ProgrammerArgs args)
        {
            // Uart and USB share the same UartProgrammer. For an unknown tool the previous
            // InternalProgrammer and ProgrammerArgs stay in place and the exception reaches the
            // caller. An open connection is closed first, so the next operation connects the new
            // programmer with its args.
            if (IsConnected)
                Disconnect();
            switch (tool)
            {
                case ToolChain.BriviTo:
                    InternalProgrammer = new OnlineProgrammer();
                    break;
                case ToolChain.PYProgrammer:
                    InternalProgrammer = new OfflineProgrammer();
                    break;
                case ToolChain.Uart:
                case ToolChain.USB:
                    InternalProgrammer = new UartProgrammer();
                    break;
                case ToolChain.JLink:
                    InternalProgrammer = new JLinkProgrammer();
                    break;
                default:
                    Error?.Invoke(this, MethodFailedString + "Unsupported tool");
                    // 异常：不支持的编程器工具
                    throw new NotSupportedTool();
            }
            // Subscribe follows creation so the relays attach to the new instance; the args are
            // only stored here and reach the backend through SetProgrammerArgs inside Connect.
            Subscribe();
            ProgrammerArgs = args;
        }

        #region Functional interfaces

        /// <summary>
        /// 断开与目标的连接
        /// </summary>
        /// <returns></returns>
        public bool Disconnect()
        {
            // 不支持 Disconnect
            if ((this.InternalProgrammer is IConnection connection) == false)
            {
                Error?.Invoke(this, "Dose not support Disconnect");
                return false;
            }
            try
            {
                // Exceptions are discarded and the backend's bool result is not consulted, so true
                // from this method only means the backend implements IConnection.
                connection.Disconnect();
            }
            catch { }
            finally
            {
                // 不管成功与否，都会设置为断开
                IsConnected = false;
            }
            return true;
        }

        /// <summary>
        /// 连接目标
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // Reopens the progress gate for the operation that follows.
            CanUpdateProgress = true;

            // 不支持 Connect
            if ((this.InternalProgrammer is IConnection connection) == false)
            {
                Error?.Invoke(this, "Dose not support Connect");
                return false;
            }
            try
            {
                // The args are handed over on every connect, so the backend always connects with
                // the args from the latest SetProgrammer.
                connection.SetProgrammerArgs(this.ProgrammerArgs);
                // A false result raises no Error here; any message about it comes from the
                // backend's own log events.
                if (connection.Connect() == false)
                {
                    return false;
                }
                // Set only after a successful connect; the async methods read IsConnected to
                // decide whether to connect and, at the end, whether to disconnect.
                IsConnected = true;
                return true;
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 跳转到目标地址
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public bool JumpToAddress(uint address)
        {
            // 不支持 JumpToAddress
            if ((this.InternalProgrammer is IGoto Goto) == false)
            {
                Error?.Invoke(this, "Dose not support JumpToAddress");
                return false;
            }
            bool ret;
            try
            {
                ret = Goto.JumpToAddress(address);
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 读数据
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool Read(uint addr, byte[] data, int offset, int size)
        {
            // 不支持 Read
            if ((this.InternalProgrammer is IRead Read) == false)
            {
                Error?.Invoke(this, "Dose not support Read");
                return false;
            }

            // Built before the call so the failure message can describe the requested address and
            // size.
            var programDataHelper = new ProgramDataHelper(addr, size);
            bool ret;
            try
            {
                ret = Read.Read(addr, data, offset, size);
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, ex.Message);
                ret = false;
            }
            // A thrown exception is reported twice: first its message, then this summary line.
            if (ret == false)
                Error?.Invoke(this, $"{Programmer.MethodFailedString}Read {programDataHelper}");
            return ret;
        }

        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool Write(uint addr, byte[] data, int offset, int size)
        {
            // 不支持 Write
            if ((this.InternalProgrammer is IWrite Write) == false)
            {
                Error?.Invoke(this, "Dose not support Write");
                return false;
            }

            bool ret;
            try
            {
                // Unlike Read, a plain false result raises no Error here; DoProgram adds the
                // summary line.
                ret = Write.Write(addr, data, offset, size);
            }
            catch(Exception ex)
            {
                Error?.Invoke(this, ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 擦除所有（全部内存）
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool EraseChip(uint startaddr, uint size)
        {
            // 不支持 EraseChip
            if ((this.InternalProgrammer is IEraseChip Erase) == false)
            {
                Error?.Invoke(this, "Dose not support EraseChip");
                return false;
            }

            bool ret;
            try
            {
                // The range is forwarded unchanged to the backend even though the whole chip is
                // the target.
                ret = Erase.EraseChip(startaddr, size);
            }
            catch(Exception ex)
            {
                Error?.Invoke(this, ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 擦除分区
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool EraseBank(int index)
        {
            // 不支持 EraseBank
            if ((this.InternalProgrammer is IEraseBank Erase) == false)
            {
                Error?.Invoke(this, "Dose not support EraseBank");
                return false;
            }

            bool ret;
            try
            {
                ret = Erase.EraseBank(index);
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 擦除扇区
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool EraseSector(uint startaddr, uint size)
        {
            // 不支持 EraseSector
            if ((this.InternalProgrammer is IEraseSector Erase) == false)
            {
                Error?.Invoke(this, "Dose not support EraseSector");
                return false;
            }

            bool ret;
            try
            {
                ret = Erase.EraseSector(startaddr, size);
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 擦除页面
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool ErasePage(uint startaddr, uint size)
        {
            // 不支持 ErasePage
            if ((this.InternalProgrammer is IErasePage Erase) == false)
            {
                Error?.Invoke(this, "Dose not support ErasePage");
                return false;
            }

            bool ret;
            try
            {
                ret = Erase.ErasePage(startaddr, size);
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 自动擦除：按扇区 -> 按页面 -> 全部
        /// </summary>
        /// <param name="address"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool AutoErase(uint address, uint size)
        {
            // Any false result moves on to the next method, whether the backend lacks the
            // interface or the erase itself failed, and the warning text is the same in both
            // cases. Example: a backend with only IErasePage logs the EraseSector Error and its
            // warning, then erases by page and returns true.
            if (this.EraseSector(address, size))
                return true;
            Warning?.Invoke(this, "EraseSector Not supported");
            if (this.ErasePage(address, size))
                return true;
            Warning?.Invoke(this, "ErasePage Not supported");
            if (this.EraseChip(address, size))
                return true;
            Warning?.Invoke(this, "EraseChip Not supported");

            return false;
        }

        /// <summary>
        /// 校验数据
        /// </summary>
        /// <param name="address"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public uint Verify(uint address, byte[] buffer, int offset, int count)
        {
            // 优先调用 PYLink的Verify（更快），其次调用回读校验
            if (this.InternalProgrammer is IVerify Verify)
            {
                try
                {
                    // The backend's own verify takes precedence; read-back is used only for a
                    // backend that implements IRead but not IVerify.
                    return Verify.Verify(address, buffer, offset, count);
                }
                catch(Exception ex)
                {
                    Error?.Invoke(this, ex.Message);
                    // Returning the start address signals failure, because DoVerify accepts only
                    // address + count. With count 0 the two values coincide and DoVerify reports
                    // success.
                    return address;
                }
            }
            if (this.InternalProgrammer is IRead)
            {
                try
                {
                    return this.ReadBackVerify(address, buffer, offset, count);
                }
                catch(Exception ex)
                {
                    Error?.Invoke(this, ex.Message);
                    return address;
                }
            }
            Error?.Invoke(this, "Dose not support Verify");
            return address;
        }

        /// <summary>
        /// 读取校验数据
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="buffer">数据</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">字节数</param>
        /// <param name="buffersize">缓冲大小</param>
        /// <returns></returns>
        public uint ReadBackVerify(uint address, byte[] buffer, int offset, int count, int buffersize = 256)
        {
            // Compares in chunks of buffersize bytes and returns the address of the first
            // mismatching byte, or address + count when all bytes match. Example: address 0x1000
            // and count 600 read chunks of 256, 256 and 88; a mismatch at byte index 299 returns
            // 0x1000 + 299 = 0x112B.
            var readbuffer = new byte[buffersize];
            // The starting total is kept as a double for the percentage, because count is
            // decremented as bytes match.
            double sizef = count;
            ProgressValue = 0;
            while (count > 0)
            {
                var size = Math.Min(readbuffer.Length, count);
                // Closing the gate stops the backend's per-read progress, relayed through
                // Subscribe, from overwriting the overall verify percentage.
                CanUpdateProgress = false;

                // 读取明确长度的数据，确保不多读（针对页面编程器、其他有尾处理例如PY32）
                if (this.Read(address, readbuffer, 0, size) == false)
                {
                    CanUpdateProgress = true;
                    return address;
                }

                // The gate reopens before the comparison, so the mismatch return below also leaves
                // it open.
                CanUpdateProgress = true;

                for (var i = 0; i < size; i++)
                {
                    // Address, offset and count advance together for each matching byte, so on a
                    // mismatch address is exactly the address of the failing byte.
                    if (buffer[offset] != readbuffer[i])
                    {
                        return address;
                    }
                    address++;
                    offset++;
                    count--;
                }

                // Example: with 1024 bytes to check, count is 768 after the first 256-byte chunk,
                // giving (1024 − 768) / 1024 × 100 = 25.
                ProgressValue = ((sizef - count) / sizef) * 100;
            }

            return address;
        }

        #endregion

        #region Task interfaces

        /// <summary>
        /// 读数据（异步）
        /// </summary>
        /// <param name="address"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public Task<bool> ReadAsync(uint address, byte[] buffer, int offset, int count)
        {
            // The caller awaits only a bool; details reach it through the log events.
            return Task.Run(() =>
            {
                bool ret = true;
                // Remembered so that the method disconnects at the end only if it opened the
                // connection itself.
                bool wasConnected = IsConnected;
                // Example: 1536 bytes give "1.50KB" and 512 give "512B"; this text appears only in
                // the success message.
                var sizestr = count >= 1024 ? $"{(count / 1024.0):f2}KB" : $"{count}B";
                // Short-circuit evaluation means Connect is attempted only when not already
                // connected.
                if (IsConnected == false && Connect() == false)
                {
                    Error?.Invoke(this, MethodFailedString + "Connect fail");
                    ret = false;
                }
                else
                {
                    ProgressStatus = "Read";
                    if (this.Read(address, buffer, offset, count))
                    {
                        Info?.Invoke(this, $"{Programmer.MethodSuccessString}Read 0x{address:X8}@0x{count:X} ({sizestr})");
                    }
                    else
                    {
                        ret = false;
                    }
                    ProgressStatus = "";
                }
                // Also runs after a failed read, so a connection opened by this call never
                // outlives it.
                if (!wasConnected && IsConnected)
                    Disconnect();
                return ret;
            });
        }

        /// <summary>
        /// 单段下载（异步）
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="buffer">数据</param>
        /// <param name="offset">偏移</param>
        /// <param name="count">字节数</param>
        /// <param name="erase">擦除方式</param>
        /// <param name="program">下载方式</param>
        /// <param name="verify">校验方式</param>
        /// <param name="action">委托</param>
        /// <returns></returns>
        public Task<bool> ProgramSingleRegionAsync(uint address, byte[] buffer, int offset,
            int count, EraseMode erase, ProgramMode program, VerifyMode verify, Action<Programmer> action = null)
        {
            return Task.Run(() =>
            {
                bool ret = true;
                bool wasConnected = IsConnected;

                // Operation notification for PYProgrammer
                IOperationNotification notification = this.InternalProgrammer as IOperationNotification;

                if (IsConnected == false && Connect() == false)
                {
                    Error?.Invoke(this, MethodFailedString + "Connect fail");
                    ret = false;
                }
                else
                {
                    // A single region is reported as one step, numbered from 0 as in the multi-region path.
                    notification?.TotalSteps(1);
                    notification?.OnStepBegin(0);

                    // The first failing stage stops the rest. ProgressStatus is cleared only on
                    // success, so after a failure it keeps the name of the failed stage ("Erase",
                    // "Program" or "Verify").
                    if (DoErase(address, count, erase) == false)
                    {
                        ret = false;
                    }
                    else if (DoProgram(address, buffer, offset, count, program) == false)
                    {
                        ret = false;
                    }
                    else if (DoVerify(address, buffer, offset, count, verify) == false)
                    {
                        ret = false;
                    }
                    else
                    {
                        notification?.OnStepEnd(0);
                        // The callback runs on the task's thread, after OnStepEnd and before any
                        // disconnect, and only when all three stages succeeded.
                        action?.Invoke(this);
                        ProgressStatus = "";
                    }
                }
                if (!wasConnected && IsConnected)
                    Disconnect();
                return ret;
            });
        }

        /// <summary>
        /// 多段下载（异步）
        /// </summary>
        /// <param name="segments">段集合</param>
        /// <param name="erase">擦除方式</param>
        /// <param name="program">下载方式</param>
        /// <param name="verify">校验方式</param>
        /// <returns></returns>
        public Task<bool> ProgramMultiRegionAsync(IEnumerable<Segment> segments, EraseMode erase,
            ProgramMode program, VerifyMode verify)
        {
            return Task.Run(() =>
            {
                bool ret = true;
                bool wasConnected = IsConnected;

                // Operation notification for PYProgrammer
                IOperationNotification notification = this.InternalProgrammer as IOperationNotification;

                // Step index passed to the notification; it advances only after a segment passes
                // program and verify.
                int index = 0;
                if (IsConnected == false && Connect() == false)
                {
                    Error?.Invoke(this, $"{MethodFailedString}Connect fail");
                    ret = false;
                }
                else
                {
                    // segments is enumerated more than once (by Count, by the erase and by
                    // foreach), so it must yield the same sequence each time.
                    notification?.TotalSteps(segments.Count());
                    // With no segments, TotalSteps(0) is sent, nothing is erased or programmed,
                    // and the task returns true.
                    foreach (var section in segments)
                    {
                        notification?.OnStepBegin(index);
                        // The segment data is copied into an array once per segment; the erase
                        // phase uses DataList.Count instead.
                        byte[] buffer = section.DataList.ToArray();
                        // 擦除阶段: every segment is erased in the first step, before any is
                        // programmed, because an erase of the whole chip, or of a sector that two
                        // segments share, would wipe the segments programmed before it.
                        if (index == 0 && segments.Any(s => DoErase(s.StartAddress, s.DataList.Count, erase) == false))
                        {
                            // Any stops at the first segment whose erase returns false, so
                            // segments after it are not erased; each erase attempt logs its own
                            // Success or Error line.
                            ret = false;
                            // No segment is programmed, and OnStepEnd is not raised for the first
                            // step.
                            break;
                        }
                        // 写入阶段
                        if (DoProgram(section.StartAddress, buffer, 0, buffer.Length, program) == false)
                        {
                            ret = false;
                            break;
                        }
                        // 校验阶段
                        if (DoVerify(section.StartAddress, buffer, 0, buffer.Length, verify) == false)
                        {
                            ret = false;
                            break;
                        }
                        // Reached only after verify passes; a failed segment gets OnStepBegin
                        // without a matching OnStepEnd.
                        notification?.OnStepEnd(index);
                        index++;
                    }

                    // On failure ProgressStatus keeps the name of the stage that failed.
                    if (ret)
                        ProgressStatus = "";
                }
                if (!wasConnected && IsConnected)
                    Disconnect();
                return ret;
            });
        }

        #endregion

        #region 待异步执行的方法

        /// <summary>
        /// 操作可否更新进度条（回读验证、拆包操作时不更新），异步操作时比如 JlinkN32
        /// </summary>
        public bool CanUpdateProgress { get; set; } = true;


        /// <summary>
        /// 执行擦除操作
        /// </summary>
        /// <param name="address"></param>
        /// <param name="count"></param>
        /// <param name="erase"></param>
        /// <returns></returns>
        private bool DoErase(uint address, int count, EraseMode erase)
        {
            bool ret = false;
            var programDataHelper = new ProgramDataHelper(address, count);
            // The status is set before the mode check, so a skipped erase still leaves "Erase"
            // showing until the next stage replaces it.
            ProgressStatus = "Erase";
            // EraseMode.None and unknown values return true before any logging, so a skipped erase
            // writes no log line.
            switch (erase)
            {
                case EraseMode.Chip:
                    ret = this.EraseChip(address, (uint)count);
                    break;
                case EraseMode.Bank:
                    // Every MCU in the database has a single flash bank, bank 0.
                    ret = this.EraseBank(0);
                    break;
                case EraseMode.Sector:
                    ret = this.EraseSector(address, (uint)count);
                    break;
                case EraseMode.Page:
                    ret = this.ErasePage(address, (uint)count);
                    break;
                case EraseMode.Auto:
                    ret = this.AutoErase(address, (uint)count);
                    break;
                case EraseMode.None:
                default:
                    return true;
            }
            if (ret)
            {
                // 信息日志：成功
                Info?.Invoke(this, $"{MethodSuccessString}Erase {programDataHelper}");
            }
            else
            {
                // 信息日志：失败
                Error?.Invoke(this, $"{MethodFailedString}Erase {programDataHelper}");
            }
            return ret;
        }

        /// <summary>
        /// 执行烧录操作
        /// </summary>
        /// <param name="address"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="program"></param>
        /// <returns></returns>
        private bool DoProgram(uint address, byte[] buffer, int offset, int count, ProgramMode program)
        {
            bool ret = false;
            var programDataHelper = new ProgramDataHelper(address, count);
            ProgressStatus = "Program";
            // Only ProgramMode.Page writes; None returns true without writing or logging, so a
            // later verify compares against whatever the target already holds.
            if (program == ProgramMode.Page)
            {
                ret = this.Write(address, buffer, offset, count);
            }
            else
            {
                return true;
            }
            if (ret)
            {
                // 信息日志：成功
                Info?.Invoke(this, $"{MethodSuccessString}Program {programDataHelper}");
            }
            else
            {
                // 信息日志：失败
                Error?.Invoke(this, $"{MethodFailedString}Program {programDataHelper}");
            }
            return ret;
        }

        /// <summary>
        /// 执行验证
        /// </summary>
        /// <param name="address"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="verify"></param>
        /// <returns></returns>
        private bool DoVerify(uint address, byte[] buffer, int offset, int count, VerifyMode verify)
        {
            // Starts at the range start; for VerifyMode.None the method returns before this value
            // is used.
            uint err_add = address;
            var programDataHelper = new ProgramDataHelper(address, count);
            ProgressStatus = "Verify";
            if (verify == VerifyMode.Auto)
            {
                err_add = this.Verify(address, buffer, offset, count);
            }
            else
            {
                return true;
            }
            // In C#, uint plus int is computed as long, so address 0x08000000 with count 0x400
            // passes only if Verify returned 0x08000400. Any other value is logged as the failing
            // address.
            if (err_add == address + count)
            {
                // 信息日志：成功
                Info?.Invoke(this, $"{MethodSuccessString}Verify {programDataHelper}");
                return true;
            }
            else
            {
                // 信息日志：失败
                Error?.Invoke(this, $"{MethodFailedString}Verify at 0x{err_add:X8}");
                return false;
            }
        }
        #endregion
    }
}
