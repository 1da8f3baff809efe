/*
 * Creates a native OSC window, hosts an SUI window in it, and drives an animated content view that
 * zooms in, holds, zooms out and hides. GameDetectionOverlay owns both windows and forwards
 * ShowOverlay, HideOverlay and SwitchLanguage to the root OverlayWindow or to the SUI window.
 * OverlayWindow creates the Content object and a monitor listener whose callback,
 * RefreshMonitorList, sizes and places the window from the first monitor's frame and scale.
 * Content passes Show and Hide to its current state. The states chain by timers from SZoomIn to
 * SShow to SZoomOut to SHide, and Show in any of the four states goes back to SZoomIn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QECommon;
using QEMISC;
using QESUI;
using QuantumControl.Extensions;
using QuantumControl.Views;

public partial class GameDetectionOverlay : SUIClass<GameDetectionOverlay>
{
    /// <summary>
    /// Unscaled size of the overlay; the native window is created at this size, and
    /// MoveOverlayWindow multiplies both values by the current window scale.
    /// </summary>
    public const int DEFAULT_WINDOW_WIDTH = 320;
    public const int DEFAULT_WINDOW_HEIGHT = 72;

    /// <summary>
    /// Upper bound on the monitor scale used for the window: a monitor scale of 5.0 is clamped to
    /// 4.5, which makes the window at most 1440 by 324.
    /// </summary>
    private const float MAX_SCALE = 4.5f;
    
    /// <summary>
    /// MoveOverlayWindow reads only Top and Right: Top offsets the window down from the monitor's
    /// top edge, and Right insets it from the monitor's right edge.
    /// </summary>
    public static readonly THICKNESS MARGIN = new THICKNESS(0, 64, 0, 0);

    /// <summary>
    /// Reads the saved language code and loads the matching dynamic text into the SUI window when
    /// this state is entered.
    /// </summary>
    private class GameDetectionConstructor : SUIConstructState<GameDetectionConstructor, EmptyParam>
    {
        private const string DEFAULT_LANGUAGE_CODE = "en";
        
        private readonly QEService.DeviceProfile m_Profile = new QEService.DeviceProfile();
        private readonly CurrentLanguageCodeProp m_CurrentLanguageCodeProp = new CurrentLanguageCodeProp();

        protected override bool OnEnter(in EmptyParam? pParam)
        {
            // Register receives this same value, and it is the code that is used whenever Start
            // fails.
            string strLanguageCode = DEFAULT_LANGUAGE_CODE;
            m_CurrentLanguageCodeProp.Register(m_Profile, in strLanguageCode);
            // The profile is started on Client.ini in the app-data folder. Get is only called
            // after Start succeeds, and the property and the profile are released right after that
            // read.
            string strClientIniPath = System.IO.Path.Combine(UtilPath.GetAppDataFolder(), "Client.ini");
            if (m_Profile.Start(strClientIniPath, true))
            {
                strLanguageCode = m_CurrentLanguageCodeProp.Get();
                m_CurrentLanguageCodeProp.Unregister();
                m_Profile.Stop();
            }
            
            // Applies the text map to the enclosing GameDetectionOverlay's m_Window;
            // SwitchLanguage makes the same call at run time.
            Class.m_Window.SwitchDynamicText(MultilingualUtils.GetDynamicTextMap(strLanguageCode).ToArray());
                
            return true;
        }
    }
    
    /// <summary>
    /// Content calls these through Interface, and every Content state implements them, so what Show
    /// or Hide does depends on which state is current.
    /// </summary>
    public interface IStateOperation
    {
        void Show();
        void Hide();
    }

    // What the overlay window's states offer to the window: nothing yet.
    public interface IOperation
    {
    }

    /// <summary>
    /// Root object of the SUI window. It owns the Content view, the locator that displays Content,
    /// and the monitor listener that keeps the window sized and placed.
    /// </summary>
    public class OverlayWindow : SUIInterfaceClass<OverlayWindow, IOperation>
    {
        private readonly OSCMonitorListener m_Monitor = new OSCMonitorListener();
        /// <summary>
        /// Created in OnCreate and cleared in OnDestroy.
        /// </summary>
        private Content m_pContentView = null;
        /// <summary>
        /// Assigned only when SIdle is entered and null until then; RefreshMonitorList asserts that
        /// it is set.
        /// </summary>
        private SUILocator m_pContent = null;
        
        /// <summary>
        /// Animated overlay body: holds the SGameDetectionOverlay view and the window scale, and
        /// runs the state machine that shows and hides the view.
        /// </summary>
        public class Content : SUIInterfaceClass<Content, IStateOperation>
        {
            /// <summary>
            /// Timer lengths: SZoomIn waits ZOOM_IN_DURATION before SShow, SShow waits DURATION
            /// before SZoomOut, and SZoomOut waits ZOOM_OUT_DURATION before SHide. An uninterrupted
            /// cycle therefore takes 3700 + 1000 + 400 = 5100 before the window hides.
            /// </summary>
            private const uint DURATION = 1000;
            private const uint ZOOM_IN_DURATION = 3700;
            private const uint ZOOM_OUT_DURATION = 400;
            
            /// <summary>
            /// Holding state between zoom-in and zoom-out: it keeps the view attached and moves to
            /// SZoomOut once DURATION has elapsed.
            /// </summary>
            private class SShow : SUIState<SShow, EmptyParam>, IStateOperation
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pView == null)
                    {
                        QEDebug.Log.Error("[GameDetection] Overlay show state entered without content view.");
                        return false;
                    }

                    // SShow, SZoomIn and SZoomOut each add a locator on entry and point it at the
                    // view's graph resource.
                    SUILocator pContentLocator = AddLocator();
                    if (pContentLocator == null)
                    {
                        QEDebug.Log.Error("[GameDetection] Failed to create overlay show locator.");
                        return false;
                    }
                    pContentLocator.Resource = Class.m_pView.GetGraphResource();

                    BindTimer(
                        DURATION,
                        () =>
                        {
                            Enter(SZoomOut.ID);
                        }
                    );
                    return true;
                }

                /// <summary>
                /// A new Show while holding restarts the animation at SZoomIn.
                /// </summary>
                void IStateOperation.Show()
                {
                    Enter(SZoomIn.ID);
                }

                /// <summary>
                /// Hide cuts the hold short and starts the zoom-out immediately.
                /// </summary>
                void IStateOperation.Hide()
                {
                    Enter(SZoomOut.ID);
                }
            }
            
            /// <summary>
            /// Makes the window visible, plays the view's zoom-in, and then hands off to SShow
            /// after ZOOM_IN_DURATION.
            /// </summary>
            private class SZoomIn : SUIState<SZoomIn, EmptyParam>, IStateOperation
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pView == null)
                    {
                        QEDebug.Log.Error("[GameDetection] Overlay zoom-in state entered without content view.");
                        return false;
                    }

                    // The window must be shown here, because the last state, SHide, hides it.
                    Window.Show(true);
                    
                    SUILocator pContentLocator = AddLocator();
                    if (pContentLocator == null)
                    {
                        QEDebug.Log.Error("[GameDetection] Failed to create overlay zoom-in locator.");
                        return false;
                    }
                    pContentLocator.Resource = Class.m_pView.GetGraphResource();
                    
                    Class.m_pView.ZoomIn();
                    
                    BindTimer(
                        ZOOM_IN_DURATION,
                        () =>
                        {
                            Enter(SShow.ID);
                        }
                    );
                    return true;
                }

                /// <summary>
                /// Calls Reset on the view before re-entering SZoomIn; SShow and SZoomOut re-enter
                /// SZoomIn without it.
                /// </summary>
                void IStateOperation.Show()
                {
                    Class.m_pView?.Reset();
                    
                    Enter(SZoomIn.ID);
                }

                void IStateOperation.Hide()
                {
                    Enter(SZoomOut.ID);
                }
            }
            
            /// <summary>
            /// Plays the view's zoom-out and then enters SHide after ZOOM_OUT_DURATION.
            /// </summary>
            private class SZoomOut : SUIState<SZoomOut, EmptyParam>, IStateOperation
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pView == null)
                    {
                        QEDebug.Log.Error("[GameDetection] Overlay zoom-out state entered without content view.");
                        return false;
                    }

                    SUILocator pContentLocator = AddLocator();
                    if (pContentLocator == null)
                    {
                        QEDebug.Log.Error("[GameDetection] Failed to create overlay zoom-out locator.");
                        return false;
                    }
                    pContentLocator.Resource = Class.m_pView.GetGraphResource();
                    
                    Class.m_pView.ZoomOut();
                    
                    BindTimer(
                        ZOOM_OUT_DURATION,
                        () =>
                        {
                            Enter(SHide.ID);
                        }
                    );
                    return true;
                }

                void IStateOperation.Show()
                {
                    Enter(SZoomIn.ID);
                }

                /// <summary>
                /// Hide is ignored here because this state already leads to SHide.
                /// </summary>
                void IStateOperation.Hide()
                {
                }
            }

            /// <summary>
            /// End of the cycle: hides the SUI window. A later Show resets the view and starts
            /// again at SZoomIn.
            /// </summary>
            private class SHide : SUIConstructState<SHide, EmptyParam>, IStateOperation
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                { 
                    Window.Show(false);
                    return true;
                }

                /// <summary>
                /// The window is already hidden, so Hide has nothing to do.
                /// </summary>
                void IStateOperation.Hide()
                {
                    
                }

                void IStateOperation.Show()
                {
                    Class.m_pView?.Reset();
                    
                    Enter(SZoomIn.ID);
                }
            }
            
            /// <summary>
            /// Created in OnCreate; every state checks it for null and refuses to enter without it.
            /// </summary>
            private SGameDetectionOverlay m_pView = null;
            /// <summary>
            /// Monitor scale capped at MAX_SCALE, set by UpdateWindowScale; it stays 1.0 until the
            /// first monitor refresh.
            /// </summary>
            private double m_WindowScale = 1.0;

            protected override bool OnCreate()
            {
                m_pView = Window.CreateObject<SGameDetectionOverlay>();
                return true;
            }
            
            protected override void OnDestroy()
            {
                if (m_pView != null)
                {
                    Window.DestroyObject(m_pView);
                }
            }

            /// <summary>
            /// Pushes the new info into the view before the current state's Show runs, so the
            /// zoom-in displays the updated content.
            /// </summary>
            public void Show(in GAME_DETECTION_OVERLAY_INFO info)
            {
                if (m_pView != null)
                {
                    m_pView.Update(in info);
                }
                
                Interface.Show();
            }

            public void Hide()
            {
                Interface.Hide();
            }

            /// <summary>
            /// Uses the first monitor in the list: its frame origin and size go out through the
            /// parameters, and its scale, capped at MAX_SCALE, becomes the window scale. The list
            /// must not be empty.
            /// </summary>
            public float UpdateWindowScale(List<MONITOR> monitorList, out int x, out int y, out uint screenWidth, out uint screenHeight)
            {
                QEDebug.QE.Verify(monitorList.Count() > 0);

                MONITOR firstMonitor = monitorList[0];
                double fScale = firstMonitor.Scale;

                x = (int)firstMonitor.Frame.Origin.X;
                y = (int)firstMonitor.Frame.Origin.Y;
                screenWidth = (uint)firstMonitor.Frame.Size.Width;
                screenHeight = (uint)firstMonitor.Frame.Size.Height;

                // We prefer to use a scale factor that not too large, as the info bar width is scaled up by the same factor.
                m_WindowScale = Math.Min(fScale, MAX_SCALE);
                
                return (float) m_WindowScale;
            }

            public float WindowScale()
            {
                return (float) m_WindowScale;
            }

            /// <summary>
            /// Sizes the window to the default size times the window scale and places it at the
            /// monitor's top-right. With scale 2.0 the window is 640 by 144; on a 1920-wide monitor
            /// at (0, 0), x becomes 1920 - 640 - MARGIN.Right and y becomes MARGIN.Top.
            /// </summary>
            public void MoveOverlayWindow(int x, int y, uint screenWidth, uint screenHeight)
            {
              
                uint cx = (uint)(DEFAULT_WINDOW_WIDTH * m_WindowScale);
                uint cy = (uint)(DEFAULT_WINDOW_HEIGHT * m_WindowScale);
                // Adds to the monitor origin passed in, so the window lands on that monitor even
                // when its origin is not (0, 0).
                x += (int)(screenWidth - cx - MARGIN.Right);
                y += (int)(MARGIN.Top);
                
                Window.Move(x, y, cx, cy);
            }
        }
        
        /// <summary>
        /// Attaches Content's graph to a root locator, applies the current window scale, and asks
        /// Content to hide.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pContentView == null)
                {
                    QEDebug.Log.Error("[GameDetection] Overlay idle state entered without content view.");
                    return false;
                }

                // m_pContent is first assigned here, so InvalidateScale has no locator to scale
                // before this state is entered.
                Class.m_pContent = AddLocator();
                if (Class.m_pContent == null)
                {
                    QEDebug.Log.Error("[GameDetection] Failed to create overlay root content locator.");
                    return false;
                }

                // Scales the locator with whatever window scale Content holds at this moment,
                // before the resource is attached.
                Class.InvalidateScale();
                Class.m_pContent.Resource = Class.m_pContentView.GetGraphResource();
                Class.m_pContentView.Hide();
                return true;
            }
        }

        
      
        /// <summary>
        /// Content is created first because the monitor callback uses it. If the listener cannot be
        /// created, Content is destroyed again and creation fails.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pContentView = Window.CreateObject<Content>();
            if (m_pContentView == null)
            {
                QEDebug.Log.Error("[GameDetection] Failed to create overlay content view.");
                return false;
            }
     
            if (!m_Monitor.Create(RefreshMonitorList))
            {
                QEDebug.Log.Error("[GameDetection] Failed to create overlay monitor.");
                Window.DestroyObject(m_pContentView);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The listener is destroyed before Content because its callback, RefreshMonitorList, uses
        /// m_pContentView.
        /// </summary>
        protected override void OnDestroy()
        {
            QEDebug.QE.Verify(m_pContentView != null);
            
            m_Monitor.Destroy();
            
            Window.DestroyObject(m_pContentView);
            m_pContentView = null;
        }

        public void Show(in GAME_DETECTION_OVERLAY_INFO info)
        {
            m_pContentView?.Show(in info);
        }

        public void Hide()
        {
        }

        /// <summary>
        /// Monitor-change callback, also called once from GameDetectionOverlay.OnCreate. It logs
        /// every monitor, computes the scale from the first monitor, copies that scale to the root
        /// locator, and only then moves the window, because MoveOverlayWindow reads the stored
        /// scale.
        /// </summary>
        public void RefreshMonitorList()
        {
            List<MONITOR> monitors = m_Monitor.GetMonitors();
            // A null list leaves the window's size and position unchanged.
            if (monitors != null)
            {
                for (int i = 0; i < monitors.Count; ++i)
                {
                    QEDebug.Log.Info($"pMonitorList, name:{monitors[i].Name}  x:{monitors[i].Frame.Origin.X}  y:{monitors[i].Frame.Origin.Y}  width:{monitors[i].Frame.Size.Width}  height:{monitors[i].Frame.Size.Height}  scale:{monitors[i].Scale}");
                }
                
                QEDebug.QE.Verify(m_pContentView != null);
                QEDebug.QE.Verify(m_pContent != null);
                m_pContentView.UpdateWindowScale(monitors, out int x, out int y, out uint screenWidth, out uint screenHeight);
                InvalidateScale();
                m_pContentView.MoveOverlayWindow(x, y, screenWidth, screenHeight);
            }
        }
        
        /// <summary>
        /// Copies Content's window scale onto the root locator; it does nothing until both the
        /// locator and Content exist.
        /// </summary>
        private void InvalidateScale()
        {
            if (m_pContent != null)
            {
                if (m_pContentView != null)
                {
                    if (m_pContent.Scale < m_pContentView.WindowScale())
                    {
                        m_pContent.Scale = m_pContentView.WindowScale();
                    }
                    else
                    {
                        m_pContent.Scale = m_pContentView.WindowScale();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// The native window is the host, and m_Window is the SUI window attached to its handle;
    /// GameDetectionConstructor also uses m_Window.
    /// </summary>
    private readonly OSCWindow m_NativeWindow = new OSCWindow();
    private readonly SUIWindow m_Window = new SUIWindow();

    /// <summary>
    /// Creates the native host at (0, 0) with the default size, attaches the SUI window with
    /// OverlayWindow as its root, and shows it. It then refreshes the monitor list so the first
    /// real size and position come from the monitor rather than the defaults.
    /// </summary>
    protected override bool OnCreate()
    {
        QEDebug.Log.Info("[GameDetection] OnCreate ");
        if (!m_NativeWindow.Create(0, 0, DEFAULT_WINDOW_WIDTH, DEFAULT_WINDOW_HEIGHT) )
        {
            QEDebug.Log.Error("Create OSC Window failed.");
            return false;
        }

        if (!m_Window.Create<OverlayWindow>(Engine, m_NativeWindow.GetHandle()))
        {
            QEDebug.Log.Error("engine show window failed.");
            // Releases the native window when the SUI window cannot be attached to it.
            m_NativeWindow.Destory();
            return false;
        }

        m_Window.Show(true);
        
        m_Window.GetRootObject<OverlayWindow>()!.RefreshMonitorList();
        
        QEDebug.Log.Info("[GameDetection] OnCreate Done ");
        return true;
    }

    /// <summary>
    /// Tears down in reverse order of creation: the SUI window goes first, then the native window
    /// that hosts it.
    /// </summary>
    protected override void OnDestroy()
    {
        m_Window.Destroy();
        m_NativeWindow.Destory();
    }

    /// <summary>
    /// The null-forgiving operator here and in HideOverlay assumes that OnCreate succeeded and the
    /// root object exists.
    /// </summary>
    public void ShowOverlay(in GAME_DETECTION_OVERLAY_INFO info)
    {
        m_Window.GetRootObject<OverlayWindow>()!.Show(in info);
    }
    
    public void HideOverlay()
    {
        m_Window.GetRootObject<OverlayWindow>()!.Hide();
    }
    
    /// <summary>
    /// Replaces the window's dynamic text with the map for LanguageCode; GameDetectionConstructor
    /// makes the same call with the saved code.
    /// </summary>
    public void SwitchLanguage(string LanguageCode)
    {
        m_Window.SwitchDynamicText(MultilingualUtils.GetDynamicTextMap(LanguageCode).ToArray());
    }
}
