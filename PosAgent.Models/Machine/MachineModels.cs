/*
 * Holds a machine health report read from JSON, plus a smaller status event whose check flags are
 * nullable. LastUploadOk is a nullable bool, so a missing or null key stays null instead of
 * becoming false. Timestamps are kept as doubles exactly as sent. The event class has no JSON
 * attributes, so any binding goes by property name.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Machine
{
    public class MachineHealthResponse
    {
        [JsonProperty("ok")]
        public bool Ok { get; set; }
        [JsonProperty("ocrOk")]
        public bool OcrOk { get; set; }
        [JsonProperty("cameraOk")]
        public bool CameraOk { get; set; }
        [JsonProperty("lastFrameTs")]
        public double LastFrameTs { get; set; }
        [JsonProperty("lastRecognizedTs")]
        public double LastRecognizedTs { get; set; }
        [JsonProperty("lastNumber")]
        public string LastNumber { get; set; } = string.Empty;
        [JsonProperty("lastUploadOk")]
        public bool? LastUploadOk { get; set; }
        [JsonProperty("lastUploadTs")]
        public double LastUploadTs { get; set; }
        [JsonProperty("uploadEnabled")]
        public bool UploadEnabled { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;
    }
    public class MachineStatusEvent
    {
        /// <summary>
        /// Nullable so that an unknown check result can be told apart from a failed one.
        /// </summary>
        public bool? OcrOk { get; set; }
        public bool? CameraOk { get; set; }
        public string? Version { get; set; }
        public bool UploadEnabled { get; set; }
    }
}
