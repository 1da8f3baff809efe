/*
 * Shows and edits redirect-type macro items through one view model, which is reused for every item
 * and bound to each content view this class creates. Items of any other type are handed to the
 * base feature's handling. Whether to confirm before leaving depends on the view model's modifying
 * state. The user's choice is carried out by running the view model's cancel or save command.
 */
using System;
using Microsoft.Maui.Controls;
using QECommon;
using QuantumApp;
using QEDebug;

namespace QuantumApp.Macro
{
    public class MacroRedirectFeature : MacroItemFeature
    {
        private MacroRedirectViewModel m_ViewModel = new MacroRedirectViewModel();

        public override void ShowItemView(MACRO_ITEM item, bool bIsModifying)
        {
            Log.Info($"[MacroRedirectFeature] ShowItemView: item name={item.Name}, is modifying={bIsModifying}");

            if (item.Type != QECommon.MacroType.REDIRECT)
            {
                base.ShowItemView(item, bIsModifying);
                return;
            }

            // The save callback is assigned again on every show, before Reset loads the item and
            // its modifying flag.
            m_ViewModel.SaveAction = SaveItemAction;
            m_ViewModel.Reset(item, bIsModifying);
        }

        /// <summary>
        /// Left empty because the single view model is reset on the next show rather than torn down
        /// per item.
        /// </summary>
        public override void DestroyItemView(MACRO_ITEM item)
        {
        }

        public override View CreateContentView()
        {
            // Each call builds a new view, but every view binds the same view model instance.
            return new MacroRedirectView()
            {
                BindingContext = m_ViewModel
            };
        }

        public override bool ShouldConfirmBeforeLeaving()
        {
            // Confirmation is requested only while the view model reports it is modifying.
            return m_ViewModel.IsModifying;
        }

        public override void ProcessLeaveConfirmation(in SWITCH_MACRO_REMINDER value)
        {
            switch (value.Status)
            {
                case MacroSwitchStatus.NOT_SAVE:
                    {
                        Log.Info("[MacroRedirectFeature] Discard change");
                        m_ViewModel.CancelModifyCommand.Execute(null);
                        break;
                    }
                case MacroSwitchStatus.SAVE:
                    {
                        Log.Info("[MacroRedirectFeature] Save change");
                        m_ViewModel.SaveModifyCommand.Execute(null);
                        break;
                    }
                // Any status other than NOT_SAVE or SAVE is logged as fatal, and neither command
                // runs.
                default:
                    {
                        Log.Fatal("MacroSwitchStatus is undefined.");
                        break;
                    }
            }
        }
    }
}
