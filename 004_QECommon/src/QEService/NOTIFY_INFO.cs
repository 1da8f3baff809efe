/*
 * Bundles a System.Timers timer with an integer ID and a sender object.
 */
using QEMISC;
using System.Timers;
using Timer = System.Timers.Timer;

namespace QEService
{
    public struct NOTIFY_INFO
    {
        public Timer NotifyTimer;
        public int ID;
        public object Sender;
    }
}
