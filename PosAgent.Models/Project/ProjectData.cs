using Newtonsoft.Json;

namespace PosAgent.Models.Project
{
    /// <summary>
    /// GET /v0/project/info: the project of the signed-in account.
    /// </summary>
    public class ProjectData
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; } = string.Empty;

        [JsonProperty("projectName")]
        public string ProjectName { get; set; } = string.Empty;

        [JsonProperty("apiKeyInfo")]
        public ApiKeyInfo? ApiKeyInfo { get; set; }

        [JsonProperty("featureToggle")]
        public FeatureToggle? FeatureToggle { get; set; }
    }

    public class ApiKeyInfo
    {
        /// <summary>AES-GCM encrypted Base64; decrypted with NorvovexUtil.Decrypt.</summary>
        [JsonProperty("apiKey")]
        public string ApiKey { get; set; } = string.Empty;
    }

    /// <summary>
    /// The project's switches for features that not every project uses.
    /// </summary>
    public class FeatureToggle
    {
        [JsonProperty("unregisteredMembershipStamp")]
        public bool UnregisteredMembershipStamp { get; set; }

        [JsonProperty("optionManagement")]
        public bool OptionManagement { get; set; }
    }
}
