/*
 * Power state callback table; its stdcall delegate receives the context and POWER_SLEEP (0) or
 * POWER_WEAKUP (1) by value.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace QEMISC
{
    public struct QE_POWER_STATE_CALLBACKS
    {
        public OnPowerStateChanged OnPowerStateChanged;
    }

    public enum QEPowerState
    {
        POWER_SLEEP,
        POWER_WEAKUP
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnPowerStateChanged(IntPtr context, QEPowerState eState);
    

}
