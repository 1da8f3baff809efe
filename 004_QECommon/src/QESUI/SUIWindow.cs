/*
 * Wraps one native SUI window handle and routes window, object and resource calls through the API
 * layer using that handle. A handle comes either from Create, which asks the engine to build a
 * window from a class ID, or from Attach, which adopts an existing one. Every operation other than
 * Create, Attach, Detach and Destroy verifies that a handle is held. Objects and images created
 * here are returned as managed wrappers, and they must be released through the matching Destroy or
 * Unload method of the same window.
 */
using System;
using System.Linq;
using QEDebug;
using QECommon;

namespace QESUI
{
    public class SUIWindow
    {
        /// <summary>
        /// Attach and Detach both require this flag to be false.
        /// </summary>
        private bool m_bCreated = false;
        /// <summary>
        /// IntPtr.Zero means no window is held. Create and Attach require this, and Destroy and
        /// Detach restore it.
        /// </summary>
        private IntPtr m_hWindow = IntPtr.Zero;

        public IntPtr Handle { get { return m_hWindow; } }

        /// <summary>
        /// Adopts a window handle created elsewhere. It must be non-zero, and this wrapper must not
        /// already hold one.
        /// </summary>
        public void Attach( IntPtr hWindow )
        {
            QE.Verify( hWindow != IntPtr.Zero );
            QE.Verify( !m_bCreated );
            QE.Verify( m_hWindow == IntPtr.Zero );
            m_hWindow = hWindow;
        }

        /// <summary>
        /// Hands the handle back without destroying the native window and leaves this wrapper
        /// empty. When nothing is held it returns IntPtr.Zero rather than failing.
        /// </summary>
        public IntPtr Detach()
        {
            if( m_hWindow != IntPtr.Zero )
            {
                QE.Verify( !m_bCreated );
                IntPtr hNative = m_hWindow;
                m_hWindow = IntPtr.Zero;
                return hNative;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Looks up the window's root object context from the native side and wraps it as _Class. A
        /// missing root fails verification instead of returning null.
        /// </summary>
        public _Class GetRootObject< _Class >() where _Class : SUIClass< _Class >, new()
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            IntPtr hRoot = API.QESUIGetWindowRootObjectContext( m_hWindow );
            QE.Verify( hRoot != IntPtr.Zero );

            return ClassConvert.IntPtrToClass< _Class >( hRoot );
        }

        /// <summary>
        /// The construct parameter is copied through SUIEngine.AllocParam before the native call.
        /// On failure m_hWindow stays IntPtr.Zero, so Create can be called again.
        /// </summary>
        public bool Create< _Class, _ConstructParam >( SUIEngine engine, IntPtr nativeWindow, SUIClass< _Class >.ClassIDBinder< _Class > windowClassID, in _ConstructParam constructParam )
            where _Class : SUIClass< _Class >, new()
            where _ConstructParam : struct
        {
            QE.Verify( engine.m_hEngine != IntPtr.Zero );
            QE.Verify( m_hWindow == IntPtr.Zero );

            m_hWindow = API.QESUICreateWindow( engine.m_hEngine, nativeWindow, windowClassID.GetID(), SUIEngine.AllocParam< _ConstructParam >( constructParam ) );
            if( m_hWindow == IntPtr.Zero )
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same as the parameterised overload, but passes IntPtr.Zero as the construct parameter.
        /// </summary>
        public bool Create< _Class >( SUIEngine engine, IntPtr nativeWindow, SUIClass< _Class >.ClassIDBinder< _Class > windowClassID) where _Class : SUIClass< _Class >, new()
        {
            QE.Verify( engine.m_hEngine != IntPtr.Zero );
            QE.Verify( m_hWindow == IntPtr.Zero );

            m_hWindow = API.QESUICreateWindow( engine.m_hEngine, nativeWindow, windowClassID.GetID(), IntPtr.Zero );
            if( m_hWindow == IntPtr.Zero )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the class's own ID binder, SUIClass&lt;_Class&gt;.ID, as the window class.
        /// </summary>
        public bool Create< _Class >( SUIEngine engine, IntPtr nativeWindow ) where _Class : SUIClass< _Class >, new()
        {
            return Create( engine, nativeWindow, SUIClass< _Class >.ID );
        }

        /// <summary>
        /// Safe to call twice. The second call finds IntPtr.Zero and does nothing.
        /// </summary>
        public void Destroy()
        {
            if( m_hWindow != IntPtr.Zero )
            {
                API.QESUIDestroyWindow( m_hWindow );
                m_hWindow = IntPtr.Zero;
            }
        }

        public void EnableMouseThrough( Boolean bEnable )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            // The native API takes an integer flag, so true becomes 1 and false becomes 0.
            API.QESUIEnableMouseThrough( m_hWindow, bEnable ? 1 : 0 );
        }

        public void GetPos( out int x, out int y, out UInt32 width, out UInt32 height )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            API.QESUIGetWindowPos( m_hWindow, out x, out y, out width, out height );
        }

        public void Move( int x, int y, UInt32 width, UInt32 height )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            API.QESUIMoveWindow( m_hWindow, x, y, width, height );
        }

