using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuantumApp.Feature
{
    /// <summary>
    /// One usage event. Commit writes it as JSON, with its name and time, to the log.
    /// </summary>
    public abstract class MetricsBase
    {
        [JsonPropertyName("event_name")]
        public string EventName { get; }

        [JsonPropertyName("event_time")]
        public DateTime EventTime { get; } = DateTime.UtcNow;

        protected MetricsBase(string eventName)
        {
            EventName = eventName;
        }

        public void Commit()
        {
            QEDebug.Log.Info("[Metrics] " + JsonSerializer.Serialize(this, GetType()));
        }
    }
}
