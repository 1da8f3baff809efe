/*
 * Wraps a natively created ellipse behind the handle m_hPlacer that it inherits from
 * SUIPathElement. One of the two Create overloads must run first: it asks the native API for an
 * ellipse hosted either in a window or in a state, and stores the returned handle. After that, the
 * Bind methods attach an animation to one attribute, and the properties read or write that
 * attribute directly. Every member after Create starts by checking that the handle is non-zero, so
 * the handle is the only state the members share.
 */
using System;
using System.Runtime.CompilerServices;

namespace QESUI
{
    /// <summary>
    /// Holds no fields of its own; m_hPlacer, m_GCHandle and Attach() all come from the base class,
    /// and this class only adds ellipse-specific native calls around them.
    /// </summary>
    public class SUIEllipse : SUIPathElement
    {
        /// <summary>
        /// Creates the ellipse inside an existing window and returns whether the native side
        /// produced a handle. The window must already have a native handle, and this object must
        /// not already own an ellipse.
        /// </summary>
        public bool Create( SUIWindow window )
        {
            // The window's native handle is passed straight to the native create call, so a window
            // that has not been created yet is rejected here rather than reaching native code with
            // zero.
            QEDebug.QE.Verify( window.Handle != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9768, "window.Handle != HENGINE.Zero" );
            // Guards against calling Create twice on one object, which would overwrite a live
            // handle in m_hPlacer.
            QEDebug.QE.Verify( m_hPlacer == IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9769, "m_hPlacer == HELLIPSE.Zero" );
            // Attach() is evaluated as an argument, so it runs before the native create call. Its
            // result goes to the native side together with the window handle.
            m_hPlacer = API.QESUICreateEllipse( window.Handle, Attach() );
            // A zero handle means native creation failed. m_hPlacer is then left at zero, so the
            // object stays in its "not created" state and a later Create call passes the check
            // above.
            if ( m_hPlacer == IntPtr.Zero )
            {
                // Frees m_GCHandle on failure before reporting false. The success path leaves it
                // held for as long as the ellipse exists.
                m_GCHandle.Free();
                return false;
            }
            // Success: from here on, every Bind method and property check passes, because
            // m_hPlacer is non-zero.
            return true;
        }

