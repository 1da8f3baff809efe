/*
 * Abstract base for the input modes: each keeps the overlay listener given at construction, must
 * handle OnAction, and may override Register and Unregister, which do nothing here.
 */
using static FeatureRoute.FRBSControlFeature;
using QECommon.Feature;
using System;

namespace QEService.Feature;

partial class BSControlManager
{
    private abstract class BaseMode
    {
        public abstract void OnAction(BSConrolType actionType, Int32 value);
        protected readonly IOverlayControlPropertyListened m_OverlayListener;


        protected BaseMode(IOverlayControlPropertyListened listener)
        {
            m_OverlayListener = listener;
        }

        public virtual void Register()
        {
        }
        public virtual void Unregister()
        {
        }
    }
}
