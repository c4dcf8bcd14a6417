namespace PritaLia.Model
{
    /// <summary>
    /// What #SystemInfo reports of the connected device.
    /// </summary>
    public class Device
    {
        public DeviceType DType { get; set; }

        public LoRaWanType LoRaWan { get; set; }

        public string FirmwareVersion { get; set; }

        public string DeviceID { get; set; }

        /// <summary>
        /// The model name, followed by "_" and the band when a band is set, for example "TAG08_EU868".
        /// </summary>
        public string GetDeviceType()
        {
            if (LoRaWan == LoRaWanType.None)
            {
                return DType.ToString();
            }
            return DType + "_" + LoRaWan;
        }
    }
}
