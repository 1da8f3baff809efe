/*
 * Defines a one-byte macro save-status enum and a sequential struct packed to two bytes that pairs
 * a reminder byte with that status; both fields are included in System.Text.Json serialization.
 */
namespace QECommon
{
    public enum MacroSwitchStatus : byte
    {
        UNDEFINED = 0,
        NOT_SAVE = 0x01,
        SAVE = 0x02,
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode, Pack = 1)]
    public struct SWITCH_MACRO_REMINDER
    {
        [System.Text.Json.Serialization.JsonInclude] public byte Reminder;

        [System.Text.Json.Serialization.JsonInclude] public MacroSwitchStatus Status;
    }
}
