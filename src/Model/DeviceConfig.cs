/*
 * A plain data holder with no behaviour of its own. Because it extends Device, one object carries
 * both the identity fields and the settings, and AppServer hands it out through OnGetDeviceConfig
 * and takes it back in SetDeviceConfig.
 */
namespace PritaLia.Model
{
    /// <summary>
    /// The settings read from and written to the device. -1000 in a calibration field means
    /// calibration is off.
    /// </summary>
    public class DeviceConfig : Device
    {
        public int SensorTypeT1 { get; set; }
        public int SensorTypeT2 { get; set; }

        public int HeartbeatInterval { get; set; }
        public int TempRhInterval { get; set; }
        public int AVInterval { get; set; }
        public int BuzzerTime { get; set; }

        public bool IsOpenTempRH { get; set; }
        public bool IsOpenAV { get; set; }

        public double HT { get; set; }
        public double LT { get; set; }
        public double HH { get; set; }
        public double LH { get; set; }
        public double HV { get; set; }
        public double LV { get; set; }
        public double HA { get; set; }
        public double LA { get; set; }

        public double TempCalibration { get; set; }
        public double HumidityCalibration { get; set; }
        public double VCalibration { get; set; }
        public double ACalibration { get; set; }

        public string AppEUI { get; set; }
        public string AppKey { get; set; }

        public string[] CN470 { get; set; }
        public string[] EU868 { get; set; }
        public string[] US915 { get; set; }

        public long DeviceTime { get; set; }
    }
}
