using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The answer to a command whose argument is a managed struct: the argument, an error code and a reason.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct MANAGED_COMMAND_ACK<T> : ICustomMarshalType<MANAGED_COMMAND_ACK<T>> where T : struct
    {
        [JsonInclude] public T CommandInfo;
        [JsonInclude] public int ErrorCode;
        [JsonInclude] public string Reason;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly MANAGED_COMMAND_ACK<T> UnmarshalValue(ref nint p) => FieldMarshaler.Read<MANAGED_COMMAND_ACK<T>>(ref p);

        public MANAGED_COMMAND_ACK(in T commandInfo, int errorCode, string reason)
        {
            CommandInfo = commandInfo;
            ErrorCode = errorCode;
            Reason = reason;
        }
    }
}
