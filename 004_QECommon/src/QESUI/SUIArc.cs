/*
 * Wraps a natively created arc shape behind a managed object. Create or its generic overload asks
 * the native API for a placer handle, either inside a window or inside a state of a SUIClass, and
 * stores it in m_hPlacer. Each Bind method and property then forwards to a QESUI arc function with
 * that handle, so none of them may be used before a successful Create. Bindings attach a single
 * animation or a multi-animation to an attribute, while the properties read or write its current
 * value directly.
 */
using System;
using System.Runtime.CompilerServices;

namespace QESUI
{
    /// <summary>
    /// Adds arc attributes (position, size, border, start and sweep angle, line cap and join) to
    /// the shared path-element state inherited from SUIPathElement, such as m_hPlacer and
    /// m_GCHandle.
    /// </summary>
    public class  SUIArc : SUIPathElement
    {
        /// <summary>
        /// Creates the arc inside a window that already has a native handle. It returns false,
        /// rather than throwing, when the native call yields a zero handle, so callers must check
        /// the result before binding or setting anything.
        /// </summary>
        public bool Create( SUIWindow window )
        {
            QEDebug.QE.Verify(window.Handle != IntPtr.Zero );
            // A non-zero m_hPlacer means this instance already owns a native arc, so Create is
            // expected to run at most once per object.
            QEDebug.QE.Verify(m_hPlacer == IntPtr.Zero );
            
            // Attach() is evaluated before the native call, and its result goes to native code
            // along with the window handle.
            m_hPlacer = API.QESUICreateArc( window.Handle, Attach() );
            if ( m_hPlacer == IntPtr.Zero )
            {
                // On failure the handle set up during Attach is released, so a failed create
                // leaves m_hPlacer at zero and no handle behind for this object.
                m_GCHandle.Free();
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Same as the window overload, but the arc is created within a state of a SUIClass, using
        /// the state's m_hState instead of a window handle. The constraints only tie the type
        /// parameters to the state type; they play no part in the native call itself.
        /// </summary>
        public bool Create<_Class,_State,_EnterParam>( SUIClass<_Class>.SUIState<_State,_EnterParam> state )
            where _Class : SUIClass<_Class>, new()
            where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
            where _EnterParam : struct
        {
            // The state must already have its native handle, so it has to be set up before any arc
            // is created in it.
            QEDebug.QE.Verify(state.m_hState != IntPtr.Zero );
            QEDebug.QE.Verify( m_hPlacer == IntPtr.Zero );
            
            m_hPlacer = API.QESUICreateArcWithinState( state.m_hState, Attach() );
            if ( m_hPlacer == IntPtr.Zero )
            {
                // Same cleanup as the window overload: m_hPlacer stays zero and the handle from
                // Attach is freed.
                m_GCHandle.Free();
                return false;
            }

            return true;
        }        
        
        /// <summary>
        /// Binds an animation to the arc's X. Each Bind method checks for a created arc, then
        /// passes the animation by reference to the native binder and treats HM_FALSE as a failed
        /// binding.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindX( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcX(  m_hPlacer,  in animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// The M variant takes a multi-animation and calls the same native binder name, so overload
        /// resolution on the argument type picks the multi-animation form.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindXM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcX(  m_hPlacer,  animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindY( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcY(  m_hPlacer,  in animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcY(  m_hPlacer,  animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindWidth( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcWidth(  m_hPlacer,  in animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindWidthM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcWidth(  m_hPlacer,  animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindHeight( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcHeight(  m_hPlacer,  in animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindHeightM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcHeight(  m_hPlacer,  animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Border width is animated as an unsigned 32-bit value, unlike the float attributes, so it
        /// takes the UINT32 animation types.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindBorderWidth( in ANIMATION_UINT32 animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcBorderWidth(  m_hPlacer,  in animation ) != API.HM_FALSE );
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindBorderWidthM( in MULTI_ANIMATION_UINT32 animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcBorderWidth(  m_hPlacer,  animation ) != API.HM_FALSE );
        }
        
        /// <summary>
        /// Border color uses the color animation types, matching the SUICOLOR type of the
        /// BorderColor property.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindBorderColor( in ANIMATION_COLOR animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcBorderColor(  m_hPlacer,  in animation ) != API.HM_FALSE );
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindBorderColorM( in MULTI_ANIMATION_COLOR animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcBorderColor(  m_hPlacer,  animation ) != API.HM_FALSE );
        }
        
        /// <summary>
        /// Start and sweep angle bindings follow the same float pattern as position and size; the
        /// units are whatever the native arc functions expect.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindStartAngle( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcStartAngle(  m_hPlacer,  in animation ) != API.HM_FALSE );
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindStartAngleM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcStartAngle(  m_hPlacer,  animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindSweepAngle( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcSweepAngle(  m_hPlacer,  in animation ) != API.HM_FALSE );
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindSweepAngleM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindArcSweepAngle(  m_hPlacer,  animation ) != API.HM_FALSE );
        }
        

        /// <summary>
        /// Each property writes straight through to the native arc and reads back from it, with no
        /// managed copy of the value. A setter checks for HM_FALSE from the native setter, so a
        /// value the native side rejects fails the check instead of being ignored.
        /// </summary>
        public float X
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcX( m_hPlacer, value ) != API.HM_FALSE );
            }

            // The getter returns the native value as is, with no success check, unlike the setter.
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcX( m_hPlacer );
            }
        }

        public float Y
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcY( m_hPlacer, value ) != API.HM_FALSE );
            }
            
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcY( m_hPlacer );
            }
        }
        
        public float Width
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcWidth( m_hPlacer, value ) != API.HM_FALSE );
            }
            
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcWidth( m_hPlacer );
            }
        }
        
        public float Height
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcHeight( m_hPlacer, value ) != API.HM_FALSE );
            }
            
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcHeight( m_hPlacer );
            }
        }
        
        /// <summary>
        /// Same write-through pattern as the float properties, but with an unsigned width, so
        /// negative widths cannot be expressed.
        /// </summary>
        public UInt32 BorderWidth
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcBorderWidth( m_hPlacer, value ) != API.HM_FALSE );
            }
            
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcBorderWidth( m_hPlacer );
            }
        }
        
        /// <summary>
        /// Reads and writes the border color as a SUICOLOR value, with the same handle check as the
        /// other properties.
        /// </summary>
        public SUICOLOR BorderColor
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcBorderColor( m_hPlacer, value ) != API.HM_FALSE );
            }
            
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcBorderColor( m_hPlacer );
            }
        }
        
        public float StartAngle
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcStartAngle( m_hPlacer, value ) != API.HM_FALSE );
            }
            
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcStartAngle( m_hPlacer );
            }
        }
        
        public float SweepAngle
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcSweepAngle( m_hPlacer, value ) != API.HM_FALSE );
            }
            
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcSweepAngle( m_hPlacer );
            }
        }

        /// <summary>
        /// Line cap and line join are plain enum values set on the arc; unlike the attributes above
        /// they have no Bind methods here, so they can only be changed by direct assignment.
        /// </summary>
        public LineCap LineCap
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcLineCap( m_hPlacer, value ) != API.HM_FALSE );
            }

            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcLineCap( m_hPlacer );
            }
        }

        public LineJoin LineJoin
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetArcLineJoin( m_hPlacer, value ) != API.HM_FALSE );
            }

            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero );
                return API.QESUIGetArcLineJoin( m_hPlacer );
            }
        }
    }
}
