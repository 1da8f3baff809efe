/*
 * A macro metrics event named event_macro whose result string is written as di_macro_type.
 */
using System.Text.Json.Serialization;

namespace QuantumApp.Feature;

public class MacroEventMetrics : MetricsBase
{
    [JsonPropertyName("di_macro_type")]
    public string Result { get; set; } = "undefined";

    public MacroEventMetrics(string result)
        : base("event_macro")
    {
        Result = result;
    }
}
