using Newtonsoft.Json;

namespace PosAgent.Models.Setting
{
    /// <summary>
    /// A receipt printer on a serial port: COM{PortNum}, PortSpeed an index into SerialPortUtil's
    /// baud rates (0 = 2400 … 7 = 115200).
    /// </summary>
    public class PrinterSetting
    {
        [JsonProperty("portNum")]
        public int PortNum { get; set; }

        [JsonProperty("portSpeed")]
        public int PortSpeed { get; set; }
    }

    /// <summary>
    /// An alert sound: the file name without ".wav", the volume (0.0 - 1.0) and how often it plays.
    /// </summary>
    public class NotificationSoundSetting
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; } = string.Empty;

        [JsonProperty("volume")]
        public double Volume { get; set; }

        [JsonProperty("repeatCount")]
        public int RepeatCount { get; set; }
    }

    /// <summary>
    /// Where a device on the LAN answers; HealthCheckSeconds of 0 or less turns health polling off.
    /// </summary>
    public abstract class DeviceSetting
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("host")]
        public string Host { get; set; } = string.Empty;

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("useSecure")]
        public bool UseSecure { get; set; }

        [JsonProperty("healthCheckSeconds")]
        public int HealthCheckSeconds { get; set; }
    }

    /// <summary>The pickup locker.</summary>
    public class PickupSetting : DeviceSetting
    {
    }

    /// <summary>The machine agent.</summary>
    public class MachineSetting : DeviceSetting
    {
    }

    /// <summary>
    /// The tenant values sent with every UPCloud order.
    /// </summary>
    public class UPCloudSetting
    {
        [JsonProperty("clientKey")]
        public string ClientKey { get; set; } = string.Empty;

        [JsonProperty("companyId")]
        public string CompanyId { get; set; } = string.Empty;

        [JsonProperty("storeCode")]
        public string StoreCode { get; set; } = string.Empty;

        [JsonProperty("serviceCode")]
        public string ServiceCode { get; set; } = string.Empty;
    }
}
