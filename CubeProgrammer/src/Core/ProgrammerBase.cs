/*
 * Base for the backend programmers. It holds a port and the args, turns its protected log helpers
 * into the five ILog events, and turns a fractional progress value into ProgressValueChanged. Its
 * virtual Connect, Disconnect, Read and Write go straight to the port, so Port has to be assigned
 * a non-null IPort first; the setter rejects null with ArgumentException. Alignment pads data to a
 * boundary, and IsBlank tests a range for 0xFF bytes. Programmer re-raises all of these events
 * through Subscribe.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CubeProgrammer.Interfaces;

namespace CubeProgrammer.Core
{
    abstract class ProgrammerBase : ILog, IProgressValueChanged
    {
        // 操作成功字符串
        private const string MethodSuccessString = "Success : ";

        // 操作失败字符串
        private const string MethodFailedString = "Error   : ";

        // 端口
        private CubeProgrammer.Interfaces.IPort _port;

        /// <summary>
        /// 编程器参数
        /// </summary>
        protected ProgrammerArgs ProgrammerArgs { get; set; }

        #region Log

        /// <summary>
        /// 【日志】拼接
        /// </summary>
        public event System.EventHandler<string> Append;

        /// <summary>
        /// 【日志】跟踪
        /// </summary>
        public event System.EventHandler<string> Trace;

        /// <summary>
        /// 【日志】信息
        /// </summary>
        public event System.EventHandler<string> Info;

        /// <summary>
        /// 【日志】警告
        /// </summary>
        public event System.EventHandler<string> Warning;

        /// <summary>
        /// 【日志】错误
        /// </summary>
        public event System.EventHandler<string> Error;

        /// <summary>
        /// 日志：拼接
        /// </summary>
        /// <param name="msg"></param>
        protected void LogAppend(string msg)
        {
            Append?.Invoke(this, msg);
        }

        /// <summary>
        /// 日志：跟踪
        /// </summary>
        /// <param name="msg"></param>
        protected void LogTrace(string msg)
        {
            Trace?.Invoke(this, msg);
        }

        /// <summary>
        /// 日志：信息
        /// </summary>
        /// <param name="msg"></param>
        protected void LogInfo(string msg)
        {
            Info?.Invoke(this, msg);
        }

        /// <summary>
        /// 日志：警告
        /// </summary>
        /// <param name="msg"></param>
        protected void LogWarning(string msg)
        {
            Warning?.Invoke(this, msg);
        }

        /// <summary>
        /// 日志：错误
        /// </summary>
        /// <param name="msg"></param>
        protected void LogError(string msg)
        {
            Error?.Invoke(this, msg);
        }

        /// <summary>
        /// 断定调用方法的结果
        /// </summary>
        /// <param name="success"></param>
        protected bool AssertMethod(bool success)
        {
            // Frame 1 is the method that called AssertMethod. A backend method Foo in class Bar
            // that ends with return AssertMethod(ok) logs "Success : Bar.Foo" or "Error   :
            // Bar.Foo" at trace level, and the flag is returned unchanged.
            var method = new StackTrace(true).GetFrame(1).GetMethod();
            var methodDetail = method.DeclaringType.Name + '.' + method.Name;
            if (success)
            {
                LogTrace(ProgrammerBase.MethodSuccessString + methodDetail);
            }
            else
            {
                LogTrace(ProgrammerBase.MethodFailedString + methodDetail);
            }
            return success;
        }
        #endregion

        #region ProgressValue

        /// <summary>
        /// 进度：改变
        /// </summary>
        public event EventHandler<double> ProgressValueChanged;

        /// <summary>
        /// 进度值
        /// </summary>
        public double ProgressValue
        {
            set
            {
                // Subclasses set a fraction; 0.25 reaches listeners as 25. The property has no
                // getter, so progress can only be pushed.
                ProgressValueChanged?.Invoke(this, value * 100);
            }
        }
        #endregion
        /// <summary>
        /// 端口
        /// </summary>
        protected CubeProgrammer.Interfaces.IPort Port { get => _port; set => _port = value ?? throw new ArgumentException("Port not selected."); }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        protected virtual bool Read(byte[] buffer, int offset, int count)
        {
            // A failed port read is logged only at trace level; the caller decides whether it is
            // an error.
            if (Port.Read(buffer, offset, count))
                return true;
            LogTrace($"Failed to read {count} byte(s)");
            return false;
        }

        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        protected virtual bool Write(byte[] buffer, int offset, int count)
        {
            if (Port.Write(buffer, offset, count))
                return true;
            LogTrace($"Failed to write {count} byte(s)");
            return false;
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <returns></returns>
        public virtual bool Connect()
        {
            // Connect failure is logged at trace level, while Disconnect failure below is logged
            // as an error.
            if (Port.Init())
                return true;
            LogTrace("Failed to initialize port");
            return false;
        }

        /// <summary>
        /// 断开
        /// </summary>
        /// <returns></returns>
        public virtual bool Disconnect()
        {
            if (Port.DeInit())
                return true;
            LogError("Failed to uninitialize port");
            return false;
        }

        /// <summary>
        /// 对齐操作
        /// </summary>
        /// <param name="oldbuffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="alignmentSize"></param>
        /// <param name="pattern"></param>
        protected void Alignment(ref byte[] oldbuffer, ref int offset, ref int count, uint alignmentSize, byte pattern = 0xFF)
        {
            // Pads count up to the next multiple of alignmentSize with the pattern byte. Example:
            // count 10 with alignment 8 gives a 16-byte buffer holding the 10 data bytes, followed
            // by six 0xFF bytes. A count that is already a multiple, including 0, changes nothing,
            // and an alignmentSize of 0 throws DivideByZeroException.
            if (count % alignmentSize == 0)
            {
                return;
            }
            int newsize = (int)(((count / alignmentSize) + 1) * alignmentSize);
            var newbuffer = new byte[newsize];
            for (int i = 0; i < newsize; i++)
            {
                if (i < count)
                    newbuffer[i] = oldbuffer[offset + i];
                else
                    newbuffer[i] = pattern;
            }
            // Only the caller's reference is replaced; the original array is left untouched.
            // Offset becomes 0 because the copy starts at the first data byte.
            oldbuffer = newbuffer;
            offset = 0;
            count = newsize;
        }

        /// <summary>
        /// 判断是空白或未编程
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        protected bool IsBlank(byte[] buffer, int offset, int size)
        {
            // Checks buffer[offset] through buffer[offset + size - 1]; a size of 0 counts as
            // blank.
            for (int i = offset; i < offset + size; i++)
            {
                if (buffer[i] != 0xFF)
                    return false;
            }
            return true;
        }
    }
}
