/*
 * Keeps six overlay indication settings (enable, size, opacity, duration, position and window
 * frame) in step between profile storage and IPC props. The Service registers each profile entry
 * with a default and a change callback. It then registers the matching prop service with that
 * entry and with itself as listener, so a profile edit or a prop change both end in Notify on the
 * prop. The Client subscribes to the same six props, forwards each incoming value to an
 * IOverlayIndicationListened, and sends writes through Set. OnReady pushes stored values only
 * after Register has bound the profile entries and props.
 */
#define QE_DEBUG_L1
using System;
using QEDebug;
using System.Runtime.CompilerServices;


namespace QECommon.Feature
{
    /// <summary>
    /// Feature for Cap OSC (On-Screen Control) indication overlay. set_enable, set_opacity, etc. are ilink paired.
    /// </summary>
    public class OSCIndicationFeature
    {
        /// <summary>
        /// Service side. registers OSC indication overlay props, handles all profile fields.
        /// </summary>
        public class Service : IPropListened<OverlayEnableProp, OVERLAY_ENABLE>,
            IPropListened<OverlaySizeProp, OVERLAY_SIZE>,
            IPropListened<OverlayOpacityProp, OVERLAY_OPACITY>,
            IPropListened<OverlayDurationProp, OVERLAY_DURATION>,
            IPropListened<OverlayPositionProp, OVERLAY_POSITION>,
            IPropListened<OverlayFrameProp, OVERLAY_FRAME>
        {
            /// <summary>
            /// One prop service per setting, each bound to its profile entry in Register and fed
            /// through Notify; the duration setting lives in the Reduction-named prop and profile
            /// fields.
            /// </summary>
            private readonly OverlayEnableProp.Service m_EnableProp = new OverlayEnableProp.Service();
            private readonly OverlaySizeProp.Service m_SizeProp = new OverlaySizeProp.Service();
            private readonly OverlayOpacityProp.Service m_OpacityProp = new OverlayOpacityProp.Service();
            private readonly OverlayDurationProp.Service m_ReductionProp = new OverlayDurationProp.Service();
            private readonly OverlayPositionProp.Service m_PositionProp = new OverlayPositionProp.Service();
            private readonly OverlayFrameProp.Service m_FrameProp = new OverlayFrameProp.Service();

            /// <summary>
            /// Profile entries hold the stored value of each setting; they are protected, so
            /// derived classes can read or write them directly.
            /// </summary>
            protected readonly OverlayEnableProf m_EnableProf = new OverlayEnableProf();
            protected readonly OverlaySizeProf m_SizeProf = new OverlaySizeProf();
            protected readonly OverlayOpacityProf m_OpacityProf = new OverlayOpacityProf();
            protected readonly OverlayDurationProf m_ReductionProf = new OverlayDurationProf();
            protected readonly OverlayPositionProf m_PositionProf = new OverlayPositionProf();
            protected readonly OverlayFrameProf m_FrameProf = new OverlayFrameProf();

            /// <summary>
            /// Profile entries are registered first because each prop registration below takes its
            /// profile entry as an argument. Defaults are enable true, size 0.75, opacity 100,
            /// duration 3, position RIGHT_BOTTOM and an empty frame.
            /// </summary>
            public void Register(ServiceIPC ipc, IProfile profile, MessageOwner messageOwner)
            {
                // These default values are repeated in the prop registrations below, in Reset, and
                // as the 0.75 size fallback in OnReady; changing a default means changing every
                // copy.
                m_EnableProf.Register(profile, new OVERLAY_ENABLE { Enable = true }, OnProfileEnableChanged, false, messageOwner, true);
                m_SizeProf.Register(profile, new OVERLAY_SIZE { Size = 0.75f }, OnProfileSizeChanged, false, messageOwner, true);
                m_OpacityProf.Register(profile, new OVERLAY_OPACITY { Opacity = 100 }, OnProfileOpacityChanged, false, messageOwner, true);
                m_ReductionProf.Register(profile, new OVERLAY_DURATION { Duration = 3 }, OnProfileReductionChanged, false, messageOwner, true);
                m_PositionProf.Register(profile, new OVERLAY_POSITION { Position = OverlayPosition.RIGHT_BOTTOM }, OnProfilePositionChanged, false, messageOwner, true);
                // The frame entry is the only one of the six registered with true as the fourth
                // argument, and its default is a plain new OVERLAY_FRAME().
                m_FrameProf.Register(profile, new OVERLAY_FRAME(), OnProfileFrameChanged, true, messageOwner, true);

                // Each prop receives its profile entry, this object as the listener whose
                // OnChanged forwards back to Notify, and the same default used for the profile
                // entry.
                m_EnableProp.Register(ipc, m_EnableProf, this, null, null, new OVERLAY_ENABLE { Enable = true });
                m_SizeProp.Register(ipc, m_SizeProf, this, null, null, new OVERLAY_SIZE { Size = 0.75f });
                m_OpacityProp.Register(ipc, m_OpacityProf, this, null, null, new OVERLAY_OPACITY { Opacity = 100 });
                m_ReductionProp.Register(ipc, m_ReductionProf, this, null, null, new OVERLAY_DURATION { Duration = 3 });
                m_PositionProp.Register(ipc, m_PositionProf, this, null, null, new OVERLAY_POSITION { Position = OverlayPosition.RIGHT_BOTTOM });
                // The frame default is spelled out as a zero rectangle with an empty name.
                m_FrameProp.Register(ipc, m_FrameProf, this, null, null, new OVERLAY_FRAME
                {
                    X = 0,
                    Y = 0,
                    Width = 0,
                    Height = 0,
                    Name = string.Empty,
                });

            }

            /// <summary>
            /// Teardown runs in exact reverse of Register: props are unregistered from the IPC
            /// channel first, frame to enable, and then the profile entries in the same reverse
            /// order.
            /// </summary>
            public void Unregister(ServiceIPC ipc)
            {
                m_FrameProp.Unregister(ipc);
                m_PositionProp.Unregister(ipc);
                m_ReductionProp.Unregister(ipc);
                m_OpacityProp.Unregister(ipc);
                m_SizeProp.Unregister(ipc);
                m_EnableProp.Unregister(ipc);

                m_FrameProf.Unregister();
                m_PositionProf.Unregister();
                m_ReductionProf.Unregister();
                m_OpacityProf.Unregister();
                m_SizeProf.Unregister();
                m_EnableProf.Unregister();
            }

            /// <summary>
            /// Pushes every stored profile value to its prop so subscribed clients get the current
            /// state; only size is checked before being sent.
            /// </summary>
            public void OnReady()
            {
                m_EnableProp.Notify(m_EnableProf.Get());
                // Re-snap stored size in case the supported gear table changed between releases;
                // see OVERLAY_SIZE.IsValidSize. Notify from the repaired value.
                OVERLAY_SIZE size = m_SizeProf.Get();
                // A stored size that OVERLAY_SIZE.IsValidSize rejects is replaced by 0.75. For
                // example, a saved 0.6 that is not an accepted size is logged, set to 0.75, and
                // 0.75 is what gets notified.
                if (!OVERLAY_SIZE.IsValidSize(size.Size))
                {
                    QEDebug.Log.Warning($"{nameof(OverlaySizeProf)}: stored size {size.Size} is no longer a supported gear, snap to default {0.75f}.");
                    size.Size = 0.75f;
                    // Writes the repaired size back to the profile, so the stored entry matches
                    // the value notified on the next line.
                    m_SizeProf.Set(size);
                }
                m_SizeProp.Notify(size);
                m_OpacityProp.Notify(m_OpacityProf.Get());
                m_ReductionProp.Notify(m_ReductionProf.Get());
                m_PositionProp.Notify(m_PositionProf.Get());
                m_FrameProp.Notify(m_FrameProf.Get());
            }

            /// <summary>
            /// Reset writes defaults only into the profile entries; props see the new values only
            /// through the change callbacks registered in Register.
            /// </summary>
            public void Reset()
            {
                m_EnableProf.Set(new OVERLAY_ENABLE { Enable = true });
                // Forget the foreground window so the next
                // indication doesn't reuse a stale name/frame.
                m_FrameProf.Set(new OVERLAY_FRAME());
                m_SizeProf.Set(new OVERLAY_SIZE { Size = 0.75f });
                m_OpacityProf.Set(new OVERLAY_OPACITY { Opacity = 100 });
                m_ReductionProf.Set(new OVERLAY_DURATION { Duration = 3 });
                m_PositionProf.Set(new OVERLAY_POSITION { Position = OverlayPosition.RIGHT_BOTTOM });
            }

            /// <summary>
            /// Profile change callbacks bound in Register; each forwards the new stored value to
            /// the matching prop so IPC subscribers see profile edits.
            /// </summary>
            private void OnProfileEnableChanged(in OVERLAY_ENABLE value) => m_EnableProp.Notify(value);
            private void OnProfileSizeChanged(in OVERLAY_SIZE value) => m_SizeProp.Notify(value);
            private void OnProfileOpacityChanged(in OVERLAY_OPACITY value) => m_OpacityProp.Notify(value);
            private void OnProfileReductionChanged(in OVERLAY_DURATION value) => m_ReductionProp.Notify(value);
            private void OnProfilePositionChanged(in OVERLAY_POSITION value) => m_PositionProp.Notify(value);
            private void OnProfileFrameChanged(in OVERLAY_FRAME value) => m_FrameProp.Notify(value);

            //ilink paired
            public void OnChanged(in OVERLAY_ENABLE value) => m_EnableProp.Notify(value);
            //ilink paired
            public void OnChanged(in OVERLAY_SIZE value) => m_SizeProp.Notify(value);
            //ilink paired
            public void OnChanged(in OVERLAY_OPACITY value) => m_OpacityProp.Notify(value);
            //ilink paired
            public void OnChanged(in OVERLAY_DURATION value) => m_ReductionProp.Notify(value);
            //ilink paired
            public void OnChanged(in OVERLAY_POSITION value) => m_PositionProp.Notify(value);
            //ilink paired
            public void OnChanged(in OVERLAY_FRAME value) => m_FrameProp.Notify(value);

        }

