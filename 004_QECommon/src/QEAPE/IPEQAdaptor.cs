/*
 * Declares the equalizer types. EQ_SETTINGS pairs a category and a status with a payload, and
 * JsonInclude lets System.Text.Json serialize its public fields.
 */
using System.Text.Json.Serialization;

namespace QEAPE
{
    public enum AirohaPEQType
    {
        PEQ_TYPE_FIRMWARE = 0,
        PEQ_TYPE_UI = 1
    }

    internal struct EQ_SETTINGS
    {
        [JsonInclude]
        public int CategoryId;

        [JsonInclude]
        public int Status;

        [JsonInclude]
        public EQ_PAYLOAD Payload;
    }

    public enum AirohaPEQBandType : byte
    {
        PEQ_BAND_TYPE_PEAK = 2,
    }

    public enum AirohaRunningStatus : byte
    {
        AIROHA_RUNNING = 1,

    }
}
