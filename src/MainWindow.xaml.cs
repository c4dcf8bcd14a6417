/*
 * Drives the main window of a desktop tool that talks to one device through AppServer: it shows
 * the device's identity, reads and writes its configuration, exports its logged records to CSV,
 * clears, resets or restarts it, sends a firmware file and shows a debug console. Button handlers
 * put the UI into a busy state and start a request on AppServer. AppServer answers through events
 * wired in the constructor; each handler queues its UI work with Dispatcher.BeginInvoke, clears
 * the busy state and, on failure, disposes the connection. The shared _Config holds the last
 * configuration read: ShowConfig copies it into the controls, and GetDeviceConfig reads the
 * controls back into it before a write. A one-second timer puts the status back to its idle text
 * when nothing has happened for a while.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

using Microsoft.Win32;

using System.Timers;
using System.Globalization;
using System.Configuration;

using PritaLia.Common;
using PritaLia.Model;
using PritaLia.WpfControls;
using PritaLia.Properties;

namespace PritaLia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Logger used only by the data export handler, to record exceptions raised while building
        /// or saving the CSV file.
        /// </summary>
        private LogUtil _logUtil = new LogUtil(typeof(MainWindow));

        /// <summary>
        /// Single connection object for the window's lifetime, created once in the constructor.
        /// Every request and event below goes through it. Dispose ends a session, and
        /// btnConnect_Click calls Start on the same instance to begin a new one.
        /// </summary>
        private AppServer _AppServer;
        /// <summary>
        /// Raises Elapsed every 1000 ms on a thread-pool thread rather than the UI thread, so its
        /// handler reaches the UI only through SetStatus, which queues the update on the
        /// dispatcher.
        /// </summary>
        public System.Timers.Timer _Timer;
        /// <summary>
        /// Last configuration received from the device. It is null before any read and while a read
        /// is pending. GetDeviceConfig edits this same object in place, and the data export reads
        /// its DType and DeviceID.
        /// </summary>
        public DeviceConfig _Config;

        /// <summary>
        /// Set only by ShowMenu. The config-read handler checks it to decide whether to jump to the
        /// settings page, and the config-write handler checks it to choose between a dialog and a
        /// toast.
        /// </summary>
        public int MenuIndex = 0; //0 设备信息 1 高级设置 2 升级固件 3 调试模式

        /// <summary>
        /// Flipped by btnDebugMode_Click as soon as a mode change is requested, before the device
        /// answers. While it is true, OnRevCOMLog forwards received text to the console.
        /// OnDisconnected clears it.
        /// </summary>
        private bool IsDebuging = false;
        /// <summary>
        /// When true, InputLog still appends text but no longer scrolls the console to the end.
        /// </summary>
        public bool IsPause = false;
        /// <summary>
        /// Read only in Window_Closing. When it is true, closing skips the confirmation prompt and
        /// leaves the connection undisposed.
        /// </summary>
        private bool IsRestart = false;

        /// <summary>
        /// Time the last status text was shown. SetStatus refreshes it, and the timer compares
        /// against it to detect more than five seconds without a status change.
        /// </summary>
        public DateTime LastStatusTime = DateTime.Now;
        #region MainWindow()
        public MainWindow()
        {
            InitializeComponent();

            // The title is a resource string followed by " v" and the application version.
            this.Title = PritaLia.Properties.Resources.l_001 + " v" + AppServer.GetVersion();

            // Only a Language setting equal to EN-US, compared upper-cased, switches the window
            // font to Arial; any other value keeps the default font.
            if (ConfigurationManager.AppSettings["Language"].ToUpper() == "EN-US")
            {
                this.FontFamily = new FontFamily("Arial");
            }

            // Sets the state before any connection: help text filled, device-dependent menu
            // buttons disabled, device-info page shown.
            SetControlInit();
            ShowMenu(0);

            _AppServer = new AppServer();
            // Runs after a connection is made. It shows the device's identity, enables the menu
            // and then requests the configuration straight away, so OnGetDeviceConfig follows
            // every accepted connect.
            _AppServer.OnConnected += (device) =>
            {
                // Sets the culture of whichever thread raised the event, before the UI work is
                // queued with BeginInvoke. The same block opens most of the handlers below.
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A connection that reports no device or type Unknown is closed straight away
                    // instead of being shown.
                    if (device == null || device.DType == DeviceType.Unknown)
                    {
                        _AppServer.Dispose();
                        return;
                    }

                    if (!string.IsNullOrEmpty(device.DeviceID))
                    {
                        // A null or empty DeviceID leaves the label showing its previous text.
                        labID.Content = device.DeviceID;
                    }
                    // WPF labels treat a single underscore as an access-key marker, so every
                    // underscore is doubled to display it literally: the text A__B shows as A_B.
                    labDeviceType.Content = device.GetDeviceType().Replace("_", "__");
                    labFirmwareVersion.Content = device.FirmwareVersion;

                    // Port name and baud rate joined by a comma; a port P at 9600 shows as P,9600.
                    labComName.Content = _AppServer.PortName + "," + _AppServer.BaudRate.ToString();

                    // Two status updates are queued in order, so the second one replaces the first
                    // as soon as both have run.
                    SetStatus(PritaLia.Properties.Resources.l_018);

                    // Picks the device image and which settings groups are visible, using the type
                    // and LoRaWAN region that AppServer._Device reports.
                    SetControlDeviceType(_AppServer._Device.DType,_AppServer._Device.LoRaWan);
                    SetControlConnectStatus(true);
                    // Leaves the firmware-update controls unlocked and clears their progress
                    // display.
                    SetControlDFU(false);

                    SetStatus(PritaLia.Properties.Resources.l_019);
                    _loading.Visibility = Visibility.Visible;
                    // Clearing _Config before the read means a failed read leaves no stale
                    // configuration for GetDeviceConfig or the data export to use.
                    _Config = null;
                    _AppServer.GetDeviceConfig();
                }));
            };
            // Handles every configuration read, whether started by a connect or by the Read
            // button. The busy state is cleared first in all cases. On success the config is
            // stored and shown; otherwise a toast may appear and the connection is closed.
            _AppServer.OnGetDeviceConfig += (code, config) =>
            {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(PritaLia.Properties.Resources.l_012);

                    if (code == ErrorCode.OK && config != null)
                    {
                        // The view jumps to advanced settings only if the user is still on the
                        // device-info page, so a read started from another page does not move the
                        // view.
                        if (MenuIndex == 0)
                        {
                            ShowMenu(1);
                        }
                        _Config = config;
                        ShowConfig(config);
                    }
                    else
                    {
                        // A code that is neither OK, Error, NoConnection nor UserReplacementDevice
                        // shows no toast but still closes the connection. OK with a null config is
                        // handled the same way.
                        if (code == ErrorCode.Error)
                        {
                            ToastWin.Show(PritaLia.Properties.Resources.l_023 + PritaLia.Properties.Resources.l_034);
                        }
                        if (code == ErrorCode.NoConnection || code == ErrorCode.UserReplacementDevice)
                        {
                            ToastWin.Show(PritaLia.Properties.Resources.l_024);
                        }
                        _AppServer.Dispose();
                    }
                }));
            };
            // Handles the result of a configuration write. On success the edited _Config is shown
            // again, so the fields display the values that were just sent.
            _AppServer.OnSetDeviceConfig += (code) =>
            {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(PritaLia.Properties.Resources.l_012);

                    if (code == ErrorCode.OK)
                    {
                        if (_Config != null)
                        {
                            ShowConfig(_Config);
                        }

                        // If the user is on the settings page, success is reported with a modal
                        // box; from any other page it is reported with a toast.
                        if (MenuIndex == 1)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_025, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        }
                        else
                        {
                            ToastWin.Show(PritaLia.Properties.Resources.l_028);

                        }
                    }
                    else
                    {
                        if (code == ErrorCode.Error)
                        {
                            ToastWin.Show(PritaLia.Properties.Resources.l_029 + PritaLia.Properties.Resources.l_034);
                        }
                        if (code == ErrorCode.NoConnection || code == ErrorCode.UserReplacementDevice)
                        {
                            ToastWin.Show(PritaLia.Properties.Resources.l_024);
                        }
                        // Every failure code closes the connection, after showing the matching
                        // toast if there is one.
                        _AppServer.Dispose();
                    }
                }));
            };

            // Handles the reply to a working-mode switch. Debugging shows the console page and
            // locks the other menu buttons. Configuration returns to device info and unlocks them.
            // Any other mode only clears the busy state.
            _AppServer.OnWorkingMode += (isOK, mode) => {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);

                    if (isOK == true)
                    {
                        if (mode == DeviceMode.Debugging)
                        {
                            ShowMenu(3);
                            SetControlDebugging(true);
                        }
                        else if (mode == DeviceMode.Configuration)
                        {
                            ShowMenu(0);
                            SetControlDebugging(false);
                        }
                    }
                    else
                    {
                        // A failed switch closes the connection. IsDebuging has already been
                        // flipped by the button handler and is reset in OnDisconnected.
                        ToastWin.Show(PritaLia.Properties.Resources.l_024);
                        _AppServer.Dispose();
                    }

                }));
            };
            // Receives logged records as strings, turns them into CSV text according to the device
            // type and lets the user save it. Each record is split on underscores and must have
            // exactly the number of parts its type expects; any other record is dropped without
            // notice.
            _AppServer.OnGetData += (isOK, dataLine) =>
            {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);

                    if (isOK == true)
                    {
                        try
                        {
                            // A null result gets a toast and nothing is saved. An empty sequence
                            // still produces a file that holds only the header line.
                            if (dataLine == null)
                            {
                                ToastWin.Show(PritaLia.Properties.Resources.l_125);
                                return;
                            }
                            else
                            {
                                string str_txt = "";

                                // The device type is taken from the stored _Config, so the export
                                // depends on a configuration having been read. Exceptions raised
                                // here are logged by the catch below.
                                if (_Config.DType == DeviceType.TAG11)
                                {
                                    // TAG11 records have seven parts. For example, A_D
                                    // T_S_3.3V_1.2V_4mA_1 becomes ID:A,D,T,S,3.3,1.2,4,1, followed
                                    // by a newline, which matches the eight header columns.
                                    str_txt += "ID,Date,Time,Status,Voltage(V),Voltage(V),Current(mA),Switching Value\n";
                                    foreach (string itemline in dataLine)
                                    {
                                        string[] strs = itemline.Split('_');
                                        if (strs.Length == 7)
                                        {
                                            str_txt += "ID:" + strs[0] + ",";

                                            // Replacing the space splits the one date-time part
                                            // into the Date and Time columns. A part that contains
                                            // more spaces would produce extra columns.
                                            str_txt += strs[1].Replace(" ", ",") + ",";
                                            str_txt += strs[2] + ",";

                                            // Unit suffixes are removed by plain text replacement,
                                            // so every occurrence of the unit text in the part is
                                            // removed, not only a trailing one.
                                            str_txt += strs[3].Replace("V", "") + ",";
                                            str_txt += strs[4].Replace("V", "") + ",";
                                            str_txt += strs[5].Replace("mA", "") + ",";

                                            str_txt += strs[6] + ",";

                                            str_txt += "\n";
                                        }
                                    }
                                }
                                else if (_Config.DType == DeviceType.TAG07B || _Config.DType == DeviceType.TAG08B)
                                {
                                    // TAG07B and TAG08B records have six parts: ID, date-time,
                                    // status, temperature ending in C, humidity ending in %, and
                                    // voltage ending in V.
                                    str_txt += "ID,Date,Time,Status,Temperature(C),Humidity(%),Voltage(V)\n";
                                    foreach (string itemline in dataLine)
                                    {
                                        string[] strs = itemline.Split('_');
                                        if (strs.Length == 6)
                                        {
                                            str_txt += "ID:" + strs[0] + ",";

                                            str_txt += strs[1].Replace(" ", ",") + ",";
                                            str_txt += strs[2] + ",";

                                            str_txt += strs[3].Replace("C", "") + ",";
                                            str_txt += strs[4].Replace("%", "") + ",";
                                            str_txt += strs[5].Replace("V", "") + ",";

                                            str_txt += "\n";
                                        }
                                    }
                                }
                                else
                                {
                                    // Every other device type uses five parts. For example, A_D
                                    // T_S_21.5C_3.6V becomes ID:A,D,T,S,21.5,3.6, followed by a
                                    // newline.
                                    str_txt += "ID,Date,Time,Status,Temperature(C),Voltage(V)\n";
                                    foreach (string itemline in dataLine)
                                    {
                                        string[] strs = itemline.Split('_');
                                        if (strs.Length == 5)
                                        {
                                            str_txt += "ID:" + strs[0] + ",";

                                            str_txt += strs[1].Replace(" ", ",") + ",";
                                            str_txt += strs[2] + ",";

                                            str_txt += strs[3].Replace("C", "") + ",";
                                            str_txt += strs[4].Replace("V", "") + ",";

                                            str_txt += "\n";
                                        }
                                    }
                                }

                                SaveFileDialog sfd = new SaveFileDialog();
                                sfd.Title = "Save File";//对话框标题
                                sfd.Filter = "File（.csv）|*.csv|All File|*.*";//文件扩展名
                                // The default file name is Log_, the configured device ID, an
                                // underscore, the local time formatted as yyyyMMdd_HHmmss, and
                                // .csv.
                                sfd.FileName = "Log_" + _Config.DeviceID + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";//默认文件名
                                // Cancelling the dialog throws away the generated text without
                                // writing anything.
                                if (sfd.ShowDialog() == true)
                                {
                                    // The writer uses the StreamWriter default encoding. It is
                                    // closed whether or not the write succeeds.
                                    StreamWriter sw = new StreamWriter(sfd.FileName);
                                    try
                                    {
                                        lock (this)
                                        {
                                            sw.Write(str_txt);
                                        }
                                    }
                                    finally
                                    {
                                        sw.Close();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Records the current method name and the exception message. No toast
                            // is shown, so a failed export can be seen only in the log.
                            _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
                        }

                    }
                    else
                    {
                        // A failed data request closes the connection after the toast.
                        ToastWin.Show(PritaLia.Properties.Resources.l_024);
                        _AppServer.Dispose();
                    }
                }));
            };
            // Clear and reset follow the same pattern: success shows a confirmation toast and
            // keeps the connection, while failure shows a toast and closes it.
            _AppServer.OnClearFlash += (isOK) =>
            {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(PritaLia.Properties.Resources.l_012);

                    if (isOK == true)
                    {
                        ToastWin.Show(PritaLia.Properties.Resources.l_027);
                    }
                    else
                    {
                        ToastWin.Show(PritaLia.Properties.Resources.l_024);
                        _AppServer.Dispose();
                    }
                }));
            };
            // After a restart request the connection is closed whether the request succeeded or
            // not; only a failure shows a toast.
            _AppServer.OnRestart += (isOK) =>
            {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);

                    if (isOK == true)
                    {
                        _AppServer.Dispose();
                    }
                    else
                    {
                        ToastWin.Show(PritaLia.Properties.Resources.l_024);
                        _AppServer.Dispose();
                    }
                }));
            };
            _AppServer.OnReset += (isOK) =>
            {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(PritaLia.Properties.Resources.l_012);

                    if (isOK == true)
                    {
                        ToastWin.Show(PritaLia.Properties.Resources.l_027);
                    }
                    else
                    {
                        ToastWin.Show(PritaLia.Properties.Resources.l_024);
                        _AppServer.Dispose();
                    }
                }));
            };
            // Drives the firmware-update sequence started by btnDfuStart_Click. Status 1 starts
            // sending the file named in the path box. Statuses 0 and 2 each show their own
            // message, unlock the UI and close the connection. Any other value is ignored.
            _AppServer.OnSetDfu += (status) =>
            {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (status == 0)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_147, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        SetControlDFU(false);
                        SetStatus(PritaLia.Properties.Resources.l_147);

                        _AppServer.Dispose();
                    }
                    else if (status == 1)
                    {
                        // The path is read again from the text box at this point, so an edit made
                        // after pressing Start changes which file is sent. An empty path sends
                        // nothing, but the status text is still updated.
                        string dfuPath = this.txtDfuPath.Text.Trim();
                        if (!string.IsNullOrWhiteSpace(dfuPath))
                        {
                            _AppServer.Dfu(dfuPath);
                        }

                        SetStatus(PritaLia.Properties.Resources.l_131);
                    }
                    else if (status == 2)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_134, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        SetControlDFU(false);
                        SetStatus(PritaLia.Properties.Resources.l_134);

                        _AppServer.Dispose();
                    }

                }));
            };

            // Values outside 0 to 100 are ignored. A value of 42, for example, sets the bar to 42
            // and the text to 42%. No culture is set here, unlike the other handlers.
            _AppServer.OnSetDfuProgress += (progress) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {

                    // The port label is refreshed on each progress report from AppServer's current
                    // port name and baud rate.
                    labComName.Content = _AppServer.PortName + "," + _AppServer.BaudRate.ToString();

                    if (progress >= 0 && progress <= 100)
                    {
                        pbarDfuProgress.Value = progress;
                        txtDfuProgress.Content = progress.ToString() + "%";
                    }

                }));
            };

            // Console text is forwarded only while IsDebuging is true. Dispatcher.Invoke blocks
            // the raising thread until InputLog has run on the UI thread, so text from one thread
            // arrives in the order it was sent.
            _AppServer.OnRevCOMLog += (log) =>
            {
                if (IsDebuging == true)
                {
                    this.Dispatcher.Invoke(new AppendTextDelegate(InputLog), log);
                }
            };
            // Puts the window back into its disconnected state: device-info page, placeholder
            // image, -- in the identity labels, debug mode off and the device menu buttons
            // disabled.
            _AppServer.OnDisconnected += () =>
            {
                if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;

                    ShowMenu(0);
                    imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png", UriKind.Absolute));
                    labID.Content = "--";
                    labDeviceType.Content = "--";
                    labFirmwareVersion.Content = "--";

                    IsDebuging = false;
                    SetControlDebugging(false);
                    SetControlConnectStatus(false);
                }));
            };


            // Idle check that runs once a second. If no read or write is in progress, no status
            // has been shown for more than five seconds and the device is not connected, the
            // status goes back to the idle text. SetStatus refreshes LastStatusTime, so this
            // happens at most about once every five to six seconds.
            _Timer = new System.Timers.Timer(1000);
            _Timer.Enabled = true;
            _Timer.Elapsed += (sender, e) =>
            {
                try
                {
                    if (_AppServer.IsReadWrite == true)
                    {
                        return;
                    }
                    if ((DateTime.Now - LastStatusTime).TotalSeconds > 5)
                    {
                        if (string.IsNullOrEmpty(AppServer.AppLanguage) == false)
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                        }

                        // While connected, nothing here changes the status, so the last message
                        // stays on screen until another handler replaces it.
                        if (!_AppServer.IsConnected)
                        {
                            SetStatus(PritaLia.Properties.Resources.l_012);
                        }
                    }
                }
                catch (Exception)
                {
                }
            };

            _Timer.Start();
        }
        #endregion

        #region ShowMenu(int i)
        /// <summary>
        /// Stores i in MenuIndex, shows that page and hides the others. Indices 0 to 2 also
        /// highlight their menu button, index 3 highlights none, and any other index hides all four
        /// pages.
        /// </summary>
        public void ShowMenu(int i)
        {
            MenuIndex = i;

            // All three buttons are cleared first so that only the selected one keeps the
            // highlight.
            btnDeviceInfo.Background = Brushes.Transparent;
            btnAdvancedSettings.Background = Brushes.Transparent;
            btnDFU.Background = Brushes.Transparent;

            gDevice.Visibility = Visibility.Hidden;
            if (i == 0)
            {
                gDevice.Visibility = Visibility.Visible;
                this.btnDeviceInfo.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#DDEFFF") as System.Windows.Media.SolidColorBrush;
            }

            gAdvancedSettings.Visibility = Visibility.Hidden;
            if (i == 1)
            {
                gAdvancedSettings.Visibility = Visibility.Visible;
                this.btnAdvancedSettings.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#DDEFFF") as System.Windows.Media.SolidColorBrush;
            }

            gDFU.Visibility = Visibility.Hidden;
            if (i == 2)
            {
                gDFU.Visibility = Visibility.Visible;
                this.btnDFU.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#DDEFFF") as System.Windows.Media.SolidColorBrush;
            }
            
            gDebugMode.Visibility = Visibility.Hidden;
            if (i == 3)
            {
                gDebugMode.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region 控件基本设置

        #region 控件--初始化
        /// <summary>
        /// Sets the starting state of the controls. The connect-help resource text is split into
        /// lines at semicolons, after each full-width ； is turned into ; first, so a；b shows as a;
        /// and b; on two lines. Exceptions are swallowed.
        /// </summary>
        public void SetControlInit()
        {
            try
            {
                string[] strs = PritaLia.Properties.Resources.l_017.Replace("；", ";").Split(';');
                for (int i = 0; i < strs.Length; i++)
                {
                    this.labConnectHelp.Inlines.Add((strs[i] + ";" + "\n"));
                }

                btnAdvancedSettings.IsEnabled = false;
                btnDFU.IsEnabled = false;
                btnDebugMode.IsEnabled = false;

                // For display only: the label shows the expected debug log location under the
                // application directory.
                labLogPath.Content = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\debug.log";

            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region 控件--设备类型
        /// <summary>
        /// Sets the device image and the visible settings groups for a device type and LoRaWAN
        /// region. Every group is hidden first and then the type's groups are shown, so each call
        /// fully replaces the previous layout.
        /// </summary>
        public void SetControlDeviceType(DeviceType deviceType, LoRaWanType loRaWanType)
        {
            if (deviceType == DeviceType.Unknown)
            {
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png", UriKind.Absolute));
            }
            else
            {
                // The image file is named after the enum value, so TAG08B loads
                // Resources/Images/Device/TAG08B.png from the application package.
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/" + deviceType + ".png", UriKind.Absolute));
            }

            layout_APPEUI.Visibility = Visibility.Hidden;
            layout_APPKEY.Visibility = Visibility.Hidden;

            layout_SensorType.Visibility = Visibility.Hidden;

            layout4.Visibility = Visibility.Hidden;
            layout4_RH.Visibility = Visibility.Hidden;

            layout5.Visibility = Visibility.Hidden;
            layout5_A.Visibility = Visibility.Hidden;

            layout6.Visibility = Visibility.Hidden;
            layout6_868.Visibility = Visibility.Hidden;

            layout13.Visibility = Visibility.Hidden;

            layout15.Visibility = Visibility.Hidden;
            layout15_RH.Visibility = Visibility.Hidden;

            layout17.Visibility = Visibility.Hidden;
            layout17_A.Visibility = Visibility.Hidden;

            // TAG07 shows only layout15, and TAG07B adds layout15_RH. The TAG08 types and TAG09
            // add layout4 and layout13. TAG11 shows layout5, layout17, their _A parts and
            // layout13. Any other type shows none of these groups.
            if (deviceType == DeviceType.TAG07)
            {
                layout15.Visibility = Visibility.Visible;
            }
            else if (deviceType == DeviceType.TAG07B)
            {
                layout15.Visibility = Visibility.Visible;
                layout15_RH.Visibility = Visibility.Visible;
            }
            else if (deviceType == DeviceType.TAG08)
            {
                layout4.Visibility = Visibility.Visible;
                layout13.Visibility = Visibility.Visible;
                layout15.Visibility = Visibility.Visible;
            }
            else if (deviceType == DeviceType.TAG08B)
            {
                layout4.Visibility = Visibility.Visible;
                layout4_RH.Visibility = Visibility.Visible;
                layout13.Visibility = Visibility.Visible;
                layout15.Visibility = Visibility.Visible;
                layout15_RH.Visibility = Visibility.Visible;
            }
            else if (deviceType == DeviceType.TAG08L)
            {
                layout4.Visibility = Visibility.Visible;
                layout13.Visibility = Visibility.Visible;
                layout15.Visibility = Visibility.Visible;
            }
            else if (deviceType == DeviceType.TAG09)
            {
                // TAG09 is the only type that shows the sensor-type selector.
                layout_SensorType.Visibility = Visibility.Visible;
                layout4.Visibility = Visibility.Visible;
                layout13.Visibility = Visibility.Visible;
                layout15.Visibility = Visibility.Visible;
            }
            else if (deviceType == DeviceType.TAG11)
            {
                layout5.Visibility = Visibility.Visible;
                layout5_A.Visibility = Visibility.Visible;

                layout13.Visibility = Visibility.Visible;

                layout17.Visibility = Visibility.Visible;
                layout17_A.Visibility = Visibility.Visible;
            }

            // Any LoRaWAN region shows the AppEUI and AppKey fields. CN470 and US915 share layout6
            // and its channel boxes and differ only in the title. EU868 uses its own layout6_868.
            if (loRaWanType != LoRaWanType.None)
            {
                layout_APPEUI.Visibility = Visibility.Visible;
                layout_APPKEY.Visibility = Visibility.Visible;

                if (loRaWanType == LoRaWanType.CN470)
                {
                    layout6.Visibility = Visibility.Visible;

                    labTitle6.Content = PritaLia.Properties.Resources.l_053;
                    
                }
                else if (loRaWanType == LoRaWanType.EU868)
                {
                    layout6_868.Visibility = Visibility.Visible;
                }
                else if (loRaWanType == LoRaWanType.US915)
                {
                    layout6.Visibility = Visibility.Visible;
                    labTitle6.Content = PritaLia.Properties.Resources.l_148;
                }
            }
        }
        #endregion

        #region 控件--连接状态
        /// <summary>
        /// Switches between the connected and disconnected look. The connect button is re-enabled
        /// in both cases because btnConnect_Click disables it while it works and relies on this
        /// call to restore it.
        /// </summary>
        public void SetControlConnectStatus(bool isOk)
        {
            if (isOk == true)
            {
                btnAdvancedSettings.IsEnabled = true;
                btnDFU.IsEnabled = true;
                btnDebugMode.IsEnabled = true;
                btnConnect.Content = PritaLia.Properties.Resources.l_030;
                btnConnect.Background = new System.Windows.Media.SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#d92727"));
                btnConnect.IsEnabled = true;
                btnConnect.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
            else
            {
                btnAdvancedSettings.IsEnabled = false;
                btnDFU.IsEnabled = false;
                btnDebugMode.IsEnabled = false;
                btnConnect.Content = PritaLia.Properties.Resources.l_010;
                btnConnect.Background = new System.Windows.Media.SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#35aa47"));
                btnConnect.IsEnabled = true;
                btnConnect.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
        }
        #endregion

        #region 控件--读写状态
        /// <summary>
        /// Busy state for device requests: true disables the read, save and DFU buttons while a
        /// request is outstanding, and each result handler passes false.
        /// </summary>
        public void SetControlReadWriteStatus(bool isOk)
        {
            if(isOk == true)
            {
                btnAdvancedSettingsRead.IsEnabled = false;
                btnAdvancedSettingsSave.IsEnabled = false;
                btnDFU.IsEnabled = false;
            }else
            {
                btnAdvancedSettingsRead.IsEnabled = true;
                btnAdvancedSettingsSave.IsEnabled = true;
                btnDFU.IsEnabled = true;
            }
            
        }
          #endregion

        #region 控件--DFU状态
        /// <summary>
        /// True locks navigation, the file picker and the start button during a firmware update.
        /// False unlocks them and clears the progress bar and percentage.
        /// </summary>
        public void SetControlDFU(bool isDFU)
        {
            if(isDFU == true)
            {
                btnDeviceInfo.IsEnabled = false;
                btnAdvancedSettings.IsEnabled = false;
                btnDebugMode.IsEnabled = false;
                imgDfu.IsEnabled = false;
                btnDfuStart.IsEnabled = false;
            }
            else
            {
                btnDeviceInfo.IsEnabled = true;
                btnAdvancedSettings.IsEnabled = true;
                btnDebugMode.IsEnabled = true;
                imgDfu.IsEnabled = true;
                btnDfuStart.IsEnabled = true;
                txtDfuProgress.Content = "";
                pbarDfuProgress.Value = 0;
            }

        }
        #endregion

        #region 控件--调试模式
        /// <summary>
        /// Locks or unlocks the other menu buttons around debug mode and changes the debug button's
        /// text to match.
        /// </summary>
        public void SetControlDebugging(bool isDebugging)
        {
            if(isDebugging == true)
            {
                btnDeviceInfo.IsEnabled = false;
                btnAdvancedSettings.IsEnabled = false;
                btnDFU.IsEnabled = false;
                btnDebugMode.Content = PritaLia.Properties.Resources.l_111;
            }
            else
            {
                btnDeviceInfo.IsEnabled = true;
                btnAdvancedSettings.IsEnabled = true;
                btnDFU.IsEnabled = true;
                btnDebugMode.Content = PritaLia.Properties.Resources.l_013;
            }
        }
        #endregion

        #endregion


        #region ShowConfig(DeviceConfig config)
        /// <summary>
        /// Copies a configuration into the settings controls. Fields used by only some device types
        /// are filled anyway, and hidden groups simply keep them. An exception stops the filling
        /// and leaves the remaining controls unchanged.
        /// </summary>
        public void ShowConfig(DeviceConfig config)
        {
            try
            {
                if (config == null) { return; }
                // A value of 1 selects T; any other value selects K.
                if(config.SensorTypeT1 == 1)
                {
                    rbtnSensorTypeT1_T.IsChecked = true;
                }
                else
                {
                    rbtnSensorTypeT1_K.IsChecked = true;
                }
               

                this.txt_02_Interval.Text = config.HeartbeatInterval.ToString();


                this.ccbEnable_03.IsChecked = config.IsOpenTempRH;
                this.txt_03_HT.Text = config.HT.ToString();
                this.txt_03_LT.Text = config.LT.ToString();
                this.txt_03_HH.Text = config.HH.ToString();
                this.txt_03_LH.Text = config.LH.ToString();

                this.txt_03_Interval.Text = config.TempRhInterval.ToString();

                this.ccbEnable_03_AV.IsChecked = config.IsOpenAV;
                this.txt_03_HV.Text = config.HV.ToString();
                this.txt_03_LV.Text = config.LV.ToString();

                this.txt_03_HA.Text = config.HA.ToString();
                this.txt_03_LA.Text = config.LA.ToString();

                this.txt_03_AVInterval.Text = config.AVInterval.ToString();

                // The buzzer appears as an on/off box, and any positive time checks it.
                // GetDeviceConfig turns checked back into 60 and unchecked into 0.
                if (config.BuzzerTime > 0)
                {
                    this.ccb_13_Interval.IsChecked = true;
                }
                else
                {
                    this.ccb_13_Interval.IsChecked = false;
                }

                this.txt_42_CalibrationTemperature.Text = "0";
                this.txt_42_CalibrationHumidity.Text = "0";
                // -1000 marks the temperature calibration as absent, and 0 is shown instead.
                // Humidity calibration is shown only when temperature calibration is present.
                if (config.TempCalibration != -1000)
                {
                    this.txt_42_CalibrationTemperature.Text = config.TempCalibration.ToString();
                    this.txt_42_CalibrationHumidity.Text = config.HumidityCalibration.ToString();
                }
                this.txt_42_CalibrationV.Text = "0";
                this.txt_42_CalibrationA.Text = "0";
                // The same -1000 rule applies to the voltage value and also decides whether the
                // current value is shown.
                if (config.VCalibration != -1000)
                {
                    this.txt_42_CalibrationV.Text = config.VCalibration.ToString();
                    this.txt_42_CalibrationA.Text = config.ACalibration.ToString();  
                }

                if (config.LoRaWan != LoRaWanType.None)
                {
                    this.txt_11_APPEUI.Text = config.AppEUI;
                    this.txt_12_APPKEY.Text = config.AppKey;

                    // CN470 and US915 both expect nine entries: indexes 0 to 7 go into the eight
                    // channel boxes and index 8 into the frequency box. EU868 expects four
                    // entries, three channels and one frequency. A shorter array throws and stops
                    // the filling.
                    if(config.LoRaWan == LoRaWanType.CN470)
                    {
                        this.txt_05_1.Text = config.CN470[0];
                        this.txt_05_2.Text = config.CN470[1];
                        this.txt_05_3.Text = config.CN470[2];
                        this.txt_05_4.Text = config.CN470[3];
                        this.txt_05_5.Text = config.CN470[4];
                        this.txt_05_6.Text = config.CN470[5];
                        this.txt_05_7.Text = config.CN470[6];
                        this.txt_05_8.Text = config.CN470[7];
                        this.txt_05_frequency.Text = config.CN470[8];
                  
                    }
                    else if (config.LoRaWan == LoRaWanType.EU868)
                    {
                        this.txt_05_868_1.Text = config.EU868[0];
                        this.txt_05_868_2.Text = config.EU868[1];
                        this.txt_05_868_3.Text = config.EU868[2];
                        this.txt_05_868_frequency.Text = config.EU868[3];
                     

                    }
                    else if (config.LoRaWan == LoRaWanType.US915)
                    {
                        this.txt_05_1.Text = config.US915[0];
                        this.txt_05_2.Text = config.US915[1];
                        this.txt_05_3.Text = config.US915[2];
                        this.txt_05_4.Text = config.US915[3];
                        this.txt_05_5.Text = config.US915[4];
                        this.txt_05_6.Text = config.US915[5];
                        this.txt_05_7.Text = config.US915[6];
                        this.txt_05_8.Text = config.US915[7];
                        this.txt_05_frequency.Text = config.US915[8];
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region DeviceConfig GetDeviceConfig()
        /// <summary>
        /// Reads the settings controls back into _Config, validates them and returns the config, or
        /// null. When it returns null a message box has already been shown, so callers only need to
        /// clear the busy state. The heartbeat interval must be 1 to 1440 for every type; the other
        /// checks depend on DType and region.
        /// </summary>
        public DeviceConfig GetDeviceConfig()
        {
            try
            {
                if (_Config == null) { return null; }

                // config is _Config itself, not a copy, so every assignment below changes the
                // stored configuration even if validation then returns null. OnSetDeviceConfig
                // relies on this when it shows the values that were sent.
                DeviceConfig config = _Config;
                config.SensorTypeT1 = 0;
                config.SensorTypeT2 = 0;

                // An unchecked T means K, stored as 0. SensorTypeT2 is always sent as 0 from this
                // form.
                if (rbtnSensorTypeT1_T.IsChecked == true)
                {
                    config.SensorTypeT1 = 1;
                }
               
                // Convert.ToInt32 throws on empty or non-numeric text, and the catch at the end
                // turns that into a generic warning and a null result.
                config.HeartbeatInterval = Convert.ToInt32(txt_02_Interval.Text);

                if(ccbEnable_03.IsChecked == true)
                {
                    config.IsOpenTempRH = true;
                }
                else
                {
                    config.IsOpenTempRH = false;
                }
                config.HT = txt_03_HT.Text.ToDouble();
                config.LT = txt_03_LT.Text.ToDouble();
                config.HH = txt_03_HH.Text.ToDouble();
                config.LH = txt_03_LH.Text.ToDouble();
                config.TempRhInterval = Convert.ToInt32(txt_03_Interval.Text);

                if (ccbEnable_03_AV.IsChecked == true)
                {
                    config.IsOpenAV = true;
                }
                else 
                {
                    config.IsOpenAV = false;
                }

                config.HV = txt_03_HV.Text.ToDouble();
                config.LV = txt_03_LV.Text.ToDouble();
                config.HA = txt_03_HA.Text.ToDouble();
                config.LA = txt_03_LA.Text.ToDouble();
                config.AVInterval = Convert.ToInt32(txt_03_AVInterval.Text);

                // The checkbox becomes a fixed 60 or 0, and both fall inside the 0 to 65535 check
                // further down.
                if (ccb_13_Interval.IsChecked == true)
                {
                    config.BuzzerTime = 60;
                }
                else
                {
                    config.BuzzerTime = 0;
                }

                config.TempCalibration = -1000;
                config.HumidityCalibration = -1000;
                config.TempCalibration = txt_42_CalibrationTemperature.Text.ToDouble();
                config.HumidityCalibration = txt_42_CalibrationHumidity.Text.ToDouble();

                config.VCalibration = -1000;
                config.ACalibration = -1000;
                config.VCalibration = txt_42_CalibrationV.Text.ToDouble();
                config.ACalibration = txt_42_CalibrationA.Text.ToDouble();
               
                // Region fields are copied only for the region the device reported. New arrays are
                // built each time, so their lengths always match what the checks below expect.
                if (config.LoRaWan != LoRaWanType.None)
                {
                    config.AppEUI = txt_11_APPEUI.Text;
                    config.AppKey = txt_12_APPKEY.Text;

                    if (config.LoRaWan == LoRaWanType.CN470)
                    {
                        config.CN470 = new string[9];
                        config.CN470[0] = txt_05_1.Text;
                        config.CN470[1] = txt_05_2.Text;
                        config.CN470[2] = txt_05_3.Text;
                        config.CN470[3] = txt_05_4.Text;
                        config.CN470[4] = txt_05_5.Text;
                        config.CN470[5] = txt_05_6.Text;
                        config.CN470[6] = txt_05_7.Text;
                        config.CN470[7] = txt_05_8.Text;
                        config.CN470[8] = txt_05_frequency.Text;
                    }
                    else if (config.LoRaWan == LoRaWanType.EU868)
                    {
                        config.EU868 = new string[4];
                        config.EU868[0] = txt_05_868_1.Text;
                        config.EU868[1] = txt_05_868_2.Text;
                        config.EU868[2] = txt_05_868_3.Text;
                        config.EU868[3] = txt_05_868_frequency.Text;

                    }
                    else if (config.LoRaWan == LoRaWanType.US915)
                    {
                        config.US915 = new string[9];
                        config.US915[0] = txt_05_1.Text;
                        config.US915[1] = txt_05_2.Text;
                        config.US915[2] = txt_05_3.Text;
                        config.US915[3] = txt_05_4.Text;
                        config.US915[4] = txt_05_5.Text;
                        config.US915[5] = txt_05_6.Text;
                        config.US915[6] = txt_05_7.Text;
                        config.US915[7] = txt_05_8.Text;
                        config.US915[8] = txt_05_frequency.Text;
                    }
                }
                

                //验证
                if (config.HeartbeatInterval < 1 || config.HeartbeatInterval > 1440)
                {
                    MessageBox.Show(PritaLia.Properties.Resources.l_092 + "[1-1440]" + PritaLia.Properties.Resources.l_044, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                    return null;
                }

                // Temperature thresholds are checked for the TAG08 types and TAG09. TAG08L allows
                // -100 to 100 and the others -55 to 125, and the high value must be strictly above
                // the low one. For example, HT 30 with LT 30 fails the HT <= LT test.
                if (config.DType == DeviceType.TAG08 || config.DType == DeviceType.TAG08B
                    || config.DType == DeviceType.TAG08L || config.DType == DeviceType.TAG09)
                {
                    if (config.DType == DeviceType.TAG08L)
                    {
                        if (!(config.HT >= -100 && config.HT <= 100))
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_093 + "[-100-100]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                        if (!(config.LT >= -100 && config.LT <= 100))
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_094 + "[-100-100]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                    }
                    else
                    {
                        if (!(config.HT >= -55 && config.HT <= 125))
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_093 + "[-55-125]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                        if (!(config.LT >= -55 && config.LT <= 125))
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_094 + "[-55-125]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                    }
                    if (config.HT <= config.LT)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_095 ?? "", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }

                    // Humidity thresholds are checked only for TAG08B: both must be 0 to 100, and
                    // the high value must be strictly above the low one.
                    if (config.DType == DeviceType.TAG08B)
                    {
                        if (!(config.HH >= 0 && config.HH <= 100))
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_100 + "[0-100]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                        if (!(config.LH >= 0 && config.LH <= 100))
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_101 + "[0-100]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                        if (config.HH <= config.LH)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_102 ?? "", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                    }

                    // The temperature interval is checked for the same four types as the
                    // thresholds, with a range of 1 to 1440.
                    if (config.TempRhInterval < 1 || config.TempRhInterval > 1440)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_096 + "[1-1440]" + PritaLia.Properties.Resources.l_044, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }

                }

                // TAG11 limits: voltage thresholds 0 to 10 and current thresholds 0 to 20, each
                // high value strictly above its low one, and an interval of 1 to 1440. For
                // example, HV 10 with LV 2 passes, but HV 2 with LV 10 fails.
                if (config.DType == DeviceType.TAG11)
                {
                    if (!(config.HV >= 0 && config.HV <= 10))
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_138 + "[0-10]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                    if (!(config.LV >= 0 && config.LV <= 10))
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_139 + "[0-10]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                    if (config.HV <= config.LV)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_145 ?? "", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }

                    if (!(config.HA >= 0 && config.HA <= 20))
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_140 + "[0-20]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                    if (!(config.LA >= 0 && config.LA <= 20))
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_141 + "[0-20]", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                    if (config.HA <= config.LA)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_146 ?? "", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }

                    if (config.AVInterval < 1 || config.AVInterval > 1440)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_096 + "[1-1440]" + PritaLia.Properties.Resources.l_044, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                }

                if (config.DType == DeviceType.TAG08 || config.DType == DeviceType.TAG08B
                    || config.DType == DeviceType.TAG08L || config.DType == DeviceType.TAG09
                    || config.DType == DeviceType.TAG11)
                {
                    // Because BuzzerTime is set to 0 or 60 above, this range check passes for any
                    // input from this form.
                    if (config.BuzzerTime < 0 || config.BuzzerTime > 65535)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_099 + "[0-65535]" + PritaLia.Properties.Resources.l_070, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                }

                // Only TAG09 has its temperature calibration range-checked, to -5 through 5; other
                // types send whatever value was typed.
                if (config.DType == DeviceType.TAG09)
                {
                    if (!(config.TempCalibration >= -5 && config.TempCalibration <= 5))
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_077 + "[-5-5]℃", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                }

                // Only TAG11 has its voltage and current calibration checked, each limited to -5
                // through 5.
                if (config.DType == DeviceType.TAG11)
                {
                    if (!(config.VCalibration >= -5 && config.VCalibration <= 5))
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_143 + "[-5-5]V", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                    if (!(config.ACalibration >= -5 && config.ACalibration <= 5))
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_144 + "[-5-5]mA", PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                        MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                }

                if (config.LoRaWan != LoRaWanType.None)
                {
                    // AppEUI must be exactly 16 hex digits and AppKey exactly 32. Upper-casing
                    // before the match lets lower-case input pass, while the stored value keeps
                    // the case the user typed.
                    if (System.Text.RegularExpressions.Regex.IsMatch(config.AppEUI.ToUpper(), "^[A-F0-9]{16}$") == false)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_113, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }
                    if (System.Text.RegularExpressions.Regex.IsMatch(config.AppKey.ToUpper(), "^[A-F0-9]{32}$") == false)
                    {
                        MessageBox.Show(PritaLia.Properties.Resources.l_114, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                        return null;
                    }

                    // EU868 needs exactly four entries, each exactly nine decimal digits;
                    // 123456789 passes and 12345678 fails.
                    if(config.LoRaWan == LoRaWanType.EU868)
                    {
                        if(config.EU868 == null || config.EU868.Length!=4)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_115, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                        bool isF = false;
                        for (int i = 0; i < config.EU868.Length; i++)
                        {
                            if (System.Text.RegularExpressions.Regex.IsMatch(config.EU868[i].ToUpper(), "^\\d{9}$") == false)
                            {
                                isF = true;
                                break;
                            }
                        }
                        if (isF)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_116, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                    }
                    // CN470 needs the first eight entries to be integers from 0 to 95 and the last
                    // to be exactly nine digits. A non-numeric entry makes Convert.ToInt32 throw,
                    // which ends in the generic warning instead of the channel message.
                    if (config.LoRaWan == LoRaWanType.CN470)
                    {
                        if (config.CN470 == null || config.CN470.Length != 9)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_117, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                        bool isF = false;
                        // Length - 1 leaves out index 8, the frequency, which gets its own format
                        // check below.
                        for (int i = 0; i < config.CN470.Length - 1; i++)
                        {
                            if (Convert.ToInt32(config.CN470[i]) < 0 || Convert.ToInt32(config.CN470[i]) > 95)
                            {
                                isF = true;
                                break;
                            }
                        }
                        if (isF)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_118, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }

                        if (System.Text.RegularExpressions.Regex.IsMatch(config.CN470[8].ToUpper(), "^\\d{9}$") == false)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_119, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                    }
                    // US915 uses the same rules and messages as CN470.
                    if (config.LoRaWan == LoRaWanType.US915)
                    {
                        if (config.US915 == null || config.US915.Length != 9)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_117, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }

                        bool isF = false;
                        for (int i = 0; i < config.US915.Length - 1; i++)
                        {
                            if (Convert.ToInt32(config.US915[i]) < 0 || Convert.ToInt32(config.US915[i]) > 95)
                            {
                                isF = true;
                                break;
                            }
                        }
                        if (isF)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_118, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }

                        if (System.Text.RegularExpressions.Regex.IsMatch(config.US915[8].ToUpper(), "^\\d{9}$") == false)
                        {
                            MessageBox.Show(PritaLia.Properties.Resources.l_119, PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                            MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                            return null;
                        }
                    }

                }

                return config;

            }
            catch (Exception ex)
            {
                // Any exception while reading or validating, such as a non-numeric integer field,
                // shows one generic warning and returns null.
                MessageBox.Show(string.Format(PritaLia.Properties.Resources.l_031), PritaLia.Properties.Resources.l_021, MessageBoxButton.OK,
                                      MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                return null;
            }
          
        }
        #endregion
        #region 程序UI事件
        #region 菜单(设备信息、高级设置）
        /// <summary>
        /// The menu buttons only switch pages and send nothing to the device.
        /// </summary>
        private void btnDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(0);
        }
        private void btnAdvancedSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(1);
        }
        private void btnDFU_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(2);
        }
        #endregion

        /// <summary>
        /// Closing goes through Window_Closing, which asks before disconnecting.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        #region 设备状态
        /// <summary>
        /// Toggles the connection. Disconnecting disposes AppServer on a background task so the UI
        /// stays responsive, and the UI is reset by OnDisconnected. Connecting starts AppServer and
        /// then checks once a second for up to 20 seconds.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (_AppServer.IsConnected == true)
            {
                btnConnect.Content = PritaLia.Properties.Resources.l_104;
                btnConnect.IsEnabled = false;
                btnConnect.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

                Task task = new Task(() =>
                {
                    _AppServer.Dispose();
                });
                task.Start();

            }
            else
            {
                btnConnect.Content = PritaLia.Properties.Resources.l_105;
                btnConnect.IsEnabled = false;
                btnConnect.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

                Task task = new Task(() =>
                {
                    // The loop stops when AppServer stops running, 20 seconds pass or IsConnected
                    // becomes true. Meanwhile the button shows a counter that goes up by one each
                    // second.
                    _AppServer.Start();
                    int i = 1;
                    bool isConnected = false;
                    DateTime dt = DateTime.Now;
                    while (true)
                    {

                        try
                        {
                            //如果超时，退出  
                            if (_AppServer.IsRunning == false || (DateTime.Now - dt).TotalMilliseconds > 20 * 1000)
                            {
                                break;
                            }
                            if (_AppServer.IsConnected == true)
                            {
                                isConnected = true;
                                break;
                            }
                            // Counter updates are queued to the UI thread, so the background loop
                            // never touches controls directly.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                btnConnect.Content = "(" + i.ToString() + PritaLia.Properties.Resources.l_070 + ")" + PritaLia.Properties.Resources.l_105;

                            }));

                            Thread.Sleep(1000);
                        }
                        catch (Exception ex)
                        {

                        }

                        i++;
                    }

                    // If AppServer is still running after the wait but not connected, it is
                    // disposed to end the attempt. If it stopped by itself, nothing more is done
                    // here.
                    if (_AppServer.IsRunning == true && isConnected == false)
                    {
                        //设置没有连接
                        _AppServer.Dispose();
                    }
                    // 必须使用主线程（UI线程）執行的工作
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Both outcomes re-enable the connect button. On success, OnConnected also
                        // calls SetControlConnectStatus(true).
                        if (isConnected == false)
                        {
                            SetControlConnectStatus(false);
                        }
                        else
                        {
                            SetControlConnectStatus(true);
                        }


                    }));
                });
                task.Start();

            }

        }

        #endregion

        #region 高级设置（按钮）
        /// <summary>
        /// Starts a configuration read. The result arrives in OnGetDeviceConfig, which clears the
        /// busy state.
        /// </summary>
        private void btnAdvancedSettingsRead_Click(object sender, RoutedEventArgs e)
        {
            SetControlReadWriteStatus(true);
            SetStatus(PritaLia.Properties.Resources.l_019);
            _loading.Visibility = Visibility.Visible;
            _Config = null;
            _AppServer.GetDeviceConfig();
        }
        /// <summary>
        /// Validation runs after the busy state is set, so a rejected form has to undo it, which
        /// the else branch does.
        /// </summary>
        private void btnAdvancedSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            SetControlReadWriteStatus(true);

            DeviceConfig dfc = GetDeviceConfig();
            if (dfc != null)
            {
                SetStatus(PritaLia.Properties.Resources.l_108);
                _loading.Visibility = Visibility.Visible;
                _AppServer.SetDeviceConfig(dfc);
            }
            else
            {
                SetControlReadWriteStatus(false);
            }

        }
        #endregion

        /// <summary>
        /// Each device action asks the same confirmation first, and answering No does nothing. The
        /// data result arrives in OnGetData, which builds and saves the CSV.
        /// </summary>
        private void btnSaveFlash_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(PritaLia.Properties.Resources.l_126, PritaLia.Properties.Resources.l_021, MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SetControlReadWriteStatus(true);
                _loading.Visibility = Visibility.Visible;
                _AppServer.GetData();
            }
        }

        /// <summary>
        /// The result arrives in OnClearFlash.
        /// </summary>
        private void btnClearFlash_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(PritaLia.Properties.Resources.l_126, PritaLia.Properties.Resources.l_021, MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SetControlReadWriteStatus(true);
                SetStatus(PritaLia.Properties.Resources.l_109);
                _loading.Visibility = Visibility.Visible;
                _AppServer.ClearFlash();
            }
        }
        /// <summary>
        /// The result arrives in OnRestart, which closes the connection in either case.
        /// </summary>
        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(PritaLia.Properties.Resources.l_126, PritaLia.Properties.Resources.l_021, MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SetControlReadWriteStatus(true);
                _loading.Visibility = Visibility.Visible;
                _AppServer.Restart();
            }
        }
        /// <summary>
        /// The result arrives in OnReset.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(PritaLia.Properties.Resources.l_126, PritaLia.Properties.Resources.l_021, MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SetControlReadWriteStatus(true);
                SetStatus(PritaLia.Properties.Resources.l_110);
                _loading.Visibility = Visibility.Visible;
                _AppServer.Reset();
            }
        }


        #region DFU
        /// <summary>
        /// Only fills the path box. The path is passed to AppServer.Dfu later, when OnSetDfu
        /// reports status 1.
        /// </summary>
        private void imgDfu_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() == true)
            {
                this.txtDfuPath.Text = openFileDialog.FileName;
            }
        }
        /// <summary>
        /// An empty path does nothing. Otherwise the UI is locked and a DFU request is sent; the
        /// file transfer itself starts from OnSetDfu, not here.
        /// </summary>
        private void btnDfuStart_Click(object sender, RoutedEventArgs e)
        {
            string dfuPath = this.txtDfuPath.Text.Trim();
            if (string.IsNullOrWhiteSpace(dfuPath))
            {
                return;
            }

            SetControlDFU(true);
            _AppServer.SetDfu();
        }
        #endregion

        #region 调试模式
        /// <summary>
        /// IsDebuging is flipped before the device answers, so console forwarding follows the
        /// request at once, while the page switch waits for OnWorkingMode.
        /// </summary>
        private void btnDebugMode_Click(object sender, RoutedEventArgs e)
        {
            btnDebugMode.IsEnabled = false;
            _loading.Visibility = Visibility.Visible;
            if (IsDebuging == true)
            {
                IsDebuging = false;
                _AppServer.SetWorkingMode(DeviceMode.Configuration);

            }
            else
            {
                IsDebuging = true;
                _AppServer.SetWorkingMode(DeviceMode.Debugging);
            }
            btnDebugMode.IsEnabled = true;
        }

        /// <summary>
        /// If the debug log exists under the application directory, its path is handed to
        /// Process.Start; errors are ignored. The label is disabled during the call so repeated
        /// double-clicks are not handled.
        /// </summary>
        private void labLogPath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            labLogPath.IsEnabled = false;
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "Logs\\debug.log";
                if (File.Exists(path))
                {
                    System.Diagnostics.Process.Start(path);
                }
            }
            catch (Exception ex)
            {

            }
            labLogPath.IsEnabled = true;
        }

        /// <summary>
        /// A background task disables the button for one second no matter what happens. An empty
        /// command sends nothing.
        /// </summary>
        private void btnSendCMD_Click(object sender, RoutedEventArgs e)
        {
            btnSendCMD.IsEnabled = false;

            Task task = new Task(() =>
            {
                Thread.Sleep(1000);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnSendCMD.IsEnabled = true;
                }));
            });
            task.Start();

            string str_cmd = this.txtCMD.Text.Trim();
            if(string.IsNullOrEmpty(str_cmd ) == false)
            {
                _AppServer.CMD(str_cmd);
            }
        }

        #endregion


        #region 设置ComboBox
        /// <summary>
        /// Fills a combo box with two-digit strings from start to max: start 0 and max 3 give 00,
        /// 01, 02 and 03, and the first item is selected. The array has max + 1 slots and is
        /// indexed by value.
        /// </summary>
        private void SetComboBox(ComboBox cbb, int start, int max)
        {
            string[] strs = new string[max + 1];
            for (int i = start; i <= max; i++)
            {
                strs[i] = i.ToString().PadLeft(2,'0');
            }
            cbb.ItemsSource = strs;
            cbb.SelectedIndex = 0;
        }
        #endregion

        #endregion

        #region CMD
        /// <summary>
        /// Toggles console auto-scroll; text keeps arriving in both states.
        /// </summary>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            if (IsPause == true)
            {
                IsPause = false;
                btnPause.Content = PritaLia.Properties.Resources.l_089;
            }
            else
            {
                IsPause = true;
                btnPause.Content = PritaLia.Properties.Resources.l_112;
            }
        }


        /// <summary>
        /// Signature used with Dispatcher.Invoke to pass one string to InputLog.
        /// </summary>
        private delegate void AppendTextDelegate(string str);


        /// <summary>
        /// Runs on the UI thread. When the document holds more than 1000 blocks, it is emptied and
        /// a marker line is written before the new text is added. The view scrolls to the end
        /// unless paused, and exceptions are swallowed.
        /// </summary>
        private void InputLog(string str)
        {
            try
            {
                if (rtxtCOM.Document.Blocks.Count > 1000)
                {
                    rtxtCOM.Document.Blocks.Clear();
                    rtxtCOM.AppendText("\n ********************* \n Clear Input Data \n ********************* \n ");
                }
                rtxtCOM.AppendText(str);

                if (IsPause == false)
                {
                    rtxtCOM.ScrollToEnd();
                }
            }
            catch (Exception ex)
            {

            }

        }

        #endregion



        #region 窗口关闭事件
        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the timer and then, unless IsRestart is set, asks for confirmation. Yes
            // disposes the connection and lets the window close, and No cancels the close.
            // Exceptions are swallowed, and the close then goes ahead.
            try
            {
                if (_Timer != null)
                {
                    _Timer.Stop();
                }

                if (IsRestart == true) { return; }

                if (_AppServer != null)
                {
                    MessageBoxResult mbr = MessageBox.Show(PritaLia.Properties.Resources.l_032, PritaLia.Properties.Resources.l_021, MessageBoxButton.YesNo,
                                    MessageBoxImage.Question);
                    if (mbr == MessageBoxResult.Yes)
                    {
                        _AppServer.Dispose();
                        e.Cancel = false;
                    }
                    if (mbr == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        //状态
        public void SetStatus(string statusMsg)
        {

            // Can be called from any thread because the update is queued on the dispatcher. Null
            // or empty text is ignored and does not refresh LastStatusTime.
            if (string.IsNullOrEmpty(statusMsg) == true)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                labStatus.Content = statusMsg;
                LastStatusTime = DateTime.Now;
            }));
        }

        #region 传感器类型
        /// <summary>
        /// Clicking a sensor image selects its radio button, which is what GetDeviceConfig reads.
        /// </summary>
        private void imageSensorTypeT1_K_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            rbtnSensorTypeT1_K.IsChecked = true;
        }

        private void imageSensorTypeT1_T_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            rbtnSensorTypeT1_T.IsChecked = true;
        }
        #endregion

        #region 温湿度报警
        /// <summary>
        /// The enable box makes the layout4_1 threshold group editable or not. Its values are still
        /// read and validated either way.
        /// </summary>
        private void ccbEnable_03_Checked(object sender, RoutedEventArgs e)
        {
            layout4_1.IsEnabled = true;
        }

        private void ccbEnable_03_Unchecked(object sender, RoutedEventArgs e)
        {
            layout4_1.IsEnabled = false;
        }
        #endregion

        #region 模拟量报警
        /// <summary>
        /// The same rule applies to layout5_1: it is editable only while the box is checked, but
        /// its values are always read and validated.
        /// </summary>
        private void ccbEnable_03_AV_Checked(object sender, RoutedEventArgs e)
        {
            layout5_1.IsEnabled = true;
        }

        private void ccbEnable_03_AV_Unchecked(object sender, RoutedEventArgs e)
        {
            layout5_1.IsEnabled = false;
        }
        #endregion
    }
}
