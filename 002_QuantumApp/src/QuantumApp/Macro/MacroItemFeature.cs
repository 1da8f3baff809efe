/*
 * Base for macro item editors per item type; each virtual member here only logs an error, so a
 * subclass must override the ones it uses, and the owner wires the public delegates to receive
 * saved items, stop requests and recording state.
 */
using System;
using System.Numerics;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using QECommon;
using System.Diagnostics.CodeAnalysis;

using View = Microsoft.Maui.Controls.View;

namespace QuantumApp.Macro
{
    public class MacroItemFeature
    {
        public Action<MACRO_ITEM> SaveItemAction;
        public Action<string> StopRunningMacroAction;
        public Action<bool> RecordingStatus;
        public virtual void ShowItemView(MACRO_ITEM item, bool bIsModifying)
        {
            QEDebug.Log.Error($"Unsupported macro item type: {item.Type}, name: {item.Name}");
        }
        public virtual void DestroyItemView(MACRO_ITEM item)
        {
            QEDebug.Log.Error($"Unsupported macro item type: {item.Type}, name: {item.Name}");
        }
        /// <summary>
        /// Returns null when not overridden, so callers get no view.
        /// </summary>
        public virtual View CreateContentView()
        {
            QEDebug.Log.Error($"CreateContentView not implemented");
            return null;
        }
        /// <summary>
        /// Defaults to false when not overridden.
        /// </summary>
        public virtual bool ShouldConfirmBeforeLeaving()
        {
            QEDebug.Log.Error($"ShouldConfirmBeforeLeaving not implemented");
            return false;
        }
        public virtual void ProcessLeaveConfirmation(in SWITCH_MACRO_REMINDER value)
        {
            QEDebug.Log.Error($"ProcessLeaveConfirmation not implemented");
        }
    }
}