        /// <summary>
        /// Client side. subscribes overlay indication props, forwards to UI.
        /// </summary>
        public class Client : IPropListened<OverlayEnableProp, OVERLAY_ENABLE>,
            IPropListened<OverlaySizeProp, OVERLAY_SIZE>,
            IPropListened<OverlayOpacityProp, OVERLAY_OPACITY>,
            IPropListened<OverlayDurationProp, OVERLAY_DURATION>,
            IPropListened<OverlayPositionProp, OVERLAY_POSITION>,
            IPropListened<OverlayFrameProp, OVERLAY_FRAME>
        {
            /// <summary>
            /// Prop clients are created in the constructor and subscribed in Register; the duration
            /// one is the Reduction-named field.
            /// </summary>
            private readonly OverlayEnableProp.Client m_EnableProp;
            private readonly OverlaySizeProp.Client m_SizeProp;
            private readonly OverlayOpacityProp.Client m_OpacityProp;
            private readonly OverlayDurationProp.Client m_ReductionProp;
            private readonly OverlayPositionProp.Client m_PositionProp;
            private readonly OverlayFrameProp.Client m_FrameProp;
            /// <summary>
            /// Receives every value change from the OnChanged methods below, one callback per
            /// setting.
            /// </summary>
            private readonly IOverlayIndicationListened m_Listener;
            /// <summary>
            /// Non-null only between Register and Unregister, and used as the registered flag.
            /// </summary>
            private ClientIPC? m_pIPC;

            public Client(IOverlayIndicationListened listener)
            {
                m_EnableProp = new OverlayEnableProp.Client();
                m_SizeProp = new OverlaySizeProp.Client();
                m_OpacityProp = new OverlayOpacityProp.Client();
                m_ReductionProp = new OverlayDurationProp.Client();
                m_PositionProp = new OverlayPositionProp.Client();
                m_FrameProp = new OverlayFrameProp.Client();
                m_Listener = listener;
            }

            public void Register(ClientIPC ipc)
            {
                // Calling Register twice without an Unregister in between fails this verification.
                QEDebug.QE.Verify(m_pIPC == null);
                m_pIPC = ipc;

                m_EnableProp.Subscribe(ipc, this);
                m_SizeProp.Subscribe(ipc, this);
                m_OpacityProp.Subscribe(ipc, this);
                m_ReductionProp.Subscribe(ipc, this);
                m_PositionProp.Subscribe(ipc, this);
                m_FrameProp.Subscribe(ipc, this);
            }

            /// <summary>
            /// Does nothing when not registered. It unsubscribes using the ipc argument rather than
            /// the stored one, in reverse subscription order, then clears the flag.
            /// </summary>
            public void Unregister(ClientIPC ipc)
            {
                if (m_pIPC != null)
                {
                    m_FrameProp.Unsubscribe(ipc);
                    m_PositionProp.Unsubscribe(ipc);
                    m_ReductionProp.Unsubscribe(ipc);
                    m_OpacityProp.Unsubscribe(ipc);
                    m_SizeProp.Unsubscribe(ipc);
                    m_EnableProp.Unsubscribe(ipc);

                    m_pIPC = null;
                }
            }

            /// <summary>
            /// The Set methods only send a write on the given channel; the listener hears the value
            /// when it comes back through OnChanged.
            /// </summary>
            public void SetEnable(ClientIPC ipc, in OVERLAY_ENABLE enable) => m_EnableProp.Set(ipc, enable);

            public void SetOverlaySize(ClientIPC ipc, in OVERLAY_SIZE size) => m_SizeProp.Set(ipc, size);

            public void SetOpacity(ClientIPC ipc, in OVERLAY_OPACITY opacity) => m_OpacityProp.Set(ipc, opacity);

            /// <summary>
            /// Duration writes go through the Reduction-named prop client.
            /// </summary>
            public void SetDuration(ClientIPC ipc, in OVERLAY_DURATION duration) => m_ReductionProp.Set(ipc, duration);

            public void SetPosition(ClientIPC ipc, in OVERLAY_POSITION position) => m_PositionProp.Set(ipc, position);

            //OVERLAY_FRAME
            public void SetWindowFrame(ClientIPC ipc, in OVERLAY_FRAME frame) => m_FrameProp.Set(ipc, frame);

            //ilink paired
            public void OnChanged(in OVERLAY_ENABLE value) => m_Listener.OnEnableChanged(value);
            //ilink paired
            public void OnChanged(in OVERLAY_SIZE value) => m_Listener.OnOverlaySizeChanged(value);
            //ilink paired
            public void OnChanged(in OVERLAY_OPACITY value) => m_Listener.OnOpacityChanged(value);
            //ilink paired
            public void OnChanged(in OVERLAY_DURATION value) => m_Listener.OnDurationChanged(value);
            //ilink paired
            public void OnChanged(in OVERLAY_POSITION value) => m_Listener.OnPositionChanged(value);
            //ilink paired
            public void OnChanged(in OVERLAY_FRAME value) => m_Listener.OnFrameChanged(value);
        }
    }
}
