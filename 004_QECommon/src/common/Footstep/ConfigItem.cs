using System.Text.Json;
using System.Text.Json.Serialization;

namespace common.Footstep
{
    /// <summary>
    /// One footstep effect setting of a product, as the product config file lists it;
    /// its fields pass unchanged to the clients.
    /// </summary>
    public class ConfigItem
    {
        [JsonExtensionData]
        public Dictionary<string, JsonElement> Fields { get; set; } = new Dictionary<string, JsonElement>();
    }
}
