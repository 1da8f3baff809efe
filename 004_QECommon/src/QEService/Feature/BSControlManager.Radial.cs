/*
 * Radial mode is a lock-guarded state machine in which rotation picks one feature from a
 * configured list and presses act on it. From NONE, most actions open the selection page; in
 * FEATURE_SELECTION rotation accumulates until ROTATION_THRESHOLD moves the index one place with
 * wrap-around, and a press either runs the feature or, for a physical one, enters FEATURE_CONFIG,
 * where rotation goes to the feature until a press returns to selection. A one-shot timer created
 * by Register clears an unfinished rotation after ROTATION_RESET_TIMEOUT_MS. SetAction rebuilds
 * the parallel lists that everything else indexes by m_CurrentFeatureIndex.
 */
using static FeatureRoute.FRBSControlFeature;
using QEDebug;
using QECommon;
using QECommon.Feature;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace QEService.Feature;

partial class BSControlManager
{
    private class Radial
        : BaseMode
    {
        /// <summary>
        /// Null until Register runs and again after Unregister; StartTimer and StopTimer do nothing
        /// while it is null.
        /// </summary>
        private System.Timers.Timer? m_pRotationResetTimer;
        private RADIAL_STATE m_CurtentState;
        /// <summary>
        /// Signed sum of rotation values since the last step; its sign is the direction, and it is
        /// zeroed when a step is taken or the timer fires, and restarted when the direction flips.
        /// </summary>
        private int m_RotationAcc;
        /// <summary>
        /// Position in m_ActionList and m_ContentList, which are filled in pairs so the same index
        /// addresses both.
        /// </summary>
        private Int32 m_CurrentFeatureIndex;
        private const int ROTATION_THRESHOLD = 3; // 旋转阈值
        private const Int32 ROTATION_RESET_TIMEOUT_MS = 1000; // 1秒超时复位
        private readonly object m_Lock = new();  // State-Action-RotationAcc
        /// <summary>
        /// Only features whose controller lookup succeeded are added, so positions can differ from
        /// positions in the menu configuration.
        /// </summary>
        private readonly List<(BSControlFeature Feature, FRBSController.FRBSFeatureController controller)> m_ActionList = new();  // 由菜单配置生成的特性
        private readonly List<(BSControlFeature Feature, MACRO_ITEM? config)> m_ContentList = new();  // 由菜单配置生成的特性配置动作值（Action）

        #region 内部定义
        enum RADIAL_STATE
        {
            NONE,                       // 0
            FEATURE_SELECTION,          // 1
            FEATURE_CONFIG,             // 2
        }
        #endregion

        #region 构造函数
        public Radial(IOverlayControlPropertyListened listener)
            : base(listener)
        {
        }
        #endregion 构造函数

        #region 功能实现
        /// <summary>
        /// Runs on a timer thread, hence the lock. It only acts when a partial rotation is pending
        /// in FEATURE_SELECTION: it clears the sum and reports the current feature with Value 0
        /// without moving the index. Example: two clicks of +1 give 2, one second passes, the sum
        /// returns to 0, so the next click starts again at 1.
        /// </summary>
        private void OnRotationResetTimeout(object? sender, ElapsedEventArgs e)
        {
            lock (m_Lock)
            {
                if (m_CurtentState is not RADIAL_STATE.FEATURE_SELECTION || m_RotationAcc == 0 || m_ActionList.Count == 0)
                {
                    return;
                }

                m_RotationAcc = 0;
                var feature = new FEATURE_SELECTION()
                {
                    Feature = m_ActionList[m_CurrentFeatureIndex].Feature,
                    ProviderType = m_ActionList[m_CurrentFeatureIndex].controller.ProviderType,
                    Value = 0,
                    Index = m_CurrentFeatureIndex,
                };
                m_OverlayListener.OnFetureSelectionChanged(in feature);
                Log.Info($"Rotation timeout in RADIAL_STATE.FEATURE_SELECTION, reset RotationAcc to 0, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].Feature}");
            }
        }

        /// <summary>
        /// Every call takes the lock, does nothing when no features are configured, and stops the
        /// reset timer, so a pending countdown is cancelled by any input and restarted only by a
        /// rotation in FEATURE_SELECTION.
        /// </summary>
        public override void OnAction(BSConrolType actionType, Int32 value)
        {
            lock (m_Lock)
            {
                if (m_ActionList.Count == 0)
                {
                    return;
                }
                StopTimer();
                switch (m_CurtentState)
                {
                    case RADIAL_STATE.NONE:
                        // BS_NONE and BS_PRESS do not open the page; short press, long press and
                        // either rotation do, and that first action is not applied to any feature.
                        if (actionType == BSConrolType.BS_NONE || actionType == BSConrolType.BS_PRESS)
                        {
                            Log.Warning($"Receive {actionType} in RADIAL_STATE.NONE, ignore.");
                            break;
                        }
                        if (m_CurrentFeatureIndex < 0 || m_CurrentFeatureIndex >= m_ActionList.Count)
                        {
                            Log.Error($"Invalid m_CurrentFeatureIndex: {m_CurrentFeatureIndex}, ActionList.Count: {m_ActionList.Count}");
                            break;
                        }
                        var page = new OVERLAY_PAGE_SHOW()
                        {
                            Mode = BSControlMode.RADIAL,
                            ProviderType = m_ActionList[m_CurrentFeatureIndex].controller.ProviderType,
                            Feature = m_ActionList[m_CurrentFeatureIndex].Feature,
                            OperationMode = OverlayOperationMode.ROTATE,
                            PageMode = PageShowMode.SELECTION,
                            Index = m_CurrentFeatureIndex,
                        };
                        m_OverlayListener.OnPageShowChanged(in page);
                        m_RotationAcc = 0;
                        Log.Info($"Enter RADIAL_STATE.FEATURE_SELECTION, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].Feature}, ProviderType:{m_ActionList[m_CurrentFeatureIndex].controller.ProviderType}");
                        m_CurtentState = RADIAL_STATE.FEATURE_SELECTION;
                        break;
                    case RADIAL_STATE.FEATURE_SELECTION:
                        if (actionType == BSConrolType.BS_ROTATE || actionType == BSConrolType.BS_PRESS_ROTATE)
                        {
                            // A rotation against the current direction restarts the sum from that
                            // value instead of cancelling part of it. Example: sum +2 then value
                            // -1 gives -1, not +1.
                            if (m_RotationAcc != 0 && ((m_RotationAcc > 0) != (value > 0)))
                            {
                                m_RotationAcc = value;
                            }
                            else
                            {
                                m_RotationAcc += value;
                            }

                            // A non-zero sum restarts the one-second reset countdown; only a sum
                            // that lands at 0 leaves the timer stopped.
                            if (m_RotationAcc != 0)
                            {
                                StartTimer();
                            }

                            // One step per call regardless of size: with ROTATION_THRESHOLD 3, a
                            // single value of +7 still moves the index by one and the remainder is
                            // lost when the sum is zeroed.
                            if (Math.Abs(m_RotationAcc) >= ROTATION_THRESHOLD)
                            {
                                m_CurrentFeatureIndex += m_RotationAcc > 0 ? 1 : -1;
                                // Wrap-around at both ends: with 4 features, index 0 and a
                                // negative sum give 3, and index 3 with a positive sum gives 0.
                                if (m_CurrentFeatureIndex < 0)
                                {
                                    m_CurrentFeatureIndex = m_ActionList.Count - 1;
                                }
                                else if (m_CurrentFeatureIndex >= m_ActionList.Count)
                                {
                                    m_CurrentFeatureIndex = 0;
                                }
                                m_RotationAcc = 0;
                                // A completed step needs no reset countdown, so the timer started
                                // just above is stopped again.
                                StopTimer();
                            }

                            // Sent on every rotation, stepped or not; Value carries the partial
                            // sum, which is 0 right after a step, and Index the current selection.
                            var featureSelectionChanged = new FEATURE_SELECTION()
                            {
                                Feature = m_ActionList[m_CurrentFeatureIndex].Feature,
                                ProviderType = m_ActionList[m_CurrentFeatureIndex].controller.ProviderType,
                                Value = m_RotationAcc,
                                Index = m_CurrentFeatureIndex
                            };
                            m_OverlayListener.OnFetureSelectionChanged(in featureSelectionChanged);
                            Log.Info($"Rotate in RADIAL_STATE.FEATURE_SELECTION, RotationAcc:{m_RotationAcc}, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].Feature}");
                            break;
                        }
                        if (actionType == BSConrolType.BS_SHORT_PRESS || actionType == BSConrolType.BS_LONG_PRESS)
                        {
                            // Offline or unavailable features are not acted on; the overlay is
                            // told through OnInvalidFeatureChanged and the state stays in
                            // selection.
                            if (m_ActionList[m_CurrentFeatureIndex].controller.IsOnline && m_ActionList[m_CurrentFeatureIndex].controller.IsAvailable)
                            {
                                // A physical feature has its Action called with the last argument
                                // false and the mode moves to FEATURE_CONFIG; any other feature
                                // gets Action with true and selection continues.
                                if (m_ActionList[m_CurrentFeatureIndex].controller.IsPhysicalFeature)
                                {
                                    m_ActionList[m_CurrentFeatureIndex].controller.Action(value, m_ContentList[m_CurrentFeatureIndex].config, BSControlMode.RADIAL, m_CurrentFeatureIndex, false);
                                    m_CurtentState = RADIAL_STATE.FEATURE_CONFIG;
                                    m_RotationAcc = 0;
                                    Log.Info($"Enter RADIAL_STATE.FEATURE_CONFIG, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].Feature}");
                                }
                                else
                                {
                                    m_ActionList[m_CurrentFeatureIndex].controller.Action(value, m_ContentList[m_CurrentFeatureIndex].config, BSControlMode.RADIAL, m_CurrentFeatureIndex, true);
                                    Log.Info($"Try Excute Feature, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].Feature}");
                                }
                            }
                            else
                            {
                                Log.Info($"Try Enter Invalid RADIAL_STATE.FEATURE_CONFIG, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].Feature}");
                                m_OverlayListener.OnInvalidFeatureChanged(new FEATURE_SELECTION()
                                {
                                    ProviderType = m_ActionList[m_CurrentFeatureIndex].controller.ProviderType,
                                    Feature = m_ActionList[m_CurrentFeatureIndex].Feature
                                });
                            }
                        }
                        // Other action types in selection, such as BS_PRESS, arrive here and do
                        // nothing.
                        break;
                    case RADIAL_STATE.FEATURE_CONFIG:
                        // In config each rotation goes to the selected feature's Action with index
                        // argument 0 and true; the rotation sum is not used.
                        if (actionType == BSConrolType.BS_ROTATE || actionType == BSConrolType.BS_PRESS_ROTATE)
                        {
                            m_ActionList[m_CurrentFeatureIndex].controller.Action(value, m_ContentList[m_CurrentFeatureIndex].config, BSControlMode.RADIAL, 0, true);
                            Log.Info($"Rotate in RADIAL_STATE.FEATURE_CONFIG, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].Feature}");
                            break;
                        }
                        // A short or long press leaves config: the selection page is shown again
                        // at the same index and the state returns to FEATURE_SELECTION.
                        if (actionType == BSConrolType.BS_SHORT_PRESS || actionType == BSConrolType.BS_LONG_PRESS)
                        {
                            m_RotationAcc = 0;
                            var selectionPage = new OVERLAY_PAGE_SHOW()
                            {
                                Mode = BSControlMode.RADIAL,
                                ProviderType = m_ActionList[m_CurrentFeatureIndex].controller.ProviderType,
                                Feature = m_ActionList[m_CurrentFeatureIndex].Feature,
                                OperationMode = OverlayOperationMode.ROTATE,
                                PageMode = PageShowMode.SELECTION,
                                Index = m_CurrentFeatureIndex,
                            };
                            m_OverlayListener.OnPageShowChanged(selectionPage);
                            Log.Info($"Exit RADIAL_STATE.FEATURE_CONFIG, Show Feature:{m_ActionList[m_CurrentFeatureIndex].Feature} on overlay.");
                            m_CurtentState = RADIAL_STATE.FEATURE_SELECTION;
                            Log.Info($"Back to RADIAL_STATE.FEATURE_SELECTION, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].Feature}");

                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns to NONE without touching the index or the lists, so the next qualifying action
        /// reopens the selection page on the feature last selected.
        /// </summary>
        public void ResetState()
        {
            lock (m_Lock)
            {
                StopTimer();
                m_CurtentState = RADIAL_STATE.NONE;
                m_RotationAcc = 0;
            }
        }

        /// <summary>
        /// Replaces the whole radial menu under the lock. Every old controller is detached first,
        /// then each configured feature is looked up; lookups that throw are logged and skipped, so
        /// the menu holds only features that resolved. The listener is attached to new controllers
        /// only when bActive says radial mode is current.
        /// </summary>
        public void SetAction(FRBSController controler, RADIAL_ITEMS value, bool bActive)
        {
            lock (m_Lock)
            {
                // Step 1. 释放当前的特性通知回调
                foreach (var action in m_ActionList)
                {
                    action.controller.UnregisterNotify(m_OverlayListener);
                }
                m_ActionList.Clear();
                m_ContentList.Clear();
                foreach (var feature in value.Features)
                {
                    try
                    {
                        var controller = controler.GetFeatureControler(feature.ProviderType, feature.FeatureID);
                        if (bActive)
                        {
                            controller.RegisterNotify(m_OverlayListener);
                        }
                        // The two lists are appended together so one index always addresses a
                        // feature and its content.
                        m_ActionList.Add((feature.FeatureID, controller));
                        m_ContentList.Add((feature.FeatureID, feature.Content));
                    }
                    // 如果 GetFeatureControler 无法根据 ProviderType 和 FeatureID 找到对应的特性控制器，会产生异常
                    catch (Exception ex)
                    {
                        QEDebug.Log.Error($"Failed to get feature controller for ProviderType: {feature.ProviderType}, FeatureID: {feature.FeatureID}. Exception: {ex.Message}");
                    }
                }

                // Selection restarts at the first feature. The state is kept unless the menu came
                // out empty, in which case the machine is forced back to NONE.
                m_CurrentFeatureIndex = 0;
                if (m_ActionList.Count == 0)
                {
                    StopTimer();
                    m_CurtentState = RADIAL_STATE.NONE;
                    m_RotationAcc = 0;
                }
            }

        }

        /// <summary>
        /// Stopping first makes Start count a full ROTATION_RESET_TIMEOUT_MS from now, so each
        /// rotation pushes the timeout back.
        /// </summary>
        private void StartTimer()
        {
            StopTimer();
            m_pRotationResetTimer?.Start();
        }

        private void StopTimer()
        {
            m_pRotationResetTimer?.Stop();
        }

        /// <summary>
        /// Attaches the listener to every controller in the menu; the manager calls it when radial
        /// mode becomes current.
        /// </summary>
        public void Enable()
        {
            lock (m_Lock)
            {
                foreach (var action in m_ActionList)
                {
                    action.controller.RegisterNotify(m_OverlayListener);
                }
            }
        }

        public void Disable()
        {
            lock (m_Lock)
            {
                foreach (var action in m_ActionList)
                {
                    action.controller.UnregisterNotify(m_OverlayListener);
                }
            }
        }

        /// <summary>
        /// Re-sends what the overlay should show for the current state. In selection the page is
        /// shown again. In config an online feature gets Action with value 1 and false, as on
        /// entry, while an offline one drops the machine back to selection and shows that page.
        /// NONE sends nothing.
        /// </summary>
        public void Refresh()
        {
            lock (m_Lock)
            {
                switch (m_CurtentState)
                {
                    case RADIAL_STATE.FEATURE_SELECTION:
                        var page = new OVERLAY_PAGE_SHOW()
                        {
                            Mode = BSControlMode.RADIAL,
                            ProviderType = m_ActionList[m_CurrentFeatureIndex].controller.ProviderType,
                            Feature = m_ActionList[m_CurrentFeatureIndex].Feature,
                            OperationMode = OverlayOperationMode.ROTATE,
                            PageMode = PageShowMode.SELECTION,
                            Index = m_CurrentFeatureIndex,
                        };
                        m_OverlayListener.OnPageShowChanged(in page);
                        break;

                    case RADIAL_STATE.FEATURE_CONFIG:
                        if (m_ActionList[m_CurrentFeatureIndex].controller.IsOnline)
                        {
                            m_ActionList[m_CurrentFeatureIndex].controller.Action(1, m_ContentList[m_CurrentFeatureIndex].config, BSControlMode.RADIAL, m_CurrentFeatureIndex, false);
                        }
                        else
                        {
                            m_CurtentState = RADIAL_STATE.FEATURE_SELECTION;
                            var page1 = new OVERLAY_PAGE_SHOW()
                            {
                                Mode = BSControlMode.RADIAL,
                                ProviderType = m_ActionList[m_CurrentFeatureIndex].controller.ProviderType,
                                Feature = m_ActionList[m_CurrentFeatureIndex].Feature,
                                OperationMode = OverlayOperationMode.ROTATE,
                                PageMode = PageShowMode.SELECTION,
                                Index = m_CurrentFeatureIndex,
                            };
                            m_OverlayListener.OnPageShowChanged(in page1);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the reset timer; QE.Verify checks it does not already exist, so Register must be
        /// followed by Unregister before it is called again.
        /// </summary>
        public override void Register()
        {
            QE.Verify(m_pRotationResetTimer is null, "");
            // AutoReset false makes each Start fire at most once; the callback does not restart
            // it.
            m_pRotationResetTimer = new System.Timers.Timer
            {
                Interval = ROTATION_RESET_TIMEOUT_MS,
                AutoReset = false,
            };
            m_pRotationResetTimer.Elapsed += OnRotationResetTimeout;
        }
        /// <summary>
        /// Stops, detaches and disposes the timer, then nulls it so a later Register passes its
        /// check.
        /// </summary>
        public override void Unregister()
        {
            if (m_pRotationResetTimer is not null)
            {
                StopTimer();
                m_pRotationResetTimer.Elapsed -= OnRotationResetTimeout;
                m_pRotationResetTimer.Dispose();
                m_pRotationResetTimer = null;
            }
        }
        #endregion 功能实现
    }
}
