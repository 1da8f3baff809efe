/*
 * Wraps a native animator and forwards its animated values to managed delegates. One of the two
 * Create overloads obtains the native handle, either from an engine or from inside a state, and
 * stores it in m_hPlacer. Every Bind method asserts that the handle is non-zero, so Create must
 * succeed first. Each Bind call passes the native side a static callback for its value type,
 * together with a context that SUIEngine.AllocParam makes from the caller's delegate. When the
 * animation produces a value, that static callback turns the context back into the delegate and
 * invokes it with the value.
 */
using System;
using System.Runtime.CompilerServices;

namespace QESUI
{
    public class SUIAnimator : SUIPlacer
    {
        /// <summary>
        /// Creates the animator at engine level. The engine must already hold a non-zero native
        /// handle. The result of Attach() is passed along with it, so the native animator is tied
        /// to this managed object. Returns false when the native call yields a zero handle.
        /// </summary>
        public bool Create( SUIEngine engine )
        {
            QEDebug.QE.Verify( engine.m_hEngine != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7071, "engine.m_hEngine != HENGINE.Zero" );
            m_hPlacer = API.QESUICreateAnimator( engine.m_hEngine, Attach() );
            if ( m_hPlacer == (IntPtr)0 )
            {
                // On failure m_GCHandle is released before returning false, so the handle is not
                // left allocated after a failed Create.
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as the engine overload, but the animator is created inside an existing state, whose
        /// native handle must be non-zero. The generic parameters let a state of any SUIClass be
        /// passed.
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state )
            where _Class : SUIClass<_Class>, new() where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() where _EnterParam : struct
        {
            QEDebug.QE.Verify( state.m_hState != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7088, "state.m_hState != HSTATE.Zero" );
            m_hPlacer = API.QESUICreateAnimatorWithinState( state.m_hState, Attach() );
            if ( m_hPlacer == (IntPtr)0 )
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        #region Bind
        /// <summary>
        /// Static trampolines handed to native code, one per value type. They carry no instance, so
        /// the delegate to call travels in the context pointer. All bindings of one value type
        /// share a single callback and differ only in their context.
        /// </summary>
        private static void OnBindUint32Proc( IntPtr context, uint value )
        {
            // Recovers the Action<uint> that SUIEngine.AllocParam wrapped when BindUint32 or
            // BindUint32M was called, then passes it the value the animator produced.
            Action<uint> action = QECommon.ClassConvert.IntPtrToClass<Action<uint> >( context );
            action.Invoke( value );
        }

        private static void OnBindInt32Proc( IntPtr context, int value )
        {
            Action<int> action = QECommon.ClassConvert.IntPtrToClass<Action<int> >( context );
            action.Invoke( value );
        }

        private static void OnBindFloatProc( IntPtr context, float value )
        {
            Action<float> action = QECommon.ClassConvert.IntPtrToClass<Action<float> >( context );
            action.Invoke( value );
        }

        private static void OnBindColorProc( IntPtr context, SUICOLOR value )
        {
            Action<SUICOLOR> action = QECommon.ClassConvert.IntPtrToClass<Action<SUICOLOR> >( context );
            action.Invoke( value );
        }

        /// <summary>
        /// Binds a single uint animation to action. The native call receives OnBindUint32Proc and a
        /// context built from action by SUIEngine.AllocParam. A failed native bind is reported
        /// through Verify rather than through a return value.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindUint32( in ANIMATION_UINT32 animation, Action<uint> action )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7126, "m_hPlacer != HSTATE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindAnimatorUint32( m_hPlacer, animation, OnBindUint32Proc, SUIEngine.AllocParam( action ) ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7128, "API.QESUIBindAnimatorUint32( m_hPlacer, animation, OnBindUint32Proc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Multi-animation form of BindUint32: the same native function and callback, given a
        /// MULTI_ANIMATION_UINT32 instead of a single animation.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindUint32M( in MULTI_ANIMATION_UINT32 animation, Action<uint> action )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7134, "m_hPlacer != HANIMATOR.Zero" );
            QEDebug.QE.Verify( API.QESUIBindAnimatorUint32( m_hPlacer, animation, OnBindUint32Proc, SUIEngine.AllocParam( action ) ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7135, "API.QESUIBindAnimatorUint32( m_hPlacer, animation, OnBindUint32Proc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Int32 counterpart of BindUint32, routed through OnBindInt32Proc. BindInt32M below is its
        /// multi-animation form.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindInt32( in ANIMATION_INT32 animation, Action<int> action )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7141, "m_hPlacer != HSTATE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindAnimatorInt32( m_hPlacer, animation, OnBindInt32Proc, SUIEngine.AllocParam( action ) ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7143, "API.QESUIBindAnimatorInt32( m_hPlacer, animation, OnBindInt32Proc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindInt32M( in MULTI_ANIMATION_INT32 animation, Action<int> action )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7149, "m_hPlacer != HANIMATOR.Zero" );
            QEDebug.QE.Verify( API.QESUIBindAnimatorInt32( m_hPlacer, animation, OnBindInt32Proc, SUIEngine.AllocParam( action ) ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7150, "API.QESUIBindAnimatorInt32( m_hPlacer, animation, OnBindInt32Proc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Float binding. The native function is the 32-bit float variant, and values arrive
        /// through OnBindFloatProc.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindFloat( in ANIMATION_FLOAT animation, Action<float> action )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7156, "m_hPlacer != HSTATE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindAnimatorFloat32( m_hPlacer, animation, OnBindFloatProc, SUIEngine.AllocParam( action ) ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7158, "API.QESUIBindAnimatorFloat32( m_hPlacer, animation, OnBindFloatProc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindFloatM( in MULTI_ANIMATION_FLOAT animation, Action<float> action )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7164, "m_hPlacer != HSTATE.Zero" );
            QEDebug.QE.Verify( API.QESUIBindAnimatorFloat32( m_hPlacer, animation, OnBindFloatProc, SUIEngine.AllocParam( action ) ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7166, "API.QESUIBindAnimatorFloat32( m_hPlacer, animation, OnBindFloatProc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Color binding. SUICOLOR values reach the delegate by value through OnBindColorProc.
        /// BindColorM takes a multi-animation and uses the same callback.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindColor( in ANIMATION_COLOR animation, Action<SUICOLOR> action )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7173, "m_hPlacer != HANIMATOR.Zero" );
            QEDebug.QE.Verify( API.QESUIBindAnimatorColor( m_hPlacer, animation, OnBindColorProc, SUIEngine.AllocParam( action ) ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7174, "API.QESUIBindAnimatorColor( m_hPlacer, animation, OnBindColorProc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindColorM( in MULTI_ANIMATION_COLOR animation, Action<SUICOLOR> action )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7180, "m_hPlacer != HANIMATOR.Zero" );
            QEDebug.QE.Verify( API.QESUIBindAnimatorColor( m_hPlacer, animation, OnBindColorProc, SUIEngine.AllocParam( action ) ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7181, "API.QESUIBindAnimatorColor( m_hPlacer, animation, OnBindColorProc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE" );
        }
        #endregion
    }
}
