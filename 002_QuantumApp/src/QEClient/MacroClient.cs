/*
 * Connects the macro edit page to the macro service over one IPC control path. Macro item lists
 * arrive through a subscription and are passed into the edit page view model. The view model's
 * operate and record-status callbacks go back out as property sets on the same channel. Initialize
 * wires those callbacks and a toast, Start opens the channel and subscribes, and Stop
 * unsubscribes, sends a not-recording status and closes the channel. The view model and the
 * incoming-list handler share one SafePropListenedSession.
 */
using System;
using QECommon;
using QEIPC;
using QuantumApp.Feature;
using QuantumApp.Macro;
using QuantumApp.Views;
using QuantumApp;
using QEDebug;

namespace QEClient
{
    public class MacroClient : QECommon.IPropListListened<QECommon.MacroItemListProp, QECommon.MACRO_ITEM>
    {
        private const string IPC_CONTROL_PATH = "QE_MACRO";
        private readonly QECommon.ClientIPC m_IPC = new QECommon.ClientIPC();
        private readonly QECommon.MacroItemListProp.Client m_MacroItemListProp = new QECommon.MacroItemListProp.Client();
        private readonly QECommon.MacroItemOperateProp.Client m_MacroItemOperateProp = new QECommon.MacroItemOperateProp.Client();
        private readonly QECommon.MacroRecordStatusProp.Client m_MacroRecordStatusProp = new QECommon.MacroRecordStatusProp.Client();
        private readonly QuantumApp.Macro.MacroEditPageViewModel m_EditPageViewModel;
        private readonly SafePropListenedSession m_SafePropListenedSession = new SafePropListenedSession();

        public MacroClient()
        {
            // The view model receives the same session object that OnChanged uses, so incoming
            // list updates and view model work go through one shared session.
            m_EditPageViewModel = new QuantumApp.Macro.MacroEditPageViewModel(m_SafePropListenedSession);
        }

        public bool Initialize()
        {
            m_EditPageViewModel.MacroItemOperateAction = OnMacroItemOperate;
            m_EditPageViewModel.MacroRecordStatusAction = OnMacroRecordStatus;
            m_EditPageViewModel.ShowToastAction = (string message) => {
                if (Microsoft.Maui.Controls.Application.Current?.MainPage is MainPage mainPage) {
                    // When the current main page is not a MainPage, or there is no application,
                    // the message is dropped without any error.
                    mainPage.ActivateInfoTips(message, 2000);
                }
            };
            return true;
        }

        public void Uninitialize()
        {
            m_EditPageViewModel.MacroItemOperateAction = null;
            m_EditPageViewModel.MacroRecordStatusAction = null;
            m_EditPageViewModel.ShowToastAction = null;
        }

        public bool Start(QEIPC.Client ipc)
        {
            // On failure nothing is subscribed and false is returned, so later property sets go
            // through a channel that never started.
            if (!m_IPC.Start(ipc, IPC_CONTROL_PATH))
            {
                Log.Error("start client ipc failed. " + IPC_CONTROL_PATH);
                return false;
            }

            m_MacroItemListProp.Subscribe(m_IPC, this);
            return true;
        }

        public void Stop()
        {
            // The whole teardown is skipped unless the channel reports it is started, so a Stop
            // without a successful Start does nothing.
            if (m_IPC.IsStarted())
            {
                m_MacroItemListProp.Unsubscribe(m_IPC);

                // A record status with bIsRecording false is sent before the channel closes, so
                // the last status this client publishes is not-recording.
                QECommon.MACRO_RECORD_STATUS status = new QECommon.MACRO_RECORD_STATUS();
                status.bIsRecording = false;
                m_MacroRecordStatusProp.Set(m_IPC, status);

                m_IPC.Stop();
            }
        }

        void QECommon.IPropListListened<QECommon.MacroItemListProp, QECommon.MACRO_ITEM>.OnChanged(in MACRO_ITEM[] valueList)
        {
            // The in parameter is copied to a local because C# does not allow in parameters to be
            // captured inside a lambda.
            MACRO_ITEM[] tmpList = valueList;
            m_SafePropListenedSession.SafeExecuteInOperation(() =>
            {
                m_EditPageViewModel.SetMacrosData(tmpList);
            });
        }

        public MacroEditPageViewModel GetEditPageViewModel()
        {
            return m_EditPageViewModel;
        }

        public MacroEditPageView GetEditView(RouterView routerView)
        {
            return new MacroEditPageView(routerView, QECommon.Localization.Localized.Str("MACRO")) 
            { BindingContext = m_EditPageViewModel };
        }

        /// <summary>
        /// The view model calls this through MacroItemOperateAction, and the value is forwarded
        /// unchanged as a property set on the channel.
        /// </summary>
        protected void OnMacroItemOperate(QECommon.MACRO_ITEM_OPERATE value)
        {
            m_MacroItemOperateProp.Set(m_IPC, value);
        }

        protected void OnMacroRecordStatus(QECommon.MACRO_RECORD_STATUS value)
        {
            m_MacroRecordStatusProp.Set(m_IPC, value);
        }
    }
}
