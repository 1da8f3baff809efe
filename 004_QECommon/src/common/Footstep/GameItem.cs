/*
 * Holds an item's id and name, mapped to the JSON fields "id" and "name".
 */
using System.Text.Json.Serialization;

namespace common.Footstep
{
    public class GameItem
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

    }
}
