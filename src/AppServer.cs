/*
 * Connects the UI to one serial device and runs its commands. Start probes ports on a background
 * task until one enters configuration mode and reports its base info, then keeps that
 * DeviceService, the port name and the Device. Each command method wraps its DeviceService call in
 * Run and reports the outcome only through its event, so callers never get a return value.
 * _DeviceService, IsConnected and IsRunning are shared between those tasks and the caller's
 * thread, and Dispose clears them. A firmware update takes two calls in order: SetDfu switches the
 * device to its boot loader, then Dfu drops the command connection and pushes the image by YMODEM
 * over the same port.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using PritaLia.Common;
using PritaLia.Engine;
using PritaLia.Model;
using PritaLia.SerialPortUtility;

namespace PritaLia
{
    /// <summary>
    /// Joins MainWindow to the device. Every device call runs on a worker task and ends by raising
    /// its event; the handlers move to the UI thread themselves.
    /// </summary>
    public class AppServer
    {
        private LogUtil _logUtil = new LogUtil(typeof(AppServer));

        /// <summary>
        /// The open connection. It is null before Start succeeds and after Dispose or Dfu. CMD and
        /// Dispose copy it to a local before use, because worker tasks can clear it at any time.
        /// </summary>
        private DeviceService _DeviceService;

        #region 配置
        /// <summary>
        /// Read once, when the type is first used, from the "Language" key of the application
        /// settings. It is null when the key is missing, and App.OnStartup then leaves the culture
        /// alone.
        /// </summary>
        public static string AppLanguage = ConfigurationManager.AppSettings["Language"];

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// _PortName is the port that was asked for, and _ComName is the port that answered the
        /// probe.
        /// </summary>
        private string _PortName;
        private string _ComName;

        /// <summary>
        /// When set, Start probes this port alone; when empty, every port GetCOM gives. Once
        /// connected, the port in use.
        /// </summary>
        public string PortName
        {
            // Example: with _PortName empty and the device answering on COM3, this reads "" before
            // the connection and "COM3" after it.
            get { return IsConnected ? _ComName : _PortName; }
            set { _PortName = value; }
        }

        /// <summary>
        /// Used both for each probed DeviceService and for the YMODEM SerialPort, so a change takes
        /// effect at the next Start or Dfu.
        /// </summary>
        public int BaudRate = 115200;
        #endregion

        #region 状态
        /// <summary>
        /// Set by Start and left true after a successful connection. It is cleared when no port
        /// answers and by Dispose, which is how Dispose stops a probe that is still running.
        /// </summary>
        public bool IsRunning { get; private set; }
        public bool IsConnected { get; private set; }
        /// <summary>
        /// True while a device call runs.
        /// </summary>
        public bool IsReadWrite { get; private set; }

        /// <summary>
        /// Not cleared by Dispose, so it still holds the last device found after a disconnect.
        /// </summary>
        public Device _Device { get; private set; }
        #endregion

        #region 事件
        public event Action<Device> OnConnected;
        public event Action OnDisconnected;
        public event Action<ErrorCode, DeviceConfig> OnGetDeviceConfig;
        public event Action<ErrorCode> OnSetDeviceConfig;
        public event Action<bool, DeviceMode> OnWorkingMode;
        public event Action<bool, string[]> OnGetData;
        public event Action<bool> OnClearFlash;
        public event Action<bool> OnRestart;
        public event Action<bool> OnReset;
        /// <summary>
        /// 0 failed, 1 the device waits for the image, 2 finished.
        /// </summary>
        public event Action<int> OnSetDfu;
        /// <summary>
        /// The percentage of data blocks acknowledged so far, computed with integer division.
        /// </summary>
        public event Action<int> OnSetDfuProgress;
        public event Action<string> OnRevCOMLog;
        #endregion

        #region 连接
        /// <summary>
        /// Probes the ports in turn and keeps the first that answers.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
            Task task = new Task(() =>
            {
                try
                {
                    // A null list from GetCOM means nothing is probed, and the task ends with
                    // IsRunning false.
                    string[] ports = string.IsNullOrEmpty(_PortName) ? SerialPortHelper.GetCOM() : new string[] { _PortName };
                    if (ports != null)
                    {
                        foreach (string port in ports)
                        {
                            // Dispose clears IsRunning, so the loop stops before it opens the next
                            // port.
                            if (!IsRunning)
                            {
                                break;
                            }
                            DeviceService deviceService = new DeviceService(port, BaudRate);
                            // Each candidate forwards its traffic, so OnRevCOMLog also shows the
                            // text of ports that are rejected later.
                            deviceService.OnRevData += (data) =>
                            {
                                if (OnRevCOMLog != null)
                                {
                                    OnRevCOMLog(data);
                                }
                            };

                            Device device = null;
                            // A port counts only when it enters configuration mode and then
                            // returns non-null base info.
                            if (deviceService.InConfiguration())
                            {
                                device = deviceService.GetDeviceBaseInfo();
                            }
                            // IsRunning is checked again: if Dispose ran while this port was being
                            // probed, the device that was found is dropped and its service is
                            // disposed below.
                            if (device != null && IsRunning)
                            {
                                _DeviceService = deviceService;
                                _Device = device;
                                _ComName = port;
                                IsConnected = true;
                                if (OnConnected != null)
                                {
                                    OnConnected(device);
                                }
                                // Returning here skips the IsRunning = false at the end, so
                                // IsRunning stays true while connected.
                                return;
                            }
                            // Closing the rejected candidate frees its port before the next one is
                            // tried.
                            deviceService.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the whole probe; any ports not yet tried are skipped and
                    // IsRunning falls to false.
                    _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
                }
                // No device anywhere: the connect loop watches this flag.
                IsRunning = false;
            });
            task.Start();
        }

        /// <summary>
        /// Leaves configuration mode, closes the port and reports the disconnect.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Cleared first, so a Run task that starts from now on is handed null instead of a
                // service that is being closed.
                IsConnected = false;
                DeviceService deviceService = _DeviceService;
                // The field is swapped out before the call, so a second Dispose finds null and
                // does not close the service twice.
                _DeviceService = null;
                if (deviceService != null)
                {
                    deviceService.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            IsRunning = false;

            // Raised on the caller's thread, not on a worker task, and raised even when no
            // connection existed.
            if (OnDisconnected != null)
            {
                OnDisconnected();
            }
        }
        #endregion

        #region 设备操作
        /// <summary>
        /// Runs a device call on a worker task with IsReadWrite raised meanwhile. The call gets the
        /// connected DeviceService, or null when there is no connection.
        /// </summary>
        private void Run(Action<DeviceService> action)
        {
            Task task = new Task(() =>
            {
                IsReadWrite = true;
                try
                {
                    // Each action must handle a null service, and the actions below report
                    // NoConnection or false for it.
                    action(IsConnected ? _DeviceService : null);
                }
                catch (Exception ex)
                {
                    // When the action throws before it raises its event, the caller's handler
                    // never hears of that call.
                    _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
                }
                IsReadWrite = false;
            });
            task.Start();
        }

        public void GetDeviceConfig()
        {
            Run((deviceService) =>
            {
                DeviceConfig config = null;
                // When there is no connection, config stays null and the handler gets NoConnection
                // with null.
                ErrorCode code = deviceService == null ? ErrorCode.NoConnection : deviceService.GetDeviceConfig(out config);
                if (OnGetDeviceConfig != null)
                {
                    OnGetDeviceConfig(code, config);
                }
            });
        }

        public void SetDeviceConfig(DeviceConfig config)
        {
            Run((deviceService) =>
            {
                ErrorCode code = deviceService == null ? ErrorCode.NoConnection : deviceService.SetDeviceConfig(config);
                if (OnSetDeviceConfig != null)
                {
                    OnSetDeviceConfig(code);
                }
            });
        }

        public void SetWorkingMode(DeviceMode mode)
        {
            Run((deviceService) =>
            {
                bool isOK = false;
                if (deviceService != null)
                {
                    // Debugging is reached by leaving configuration mode. A mode other than these
                    // two reports false and never touches the device.
                    if (mode == DeviceMode.Debugging)
                    {
                        isOK = deviceService.ExitConfiguration();
                    }
                    else if (mode == DeviceMode.Configuration)
                    {
                        isOK = deviceService.InConfiguration();
                    }
                }
                if (OnWorkingMode != null)
                {
                    OnWorkingMode(isOK, mode);
                }
            });
        }

        public void GetData()
        {
            Run((deviceService) =>
            {
                string[] dataLine = null;
                // The && short-circuits, so dataLine stays null when there is no connection.
                bool isOK = deviceService != null && deviceService.GetData(out dataLine);
                if (OnGetData != null)
                {
                    OnGetData(isOK, dataLine);
                }
            });
        }

        public void ClearFlash()
        {
            Run((deviceService) =>
            {
                bool isOK = deviceService != null && deviceService.ClearFlash();
                if (OnClearFlash != null)
                {
                    OnClearFlash(isOK);
                }
            });
        }

        public void Restart()
        {
            Run((deviceService) =>
            {
                bool isOK = deviceService != null && deviceService.Restart();
                if (OnRestart != null)
                {
                    OnRestart(isOK);
                }
            });
        }

        public void Reset()
        {
            Run((deviceService) =>
            {
                bool isOK = deviceService != null && deviceService.Reset();
                if (OnReset != null)
                {
                    OnReset(isOK);
                }
            });
        }

        /// <summary>
        /// Sends text as it is; the device's answer comes back through OnRevCOMLog.
        /// </summary>
        public void CMD(string cmd)
        {
            // Runs on the caller's thread, not through Run. It raises no event, does not set
            // IsReadWrite, and may overlap a Run task that is using the same DeviceService.
            DeviceService deviceService = _DeviceService;
            if (IsConnected && deviceService != null)
            {
                deviceService.CMD(cmd);
            }
        }
        #endregion

        #region 固件升级
        /// <summary>
        /// Puts the device into its boot loader: OnSetDfu(1) when it now waits for the image.
        /// </summary>
        public void SetDfu()
        {
            Run((deviceService) =>
            {
                bool isOK = deviceService != null && deviceService.Dfu();
                if (OnSetDfu != null)
                {
                    OnSetDfu(isOK ? 1 : 0);
                }
            });
        }

        /// <summary>
        /// Sends the image by YMODEM over the same port: OnSetDfu(2) when the device acknowledged
        /// the end, OnSetDfu(0) on any failure.
        /// </summary>
        public void Dfu(string path)
        {
            Run((deviceService) =>
            {
                int status = 0;
                try
                {
                    // With no connection or no file, status stays 0 and the port is never touched.
                    if (deviceService != null && File.Exists(path))
                    {
                        byte[] image = File.ReadAllBytes(path);

                        // The command connection is released so that the port can carry the transfer.
                        _DeviceService = null;
                        // IsConnected stays true, so _ComName still names the port for the
                        // transfer, while later Run calls see a null _DeviceService and report no
                        // connection until Start connects again.
                        deviceService.Dispose();

                        _logUtil.Info("Dfu", path + "(" + image.Length + ")");
                        // Uses the SerialPort defaults for everything but the name and the speed:
                        // 8 data bits, no parity and one stop bit.
                        using (SerialPort serialPort = new SerialPort(_ComName, BaudRate))
                        {
                            // A read that times out after 1000 ms returns -1 through ReadByte, so
                            // the waiting loops recheck their deadlines at least once a second.
                            serialPort.ReadTimeout = 1000;
                            serialPort.WriteTimeout = 1000;
                            serialPort.Open();

                            if (SendYmodem(serialPort, Path.GetFileName(path), image))
                            {
                                status = 2;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure to open the port or a write timeout lands here. Status stays 0,
                    // and OnSetDfu is still raised below.
                    _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
                }
                _logUtil.Info("Dfu", "status " + status);

                if (OnSetDfu != null)
                {
                    OnSetDfu(status);
                }
            });
        }

        private const byte SOH = 0x01;
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        /// <summary>
        /// 'C', which the receiver sends to ask for CRC mode. It is also the cue to send block 0,
        /// the data and the closing block.
        /// </summary>
        private const byte CRC16 = 0x43;

        /// <summary>
        /// Each block is sent again on NAK or no answer up to this many times.
        /// </summary>
        private const int Retry_MAX = 10;

        /// <summary>
        /// One instance serves every block, so the 256-entry table is built only once.
        /// </summary>
        private Crc16Ccitt _Crc = new Crc16Ccitt(InitialCrcValue.Zeros);

        /// <summary>
        /// YMODEM batch of one file: block 0 with the name and size, 1024-byte data blocks, EOT,
        /// then the empty block 0 that ends the batch.
        /// </summary>
        private bool SendYmodem(SerialPort serialPort, string fileName, byte[] image)
        {
            // The receiver gets up to 30 s to send its first 'C' after entering the boot loader.
            if (!WaitFor(serialPort, CRC16, 30 * 1000))
            {
                return false;
            }
            // Drops any further 'C's already queued. Otherwise one of them would satisfy the
            // WaitFor after block 0 before the receiver had asked again.
            serialPort.DiscardInBuffer();

            byte[] header = new byte[128];
            // Example: "fw.bin" with 5000 bytes gives "fw.bin\05000". The rest of the 128 bytes
            // stay zero, and a longer text is cut at 128.
            byte[] info = Encoding.ASCII.GetBytes(fileName + "\0" + image.Length);
            Array.Copy(info, header, Math.Min(info.Length, header.Length));
            if (!SendBlock(serialPort, 0, header) || !WaitFor(serialPort, CRC16, 10 * 1000))
            {
                return false;
            }

            // Rounds up: 5000 bytes gives 5 blocks, the last holding 904 bytes. An empty image
            // gives 0 blocks and goes straight to EOT.
            int blocks = (image.Length + 1023) / 1024;
            for (int i = 0; i < blocks; i++)
            {
                byte[] block = new byte[1024];
                for (int j = 0; j < block.Length; j++)
                {
                    // The tail of the last block past the image end is filled with 0x1A.
                    block[j] = 0x1A;
                }
                Array.Copy(image, i * 1024, block, 0, Math.Min(1024, image.Length - i * 1024));
                // The byte cast wraps the number: the 256th data block (i = 255) goes out as block
                // 0.
                if (!SendBlock(serialPort, (byte)(i + 1), block))
                {
                    return false;
                }
                if (OnSetDfuProgress != null)
                {
                    // Example: with 5 blocks, the reports are 20, 40, 60, 80 and 100.
                    OnSetDfuProgress((i + 1) * 100 / blocks);
                }
            }

            bool isEnd = false;
            // EOT is repeated until it is acknowledged. A receiver that NAKs the first EOT gets a
            // second one and ACKs it, so the loop ends after two tries.
            for (int i = 0; i < Retry_MAX && !isEnd; i++)
            {
                serialPort.Write(new byte[] { EOT }, 0, 1);
                isEnd = ReadAnswer(serialPort, 5 * 1000) == ACK;
            }
            // The receiver's 'C' asks for the next file, and the empty block 0 below tells it
            // there is none.
            if (!isEnd || !WaitFor(serialPort, CRC16, 10 * 1000))
            {
                return false;
            }
            return SendBlock(serialPort, 0, new byte[128]);
        }

        /// <summary>
        /// SOH for 128 bytes, STX for 1024: number, its complement, the data, CRC high byte first.
        /// </summary>
        private bool SendBlock(SerialPort serialPort, byte number, byte[] data)
        {
            // The CRC covers only the data, not the header bytes.
            ushort crc = _Crc.ComputeChecksum(data);
            byte[] frame = new byte[data.Length + 5];
            // The frame is 133 bytes for a 128-byte block and 1029 for a 1024-byte block. Block 0
            // and the closing block are always 128 bytes, so they go out with SOH.
            frame[0] = data.Length == 1024 ? STX : SOH;
            frame[1] = number;
            // Example: block 1 gives 0xFE.
            frame[2] = (byte)~number;
            Array.Copy(data, 0, frame, 3, data.Length);
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;

            for (int i = 0; i < Retry_MAX; i++)
            {
                serialPort.Write(frame, 0, frame.Length);
                // A NAK or no answer within 5 s sends the frame again, and CAN gives up at once. A
                // block can therefore take up to 50 s before it fails.
                int answer = ReadAnswer(serialPort, 5 * 1000);
                if (answer == ACK)
                {
                    return true;
                }
                if (answer == CAN)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The next ACK, NAK or CAN within the time limit, or -1; other bytes are passed over.
        /// </summary>
        private int ReadAnswer(SerialPort serialPort, int timeout)
        {
            DateTime startTime = DateTime.Now;
            // Each ReadByte can block for up to the port's ReadTimeout, so the whole wait can run
            // past timeout by that much.
            while ((DateTime.Now - startTime).TotalMilliseconds < timeout)
            {
                int b = ReadByte(serialPort);
                if (b == ACK || b == NAK || b == CAN)
                {
                    return b;
                }
            }
            return -1;
        }

        private bool WaitFor(SerialPort serialPort, byte value, int timeout)
        {
            DateTime startTime = DateTime.Now;
            while ((DateTime.Now - startTime).TotalMilliseconds < timeout)
            {
                // Every byte other than value is read and discarded.
                if (ReadByte(serialPort) == value)
                {
                    return true;
                }
            }
            return false;
        }

        private int ReadByte(SerialPort serialPort)
        {
            try
            {
                return serialPort.ReadByte();
            }
            catch (TimeoutException)
            {
                // Only timeouts become -1. Other exceptions, such as a closed port, propagate to
                // the catch in Dfu.
                return -1;
            }
        }
        #endregion
    }
}
