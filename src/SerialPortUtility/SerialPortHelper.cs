/*
 * Drives a text command and reply exchange over a serial port. Start opens the port and runs a
 * reader task. The DataReceived handler decodes incoming bytes as ASCII and queues printable
 * chunks; the task dequeues them, raises OnRevData and, while a command is executing, collects
 * them until a chunk carries "@" plus the command type followed by "#". The command methods set
 * the shared CmdType, CmdResponseData, _isNewCmd and IsExecuting fields, write the command and
 * poll until the task clears IsExecuting or a limit passes. GetCMDStatus and its helpers parse the
 * collected reply.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PritaLia.Common;
using PELRIFEN.SerialPort;

namespace PritaLia.SerialPortUtility
{
    public class SerialPortHelper
    {
        private LogUtil _logUtil = new LogUtil(typeof(SerialPortHelper));

        /// <summary>
        /// 串口信息
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// Hands decoded chunks from the DataReceived handler to the reader task started in Start.
        /// </summary>
        BufferMQ<string> _bufferMQ = new BufferMQ<string>();

        /// <summary>
        /// 是否运行中
        /// </summary>
        public bool IsRunning { get; private set; }

        public Task _Task;

        public event Action OnRunning;
        public event Action OnClosed;
        public event Action<string> OnRevData;

        public SerialPortHelper(string portName,int baudRate)
        {
            IsRunning = false;
            _serialPort = new SerialPort();

            _serialPort.PortName = portName;
            _serialPort.BaudRate = baudRate;
            _serialPort.ReadTimeout = 1000;
            // A command write that cannot finish within 1000 ms throws TimeoutException to the
            // caller of the command method.
            _serialPort.WriteTimeout = 1000;
          
            // The handler runs on a thread the port supplies, not the caller's, and only queues
            // data while IsRunning is set.
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
        }

        /// <summary>
        /// Wait limit in milliseconds for both ExecutCMD overloads and TryExecutCMD; ExecutLongCMD
        /// takes its own limit or none.
        /// </summary>
        public long TimeOut = 5000;

        public static string[] GetCOM()
        {
            string[] ret = null;
            try
            {
                string[] ports = SerialPort.GetPortNames();
                if (ports != null && ports.Length > 0)
                {
                    // Names come back in the reverse of the order SerialPort.GetPortNames gives;
                    // null, not an empty array, when there are none or the lookup throws.
                    Array.Reverse(ports);
                    ret = ports;
                }
            }
            catch (Exception ex)
            {
            }
            return ret;
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            try
            {
                // A second Start while running returns true without opening the port again or
                // starting a second task.
                if (IsRunning)
                {
                    return true;
                }

                _logUtil.Info("Start", "打开串口：" + _serialPort.PortName + "(" + _serialPort.BaudRate.ToString() + ")");

                // Open throws if the port is missing or in use; the catch below logs it and Start
                // returns false.
                _serialPort.Open();

                if (_serialPort.IsOpen == false)
                {
                    return false;
                }

                _logUtil.Info("Start", "打开串口成功！");

                IsRunning = true;

                // OnRunning is raised on the caller's thread before the reader task starts.
                if (OnRunning != null)
                {
                    OnRunning();
                }

                _Task = new Task(() =>
                {
                    StringBuilder msg = new StringBuilder();
                    while (IsRunning)
                    {
                        try
                        {
                            string str = null;
                            if (_bufferMQ.Count > 0)
                            {
                                 str = _bufferMQ.DeQueue();
                            }
                            if (string.IsNullOrEmpty(str) == false)
                            {
                                if (IsExecuting)
                                {
                                    // Text left from a command that timed out is dropped.
                                    if (_isNewCmd)
                                    {
                                        msg.Clear();
                                        _isNewCmd = false;
                                    }
                                    // The whole chunk is appended, so CmdResponseData holds
                                    // everything received since the command was sent, not only the
                                    // matching chunk.
                                    msg.Append(str);
                                    if (!string.IsNullOrEmpty(CmdType))
                                    {
                                        // Both markers are searched in the current chunk only: "@"
                                        // + CmdType and the first "#" must arrive in the same
                                        // chunk, with that "#" after the "@". Example: with
                                        // CmdType "AT", the chunk "@AT,OK#\r\n" gives s = 0 and e
                                        // = 6, so the reply is stored.
                                        int s = str.IndexOf("@" + CmdType);
                                        int e = str.IndexOf("#");

                                        if (s != -1 && e != -1)
                                        {
                                            if (e > s)
                                            {
                                                CmdResponseData = msg.ToString();
                                                // Clearing IsExecuting here is what ends the wait
                                                // loops of the ExecutCMD and ExecutLongCMD methods.
                                                IsExecuting = false;
                                                msg.Clear();
                                            }
                                        }
                                    }
                                }

                                // OnRevData gets every queued chunk, whether or not a command is
                                // executing, on the reader task's thread.
                                if (OnRevData != null)
                                {
                                    OnRevData(str);
                                }

                                Thread.Sleep(10);
                            }
                            else
                            {
                                // An empty queue is checked every 100 ms; after a chunk the next
                                // check comes 10 ms later.
                                Thread.Sleep(100);
                            }
                        }
                        catch (Exception ex)
                        {
                           _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
                        }
                       

                    }
                });
                _Task.Start();

                return true;
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 串口数据接受时触发
        /// </summary>
        void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                lock(this)
                {
                    // Data arriving before Start or after Dispose is not read here and stays in
                    // the port.
                    if (!IsRunning)
                    {
                        return;
                    }

                    if (_serialPort.IsOpen == false)
                    {
                        return;
                    }

                    // Reads exactly the bytes the port reports as waiting, so a chunk may hold
                    // part of a reply or several replies.
                    byte[] bytes = new byte[_serialPort.BytesToRead];
                    if (bytes.Length == 0)
                    {
                        return;
                    }

                    _serialPort.Read(bytes, 0, bytes.Length);
                  
                    // ASCII decoding turns each byte above 0x7F into '?'.
                    string str = System.Text.Encoding.ASCII.GetString(bytes);
                    if (string.IsNullOrEmpty(str))
                    {
                        return;
                    }

                    // Only chunks made wholly of space through '~', tab, LF and CR are queued; one
                    // other control byte such as 0x00 drops the whole chunk, though it is still
                    // logged below.
                    if (Regex.IsMatch(str, @"^[ -~\t\n\r]+$"))
                    {
                        _bufferMQ.Enqueue(str);
                    }

                    _logUtil.Debug(null, str);
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Set by the command methods; cleared by the reader task on a matching reply or by the
        /// command method when its wait ends.
        /// </summary>
        public bool IsExecuting { get; private set; }

        /// <summary>
        /// Writes the command and returns true at once; a task then waits up to TimeOut and calls
        /// action with CmdResponseData, null if nothing matched, on that task's thread. Returns
        /// false when not running or cmd is null.
        /// </summary>
        public bool ExecutCMD(string cmdType, string cmd,Action<string> action)
        {
            if (!IsRunning)
            {
                return false;
            }

            if (cmd == null)
            {
                return false;
            }
            // The state is reset before the write, so a reply arriving right after it is collected
            // for this command.
            this.IsExecuting = true;
            CmdResponseData = null;
            _isNewCmd = true;

            DateTime startTime = DateTime.Now;

            _logUtil.Info("ExecutCMD", cmd);

            this.CmdType = cmdType;

            // WriteLine appends the port's NewLine, by default "\n".
            this._serialPort.WriteLine(cmd);

            Task t = new Task(()=>
            {
                while (true)
                {
                    try
                    {
                        if ((DateTime.Now - startTime).TotalMilliseconds > TimeOut)
                        {
                            break;
                        }
                        if (!this.IsExecuting)
                        {
                            break;
                        }

                        Thread.Sleep(10);

                    }
                    catch (Exception ex)
                    {
                       
                    }
                }

                this.IsExecuting = false;
                

                _logUtil.Info("CmdResponseData", CmdResponseData == null ? "" : CmdResponseData);

                if (action != null)
                {
                    action(CmdResponseData);
                }

            });

            t.Start();

            return true;

        }

        /// <summary>
        /// 执行AT指令
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public string ExecutCMD(string cmdType, string cmd,bool isWaitResponse)
        {
            // With isWaitResponse true, blocks the caller, polling every 10 ms, until the reader
            // task matches a reply or TimeOut elapses, and returns the collected text or null.
            // With false, IsExecuting is cleared straight after the write, so no reply is
            // collected.
            if (!IsRunning)
            {
                return null;
            }

            if (cmd == null)
            {
                return null;
            }
            this.IsExecuting = true;
            CmdResponseData = null;
            _isNewCmd = true;

            DateTime startTime = DateTime.Now;

            _logUtil.Info("ExecutCMD", cmd);

            this.CmdType = cmdType;

            this._serialPort.WriteLine(cmd);

            while (isWaitResponse)
            {
                try
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds > TimeOut)
                    {
                        break;
                    }
                    if (!this.IsExecuting)
                    {
                        break;
                    }

                    Thread.Sleep(10);

                }
                catch (Exception ex)
                {
                }
            }
            this.IsExecuting = false;

            if (isWaitResponse)
            {
                _logUtil.Info("CmdResponseData", CmdResponseData == null ? "" : CmdResponseData);
            }

            return CmdResponseData;
        }

        /// <summary>
        /// Number of attempts TryExecutCMD makes in total, counting the first.
        /// </summary>
        public readonly int Error_MAX = 2;

        /// <summary>
        /// 尝试Error_MAX次发送CMD
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public string TryExecutCMD(string cmdType, string cmd)
        {
            // Sends cmd up to Error_MAX times, stopping at the first reply GetCMDStatus accepts.
            // The last reply is returned even when rejected: a first reply "@AT,ERROR#" and then a
            // timeout give null.
            int error_count = 0;

            string data = null;
            while (true)
            {
                if (error_count >= Error_MAX)
                {
                    break;
                }

                data = ExecutCMD(cmdType, cmd,true);

                string[] _status;
                Dictionary<string, string> _dic;

                if (!string.IsNullOrEmpty(data))
                {
                    if (GetCMDStatus(cmdType, data, out _status, out _dic))
                    {
                        break;
                    }
                }

                error_count++;
            }

            return data;
        }

        /// <summary>
        /// Same wait as ExecutCMD, but with a caller-given limit in milliseconds instead of
        /// TimeOut.
        /// </summary>
        public string ExecutLongCMD(string cmdType,string cmd, long timeout)
        {
            if (!IsRunning)
            {
                return null;
            }

            if (cmd == null)
            {
                return null;
            }
            this.IsExecuting = true;
            CmdResponseData = null;
            _isNewCmd = true;

            DateTime startTime = DateTime.Now;

            _logUtil.Info("ExecutLongCMD", cmd);

            this.CmdType = cmdType;

            this._serialPort.WriteLine(cmd);

            while (true)
            {
                try
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds > timeout)
                    {
                        break;
                    }
                    if (!this.IsExecuting)
                    {
                        break;
                    }

                    Thread.Sleep(10);

                }
                catch (Exception ex)
                {
                   
                }
            }
            this.IsExecuting = false;
          

            _logUtil.Info("CmdResponseData", CmdResponseData == null ? "" : CmdResponseData);

            return CmdResponseData;
        }
        /// <summary>
        /// No time limit: the caller stays blocked until the reader task matches a reply with "@" +
        /// cmdType and "#".
        /// </summary>
        public string ExecutLongCMD(string cmdType,string cmd)
        {
            if (!IsRunning)
            {
                return null;
            }

            if (cmd == null)
            {
                return null;
            }
            this.IsExecuting = true;
            CmdResponseData = null;
            _isNewCmd = true;

           
            _logUtil.Info("ExecutLongCMD", cmd);

            this.CmdType = cmdType;

            this._serialPort.WriteLine(cmd);

            while (true)
            {
                try
                {
                    
                    if (!this.IsExecuting)
                    {
                        break;
                    }

                    Thread.Sleep(10);

                }
                catch (Exception ex)
                {
                    
                }
            }
            this.IsExecuting = false;


            _logUtil.Info("CmdResponseData", CmdResponseData == null ? "" : CmdResponseData);

            return CmdResponseData;
        }
        /// <summary>
        /// Command state shared between the calling thread and the reader task; as single fields,
        /// they hold only one awaited command at a time.
        /// </summary>
        string CmdType = null;
        string CmdResponseData = null;
        /// <summary>
        /// Tells the reader task to clear its collected text on the first chunk of a new command.
        /// </summary>
        bool _isNewCmd = false;

        public bool GetCMDStatus(string cmdType,string data, out string[] cmdStatus, out Dictionary<string, string> cmdParameter)
        {
            cmdStatus = null;
            cmdParameter = null;

            try
            {
                int s = data.IndexOf("@");
                int e = data.IndexOf("#");

                string info = data.Substring(s + 1, e - s - 1);

                cmdStatus = info.Split(new char[] { ',' });

                if (cmdStatus[0].ToUpper() == cmdType.ToUpper())
                {
                    if (cmdStatus[1].ToUpper() == "OK" || (cmdStatus[0].ToUpper() == "CMD" && cmdStatus[2].ToUpper() == "OK"))
                    {
                        cmdParameter = GetCMDDictionary(data);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;

        }
        /// <summary>
        /// Same status check as the other overload, but on success returns the reply's plain data
        /// lines from GetDataLine.
        /// </summary>
        public bool GetCMDStatus(string cmdType, string data, out string[] cmdStatus, out string[] dataLine)
        {
            cmdStatus = null;
            dataLine = null;

            try
            {
                int s = data.IndexOf("@");
                int e = data.IndexOf("#");

                string info = data.Substring(s + 1, e - s - 1);

                cmdStatus = info.Split(new char[] { ',' });

                if (cmdStatus[0].ToUpper() == cmdType.ToUpper())
                {
                    if (cmdStatus[1].ToUpper() == "OK" || (cmdStatus[0].ToUpper() == "CMD" && cmdStatus[2].ToUpper() == "OK"))
                    {
                        dataLine = GetDataLine(data);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;

        }

        /// <summary>
        /// Turns each "key:value" line into an entry; full-width colons count as ':'.
        /// </summary>
        private static Dictionary<string, string> GetCMDDictionary(string data)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();

            try
            {
                // Splitting on each character of Environment.NewLine can leave empty pieces
                // between CR and LF; they are skipped below.
                string[] rs = data.Replace("：", ":").Split(System.Environment.NewLine.ToCharArray());

                foreach (string r in rs)
                {
                    if (string.IsNullOrEmpty(r))
                    {
                        continue;
                    }
                    //冒号分割
                    if (r.Contains(":"))
                    {
                        // Only the first colon splits: "Addr:1:2" gives key "Addr" and value
                        // "1:2"; a line starting with ':' is ignored.
                        int i = r.IndexOf(":");
                        if (i > 0)
                        {
                            // A repeated key makes Add throw; the catch then returns the entries
                            // added before it.
                            ret.Add(r.Substring(0, i).Trim(), r.Length > i + 1 ? r.Substring(i + 1).Trim() : "");
                        }
                    }
                }
            }
            catch (Exception ex)
            { 
            
            }   
            return ret;
        }

        /// <summary>
        /// Returns the non-blank lines that don't start with "*" or "@", untrimmed; null when none
        /// remain or data is null.
        /// </summary>
        public static string[] GetDataLine(string data)
        {
            List<string>ret = new List<string>();

            try
            {
                string[] rs = data.Split(System.Environment.NewLine.ToCharArray());

                foreach (string r in rs)
                {
                    if (string.IsNullOrEmpty(r.Trim()))
                    {
                        continue;
                    }
                    if (r.StartsWith("*"))
                    {
                        continue;
                    }
                    if (r.StartsWith("@"))
                    {
                        continue;
                    }
                    ret.Add(r);
                }
            }
            catch (Exception ex)
            {

            }
            if (ret.Count <= 0)
            {
                return null;
            }
            return ret.ToArray();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Cleared first so the reader task loop and the DataReceived handler stop before the
            // port closes.
            IsRunning = false;

            if (_serialPort != null)
            {
                // A port that was never opened is not closed or disposed here.
                if (_serialPort.IsOpen)
                {

                    try
                    {
                        _logUtil.Info("Dispose", "关闭串口：" + _serialPort.PortName + "(" + _serialPort.BaudRate.ToString() + ")");

                        _serialPort.Close();
                        _serialPort.Dispose();

                        _logUtil.Info("Dispose", "关闭串口成功！");
                    }
                    catch (Exception ex)
                    {
                        _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
                    }
                }
            }

            // OnClosed is raised whether or not the port was open.
            if(OnClosed!=null)
            {
                OnClosed();
            }
        }

        /// <summary>
        /// 串口名称
        /// </summary>
        public string PortName
        {
            get
            {
                try
                {
                    if (_serialPort != null)
                    {
                        return this._serialPort.PortName;
                    }
                }
                catch (Exception ex)
                {
                }
                // Empty when there is no port object or reading its name throws.
                return string.Empty;
            }
        }

        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate
        {
            get
            {
                try
                {
                    if (_serialPort != null)
                    {
                        return this._serialPort.BaudRate;
                    }
                }
                catch (Exception ex)
                {
                }
                // -1 marks a missing port object or a failed read.
                return -1;
            }
        }

    }
}
