/*
 * Wraps a native elliptical hot area stored in the inherited m_hPlacer handle. One of the two
 * Create overloads must succeed first, attached either to a window or to a state. After that, the
 * Bind methods and the X, Y and Radius properties forward each call to the native API, checking
 * the handle and the native result with QE.Verify. Failures in these calls surface through
 * QE.Verify rather than through return values.
 */
using QECommon;
using QESUI;
using QEDebug;
using HELLIPSEHOTAREA = System.IntPtr;
using HENGINE = System.IntPtr;
using HSTATE = System.IntPtr;

namespace QESUI
{
    public class SUIEllipseHotArea : SUIHotArea
    {
        /// <summary>
        /// Requires a created window and a hot area that has not been created yet.
        /// </summary>
        public bool Create( SUIWindow window )
        {
            QE.Verify( window.Handle != HENGINE.Zero );
            QE.Verify( m_hPlacer == HELLIPSEHOTAREA.Zero );
            // Attach() is evaluated before the native call, and its result is passed along with
            // the window handle.
            m_hPlacer = API.QESUICreateEllipseHotArea( window.Handle, Attach() );
            if ( m_hPlacer == HELLIPSEHOTAREA.Zero )
            {
                // The inherited m_GCHandle is freed before false is returned. m_hPlacer stays
                // zero, so Create may be called again.
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the hot area inside a state instead of a window. The constraints tie the state
        /// type to its owning SUIClass type.
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state )
            where _Class : SUIClass<_Class>, new()
            where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
            where _EnterParam : struct
        {
            QE.Verify( state.m_hState != HSTATE.Zero );
            QE.Verify( m_hPlacer == HELLIPSEHOTAREA.Zero );
            m_hPlacer = API.QESUICreateEllipseHotAreaWithinState( state.m_hState, Attach() );
            if ( m_hPlacer == HELLIPSEHOTAREA.Zero )
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Binds an animation to the centre X. A failed native call is caught by QE.Verify, not
        /// reported to the caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void BindX( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
            QE.Verify( API.QESUIBindEllipseHotAreaX( m_hPlacer, in animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// The M variants take a MULTI_ANIMATION_FLOAT and call the same native function name, so
        /// the overload is chosen by argument type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void BindXM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
            QE.Verify( API.QESUIBindEllipseHotAreaX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void BindY( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
            QE.Verify( API.QESUIBindEllipseHotAreaY( m_hPlacer, in animation ) != API.HM_FALSE );
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void BindYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
            QE.Verify( API.QESUIBindEllipseHotAreaY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Binds an animation to the radius.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void BindRadius( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
            QE.Verify( API.QESUIBindEllipseHotAreaRadius( m_hPlacer, in animation ) != API.HM_FALSE );
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void BindRadiusM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
            QE.Verify( API.QESUIBindEllipseHotAreaRadius( m_hPlacer, animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Reads and writes the current centre X directly through the native API. Every access
        /// requires a created hot area, and the setter checks the native result with QE.Verify.
        /// </summary>
        public float X
        {
            set
            {
                QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
                QE.Verify( API.QESUISetEllipseHotAreaX( m_hPlacer, value ) != API.HM_FALSE );
            }
            get
            {
                QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
                return API.QESUIGetEllipseHotAreaX( m_hPlacer );
            }
        }

        public float Y
        {
            set
            {
                QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
                QE.Verify( API.QESUISetEllipseHotAreaY( m_hPlacer, value ) != API.HM_FALSE );
            }
            get
            {
                QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
                return API.QESUIGetEllipseHotAreaY( m_hPlacer );
            }
        }

        /// <summary>
        /// Same pattern as X, applied to the radius.
        /// </summary>
        public float Radius
        {
            set
            {
                QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
                QE.Verify( API.QESUISetEllipseHotAreaRadius( m_hPlacer, value ) != API.HM_FALSE );
            }
            get
            {
                QE.Verify( m_hPlacer != HELLIPSEHOTAREA.Zero );
                return API.QESUIGetEllipseHotAreaRadius( m_hPlacer );
            }
        }
    }
}
