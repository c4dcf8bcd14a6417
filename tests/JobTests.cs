/*
 * Runs each AppServer job against the TagDevice stub and checks both the event result and the
 * stub's own state, such as its debug flag, stored records or IMEI. Most tests connect through
 * Drive, run one job and dispose the server inside the stub's using block. Two tests use no stub:
 * one on a port that does not exist and one with no port set.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PritaLia.Model;
using PritaLia.Stubs;
using Xunit;

namespace PritaLia.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectShowsTheDeviceAndDisconnectLeavesItInDebugMode()
        {
            // The type string the stub reports must come out split into DType and LoRaWan, and
            // GetDeviceType joins the two back as TAG08B_EU868 without the other parts.
            using (TagDevice device = new TagDevice("TAG08B_V1_EU868_A", "V2.1", "861234567890123"))
            {
                AppServer server = new AppServer { PortName = device.PortName };
                Device connected = Drive.Connect(server);
                Assert.Equal(DeviceType.TAG08B, connected.DType);
                Assert.Equal(LoRaWanType.EU868, connected.LoRaWan);
                Assert.Equal("V2.1", connected.FirmwareVersion);
                Assert.Equal("861234567890123", connected.DeviceID);
                Assert.Equal("TAG08B_EU868", connected.GetDeviceType());
                Assert.True(server.IsConnected);
                Assert.Equal(device.PortName, server.PortName);
                // After connecting, the device is not in debug mode; disposing the server must put
                // it back, which the last assertion checks.
                Assert.False(device.IsDebugging);

                // The log shows the commands sent.
                string log = ProtocolTests.ReadLog();
                // ReadLog returns the whole log file, so any line showing #Configuration sent
                // through ExecutCMD satisfies this check.
                Assert.Contains("ExecutCMD => #Configuration", log);

                var disconnected = new TaskCompletionSource<bool>();
                // Subscribed before Dispose so that the disconnect event cannot be missed.
                server.OnDisconnected += () => disconnected.TrySetResult(true);
                server.Dispose();
                Assert.True(Drive.Wait(disconnected));
                Assert.False(server.IsConnected);
                Assert.False(server.IsRunning);
                Assert.True(device.IsDebugging);
            }
        }

        [Fact]
        public void NoDeviceBehindThePortEndsTheRun()
        {
            AppServer server = new AppServer { PortName = "/dev/no-such-port" };
            bool connected = false;
            server.OnConnected += (device) => connected = true;
            server.Start();
            // With nothing behind the port the run must end on its own; Until polls IsRunning for
            // up to 30 s, and OnConnected must never have fired.
            Drive.Until(() => !server.IsRunning);
            Assert.False(connected);
            Assert.False(server.IsConnected);
        }

        [Fact]
        public void CallsWithoutAConnectionFail()
        {
            // With no PortName and no Start, every call must report failure through its own event
            // rather than throw: NoConnection for config reads and saves, and false for the bool
            // results.
            AppServer server = new AppServer();
            DeviceConfig config;
            Assert.Equal(ErrorCode.NoConnection, Drive.Read(server, out config));
            Assert.Equal(ErrorCode.NoConnection, Drive.Save(server, new DeviceConfig()));
            Assert.False(Drive.Call(done => server.OnClearFlash += done, server.ClearFlash));
            Assert.False(Drive.Call<DeviceMode>(done => server.OnWorkingMode += done, () => server.SetWorkingMode(DeviceMode.Debugging)).Item1);
        }
    }

    public class DataTests
    {
        [Fact]
        public void ExportBringsTheRecordsAndClearLeavesNone()
        {
            // Two records that the stub stores and GetData must return in the same order.
            string[] records = { "861234567890123_2026-12-01 10:00:00_00_25.1C_3.6V", "861234567890123_2026-12-01 10:10:00_01_25.3C_3.5V" };
            using (TagDevice device = new TagDevice("TAG08_V1_None_A", "V1.0", "861234567890123", records))
            {
                AppServer server = Drive.Connect(device);
                var data = Drive.Call<string[]>(done => server.OnGetData += done, server.GetData);
                Assert.True(data.Item1);
                // The lines are split on Environment.NewLine's characters, so on Linux the CR stays.
                Assert.Equal(records, data.Item2.Select(line => line.TrimEnd('\r')));

                Assert.True(Drive.Call(done => server.OnClearFlash += done, server.ClearFlash));

                data = Drive.Call<string[]>(done => server.OnGetData += done, server.GetData);
                Assert.True(data.Item1);
                // After ClearFlash the read still succeeds but carries null rather than an empty
                // array, in line with GetDataLine giving null when no data line is left.
                Assert.Null(data.Item2);
                server.Dispose();
            }
        }
    }

    public class ResetTests
    {
        [Fact]
        public void FactoryResetBringsTheFactorySettingsBack()
        {
            using (TagDevice device = new TagDevice("TAG08B_V1_US915_A", "V1.0", "861234567890123"))
            {
                AppServer server = Drive.Connect(device);
                DeviceConfig config;
                Assert.Equal(ErrorCode.OK, Drive.Read(server, out config));
                // The values read right after connect are taken as the factory settings. They are
                // boxed into an object array, so Assert.Equal compares them element by element and
                // the US915 array by its contents.
                object[] factory = { config.HeartbeatInterval, config.HT, config.HH, config.TempCalibration, config.US915 };

                config.HeartbeatInterval = 120;
                config.HT = 40;
                config.HH = 70;
                config.TempCalibration = 2;
                config.US915 = new[] { "1", "2", "3", "4", "5", "6", "7", "8", "923300000" };
                Assert.Equal(ErrorCode.OK, Drive.Save(server, config));

                // Reset must bring back exactly the values read before the save, not merely change
                // them.
                Assert.True(Drive.Call(done => server.OnReset += done, server.Reset));

                Assert.Equal(ErrorCode.OK, Drive.Read(server, out config));
                Assert.Equal(factory, new object[] { config.HeartbeatInterval, config.HT, config.HH, config.TempCalibration, config.US915 });
                server.Dispose();
            }
        }
    }

    public class RestartTests
    {
        [Fact]
        public void RestartIsAcknowledged()
        {
            using (TagDevice device = new TagDevice("TAG07_V1_None_A", "V1.0", "861234567890123"))
            {
                AppServer server = Drive.Connect(device);
                Assert.False(device.IsDebugging);
                Assert.True(Drive.Call(done => server.OnRestart += done, server.Restart));
                // The flag must go from false to true, which shows that the restart reached the
                // stub.
                Assert.True(device.IsDebugging);
                server.Dispose();
            }
        }
    }

    public class DebugTests
    {
        [Fact]
        public void DebugConsoleShowsTheAnswersAndBlocksSettingsUntilLeft()
        {
            using (TagDevice device = new TagDevice("TAG07_V1_None_A", "V1.0", "861234567890123"))
            {
                AppServer server = Drive.Connect(device);
                StringBuilder log = new StringBuilder();
                server.OnRevCOMLog += (text) =>
                {
                    // OnRevCOMLog and the polling loop below may run on different threads, so the
                    // builder is only touched under its own lock.
                    lock (log)
                    {
                        log.Append(text);
                    }
                };

                var mode = Drive.Call<DeviceMode>(done => server.OnWorkingMode += done, () => server.SetWorkingMode(DeviceMode.Debugging));
                Assert.Equal(Tuple.Create(true, DeviceMode.Debugging), mode);
                Assert.True(device.IsDebugging);

                server.CMD("#SystemInfo");
                Drive.Until(() =>
                {
                    lock (log)
                    {
                        // In debug mode the raw reply text must reach the log, here the debug line
                        // followed by the OK reply to #SystemInfo.
                        return log.ToString().Contains("Debugging: Enable\r\n@SystemInfo,OK#");
                    }
                });

                DeviceConfig config;
                // While the device is in debug mode a settings read is refused with
                // UserReplacementDevice; after switching back to Configuration the same read
                // succeeds.
                Assert.Equal(ErrorCode.UserReplacementDevice, Drive.Read(server, out config));

                mode = Drive.Call<DeviceMode>(done => server.OnWorkingMode += done, () => server.SetWorkingMode(DeviceMode.Configuration));
                Assert.Equal(Tuple.Create(true, DeviceMode.Configuration), mode);
                Assert.False(device.IsDebugging);
                Assert.Equal(ErrorCode.OK, Drive.Read(server, out config));
                server.Dispose();
            }
        }
    }

    public class ReplacedDeviceTests
    {
        [Fact]
        public void AnotherDeviceOnThePortIsRefused()
        {
            using (TagDevice device = new TagDevice("TAG07_V1_None_A", "V1.0", "861234567890123"))
            {
                AppServer server = Drive.Connect(device);
                // Changing the stub's IMEI after connect makes it answer as another device on the
                // same port, and the next read must refuse it.
                device.IMEI = "869999999999999";
                DeviceConfig config;
                Assert.Equal(ErrorCode.UserReplacementDevice, Drive.Read(server, out config));
                server.Dispose();
            }
        }
    }
}
