using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PosAgent.Models.Pickup
{
    /// <summary>POST /pickup/orders: an order with one item per unit.</summary>
    public class PickupRegisterRequest
    {
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; } = string.Empty;

        [JsonProperty("itemCount")]
        public int ItemCount { get; set; }

        [JsonProperty("items")]
        public List<PickupOrderItem> Items { get; set; } = new List<PickupOrderItem>();

        /// <summary>Unix seconds.</summary>
        [JsonProperty("registeredAt")]
        public long RegisteredAt { get; set; }
    }

    public class PickupOrderItem
    {
        [JsonProperty("menuId")]
        public string MenuId { get; set; } = string.Empty;

        [JsonProperty("menuName")]
        public string MenuName { get; set; } = string.Empty;

        [JsonProperty("qty")]
        public int Qty { get; set; }

        [JsonProperty("qrCode")]
        public string QrCode { get; set; } = string.Empty;
    }

    /// <summary>GET /pickup/health.</summary>
    public class PickupHealthResponse
    {
        [JsonProperty("ok")]
        public bool Ok { get; set; }

        [JsonProperty("version")]
        public string? Version { get; set; }

        [JsonProperty("visionOk")]
        public bool? VisionOk { get; set; }

        [JsonProperty("beamOk")]
        public bool? BeamOk { get; set; }
    }

    /// <summary>An entry of GET /pickup/orders/active.</summary>
    public class PickupActiveOrder
    {
    }

    /// <summary>
    /// A locker event. The message is flat, { "type": …, &lt;payload fields&gt; }: the fields beside
    /// "type" are read into Payload.
    /// </summary>
    public class PickupSocketMessage<T>
    {
        [JsonProperty("type")]
        public string EventType { get; set; } = string.Empty;

        [JsonIgnore]
        public T Payload { get; set; }

        [JsonExtensionData]
        private IDictionary<string, JToken> _fields;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Payload = _fields == null ? default : JObject.FromObject(_fields).ToObject<T>();
        }
    }

    /// <summary>pickup.ready: every item of the order was scanned into the locker.</summary>
    public class PickupReadyEvent
    {
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; } = string.Empty;

        [JsonProperty("scannedItems")]
        public int ScannedItems { get; set; }
    }

    /// <summary>pickup.completed: the order was taken out.</summary>
    public class PickupCompletedEvent
    {
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; } = string.Empty;

        [JsonProperty("by")]
        public string By { get; set; } = string.Empty;
    }

    /// <summary>pickup.aborted: the pickup was given up.</summary>
    public class PickupAbortedEvent
    {
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; } = string.Empty;

        [JsonProperty("reason")]
        public string Reason { get; set; } = string.Empty;
    }

    /// <summary>edge.status, and the state read from health; null flags are not known.</summary>
    public class EdgeStatusEvent
    {
        [JsonProperty("visionOk")]
        public bool? VisionOk { get; set; }

        [JsonProperty("beamOk")]
        public bool? BeamOk { get; set; }

        [JsonProperty("version")]
        public string? Version { get; set; }
    }

    /// <summary>latest.json of the firmware feed.</summary>
    public class FirmwareManifest
    {
        [JsonProperty("latestVersion")]
        public string LatestVersion { get; set; } = string.Empty;

        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; } = string.Empty;

        /// <summary>Hex SHA-256 of the file at DownloadUrl.</summary>
        [JsonProperty("sha256")]
        public string Sha256 { get; set; } = string.Empty;
    }

    /// <summary>POST /pickup/firmware/upload.</summary>
    public class FirmwareUploadResponse
    {
        [JsonProperty("ok")]
        public bool Ok { get; set; }

        [JsonProperty("error")]
        public string? Error { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }
    }

    /// <summary>GET /pickup/firmware/status: in_progress, restarting or failed.</summary>
    public class FirmwareStatusResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        [JsonProperty("progress")]
        public int Progress { get; set; }

        [JsonProperty("targetVersion")]
        public string? TargetVersion { get; set; }

        [JsonProperty("error")]
        public string? Error { get; set; }
    }

    /// <summary>GET /pickup/firmware/info.</summary>
    public class FirmwareInfoResponse
    {
    }
}