        public Boolean Show( Boolean bShow = true )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            // Returns true for any native result other than HM_FALSE.
            return API.QESUIShowWindow( m_hWindow, bShow ? 1 : 0 ) != API.HM_FALSE;
        }

        public void RefreshWindow()
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            API.QESUIRefreshWindow( m_hWindow );
        }

        public void MeasureString( string text, FONT font, out float width, out float height )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            // A native measuring failure trips verification rather than leaving width and height
            // for the caller to check.
            QE.Verify( API.QESUIMeasureString( m_hWindow, text, font, out width, out height ) != API.HM_FALSE );
        }

        public void SwitchDynamicText( in DYNAMIC_TEXT_MAP_ITEM[] itemList )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );
            // The element count is passed alongside the array, so the native side reads exactly
            // itemList.Length entries.
            QE.Verify( API.QESUISwitchDynamicText( m_hWindow, ( UInt32 )itemList.Count(), itemList )  != API.HM_FALSE );
        }

        /// <summary>
        /// Returns default (null) when native creation fails. On success the object handle is
        /// resolved to its context pointer, and that context becomes the managed instance.
        /// </summary>
        public _Class CreateObject< _Class, _ConstructParam >( SUIClass< _Class >.ClassIDBinder< _Class > classID, in _ConstructParam constructParam ) where _Class : SUIClass< _Class >, new() where _ConstructParam : struct
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            IntPtr hObject = API.QESUICreateObjectGDI( m_hWindow, classID.GetID(), SUIEngine.AllocParam<_ConstructParam>( constructParam ) );
            if( hObject == IntPtr.Zero )
            {
                return default;
            }

            return ClassConvert.IntPtrToClass< _Class >( API.QESUIGetObjectContext( hObject ) );
        }
        public _Class CreateObject< _Class >( SUIClass< _Class >.ClassIDBinder< _Class > classID ) where _Class : SUIClass< _Class >, new()
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            IntPtr hObject = API.QESUICreateObjectGDI( m_hWindow, classID.GetID(), IntPtr.Zero );
            if( hObject == IntPtr.Zero )
            {
                return default;
            }

            return ClassConvert.IntPtrToClass< _Class >( API.QESUIGetObjectContext( hObject ) );
        }

        /// <summary>
        /// Shorthand that uses the class's own ID binder and no construct parameter.
        /// </summary>
        public _Class CreateObject< _Class >() where _Class : SUIClass< _Class >, new()
        {
            return CreateObject( SUIClass< _Class >.ID );
        }

        /// <summary>
        /// The object must still be live. After the native destroy, the last check requires that
        /// classObj.m_hObject has been reset to IntPtr.Zero.
        /// </summary>
        public void DestroyObject< _Class >( _Class classObj ) where _Class : SUIClass< _Class >, new()
        {
            QE.Verify( m_hWindow != IntPtr.Zero );
            QE.Verify( classObj.m_hObject != IntPtr.Zero );
            QE.Verify( API.QESUIDestroyObjectGDI( m_hWindow, classObj.m_hObject ) != API.HM_FALSE );
            QE.Verify( classObj.m_hObject == IntPtr.Zero );
        }
        /// <summary>
        /// Returns null if the native load fails. Otherwise the returned handle is attached to a
        /// new SUIImage, which is released only through UnloadImage on this window.
        /// </summary>
        public SUIImage LoadImage( String path, float centerXRate, float centerYRate )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            IntPtr hResource = API.QESUILoadImage( m_hWindow, path, centerXRate, centerYRate );
            if( hResource == IntPtr.Zero )
            {
                return null;
            }

            SUIImage GIF = new SUIImage();
            GIF.Attach( hResource );
            return GIF;
        }

        public void UnloadImage( SUIImage image )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );
            QE.Verify( image.m_hResource != IntPtr.Zero );
            // The handle is taken from the image through Detach and then passed to the native
            // unload.
            QE.Verify( API.QESUIUnloadImage( m_hWindow, image.Detach() ) != API.HM_FALSE );
        }

        /// <summary>
        /// Same flow as LoadImage, but the handle is wrapped in an SUIGIF.
        /// </summary>
        public SUIGIF LoadGIF( String path, float centerXRate, float centerYRate )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );

            IntPtr hResource = API.QESUILoadGIF( m_hWindow, path, centerXRate, centerYRate );
            if( hResource == IntPtr.Zero )
            {
                return null;
            }

            SUIGIF GIF = new SUIGIF();
            GIF.Attach( hResource );
            return GIF;
        }

        public void UnloadGIF( SUIGIF gif )
        {
            QE.Verify( m_hWindow != IntPtr.Zero );
            QE.Verify( gif.m_hResource != IntPtr.Zero );
            // Mirrors UnloadImage. The handle comes from gif.Detach() and is passed to the native
            // GIF unload.
            QE.Verify( API.QESUIUnloadGIF( m_hWindow, gif.Detach() ) != API.HM_FALSE );
        }
    }
}
