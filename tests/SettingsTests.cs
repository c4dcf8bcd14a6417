/*
 * Checks, for each device type, that settings saved through AppServer are read back unchanged. The
 * base test reads the stub's settings, writes a fixed set of values, wipes the local object and
 * reads again. Each derived class passes a type string and a projection of the fields to compare.
 * xUnit runs the inherited test once per derived class.
 */
using System;
using System.Globalization;
using PritaLia.Model;
using PritaLia.Stubs;
using Xunit;

namespace PritaLia.Tests
{
    /// <summary>
    /// Read, save and read again, once for each reader/writer pair of DeviceService.
    /// </summary>
    public abstract class SettingsTests
    {
        private readonly string _type;
        /// <summary>
        /// Maps a config to the fields compared for this type; Assert.Equal on the object arrays
        /// compares element by element, and arrays such as EU868 by content.
        /// </summary>
        private readonly Func<DeviceConfig, object[]> _fields;

        protected SettingsTests(string type, Func<DeviceConfig, object[]> fields)
        {
            _type = type;
            _fields = fields;
        }

        /// <summary>
        /// Fills every field, including ones a given type does not compare. Several values have
        /// decimals or are negative, which the comma culture below puts to the test.
        /// </summary>
        private static void Change(DeviceConfig c)
        {
            c.HeartbeatInterval = 90;
            c.IsOpenTempRH = true;
            c.HT = 45.5;
            c.LT = -5;
            c.HH = 80;
            c.LH = 30;
            c.TempRhInterval = 30;
            c.IsOpenAV = true;
            c.HV = 8.5;
            c.LV = 1.5;
            c.HA = 18;
            c.LA = 4.5;
            c.AVInterval = 20;
            c.BuzzerTime = 30;
            c.TempCalibration = 1.5;
            c.HumidityCalibration = -2;
            c.VCalibration = 0.25;
            c.ACalibration = -0.1;
            c.SensorTypeT1 = 1;
            c.AppEUI = "70B3D57ED0001234";
            c.AppKey = "2B96DC16D895EAC5D16AA9E46EF442DD";
            c.CN470 = new[] { "10", "11", "12", "13", "14", "15", "16", "17", "506100000" };
            c.US915 = new[] { "16", "17", "18", "19", "20", "21", "22", "23", "923900000" };
            c.EU868 = new[] { "867100000", "867300000", "867500000", "869525000" };
        }

        private static void Scramble(DeviceConfig c)
        {
            // Every field is set to -1, false or null, each different from the value Change gives
            // it.
            c.HeartbeatInterval = c.TempRhInterval = c.AVInterval = c.BuzzerTime = c.SensorTypeT1 = -1;
            c.IsOpenTempRH = c.IsOpenAV = false;
            c.HT = c.LT = c.HH = c.LH = c.HV = c.LV = c.HA = c.LA = -1;
            c.TempCalibration = c.HumidityCalibration = c.VCalibration = c.ACalibration = -1;
            c.AppEUI = c.AppKey = null;
            c.CN470 = c.US915 = c.EU868 = null;
        }

        [Fact]
        public void SavedSettingsAreReadBack()
        {
            using (TagDevice device = new TagDevice(_type, "V1.0", "861234567890123"))
            {
                // A PC whose regional settings write decimals with a comma.
                CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                // The clone of the invariant culture differs only in its decimal separator, so
                // 45.5 formatted with the current culture would come out as 45,5.
                comma.NumberFormat.NumberDecimalSeparator = ",";
                CultureInfo.CurrentCulture = comma;
                AppServer server = Drive.Connect(device);
                DeviceConfig config;
                Assert.Equal(ErrorCode.OK, Drive.Read(server, out config));

                DeviceConfig expected = new DeviceConfig();
                Change(expected);
                // Guards against a pass without a working save: the stub's starting values must
                // already differ from the target values.
                Assert.NotEqual(_fields(expected), _fields(config));

                Change(config);
                Assert.Equal(ErrorCode.OK, Drive.Save(server, config));
                // The saved object is overwritten, so the final comparison can pass only on values
                // read back from the stub.
                Scramble(config);

                DeviceConfig again;
                Assert.Equal(ErrorCode.OK, Drive.Read(server, out again));
                Assert.Equal(_fields(expected), _fields(again));
                server.Dispose();
            }
        }
    }

    public class Tag07Settings : SettingsTests
    {
        public Tag07Settings() : base("TAG07_V1_None_A", c => new object[] { c.HeartbeatInterval, c.TempCalibration })
        {
        }
    }

    public class Tag07BSettings : SettingsTests
    {
        public Tag07BSettings() : base("TAG07B_V1_CN470_A", c => new object[] { c.HeartbeatInterval, c.TempCalibration,
            c.HumidityCalibration, c.AppEUI, c.AppKey, c.CN470 })
        {
        }
    }

    public class Tag08Settings : SettingsTests
    {
        public Tag08Settings() : base("TAG08_V1_EU868_A", c => new object[] { c.HeartbeatInterval, c.IsOpenTempRH, c.HT, c.LT,
            c.TempRhInterval, c.BuzzerTime, c.TempCalibration, c.AppEUI, c.AppKey, c.EU868 })
        {
        }
    }

    public class Tag08BSettings : SettingsTests
    {
        public Tag08BSettings() : base("TAG08B_V1_US915_A", c => new object[] { c.HeartbeatInterval, c.IsOpenTempRH, c.HT, c.LT,
            c.HH, c.LH, c.TempRhInterval, c.BuzzerTime, c.TempCalibration, c.HumidityCalibration, c.AppEUI, c.AppKey, c.US915 })
        {
        }
    }

    public class Tag09Settings : SettingsTests
    {
        public Tag09Settings() : base("TAG09_V1_None_A", c => new object[] { c.HeartbeatInterval, c.IsOpenTempRH, c.HT, c.LT,
            c.TempRhInterval, c.BuzzerTime, c.TempCalibration, c.SensorTypeT1 })
        {
        }

        [Fact]
        public void RefusedCalibrationFailsTheSave()
        {
            // With Refuse set, the read must still succeed, but the save must report
            // ErrorCode.Error.
            using (TagDevice device = new TagDevice("TAG09_V1_None_A", "V1.0", "861234567890123") { Refuse = "42" })
            {
                AppServer server = Drive.Connect(device);
                DeviceConfig config;
                Assert.Equal(ErrorCode.OK, Drive.Read(server, out config));
                Assert.Equal(ErrorCode.Error, Drive.Save(server, config));
                server.Dispose();
            }
        }
    }

    public class Tag11Settings : SettingsTests
    {
        public Tag11Settings() : base("TAG11_V1_EU868_A", c => new object[] { c.HeartbeatInterval, c.IsOpenAV, c.HV, c.LV,
            c.HA, c.LA, c.AVInterval, c.BuzzerTime, c.VCalibration, c.ACalibration, c.AppEUI, c.AppKey, c.EU868 })
        {
        }
    }
}