        /// <summary>
        /// Same as the window overload, but the ellipse is created within a state of a SUIClass
        /// state machine instead of a window. The generic constraints only tie the state type to
        /// its owning class and its struct enter-parameter type. The method itself uses nothing but
        /// state.m_hState.
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state )
            where _Class : SUIClass<_Class>, new()
            where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
            where _EnterParam : struct
        {
            // The state must already hold a native handle; a state that has not been set up yet is
            // rejected before native code sees it.
            QEDebug.QE.Verify( state.m_hState != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9786, "state.m_hState != HSTATE.Zero" );
            // Same single-creation rule as the window overload: m_hPlacer must still be zero.
            QEDebug.QE.Verify( m_hPlacer == IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9787, "m_hPlacer == HELLIPSE.Zero" );
            // Uses the state-scoped native constructor. Attach() is evaluated first, exactly as in
            // the window overload.
            m_hPlacer = API.QESUICreateEllipseWithinState( state.m_hState, Attach() );
            // On a zero handle the failure path matches the window overload: m_GCHandle is freed,
            // m_hPlacer stays zero, and false is returned.
            if ( m_hPlacer == IntPtr.Zero )
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Binds an animation to the X attribute. This overload and BindXM call the same API name,
        /// and the argument type (ANIMATION_FLOAT versus MULTI_ANIMATION_FLOAT) decides which API
        /// overload is chosen.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindX( in ANIMATION_FLOAT animation )
        {
            // Every Bind method first requires a created ellipse. Calling one before Create
            // succeeds trips this check.
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9802, "m_hPlacer != HELLIPSE.Zero" );
            // The native bind call sits inside the Verify condition, so its result is only checked
            // there. Nothing is returned, and callers cannot see a failed bind through a return
            // value.
            QEDebug.QE.Verify( API.QESUIBindEllipseX( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9803, "API.QESUIBindEllipseX( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Multi-animation variant of BindX. It differs only in the argument type passed to
        /// QESUIBindEllipseX.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindXM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9809, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseX( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9810, "API.QESUIBindEllipseX( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Binds a single float animation to Y. The rest of the pattern is the same as BindX: a
        /// handle check, then a native bind whose non-zero result is verified.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindY( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9816, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseY( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9817, "API.QESUIBindEllipseY( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Multi-animation counterpart of BindY, routed to the same API name through its argument
        /// type.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9823, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseY( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9824, "API.QESUIBindEllipseY( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Binds a float animation to the Radius attribute. Radius, RadiusX and RadiusY each go to
        /// their own native entry point, and no relation between them is enforced on this side.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindRadius( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9830, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseRadius( m_hPlacer, in animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9831, "API.QESUIBindEllipseRadius( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Multi-animation variant of BindRadius.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindRadiusM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9837, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseRadius( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9838, "API.QESUIBindEllipseRadius( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Binds a float animation to RadiusX only. BindRadiusXM is its multi-animation
        /// counterpart.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindRadiusX( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9844, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseRadiusX( m_hPlacer, in animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9845, "API.QESUIBindEllipseRadiusX( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindRadiusXM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9851, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseRadiusX( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9852, "API.QESUIBindEllipseRadiusX( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Binds a float animation to RadiusY only. BindRadiusYM is its multi-animation
        /// counterpart.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindRadiusY( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9858, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseRadiusY( m_hPlacer, in animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9859, "API.QESUIBindEllipseRadiusY( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindRadiusYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9865, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseRadiusY( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9866, "API.QESUIBindEllipseRadiusY( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Border width is animated with unsigned 32-bit animations, matching the uint type of the
        /// BorderWidth property rather than the float type used for position and radii.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindBorderWidth( in ANIMATION_UINT32 animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9872, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseBorderWidth( m_hPlacer, in animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9873, "API.QESUIBindEllipseBorderWidth( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Multi-animation variant of BindBorderWidth using MULTI_ANIMATION_UINT32.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindBorderWidthM( in MULTI_ANIMATION_UINT32 animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9879, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseBorderWidth( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9880, "API.QESUIBindEllipseBorderWidth( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Colour attributes take ANIMATION_COLOR, which matches the SUICOLOR type of the
        /// BorderColor and FillColor properties.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindBorderColor( in ANIMATION_COLOR animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9886, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseBorderColor( m_hPlacer, in animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9887, "API.QESUIBindEllipseBorderColor( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindBorderColorM( in MULTI_ANIMATION_COLOR animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9893, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseBorderColor( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9894, "API.QESUIBindEllipseBorderColor( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Binds a colour animation to the fill. It pairs with BindFillColorM in the same way as
        /// the border colour pair.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindFillColor( in ANIMATION_COLOR animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9900, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseFillColor( m_hPlacer, in animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9901, "API.QESUIBindEllipseFillColor( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindFillColorM( in MULTI_ANIMATION_COLOR animation )
        {
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9907, "m_hPlacer != HELLIPSE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindEllipseFillColor( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9908, "API.QESUIBindEllipseFillColor( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Each property maps one getter and one setter to native get and set calls on m_hPlacer.
        /// Neither side caches a value, so reads always come from the native object.
        /// </summary>
        public float X
        {
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9921, "m_hPlacer != HELLIPSE.Zero" );
                // The getter returns the native value as is. Unlike the setter, it has no success
                // code to check, so a read on a live handle cannot be verified beyond the handle
                // check.
                return API.QESUIGetEllipseX( m_hPlacer );
            }
            // The setter, like the Bind methods, checks the handle and then verifies a non-zero
            // result from the native set call.
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9915, "m_hPlacer != HELLIPSE.Zero" );
                // The value is written straight through. Any range limits on X would have to come
                // from the native side, since none are applied here.
                QEDebug.QE.Verify( API.QESUISetEllipseX( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9916, "API.QESUISetEllipseX( m_hPlacer, value ) != API.HM_FALSE" );
            }
        }

        /// <summary>
        /// Y follows the same pattern as X: a handle check on both accessors and a verified native
        /// set.
        /// </summary>
        public float Y
        {
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9936, "m_hPlacer != HELLIPSE.Zero" );
                return API.QESUIGetEllipseY( m_hPlacer );
            }
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9930, "m_hPlacer != HELLIPSE.Zero" );
                QEDebug.QE.Verify( API.QESUISetEllipseY( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9931, "API.QESUISetEllipseY( m_hPlacer, value ) != API.HM_FALSE" );
            }
        }

        /// <summary>
        /// Radius has its own native getter and setter. Writing it does not touch RadiusX or
        /// RadiusY in this class.
        /// </summary>
        public float Radius
        {
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9951, "m_hPlacer != HELLIPSE.Zero" );
                return API.QESUIGetEllipseRadius( m_hPlacer );
            }
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9945, "m_hPlacer != HELLIPSE.Zero" );
                QEDebug.QE.Verify( API.QESUISetEllipseRadius( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9946, "API.QESUISetEllipseRadius( m_hPlacer, value ) != API.HM_FALSE" );
            }
        }

        /// <summary>
        /// RadiusX is read and written independently through its own native calls.
        /// </summary>
        public float RadiusX
        {
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9966, "m_hPlacer != HELLIPSE.Zero" );
                return API.QESUIGetEllipseRadiusX( m_hPlacer );
            }
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9960, "m_hPlacer != HELLIPSE.Zero" );
                QEDebug.QE.Verify( API.QESUISetEllipseRadiusX( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9961, "API.QESUISetEllipseRadiusX( m_hPlacer, value ) != API.HM_FALSE" );
            }
        }

        /// <summary>
        /// RadiusY is read and written independently through its own native calls.
        /// </summary>
        public float RadiusY
        {
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9981, "m_hPlacer != HELLIPSE.Zero" );
                return API.QESUIGetEllipseRadiusY( m_hPlacer );
            }
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9975, "m_hPlacer != HELLIPSE.Zero" );
                QEDebug.QE.Verify( API.QESUISetEllipseRadiusY( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9976, "API.QESUISetEllipseRadiusY( m_hPlacer, value ) != API.HM_FALSE" );
            }
        }

        /// <summary>
        /// An unsigned width: assigning a negative int requires an explicit cast at the call site,
        /// and no clamping is done here.
        /// </summary>
        public uint BorderWidth
        {
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9996, "m_hPlacer != HELLIPSE.Zero" );
                return API.QESUIGetEllipseBorderWidth( m_hPlacer );
            }
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9990, "m_hPlacer != HELLIPSE.Zero" );
                QEDebug.QE.Verify( API.QESUISetEllipseBorderWidth( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 9991, "API.QESUISetEllipseBorderWidth( m_hPlacer, value ) != API.HM_FALSE" );
            }
        }

        /// <summary>
        /// The border colour is exchanged as a SUICOLOR value in both directions without
        /// conversion.
        /// </summary>
        public SUICOLOR BorderColor
        {
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 10011, "m_hPlacer != HELLIPSE.Zero" );
                return API.QESUIGetEllipseBorderColor( m_hPlacer );
            }
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 10005, "m_hPlacer != HELLIPSE.Zero" );
                QEDebug.QE.Verify( API.QESUISetEllipseBorderColor( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 10006, "API.QESUISetEllipseBorderColor( m_hPlacer, value ) != API.HM_FALSE" );
            }
        }

        /// <summary>
        /// The fill colour works the same as BorderColor but goes to separate native fill entry
        /// points.
        /// </summary>
        public SUICOLOR FillColor
        {
            get
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 10026, "m_hPlacer != HELLIPSE.Zero" );
                return API.QESUIGetEllipseFillColor( m_hPlacer );
            }
            set
            {
                QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 10020, "m_hPlacer != HELLIPSE.Zero" );
                // As with every setter, a native failure shows up only through Verify; the
                // property assignment itself cannot report it.
                QEDebug.QE.Verify( API.QESUISetEllipseFillColor( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 10021, "API.QESUISetEllipseFillColor( m_hPlacer, value ) != API.HM_FALSE" );
            }
        }
    }
}
