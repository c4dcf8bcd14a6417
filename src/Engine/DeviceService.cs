/*
 * Drives one serial-attached device through text commands: a SerialPortHelper started in the
 * constructor sends each command, and GetCMDStatus judges the reply and yields key/value
 * parameters or record lines. GetDeviceBaseInfo has to succeed first, because it creates the
 * cached _Device from the "#SystemInfo" reply and sets its model and radio region; until then the
 * maintenance and configuration calls return false, null or NoConnection. Each guarded call
 * re-reads "#SystemInfo" through CheckEquipment. GetDeviceConfig and SetDeviceConfig pick a
 * per-model method by DType: reads fill _Device in place, and writes send a fixed command sequence
 * ending with "#DS". Dispose leaves configuration mode, then releases the port.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PritaLia.Common;
using PritaLia.Model;
using PritaLia.SerialPortUtility;

namespace PritaLia.Engine
{
    /// <summary>
    /// Holds one serial session and one cached device description. Every method runs on the
    /// caller's thread, including Thread.Sleep pauses: one second between configuration steps, five
    /// seconds after a restart and thirty seconds after a flash clear or reset. A full
    /// SetDeviceConfig for a TAG08 device with a radio region sleeps eight times, so it takes at
    /// least eight seconds.
    /// </summary>
    public class DeviceService
    {
        /// <summary>
        /// Created and started in the constructor and released in Dispose. Every command this class
        /// sends goes through it.
        /// </summary>
        SerialPortHelper Helper;
        /// <summary>
        /// Receives each string the helper reports through its own OnRevData, unchanged, by way of
        /// the handler the constructor attaches.
        /// </summary>
        public event Action<string> OnRevData;
        /// <summary>
        /// Used only by the top-level methods (mode switches, base info, maintenance commands and
        /// Dispose). The per-model GetDeviceConfig_* and SetDeviceConfig_* methods catch exceptions
        /// without logging them.
        /// </summary>
        LogUtil _logUtil = new LogUtil(typeof(DeviceService));
        /// <summary>
        /// Null until GetDeviceBaseInfo parses a reply with parameters. The only assignment creates
        /// a DeviceConfig, so the per-model methods can cast it back to DeviceConfig. They write
        /// their results into this same object, so a read changes the cached state that
        /// CheckEquipment and later calls use.
        /// </summary>
        Device _Device = null;

        /// <summary>
        /// Opens the session at once: the helper is built for the given port and baud rate, the
        /// forwarding handler is attached, and Start is called. Nothing is sent to the device here.
        /// Entering configuration mode and reading base info are separate calls the owner must
        /// make.
        /// </summary>
        public DeviceService(string portName, int baudRate)
        {
            Helper = new SerialPortHelper(portName, baudRate);
            // OnRevData is checked each time data arrives, not once at construction, so
            // subscribers added later still receive data, and data that arrives while nobody is
            // subscribed is dropped.
            Helper.OnRevData += (data) =>
            {
                if (OnRevData != null)
                {
                    OnRevData(data);
                }
            };
            // Start is called only after the handler is attached, so anything the helper reports
            // once started reaches the forwarding lambda.
            Helper.Start();
        }

        #region "a.CMD"

        /// <summary>
        /// 进入配置模式
        /// </summary>
        /// <returns></returns>
        public bool InConfiguration()
        {
            // Needs two confirmed steps in this order: "#Debug,Exit" under the "Debug" key, then
            // "#Configuration" under the "Configuration" key. Only the boolean from GetCMDStatus
            // counts; the parsed lines and parameters are discarded. If the first step fails, the
            // second is never sent and the method returns false.
            try
            {
                bool ret = false;
                // The same key value goes to the send call and to GetCMDStatus for each step, so
                // change them together.
                string cmdKey = "Debug";
                // The third argument true is used here, in ExitConfiguration and in Restart, while
                // CMD passes false. A null or empty reply counts as failure without calling
                // GetCMDStatus.
                string cmdVal = Helper.ExecutCMD(cmdKey, "#Debug,Exit", true);
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    // Only the boolean result is used; retDataLine and param exist because the
                    // overload needs out arguments.
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                // Stops before "#Configuration" is sent when the "Debug" step was not confirmed.
                if (!ret)
                {
                    return false;
                }

                // ret is reset so the second step is judged on its own reply and not on the first
                // step's result.
                ret = false;
                cmdKey = "Configuration";
                // Reached only after the "Debug" step returned a reply that GetCMDStatus accepted.
                cmdVal = Helper.ExecutCMD(cmdKey, "#Configuration", true);
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            // Any exception is logged and ends here as false.
            return false;
        }

        /// <summary>
        /// 退出配置模式
        /// </summary>
        /// <returns></returns>
        public bool ExitConfiguration()
        {
            // Reverses InConfiguration: "#Configuration,Exit" under the "Configuration" key, then
            // "#Debug" under the "Debug" key. Dispose calls this and ignores the result, so a
            // failed exit does not stop the port from being released.
            try
            {
                bool ret = false;
                string cmdKey = "Configuration";
                // The same "Configuration" key that InConfiguration used to enter the mode is used
                // to confirm leaving it.
                string cmdVal = Helper.ExecutCMD(cmdKey, "#Configuration,Exit", true);
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                // A failed exit from configuration returns false before "#Debug" is sent, so the
                // device gets no further command from this call.
                if (!ret)
                {
                    return false;
                }

                // The second step is reached only after the first was confirmed. It switches key
                // to "Debug" and clears ret again.
                ret = false;
                cmdKey = "Debug";
                cmdVal = Helper.ExecutCMD(cmdKey, "#Debug", true);
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Only the method name and the exception message reach the logger; the stack trace
                // is not passed on. The method then returns false.
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }
        #endregion

        #region "0.获取设备信息"
        /// <summary>
        /// 获取设备基础信息
        /// </summary>
        /// <returns></returns>
        public Device GetDeviceBaseInfo()
        {
            // Queries "#SystemInfo" and fills the cached _Device from its Type, Ver and IMEI
            // parameters, creating it on the first success. Later calls update and return the same
            // object, so fields the reply does not carry, such as values read by the per-model
            // methods, survive. Returns null when the reply is empty, GetCMDStatus rejects it, the
            // dictionary is null, or an exception is logged. In those cases _Device is left
            // unchanged.
            try
            {
                string cmdKey = "SystemInfo";
                // Queries go through TryExecutCMD, while the mode switches use ExecutCMD and the
                // long operations use ExecutLongCMD.
                string cmdVal = Helper.TryExecutCMD(cmdKey, "#SystemInfo");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        // A null dictionary skips the whole update, so a reply that GetCMDStatus
                        // accepts but carries no parameters still gives null.
                        if (param != null)
                        {
                            // Created once and then reused. A second device handled by the same
                            // service keeps every field the new reply does not overwrite.
                            if (_Device == null)
                            {
                                _Device = new DeviceConfig();
                            }

                            if (param.ContainsKey("Type"))
                            {
                                // Type has to split on '_' into exactly four parts: part 0 names
                                // the model and part 2 the radio region. For example,
                                // "TAG08_A_EU868_B" gives TAG08 and EU868, while "TAG08_EU868" has
                                // only two parts and gives Unknown with LoRaWan None.
                                string[] types = param["Type"].Split('_');
                                if (types == null || types.Length != 4)
                                {
                                    _Device.DType = DeviceType.Unknown;
                                }
                                // The prefix is upper-cased, so the match ignores case: "tag07",
                                // "TAG07" and "Tag07" all give TAG07.
                                else if (types[0].ToUpper() == "TAG07")
                                {
                                    _Device.DType = DeviceType.TAG07;
                                }
                                else if (types[0].ToUpper() == "TAG07B")
                                {
                                    _Device.DType = DeviceType.TAG07B;
                                }
                                else if (types[0].ToUpper() == "TAG08")
                                {
                                    _Device.DType = DeviceType.TAG08;
                                }
                                else if (types[0].ToUpper() == "TAG08B")
                                {
                                    _Device.DType = DeviceType.TAG08B;
                                }
                                else if (types[0].ToUpper() == "TAG08L")
                                {
                                    _Device.DType = DeviceType.TAG08L;
                                }
                                else if (types[0].ToUpper() == "TAG09")
                                {
                                    _Device.DType = DeviceType.TAG09;
                                }
                                else if (types[0].ToUpper() == "DTU01"
                                    || types[0].ToUpper() == "TAG11")
                                {
                                    // Two prefixes, "DTU01" and "TAG11", both select TAG11, so
                                    // both are read and written by the TAG11 methods.
                                    _Device.DType = DeviceType.TAG11;
                                }
                                else
                                {
                                    // Any other prefix gives Unknown. CheckEquipment then returns
                                    // false for this device, so every guarded operation is refused
                                    // until a later reply names a known model.
                                    _Device.DType = DeviceType.Unknown;
                                }

                                // LoRaWan is reset before matching, so a region part other than
                                // CN470, EU868 or US915 (compared after ToUpper) leaves it None.
                                // With None, the read methods skip the channel, EUI and AppKey
                                // queries, and the write methods send the "*06" time command.
                                _Device.LoRaWan = LoRaWanType.None;
                                // The length test is repeated here because the Unknown branch
                                // above can be reached with fewer than three parts. Without it,
                                // types[2] would throw, and the catch would return null.
                                if (types.Length == 4 && types[2].ToUpper() == "CN470")
                                {
                                    _Device.LoRaWan = LoRaWanType.CN470;
                                }
                                else if (types.Length == 4 && types[2].ToUpper() == "EU868")
                                {
                                    _Device.LoRaWan = LoRaWanType.EU868;
                                }
                                else if (types.Length == 4 && types[2].ToUpper() == "US915")
                                {
                                    _Device.LoRaWan = LoRaWanType.US915;
                                }
                            }
                            // Ver and IMEI are copied as received. When a key is missing, the
                            // previous value on the cached object stays.
                            if (param.ContainsKey("Ver"))
                            {
                                _Device.FirmwareVersion = param["Ver"];
                            }
                            if (param.ContainsKey("IMEI"))
                            {
                                // CheckEquipment later compares this DeviceID with the IMEI. The
                                // per-model read methods write the "#D500" ID parameter, with
                                // spaces removed, into the same property.
                                _Device.DeviceID = param["IMEI"];
                            }
                            // Returned even when Type, Ver and IMEI were all missing, so a
                            // non-null result does not prove that DType was set by this call.
                            return _Device;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 检查电脑是否发生替换
        /// </summary>
        /// <returns></returns>
        bool CheckEquipment()
        {
            // Runs before every guarded operation and sends its own "#SystemInfo" query. It
            // returns true only when the reply parses into a non-null dictionary, any IMEI matches
            // the stored DeviceID, and Debugging is not exactly "Enable". An Unknown type fails
            // before anything is sent. GetDeviceConfig and SetDeviceConfig report every false
            // result as UserReplacementDevice, including a failed read or debugging mode.
            if (_Device == null || _Device.DType == DeviceType.Unknown)
            {
                return false;
            }
            bool ret = false;
            try
            {
                // The same query as GetDeviceBaseInfo, but only IMEI and Debugging are examined,
                // and nothing in _Device is changed.
                string cmdKey = "SystemInfo";
                string cmdVal = Helper.TryExecutCMD(cmdKey, "#SystemInfo");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    // A rejected reply or a null dictionary leaves ret false, so the check fails
                    // without an exception.
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param != null)
                        {
                            if (param.ContainsKey("IMEI"))
                            {
                                string devID = param["IMEI"];
                                // A blank stored DeviceID, or a reply without IMEI, skips the
                                // comparison. Otherwise the compare is exact and case-sensitive:
                                // "AB12" and "ab12" differ. The stored value is whichever was
                                // written last: the IMEI from GetDeviceBaseInfo or the ID text
                                // from a per-model read.
                                if (!string.IsNullOrWhiteSpace(_Device.DeviceID) &&
                                    _Device.DeviceID != devID)
                                {
                                    return false;
                                }
                            }
                            // Only the exact string "Enable" fails the check; "enable", any other
                            // value or a missing key passes.
                            if (param.ContainsKey("Debugging") && param["Debugging"] == "Enable")
                            {
                                return false;
                            }
                            // Reached only when neither check rejected the reply; the reply need
                            // not contain IMEI or Debugging at all.
                            ret = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        public void CMD(string cmd)
        {
            // Sends a raw command with an empty key and false as the third argument, and ignores
            // any reply. Exceptions are logged and never rethrown, so a caller cannot tell whether
            // the send worked.
            try
            {
                Helper.ExecutCMD("", cmd, false);
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// 获取设备FLASH数据
        /// </summary>
        /// <param name="receiveDataLine"></param>
        /// <returns></returns>
        public bool GetData(out string[] receiveDataLine)
        {
            // Set to null first so that every false return leaves the output null.
            receiveDataLine = null;
            try
            {
                // Both guards run before "#DP". Because CheckEquipment sends its own "#SystemInfo"
                // query, each call costs one extra round trip.
                if (_Device == null)
                {
                    return false;
                }
                //检查设备是否发生替换
                if (!CheckEquipment())
                {
                    return false;
                }

                string cmdKey = "DP";
                // ExecutLongCMD is called here without a timeout argument, while ClearFlash and
                // Reset pass 1000 * 60 = 60000.
                string cmdVal = Helper.ExecutLongCMD(cmdKey, "#DP");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    string[] retRecordLine = null;
                    // This overload returns a second string array instead of a parameter
                    // dictionary. The record lines become the output, and the first array is
                    // discarded.
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out retRecordLine))
                    {
                        // Success depends only on GetCMDStatus, so whatever record array it
                        // returns, null or empty included, is passed to the caller with true.
                        receiveDataLine = retRecordLine;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 清空设备FLASH数据
        /// </summary>
        /// <returns></returns>
        public bool ClearFlash()
        {
            // Guarded like GetData, then sends "#DA" through ExecutLongCMD with a timeout argument
            // of 1000 * 60 = 60000. After a confirmed reply it blocks the caller for 1000 * 30 =
            // 30000 ms before returning true.
            try
            {
                if (_Device == null)
                {
                    return false;
                }
                //检查设备是否发生替换
                if (!CheckEquipment())
                {
                    return false;
                }

                string cmdKey = "DA";
                // The timeout argument is written as a product: 1000 * 60 gives 60000.
                string cmdVal = Helper.ExecutLongCMD(cmdKey, "#DA", 1000 * 60);
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        // The 30 s pause happens only on success; an empty or rejected reply
                        // returns false without waiting.
                        System.Threading.Thread.Sleep(1000 * 30);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 设备重启
        /// </summary>
        /// <returns></returns>
        public bool Restart()
        {
            // Sends "#DR" through ExecutCMD with true, like the mode switches, and not through the
            // long-command call that "#DA" and "#DO" use. A confirmed reply is followed by a 1000
            // * 5 = 5000 ms pause before true is returned.
            try
            {
                if (_Device == null)
                {
                    return false;
                }
                //检查设备是否发生替换
                if (!CheckEquipment())
                {
                    return false;
                }

                string cmdKey = "DR";
                // The key "DR" ties the reply check to this command, as with every other command
                // key in this class.
                string cmdVal = Helper.ExecutCMD(cmdKey, "#DR", true);
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        // Runs only after GetCMDStatus accepts the reply and blocks the calling
                        // thread for five seconds; a failed reply skips the wait.
                        System.Threading.Thread.Sleep(1000 * 5);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 设备恢复出厂
        /// </summary>
        /// <returns></returns>
        public bool Reset()
        {
            // Same pattern as ClearFlash with "#DO": a 60000 timeout argument to ExecutLongCMD,
            // then 30000 ms of sleep after a confirmed reply. Any failure returns false at once.
            try
            {
                if (_Device == null)
                {
                    return false;
                }
                //检查设备是否发生替换
                if (!CheckEquipment())
                {
                    return false;
                }

                string cmdKey = "DO";
                // The key "DO" is used both to send and to judge the reply, and the timeout
                // matches the one ClearFlash passes.
                string cmdVal = Helper.ExecutLongCMD(cmdKey, "#DO", 1000 * 60);
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        // This 30 s wait is the longest in the class and happens on the caller's
                        // thread.
                        System.Threading.Thread.Sleep(1000 * 30);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 设备固件升级
        /// </summary>
        /// <returns></returns>
        public bool Dfu()
        {
            // Passes the same two guards, then sends "#DU" through CMD and returns true without
            // reading any reply. Because CMD catches its own exceptions, true only means that both
            // guards passed and a send was attempted.
            try
            {
                if (_Device == null)
                {
                    return false;
                }
                //检查设备是否发生替换
                if (!CheckEquipment())
                {
                    return false;
                }

                // CMD sends with an empty key, so no reply is matched to this command.
                CMD("#DU");
                return true;
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }
        #endregion

        #region "1.TL1101S智能塑壳断路器温湿度无线变送器配置"
        /// <summary>
        /// 获取设备配置参数
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public ErrorCode GetDeviceConfig(out DeviceConfig deviceConfig)
        {
            // deviceConfig is null on every path except OK. The result is the cached _Device
            // itself, cast to DeviceConfig, so any change the caller makes to it also changes the
            // state this service holds.
            deviceConfig = null;
            if (_Device == null)
            {
                // NoConnection here means only that GetDeviceBaseInfo has not yet succeeded; the
                // port may well be open.
                return ErrorCode.NoConnection;
            }
            //检查设备是否发生替换
            if (!CheckEquipment())
            {
                // Covers every false result from CheckEquipment: a different IMEI, debugging
                // enabled, a failed "#SystemInfo" read or an exception.
                return ErrorCode.UserReplacementDevice;
            }

            // TAG08L has its own branch, but its method runs the TAG08 sequence. A DType with no
            // branch leaves deviceConfig null, which gives Error.
            if (_Device.DType == DeviceType.TAG07)
            {
                deviceConfig = GetDeviceConfig_TAG07();
            }
            else if (_Device.DType == DeviceType.TAG07B)
            {
                deviceConfig = GetDeviceConfig_TAG07B();
            }
            else if (_Device.DType == DeviceType.TAG08)
            {
                deviceConfig = GetDeviceConfig_TAG08();
            }
            else if (_Device.DType == DeviceType.TAG08B)
            {
                deviceConfig = GetDeviceConfig_TAG08B();
            }
            else if (_Device.DType == DeviceType.TAG08L)
            {
                deviceConfig = GetDeviceConfig_TAG08L();
            }
            else if (_Device.DType == DeviceType.TAG09)
            {
                deviceConfig = GetDeviceConfig_TAG09();
            }
            else if (_Device.DType == DeviceType.TAG11)
            {
                deviceConfig = GetDeviceConfig_TAG11();
            }
            // A model method returns null on its first failed query, so a partial read never gives
            // OK. Fields already written before the failure stay changed in _Device.
            if (deviceConfig != null)
            {
                return ErrorCode.OK;
            }
            return ErrorCode.Error;
        }

        /// <summary>
        /// 设置设备配置参数
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public ErrorCode SetDeviceConfig(DeviceConfig deviceConfig)
        {
            // Same guards as GetDeviceConfig. The cached DType picks the write method, not any
            // field of the argument. A null argument makes the chosen method throw inside its own
            // try and return false, which becomes Error.
            if (_Device == null)
            {
                return ErrorCode.NoConnection;
            }
            //检查设备是否发生替换
            if (!CheckEquipment())
            {
                return ErrorCode.UserReplacementDevice;
            }
            // Stays false for a DType with no branch, so such a device gives Error without any
            // command being sent.
            bool ret = false;
            if (_Device.DType == DeviceType.TAG07)
            {
                ret = SetDeviceConfig_TAG07(deviceConfig);
            }
            else if (_Device.DType == DeviceType.TAG07B)
            {
                ret = SetDeviceConfig_TAG07B(deviceConfig);
            }
            else if (_Device.DType == DeviceType.TAG08)
            {
                ret = SetDeviceConfig_TAG08(deviceConfig);
            }
            else if (_Device.DType == DeviceType.TAG08B)
            {
                ret = SetDeviceConfig_TAG08B(deviceConfig);
            }
            else if (_Device.DType == DeviceType.TAG08L)
            {
                ret = SetDeviceConfig_TAG08L(deviceConfig);
            }
            else if (_Device.DType == DeviceType.TAG09)
            {
                ret = SetDeviceConfig_TAG09(deviceConfig);
            }
            else if (_Device.DType == DeviceType.TAG11)
            {
                ret = SetDeviceConfig_TAG11(deviceConfig);
            }
            // True only when the model method's whole sequence was confirmed, ending with "#DS".
            // Error gives no hint which step failed.
            if (ret)
            {
                return ErrorCode.OK;
            }
            return ErrorCode.Error;
        }

        /// <summary>
        /// 读取设备配置参数
        /// </summary>
        public DeviceConfig GetDeviceConfig_TAG07()
        {
            // Reads settings one query at a time, as "#D5" plus a two-digit code;
            // string.Format("#D5{0}", "02") gives "#D502". Each step must be confirmed or the
            // method returns null. Parse errors inside a step are swallowed, and the step still
            // counts as done. Called directly, it skips the CheckEquipment guard that
            // GetDeviceConfig applies.
            if (_Device == null)
            {
                return null;
            }
            try
            {
                // The cast works because _Device is only ever created as a DeviceConfig.
                // deviceConfig and _Device are the same reference, so every field set below
                // changes the cached object.
                DeviceConfig deviceConfig = (DeviceConfig)_Device;

                #region "1.获取采集间隔"
                bool ret = false;
                string cmdKey = "CMD";
                // The "00" query is where the device ID comes from; its other parameters are not
                // read.
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "00"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("ID"))
                        {
                            // Spaces are stripped, so an ID reported as "01 02 03" is stored as
                            // "010203". This replaces the DeviceID that GetDeviceBaseInfo set from
                            // IMEI.
                            deviceConfig.DeviceID = param["ID"].Replace(" ", "");
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                // A one-second pause follows each query. With a radio region, this read sleeps
                // five times, so it takes at least five seconds.
                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "2.获取心跳间隔"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "02"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        // The inner try keeps a bad Per value from failing the read.
                        // Convert.ToInt32 throws on text such as "abc", HeartbeatInterval keeps
                        // its old value, and ret is still set.
                        try
                        {
                            if (param.ContainsKey("Per"))
                            {
                                deviceConfig.HeartbeatInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "10.本地时间"
                // DeviceTime comes from this computer's local clock at the moment of reading. No
                // query is sent for it, and the device's own clock is not read.
                deviceConfig.DeviceTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                #endregion

                #region "21.温湿度校准"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "42"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        // When Mode is present, both calibrations are first set to -1000, the
                        // value the write methods treat as calibration off. Only Mode "01" then
                        // fills TempCalibration; HumidityCalibration stays -1000 for this model.
                        // Without a Mode key, both keep their old values.
                        if (param.ContainsKey("Mode"))
                        {
                            deviceConfig.TempCalibration = -1000;
                            deviceConfig.HumidityCalibration = -1000;
                            if (param["Mode"] == "01")
                            {
                                try
                                {
                                    if (param.ContainsKey("TempCal"))
                                    {
                                        deviceConfig.TempCalibration = param["TempCal"].Replace("+", "")
                                            .Replace("C", "").ToDouble();
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // The radio queries run only for a region other than None. With None, the method
                // returns right after the calibration step.
                if (deviceConfig.LoRaWan != LoRaWanType.None)
                {
                    #region "5.信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "05"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            // Each region gets a newly sized array that replaces any earlier one:
                            // four slots for EU868, nine for CN470 and US915. Keys missing from
                            // the reply leave their slots null.
                            if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                            {
                                deviceConfig.EU868 = new string[4];
                                if (param.ContainsKey("freq1"))
                                {
                                    deviceConfig.EU868[0] = param["freq1"];
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.EU868[1] = param["freq2"];
                                }
                                if (param.ContainsKey("freq3"))
                                {
                                    deviceConfig.EU868[2] = param["freq3"];
                                }
                                if (param.ContainsKey("RX2freq"))
                                {
                                    deviceConfig.EU868[3] = param["RX2freq"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                            {
                                // Slots 0 to 7 hold the channel list and slot 8 holds freq2. The
                                // write method joins them back in that order.
                                deviceConfig.CN470 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    // Channel has to split on single spaces into exactly eight
                                    // parts after trimming, so "a b c d e f g h" fills slots 0 to
                                    // 7. A double space adds an empty part, the count is no longer
                                    // eight, and those slots stay null.
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.CN470[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.CN470[8] = param["freq2"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                            {
                                deviceConfig.US915 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.US915[i] = values[i];
                                        }
                                    }
                                }
                                // freq2 is stored even when the Channel list was rejected, so slot
                                // 8 can be set while slots 0 to 7 are null.
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.US915[8] = param["freq2"];
                                }
                            }

                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    // "#D511" returns AppEUI in its Val parameter, and "#D512" returns AppKey in
                    // the same-named parameter.
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "11"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                // Stored exactly as received, with no trimming or format check.
                                deviceConfig.AppEUI = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    // The last query of the read. No pause follows it, because the method returns
                    // right after.
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "12"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppKey = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }
                    #endregion
                }

                // Returned only after every required step was confirmed. The same object remains
                // in _Device.
                return deviceConfig;
            }
            catch (Exception)
            {
            }
            // Reached through the empty catch. A null dictionary from GetCMDStatus, for example,
            // throws at ContainsKey and ends here as null with nothing logged.
            return null;
        }

        /// <summary>
        /// Writes settings as star commands of the form "*NN,fields#", each confirmed under the key
        /// "CMD" and followed by a one-second pause. The first rejected step returns false. Later
        /// commands, including the final "#DS", are then not sent, and commands already accepted
        /// are not undone. Branching follows the argument's LoRaWan, not the cached device.
        /// </summary>
        public bool SetDeviceConfig_TAG07(DeviceConfig deviceConfig)
        {
            if (_Device == null)
            {
                return false;
            }
            try
            {

                #region "2.设置心跳间隔"
                bool ret = false;
                string cmdKey = "CMD";
                // The interval is written as an integer, so 300 gives "*02,300#".
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*02,{0}#", deviceConfig.HeartbeatInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                // Nothing else is sent after a rejected heartbeat write, including the "#DS" save.
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.温湿度校准"
                ret = false;
                cmdKey = "CMD";
                // -1000 is the off marker the read methods set. The test is exact equality, so any
                // other value, even -999.9, is sent as a calibration.
                if (deviceConfig.TempCalibration == -1000)
                {
                    // Calibration off is sent as mode 0 with both values zero.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,0,0,0#");
                }
                else
                {
                    // Positive values get an explicit "+", and zero and negative values get none.
                    // So 1.5 gives "*42,1,+1.5,0#", -0.5 gives "*42,1,-0.5,0#" and 0 gives
                    // "*42,1,0,0#". The humidity field is always 0 for this model. The double is
                    // formatted with the invariant culture, so the decimal separator is always ".".
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,1,"
                        + (deviceConfig.TempCalibration > 0 ? "+" + deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)) + ",0#");
                }
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // The time command depends on the argument's LoRaWan. None sends "*06" with a
                // two-digit year, and any region sends "*04" with a four-digit year. Both carry
                // six comma-separated fields: year, month, day, hour, minute and second. Every
                // field after the year has two digits, so minute 5 is written "05".
                if (deviceConfig.LoRaWan == LoRaWanType.None)
                {
                    #region "设置为NONE系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    // UtcNow is used, so the device receives UTC, while the read methods fill
                    // DeviceTime from local DateTime.Now.
                    DateTime now = DateTime.UtcNow;
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*06,"
                        + now.ToString("yy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }
                else
                {
                    #region "设置为其他系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    // Four-digit year, unlike the "*06" form in the None branch; the other five
                    // fields are formatted the same way.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*04,"
                        + now.ToString("yyyy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    // AppEUI is inserted as stored, without any check. A null value concatenates
                    // as empty and gives "*11,#".
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*11," + deviceConfig.AppEUI + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    // AppKey follows the same rule as AppEUI; a null value gives "*12,#".
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*12," + deviceConfig.AppKey + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "5.设置信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    // Channel values are joined with commas in array order, and null slots become
                    // empty fields. A CN470 array with only slot 8 set to X gives
                    // "*05,,,,,,,,,X#". If the array was never filled, string.Join throws on the
                    // null array and the catch returns false.
                    string cmdstr = "";
                    if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                    {
                        cmdstr = string.Join(",", deviceConfig.EU868);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                    {
                        cmdstr = string.Join(",", deviceConfig.CN470);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                    {
                        cmdstr = string.Join(",", deviceConfig.US915);
                    }
                    // With a LoRaWan that matches none of the three regions, cmdstr stays empty
                    // and "*05,#" is sent.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*05," + cmdstr + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }

                #region "保存配置"
                ret = false;
                // "#DS" is the last command. It is sent under its own key "DS" and only after
                // every earlier step was confirmed.
                cmdKey = "DS";
                cmdVal = Helper.TryExecutCMD(cmdKey, "#DS");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }
                #endregion

                // True requires every step, the save included, to have been confirmed.
                return true;
            }
            catch (Exception)
            {
            }
            // Also the result for a null deviceConfig, which throws at the first field access
            // inside the try.
            return false;
        }
        #endregion

        #region "2.TL1102S智能塑壳断路器温湿度无线变送器配置"
        /// <summary>
        /// Same query sequence and failure rules as GetDeviceConfig_TAG07. The one difference is
        /// that the calibration step also reads RhCal.
        /// </summary>
        public DeviceConfig GetDeviceConfig_TAG07B()
        {
            if (_Device == null)
            {
                return null;
            }
            try
            {
                // As in the other read methods, this is the cached _Device and not a copy.
                DeviceConfig deviceConfig = (DeviceConfig)_Device;

                #region "1.获取采集间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "00"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("ID"))
                        {
                            deviceConfig.DeviceID = param["ID"].Replace(" ", "");
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "2.获取心跳间隔"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "02"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Per"))
                            {
                                deviceConfig.HeartbeatInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "10.本地时间"
                deviceConfig.DeviceTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                #endregion

                #region "21.温湿度校准"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "42"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("Mode"))
                        {
                            deviceConfig.TempCalibration = -1000;
                            deviceConfig.HumidityCalibration = -1000;
                            // Only Mode "01" reads the values; any other mode leaves both
                            // calibrations at -1000.
                            if (param["Mode"] == "01")
                            {
                                try
                                {
                                    if (param.ContainsKey("TempCal"))
                                    {
                                        // "+1.5C" is parsed as 1.5 after the plus sign and "C" are
                                        // removed.
                                        deviceConfig.TempCalibration = param["TempCal"].Replace("+", "")
                                            .Replace("C", "").ToDouble();
                                    }

                                    // RhCal is parsed after TempCal in the same try. If TempCal
                                    // throws, humidity is not read and stays -1000. "+3.0%"
                                    // becomes "3.0".
                                    if (param.ContainsKey("RhCal"))
                                    {
                                        deviceConfig.HumidityCalibration = param["RhCal"].Replace("+", "")
                                            .Replace("%", "").ToDouble();
                                    }
                                }
                                catch (Exception) { }
                            }
                        }

                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // Radio settings are read only for a LoRaWan region, as in the TAG07 read.
                if (deviceConfig.LoRaWan != LoRaWanType.None)
                {
                    #region "5.信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "05"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                            {
                                deviceConfig.EU868 = new string[4];
                                if (param.ContainsKey("freq1"))
                                {
                                    deviceConfig.EU868[0] = param["freq1"];
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.EU868[1] = param["freq2"];
                                }
                                if (param.ContainsKey("freq3"))
                                {
                                    deviceConfig.EU868[2] = param["freq3"];
                                }
                                if (param.ContainsKey("RX2freq"))
                                {
                                    deviceConfig.EU868[3] = param["RX2freq"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                            {
                                deviceConfig.CN470 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.CN470[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.CN470[8] = param["freq2"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                            {
                                deviceConfig.US915 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.US915[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.US915[8] = param["freq2"];
                                }
                            }

                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "11"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppEUI = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "12"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppKey = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }
                    #endregion
                }

                // The returned object is _Device with the newly read fields written into it.
                return deviceConfig;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Same step order as SetDeviceConfig_TAG07. The only difference is that calibration sends
        /// the humidity value as a second field.
        /// </summary>
        public bool SetDeviceConfig_TAG07B(DeviceConfig deviceConfig)
        {
            if (_Device == null)
            {
                return false;
            }
            try
            {

                #region "2.设置心跳间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*02,{0}#", deviceConfig.HeartbeatInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.温湿度校准"
                ret = false;
                cmdKey = "CMD";
                // Only TempCalibration decides between off and on; HumidityCalibration is not
                // tested.
                if (deviceConfig.TempCalibration == -1000)
                {
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,0,0,0#");
                }
                else
                {
                    // Both fields follow the sign rule: TempCalibration 1.5 and
                    // HumidityCalibration -2 give "*42,1,+1.5,-2#". A HumidityCalibration still at
                    // -1000 is written as "-1000".
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,1,"
                        + (deviceConfig.TempCalibration > 0 ? "+" + deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)) + ","
                        + (deviceConfig.HumidityCalibration > 0 ? "+" + deviceConfig.HumidityCalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.HumidityCalibration.ToString(CultureInfo.InvariantCulture)) + "#");
                }
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // None sends the "*06" two-digit-year time and skips the EUI, AppKey and channel
                // writes.
                if (deviceConfig.LoRaWan == LoRaWanType.None)
                {
                    #region "设置为NONE系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*06,"
                        + now.ToString("yy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }
                else
                {
                    #region "设置为其他系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    // Region devices get the "*04" four-digit-year form before their network
                    // settings.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*04,"
                        + now.ToString("yyyy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    // Sent before the channel write, so an EUI rejection stops the sequence before
                    // any channel change.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*11," + deviceConfig.AppEUI + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*12," + deviceConfig.AppKey + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "5.设置信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    // If the matching array is null, string.Join throws and the method returns
                    // false without sending "*05".
                    string cmdstr = "";
                    if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                    {
                        cmdstr = string.Join(",", deviceConfig.EU868);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                    {
                        cmdstr = string.Join(",", deviceConfig.CN470);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                    {
                        cmdstr = string.Join(",", deviceConfig.US915);
                    }
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*05," + cmdstr + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }

                #region "保存配置"
                ret = false;
                cmdKey = "DS";
                // The save runs only after the time, network and channel steps for the chosen
                // branch have all been confirmed.
                cmdVal = Helper.TryExecutCMD(cmdKey, "#DS");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }
                #endregion

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #region "3.TL1101T智能塑壳断路器温湿度无线变送器配置"
        /// <summary>
        /// Adds two queries to the TAG07 sequence: alarm thresholds ("#D503") after the heartbeat,
        /// and buzzer time ("#D536") after the local time. Failure rules are unchanged: a rejected
        /// query returns null, and a parse error inside a step is swallowed.
        /// </summary>
        public DeviceConfig GetDeviceConfig_TAG08()
        {
            if (_Device == null)
            {
                return null;
            }
            try
            {
                DeviceConfig deviceConfig = (DeviceConfig)_Device;

                #region "1.获取采集间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "00"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("ID"))
                        {
                            deviceConfig.DeviceID = param["ID"].Replace(" ", "");
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "2.获取心跳间隔"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "02"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Per"))
                            {
                                deviceConfig.HeartbeatInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "3.获取温度湿度告警条件"
                ret = false;
                cmdKey = "CMD";
                // "#D503" returns the alarm switch, the temperature limits and an interval.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "03"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Mode"))
                            {
                                // Only Mode "01" enables the alarm; "00" or any other text
                                // disables it.
                                deviceConfig.IsOpenTempRH = param["Mode"] == "01" ? true : false;
                            }
                            if (param.ContainsKey("TempH"))
                            {
                                // Limits are parsed as received, with no sign or unit stripping,
                                // unlike the calibration values. All fields share one try, so if
                                // TempH throws, TempL and Per are skipped and keep their earlier
                                // values.
                                deviceConfig.HT = param["TempH"].ToDouble();
                            }
                            if (param.ContainsKey("TempL"))
                            {
                                deviceConfig.LT = param["TempL"].ToDouble();
                            }
                            if (param.ContainsKey("Per"))
                            {
                                // The key Per means TempRhInterval in this reply, but
                                // HeartbeatInterval in the "#D502" reply.
                                deviceConfig.TempRhInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "10.本地时间"
                // Local PC time at the moment of reading, as in the other read methods.
                deviceConfig.DeviceTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                #endregion

                #region "17.蜂鸣器报警时长"
                ret = false;
                cmdKey = "CMD";
                // "#D536" carries the buzzer time in Val.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "36"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Val"))
                            {
                                // A numeric Val such as "10" becomes 10. Non-numeric text throws,
                                // and BuzzerTime keeps its old value.
                                deviceConfig.BuzzerTime = Convert.ToInt32(param["Val"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.温湿度校准"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "42"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("Mode"))
                        {
                            // -1000 marks calibration off. Only the temperature value is read for
                            // this model.
                            deviceConfig.TempCalibration = -1000;
                            deviceConfig.HumidityCalibration = -1000;
                            if (param["Mode"] == "01")
                            {
                                try
                                {
                                    if (param.ContainsKey("TempCal"))
                                    {
                                        deviceConfig.TempCalibration = param["TempCal"].Replace("+", "")
                                            .Replace("C", "").ToDouble();
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // Radio queries follow only for a LoRaWan region. With None, the method returns
                // after calibration.
                if (deviceConfig.LoRaWan != LoRaWanType.None)
                {
                    #region "5.信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "05"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                            {
                                deviceConfig.EU868 = new string[4];
                                if (param.ContainsKey("freq1"))
                                {
                                    deviceConfig.EU868[0] = param["freq1"];
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.EU868[1] = param["freq2"];
                                }
                                if (param.ContainsKey("freq3"))
                                {
                                    deviceConfig.EU868[2] = param["freq3"];
                                }
                                if (param.ContainsKey("RX2freq"))
                                {
                                    deviceConfig.EU868[3] = param["RX2freq"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                            {
                                deviceConfig.CN470 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.CN470[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.CN470[8] = param["freq2"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                            {
                                deviceConfig.US915 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.US915[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.US915[8] = param["freq2"];
                                }
                            }

                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "11"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppEUI = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "12"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppKey = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }
                    #endregion
                }

                // With a region, this read sleeps seven times, after every query except the last.
                return deviceConfig;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Like SetDeviceConfig_TAG07, with the alarm and buzzer writes inserted after the
        /// heartbeat. Calibration sends temperature only. With a region, eight one-second pauses
        /// run before the save.
        /// </summary>
        public bool SetDeviceConfig_TAG08(DeviceConfig deviceConfig)
        {
            if (_Device == null)
            {
                return false;
            }
            try
            {

                #region "2.设置心跳间隔"
                bool ret = false;
                string cmdKey = "CMD";
                // The integer heartbeat uses the same "*02" form as the other models.
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*02,{0}#", deviceConfig.HeartbeatInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "3.设置温度湿度告警条件"
                ret = false;
                cmdKey = "CMD";
                // Four fields: the switch as 1 or 0, then high, low and interval. For example,
                // enabled, 50, -10 and 60 give "*03,1,50,-10,60#". The doubles are written with
                // the invariant culture's "." separator.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format(CultureInfo.InvariantCulture, "*03,{0},{1},{2},{3}#",
                    deviceConfig.IsOpenTempRH == true ? 1 : 0,
                    deviceConfig.HT,
                    deviceConfig.LT,
                    deviceConfig.TempRhInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "17.设置蜂鸣器报警时长"
                ret = false;
                cmdKey = "CMD";
                // Buzzer time is written as an integer, so 10 gives "*36,10#".
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*36,{0}#", deviceConfig.BuzzerTime));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.温湿度校准"
                ret = false;
                cmdKey = "CMD";
                // Exact match on the -1000 sentinel chooses "*42,0,0,0#". Any other value sends
                // mode 1 with the humidity field fixed at 0.
                if (deviceConfig.TempCalibration == -1000)
                {
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,0,0,0#");
                }
                else
                {
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,1,"
                        + (deviceConfig.TempCalibration > 0 ? "+" + deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)) + ",0#");
                }
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // The argument's LoRaWan chooses between the "*06" and "*04" time forms, as in the
                // TAG07 write.
                if (deviceConfig.LoRaWan == LoRaWanType.None)
                {
                    #region "设置为NONE系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*06,"
                        + now.ToString("yy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }
                else
                {
                    #region "设置为其他系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*04,"
                        + now.ToString("yyyy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    // AppEUI and AppKey are inserted as stored, each followed by a one-second
                    // pause.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*11," + deviceConfig.AppEUI + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*12," + deviceConfig.AppKey + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "5.设置信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    string cmdstr = "";
                    if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                    {
                        cmdstr = string.Join(",", deviceConfig.EU868);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                    {
                        cmdstr = string.Join(",", deviceConfig.CN470);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                    {
                        cmdstr = string.Join(",", deviceConfig.US915);
                    }
                    // The joined channel list from the argument's region array; a null array
                    // throws and gives false.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*05," + cmdstr + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }

                #region "保存配置"
                ret = false;
                cmdKey = "DS";
                // Final save, sent only after every earlier write was confirmed.
                cmdVal = Helper.TryExecutCMD(cmdKey, "#DS");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }
                #endregion

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #region "4.TL1102T智能塑壳断路器温湿度无线变送器配置"
        /// <summary>
        /// Same sequence as GetDeviceConfig_TAG08, with humidity limits added to the alarm step and
        /// RhCal added to the calibration step.
        /// </summary>
        public DeviceConfig GetDeviceConfig_TAG08B()
        {
            if (_Device == null)
            {
                return null;
            }
            try
            {
                DeviceConfig deviceConfig = (DeviceConfig)_Device;

                #region "1.获取采集间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "00"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("ID"))
                        {
                            deviceConfig.DeviceID = param["ID"].Replace(" ", "");
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "2.获取心跳间隔"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "02"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Per"))
                            {
                                deviceConfig.HeartbeatInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "3.获取温度湿度告警条件"
                ret = false;
                cmdKey = "CMD";
                // The same "#D503" query as TAG08, but this reply also yields RhH and RhL.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "03"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Mode"))
                            {
                                deviceConfig.IsOpenTempRH = param["Mode"] == "01" ? true : false;
                            }
                            if (param.ContainsKey("TempH"))
                            {
                                deviceConfig.HT = param["TempH"].ToDouble();
                            }
                            if (param.ContainsKey("TempL"))
                            {
                                deviceConfig.LT = param["TempL"].ToDouble();
                            }
                            // The humidity limits come after TempH and TempL in the same try, so a
                            // bad temperature value leaves them unread.
                            if (param.ContainsKey("RhH"))
                            {
                                deviceConfig.HH = param["RhH"].ToDouble();
                            }
                            if (param.ContainsKey("RhL"))
                            {
                                deviceConfig.LH = param["RhL"].ToDouble();
                            }
                            if (param.ContainsKey("Per"))
                            {
                                // Per is read last, so an earlier parse failure leaves
                                // TempRhInterval unchanged.
                                deviceConfig.TempRhInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "10.本地时间"
                deviceConfig.DeviceTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                #endregion

                #region "17.蜂鸣器报警时长"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "36"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.BuzzerTime = Convert.ToInt32(param["Val"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.温湿度校准"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "42"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("Mode"))
                        {
                            deviceConfig.TempCalibration = -1000;
                            deviceConfig.HumidityCalibration = -1000;
                            // Both calibrations start at -1000, and Mode "01" fills them from
                            // TempCal and RhCal.
                            if (param["Mode"] == "01")
                            {
                                try
                                {
                                    if (param.ContainsKey("TempCal"))
                                    {
                                        deviceConfig.TempCalibration = param["TempCal"].Replace("+", "")
                                            .Replace("C", "").ToDouble();
                                    }

                                    // "+2.5%" becomes 2.5. If TempCal threw first, this is skipped
                                    // and humidity stays -1000.
                                    if (param.ContainsKey("RhCal"))
                                    {
                                        deviceConfig.HumidityCalibration = param["RhCal"].Replace("+", "")
                                            .Replace("%", "").ToDouble();
                                    }
                                }
                                catch (Exception) { }
                            }
                        }

                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // Region-only queries follow. The channel parsing is identical to the other
                // models.
                if (deviceConfig.LoRaWan != LoRaWanType.None)
                {
                    #region "5.信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "05"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                            {
                                deviceConfig.EU868 = new string[4];
                                if (param.ContainsKey("freq1"))
                                {
                                    deviceConfig.EU868[0] = param["freq1"];
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.EU868[1] = param["freq2"];
                                }
                                if (param.ContainsKey("freq3"))
                                {
                                    deviceConfig.EU868[2] = param["freq3"];
                                }
                                if (param.ContainsKey("RX2freq"))
                                {
                                    deviceConfig.EU868[3] = param["RX2freq"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                            {
                                deviceConfig.CN470 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.CN470[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.CN470[8] = param["freq2"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                            {
                                deviceConfig.US915 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.US915[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.US915[8] = param["freq2"];
                                }
                            }

                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "11"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppEUI = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "12"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppKey = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }
                    #endregion
                }

                // Same reference as _Device, filled in place.
                return deviceConfig;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// TAG08 write order with a six-field alarm command and a two-value calibration.
        /// </summary>
        public bool SetDeviceConfig_TAG08B(DeviceConfig deviceConfig)
        {
            if (_Device == null)
            {
                return false;
            }
            try
            {

                #region "2.设置心跳间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*02,{0}#", deviceConfig.HeartbeatInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "3.设置温度湿度告警条件"
                ret = false;
                cmdKey = "CMD";
                // Six fields in order: switch, HT, LT, HH, LH and interval. Enabled, 50, -10, 80,
                // 20 and 60 give "*03,1,50,-10,80,20,60#", written with the invariant culture.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format(CultureInfo.InvariantCulture, "*03,{0},{1},{2},{3},{4},{5}#",
                    deviceConfig.IsOpenTempRH == true ? 1 : 0,
                    deviceConfig.HT,
                    deviceConfig.LT,
                    deviceConfig.HH,
                    deviceConfig.LH,
                    deviceConfig.TempRhInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "17.设置蜂鸣器报警时长"
                ret = false;
                cmdKey = "CMD";
                // Integer buzzer time, confirmed before calibration is sent.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*36,{0}#", deviceConfig.BuzzerTime));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.温湿度校准"
                ret = false;
                cmdKey = "CMD";
                if (deviceConfig.TempCalibration == -1000)
                {
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,0,0,0#");
                }
                else
                {
                    // Same sign rule as TAG07B: 0.8 and 0 give "*42,1,+0.8,0#", since zero gets no
                    // plus sign.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,1,"
                        + (deviceConfig.TempCalibration > 0 ? "+" + deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)) + ","
                        + (deviceConfig.HumidityCalibration > 0 ? "+" + deviceConfig.HumidityCalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.HumidityCalibration.ToString(CultureInfo.InvariantCulture)) + "#");
                }
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // None takes the two-digit-year time and goes straight to the save.
                if (deviceConfig.LoRaWan == LoRaWanType.None)
                {
                    #region "设置为NONE系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*06,"
                        + now.ToString("yy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }
                else
                {
                    #region "设置为其他系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*04,"
                        + now.ToString("yyyy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*11," + deviceConfig.AppEUI + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*12," + deviceConfig.AppKey + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "5.设置信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    string cmdstr = "";
                    if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                    {
                        cmdstr = string.Join(",", deviceConfig.EU868);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                    {
                        cmdstr = string.Join(",", deviceConfig.CN470);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                    {
                        cmdstr = string.Join(",", deviceConfig.US915);
                    }
                    // The channel write is the last step before the save in the region branch.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*05," + cmdstr + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }

                #region "保存配置"
                ret = false;
                cmdKey = "DS";
                // "#DS" confirms the whole sequence; its rejection is the only failure left after
                // the channel write.
                cmdVal = Helper.TryExecutCMD(cmdKey, "#DS");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }
                #endregion

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #region "5.TL1101TL智能塑壳断路器温湿度无线变送(支持超低功耗模式)配置"
        /// <summary>
        /// 读取设备配置参数
        /// </summary>
        public DeviceConfig GetDeviceConfig_TAG08L()
        {
            // Delegates entirely to the TAG08 read, so both types use the same queries and
            // parsing.
            return GetDeviceConfig_TAG08();
        }

        public bool SetDeviceConfig_TAG08L(DeviceConfig deviceConfig)
        {
            // Delegates to the TAG08 write, so both types send the same command sequence.
            return SetDeviceConfig_TAG08(deviceConfig);
        }
        #endregion

        #region "6.TL1101T温度变送器配置"
        /// <summary>
        /// ：TL1101T温度变送器
        /// </summary>

        public DeviceConfig GetDeviceConfig_TAG09()
        {
            // Has no radio steps at any LoRaWan setting. After the TAG08-style heartbeat, alarm,
            // buzzer and temperature calibration queries, it reads the two sensor types with
            // "#D550", which is not followed by a pause.
            if (_Device == null)
            {
                return null;
            }
            try
            {
                DeviceConfig deviceConfig = (DeviceConfig)_Device;

                #region "1.获取采集间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "00"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("ID"))
                        {
                            deviceConfig.DeviceID = param["ID"].Replace(" ", "");
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "2.获取心跳间隔"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "02"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Per"))
                            {
                                deviceConfig.HeartbeatInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "3.获取温度湿度告警条件"
                ret = false;
                cmdKey = "CMD";
                // Temperature limits and interval only; humidity limits are not read for this
                // model.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "03"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Mode"))
                            {
                                deviceConfig.IsOpenTempRH = param["Mode"] == "01" ? true : false;
                            }
                            if (param.ContainsKey("TempH"))
                            {
                                deviceConfig.HT = param["TempH"].ToDouble();
                            }
                            if (param.ContainsKey("TempL"))
                            {
                                deviceConfig.LT = param["TempL"].ToDouble();
                            }
                            if (param.ContainsKey("Per"))
                            {
                                deviceConfig.TempRhInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "10.本地时间"
                deviceConfig.DeviceTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                #endregion

                #region "17.蜂鸣器报警时长"
                ret = false;
                cmdKey = "CMD";
                // The buzzer query and parsing are identical to TAG08.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "36"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.BuzzerTime = Convert.ToInt32(param["Val"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.温度校准"
                ret = false;
                cmdKey = "CMD";
                // Only TempCal is read, and HumidityCalibration is left at -1000 whenever Mode is
                // present.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "42"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("Mode"))
                        {
                            deviceConfig.TempCalibration = -1000;
                            deviceConfig.HumidityCalibration = -1000;
                            if (param["Mode"] == "01")
                            {
                                try
                                {
                                    if (param.ContainsKey("TempCal"))
                                    {
                                        deviceConfig.TempCalibration = param["TempCal"].Replace("+", "")
                                            .Replace("C", "").ToDouble();
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "24.传感器类型"
                // "#D550" reports channel1 and channel2 sensor types.
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "50"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("channel1"))
                        {
                            // Sensor type is reduced to 0 or 1: "00" gives 0, and any other text
                            // such as "01" or "02" gives 1. A missing key keeps the previous
                            // value.
                            deviceConfig.SensorTypeT1 = param["channel1"] == "00" ? 0 : 1;
                        }
                        if (param.ContainsKey("channel2"))
                        {
                            // channel2 follows the same 0 or 1 rule.
                            deviceConfig.SensorTypeT2 = param["channel2"] == "00" ? 0 : 1;
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }
                #endregion

                // Reached after the sensor-type step; there are no LoRaWan steps in this read.
                return deviceConfig;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Sends no channel, EUI or AppKey commands and always uses "*06" with a two-digit year,
        /// whatever LoRaWan holds. It also adds a sensor-type write before the time.
        /// </summary>
        public bool SetDeviceConfig_TAG09(DeviceConfig deviceConfig)
        {
            if (_Device == null)
            {
                return false;
            }
            try
            {

                #region "2.设置心跳间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*02,{0}#", deviceConfig.HeartbeatInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "3.设置温度湿度告警条件"
                ret = false;
                cmdKey = "CMD";
                // Four fields, as for TAG08: switch, HT, LT and interval.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format(CultureInfo.InvariantCulture, "*03,{0},{1},{2},{3}#",
                    deviceConfig.IsOpenTempRH == true ? 1 : 0,
                    deviceConfig.HT,
                    deviceConfig.LT,
                    deviceConfig.TempRhInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "17.设置蜂鸣器报警时长"
                ret = false;
                cmdKey = "CMD";
                // The integer buzzer write is followed by the usual one-second pause.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*36,{0}#", deviceConfig.BuzzerTime));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.温度校准"
                ret = false;
                cmdKey = "CMD";
                // The -1000 sentinel selects "*42,0,0,0#"; otherwise mode 1 is sent with the
                // humidity field fixed at 0.
                if (deviceConfig.TempCalibration == -1000)
                {
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,0,0,0#");
                }
                else
                {
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,1,"
                        + (deviceConfig.TempCalibration > 0 ? "+" + deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.TempCalibration.ToString(CultureInfo.InvariantCulture)) + ",0#");
                }
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }
                #endregion

                #region "24.传感器类型"
                // No pause separates the calibration step from this one, unlike the other steps.
                ret = false;
                cmdKey = "CMD";
                // The command carries one field, SensorTypeT1, so 1 gives "*50,1#".
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*50,{0}#", deviceConfig.SensorTypeT1));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "设置系统时间"
                ret = false;
                cmdKey = "CMD";
                // UTC time in the "*06" two-digit-year form, used unconditionally for this model.
                DateTime now = DateTime.UtcNow;
                cmdVal = Helper.TryExecutCMD(cmdKey, "*06,"
                    + now.ToString("yy") + ","
                    + now.ToString("MM") + ","
                    + now.ToString("dd") + ","
                    + now.ToString("HH") + ","
                    + now.ToString("mm") + ","
                    + now.ToString("ss") + "#");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "保存配置"
                ret = false;
                cmdKey = "DS";
                // Save is sent only after the time write succeeded.
                cmdVal = Helper.TryExecutCMD(cmdKey, "#DS");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }
                #endregion

                // Five one-second pauses have run by this point.
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #region "7.DTU01配置"
        /// <summary>
        /// ：DTU01
        /// </summary>
        /// <returns></returns>

        public DeviceConfig GetDeviceConfig_TAG11()
        {
            // TAG08-style sequence in which the alarm step reads analog limits and the calibration
            // step reads voltage and current offsets. Radio queries follow for a LoRaWan region.
            if (_Device == null)
            {
                return null;
            }
            try
            {
                DeviceConfig deviceConfig = (DeviceConfig)_Device;

                #region "1.获取采集间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "00"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        if (param.ContainsKey("ID"))
                        {
                            deviceConfig.DeviceID = param["ID"].Replace(" ", "");
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "2.获取心跳间隔"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "02"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Per"))
                            {
                                deviceConfig.HeartbeatInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "3.获取模拟量告警条件"
                ret = false;
                cmdKey = "CMD";
                // The same "#D503" code as the other models, but this reply is parsed for analog
                // limits.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "03"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Mode"))
                            {
                                // Mode "01" enables IsOpenAV. Six keys are read in one try: Mode,
                                // HighAI, LowAI, HighMA, LowMA and Per, so an early parse failure
                                // skips the rest.
                                deviceConfig.IsOpenAV = param["Mode"] == "01" ? true : false;
                            }
                            if (param.ContainsKey("HighAI"))
                            {
                                // HighAI and LowAI go to HV and LV; HighMA and LowMA go to HA and
                                // LA.
                                deviceConfig.HV = param["HighAI"].ToDouble();
                            }
                            if (param.ContainsKey("LowAI"))
                            {
                                deviceConfig.LV = param["LowAI"].ToDouble();
                            }

                            if (param.ContainsKey("HighMA"))
                            {
                                deviceConfig.HA = param["HighMA"].ToDouble();
                            }
                            if (param.ContainsKey("LowMA"))
                            {
                                deviceConfig.LA = param["LowMA"].ToDouble();
                            }
                            if (param.ContainsKey("Per"))
                            {
                                // Per here sets AVInterval, not the heartbeat.
                                deviceConfig.AVInterval = Convert.ToInt32(param["Per"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "10.本地时间"
                deviceConfig.DeviceTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                #endregion

                #region "17.蜂鸣器报警时长"
                ret = false;
                cmdKey = "CMD";
                // The buzzer query is the same as for TAG08 and TAG09.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "36"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        try
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.BuzzerTime = Convert.ToInt32(param["Val"]);
                            }
                        }
                        catch (Exception) { }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.获取电流电压校准"
                ret = false;
                cmdKey = "CMD";
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "42"));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        // VCalibration and ACalibration use the same -1000 off marker as the
                        // temperature calibrations.
                        if (param.ContainsKey("Mode"))
                        {
                            deviceConfig.VCalibration = -1000;
                            deviceConfig.ACalibration = -1000;
                            if (param["Mode"] == "01")
                            {
                                try
                                {
                                    if (param.ContainsKey("AI Cal"))
                                    {
                                        deviceConfig.VCalibration = param["AI Cal"].Replace("+", "").ToDouble();
                                    }
                                    if (param.ContainsKey("MA Cal"))
                                    {
                                        // Parsed after the voltage value in the same try, so a
                                        // voltage parse failure leaves ACalibration at -1000.
                                        deviceConfig.ACalibration = param["MA Cal"].Replace("+", "").ToDouble();
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return null;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // Radio queries run only for a LoRaWan region, with the same parsing as the other
                // models.
                if (deviceConfig.LoRaWan != LoRaWanType.None)
                {
                    #region "5.信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "05"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                            {
                                deviceConfig.EU868 = new string[4];
                                if (param.ContainsKey("freq1"))
                                {
                                    deviceConfig.EU868[0] = param["freq1"];
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.EU868[1] = param["freq2"];
                                }
                                if (param.ContainsKey("freq3"))
                                {
                                    deviceConfig.EU868[2] = param["freq3"];
                                }
                                if (param.ContainsKey("RX2freq"))
                                {
                                    deviceConfig.EU868[3] = param["RX2freq"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                            {
                                deviceConfig.CN470 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.CN470[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.CN470[8] = param["freq2"];
                                }
                            }
                            else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                            {
                                deviceConfig.US915 = new string[9];
                                if (param.ContainsKey("Channel"))
                                {
                                    string[] values = param["Channel"].Trim().Split(' ');
                                    if (values != null && values.Length == 8)
                                    {
                                        for (int i = 0; i < 8; i++)
                                        {
                                            deviceConfig.US915[i] = values[i];
                                        }
                                    }
                                }
                                if (param.ContainsKey("freq2"))
                                {
                                    deviceConfig.US915[8] = param["freq2"];
                                }
                            }

                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "11"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppEUI = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("#D5{0}", "12"));
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            if (param.ContainsKey("Val"))
                            {
                                deviceConfig.AppKey = param["Val"];
                            }
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return null;
                    }
                    #endregion
                }

                // The cached _Device with the analog and radio fields written into it.
                return deviceConfig;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Follows the TAG08 write order. The alarm step sends analog limits, and the calibration
        /// step sends voltage and current.
        /// </summary>
        public bool SetDeviceConfig_TAG11(DeviceConfig deviceConfig)
        {
            if (_Device == null)
            {
                return false;
            }
            try
            {

                #region "2.设置心跳间隔"
                bool ret = false;
                string cmdKey = "CMD";
                string cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*02,{0}#", deviceConfig.HeartbeatInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "3.设置模拟量告警条件"
                ret = false;
                cmdKey = "CMD";
                // Fields in order: switch, HV, LV, HA, LA and AVInterval. Disabled, 10, 0, 20, 4
                // and 30 give "*03,0,10,0,20,4,30#".
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format(CultureInfo.InvariantCulture, "*03,{0},{1},{2},{3},{4},{5}#",
                    deviceConfig.IsOpenAV == true ? 1 : 0,
                    deviceConfig.HV,
                    deviceConfig.LV,
                    deviceConfig.HA,
                    deviceConfig.LA,
                    deviceConfig.AVInterval));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "17.设置蜂鸣器报警时长"
                ret = false;
                cmdKey = "CMD";
                // Integer buzzer time, as in the other models.
                cmdVal = Helper.TryExecutCMD(cmdKey, string.Format("*36,{0}#", deviceConfig.BuzzerTime));
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region "21.设置电流电压校准"
                ret = false;
                cmdKey = "CMD";
                // The mode is chosen by VCalibration alone; ACalibration is not tested against
                // -1000.
                if (deviceConfig.VCalibration == -1000)
                {
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,0,0,0#");
                }
                else
                {
                    // Sign rule applied to both: VCalibration -1 and ACalibration 0.5 give
                    // "*42,1,-1,+0.5#".
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*42,1,"
                        + (deviceConfig.VCalibration > 0 ? "+" + deviceConfig.VCalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.VCalibration.ToString(CultureInfo.InvariantCulture)) + ","
                        + (deviceConfig.ACalibration > 0 ? "+" + deviceConfig.ACalibration.ToString(CultureInfo.InvariantCulture)
                            : deviceConfig.ACalibration.ToString(CultureInfo.InvariantCulture)) + "#");
                }
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(1000);
                #endregion

                // None sends the "*06" time; a region sends "*04" followed by the network and
                // channel writes.
                if (deviceConfig.LoRaWan == LoRaWanType.None)
                {
                    #region "设置为NONE系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*06,"
                        + now.ToString("yy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }
                else
                {
                    #region "设置为其他系统时间"
                    ret = false;
                    cmdKey = "CMD";
                    DateTime now = DateTime.UtcNow;
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*04,"
                        + now.ToString("yyyy") + ","
                        + now.ToString("MM") + ","
                        + now.ToString("dd") + ","
                        + now.ToString("HH") + ","
                        + now.ToString("mm") + ","
                        + now.ToString("ss") + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "8.入网EUI"
                    ret = false;
                    cmdKey = "CMD";
                    // AppEUI and AppKey are written as stored, before the channel list.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*11," + deviceConfig.AppEUI + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "9.入网密钥AppKey"
                    ret = false;
                    cmdKey = "CMD";
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*12," + deviceConfig.AppKey + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region "5.设置信道频率"
                    ret = false;
                    cmdKey = "CMD";
                    string cmdstr = "";
                    if (deviceConfig.LoRaWan == LoRaWanType.EU868)
                    {
                        cmdstr = string.Join(",", deviceConfig.EU868);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.CN470)
                    {
                        cmdstr = string.Join(",", deviceConfig.CN470);
                    }
                    else if (deviceConfig.LoRaWan == LoRaWanType.US915)
                    {
                        cmdstr = string.Join(",", deviceConfig.US915);
                    }
                    // A LoRaWan outside the three regions sends "*05,#"; a null region array
                    // throws and returns false.
                    cmdVal = Helper.TryExecutCMD(cmdKey, "*05," + cmdstr + "#");
                    if (!string.IsNullOrEmpty(cmdVal))
                    {
                        string[] retDataLine = null;
                        Dictionary<string, string> param = null;
                        if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                        {
                            ret = true;
                        }
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    System.Threading.Thread.Sleep(1000);
                    #endregion
                }

                #region "保存配置"
                ret = false;
                cmdKey = "DS";
                // The closing "#DS" save, sent only when every earlier step in the chosen branch
                // was confirmed.
                cmdVal = Helper.TryExecutCMD(cmdKey, "#DS");
                if (!string.IsNullOrEmpty(cmdVal))
                {
                    string[] retDataLine = null;
                    Dictionary<string, string> param = null;
                    if (Helper.GetCMDStatus(cmdKey, cmdVal, out retDataLine, out param))
                    {
                        ret = true;
                    }
                }
                if (!ret)
                {
                    return false;
                }
                #endregion

                // True means every command, the save included, was confirmed.
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        #endregion



        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Leaves configuration mode before the port is released. ExitConfiguration catches
                // its own errors and returns false, which is ignored here.
                ExitConfiguration();
                // Reached whether or not the mode exit succeeded, since ExitConfiguration does not
                // throw out of its own try.
                Helper.Dispose();
            }
            catch (Exception ex)
            {
                // Only an exception from Helper.Dispose can reach this catch. It is logged with
                // the method name and message.
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }
    }
}
