using QEMISC;
using System.Timers;

namespace QEService
{
    public struct NOTIFY_INFO
    {
        public Timer NotifyTimer;
        public int ID;
        public object Sender;
    }
}
