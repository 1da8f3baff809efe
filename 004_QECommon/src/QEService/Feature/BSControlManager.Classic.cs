/*
 * Classic mode binds each of five fixed control types to at most one feature controller plus its
 * macro content, and on input forwards the action straight to the controller bound to that type.
 * SetAction rebinds one type at a time, OnAction dispatches, and Enable and Disable attach or
 * detach the overlay listener on every bound controller; all of these share one lock over both
 * lists.
 */
using static FeatureRoute.FRBSControlFeature;
using QECommon.Feature;
using QECommon;
using System;
using System.Collections.Generic;

namespace QEService.Feature;

partial class BSControlManager
{
    private class Classic
        : BaseMode
    {
        public Classic(IOverlayControlPropertyListened listener) : base(listener)
        {
            // Both lists are pre-seeded with the same five keys holding null, so SetAction and
            // OnAction can index them directly and an unbound type reads as null.
            m_ActionList = new SortedList<BSConrolType, FRBSController.FRBSFeatureController?>()
            {
                { BSConrolType.BS_PRESS, null },
                { BSConrolType.BS_SHORT_PRESS, null },
                { BSConrolType.BS_LONG_PRESS, null },
                { BSConrolType.BS_ROTATE, null },
                { BSConrolType.BS_PRESS_ROTATE, null },
            };
            m_ContentList = new SortedList<BSConrolType, MACRO_ITEM?>()
            {
                { BSConrolType.BS_PRESS, null },
                { BSConrolType.BS_SHORT_PRESS, null },
                { BSConrolType.BS_LONG_PRESS, null },
                { BSConrolType.BS_ROTATE, null },
                { BSConrolType.BS_PRESS_ROTATE, null },
            };
        }

        public void SetAction(FRBSController controler, CLASSIC_ITEM value, bool bActive)
        {
            if (value.ControlType == BSConrolType.BS_NONE)
            {
                return;
            }

            lock (m_Lock)
            {
                if (value.Config.Enable==1)
                {
                    // The old controller is detached first so the listener is not left registered
                    // on a controller that is no longer bound.
                    m_ActionList[value.ControlType]?.UnregisterNotify(m_OverlayListener);
                    var controller = controler.GetFeatureControler(value.Config.Feature.ProviderType, value.Config.Feature.FeatureID);
                    // When classic mode is not current the new controller is stored unattached;
                    // Enable attaches it later.
                    if (bActive)
                    {
                        controller.RegisterNotify(m_OverlayListener);
                    }
                    m_ActionList[value.ControlType] = controller;
                }
                else
                {
                    m_ActionList[value.ControlType]?.UnregisterNotify(m_OverlayListener);
                    m_ActionList[value.ControlType] = null;
                }

                // Content is written in both branches, so a disabled slot still holds content but
                // has no controller, and OnAction ignores it.
                m_ContentList[value.ControlType] = value.Config.Feature.Content;
            }
        }

        public override void OnAction(BSConrolType actionType, Int32 value)
        {
            lock (m_Lock)
            {
                var action = m_ActionList[actionType];
                if (action is null)
                {
                    return;
                }
                action.Action(value, m_ContentList[actionType], BSControlMode.CLASSIC, 0, true);
            }
        }

        public void Enable()
        {
            lock (m_Lock)
            {
                foreach (var action in m_ActionList)
                {
                    action.Value?.RegisterNotify(m_OverlayListener);
                }
            }
        }

        public void Disable()
        {
            lock (m_Lock)
            {
                foreach (var action in m_ActionList)
                {
                    action.Value?.UnregisterNotify(m_OverlayListener);
                }
            }
        }

        private readonly object m_Lock = new();
        private readonly SortedList<BSConrolType, FRBSController.FRBSFeatureController?> m_ActionList;
        private readonly SortedList<BSConrolType, MACRO_ITEM?> m_ContentList;
    }
}
