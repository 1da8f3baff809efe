/*
 * Lets callers register and unregister Action<QEPowerState> handlers for power-state changes.
 */
using QEMISC;
using System;

namespace QEService
{
    public interface IServicePowerEventListener
    {
        public void Register(Action<QEPowerState> onPowerStateChanged);
        public void Unregister(Action<QEPowerState> onPowerStateChanged);
    }
}
