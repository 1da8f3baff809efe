using System;
using System.Linq;
using QECommon;
using QuantumOSC.Features;

namespace QEClient
{
    /// <summary>
    /// The control program's side of the window focus monitor: it watches the window focus for the
    /// sources and targets that the service asks for (FocusManager) and reports each change back.
    /// </summary>
    internal sealed class WindowFocusMonitorFeature : QECommon.Feature.WindowFocusMonitorFeature.Client,
        QECommon.Feature.WindowFocusMonitorFeature.IClientListener, IDisposable
    {
        private readonly FocusManager m_FocusManager = new FocusManager();

        public WindowFocusMonitorFeature()
        {
            m_FocusManager.FocusChanged += OnFocusChanged;
        }

        public void RegisterListener(FOCUS_SOURCE source, IWindowFocusMonitorBinding binding)
        {
            m_FocusManager.RegisterListener(source, binding);
        }

        public bool Start(QEIPC.Client ipc)
        {
            if (!m_FocusManager.Start())
            {
                return false;
            }
            if (!Start(ipc, this))
            {
                m_FocusManager.Stop();
                return false;
            }
            return true;
        }

        public override void Stop()
        {
            base.Stop();
            m_FocusManager.Stop();
        }

        public void Dispose()
        {
            m_FocusManager.FocusChanged -= OnFocusChanged;
            m_FocusManager.Dispose();
        }

        protected override void OnFocusMonitorEnabledChanged(in FOCUS_SOURCE_INFO[] value)
        {
            m_FocusManager.SyncEnabledSources(value.Select(item => item.Source));
        }

        void QECommon.Feature.WindowFocusMonitorFeature.IClientListener.OnFocusSubscribeList(in FOCUS_SUBSCRIBE_INFO[] value)
        {
            m_FocusManager.WatchTargetList(value);
        }

        void QECommon.Feature.WindowFocusMonitorFeature.IClientListener.OnFocusSubscribe(in FOCUS_SUBSCRIBE_INFO value)
        {
            m_FocusManager.WatchTarget(value);
        }

        void QECommon.Feature.WindowFocusMonitorFeature.IClientListener.OnFocusUnsubscribe(in FOCUS_SUBSCRIBE_INFO value)
        {
            m_FocusManager.UnwatchTarget(value);
        }

        void QECommon.Feature.WindowFocusMonitorFeature.IClientListener.OnFocusStatusRequest(in FOCUS_SOURCE_INFO value)
        {
            m_FocusManager.QueryStatusInfo(value.Source);
        }

        private void OnFocusChanged(FOCUS_STATUS_INFO value)
        {
            NotifyStatusInfo(value);
        }
    }
}
