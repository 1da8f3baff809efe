/*
 * Wraps a native opacity stylist, a placer whose handle is kept in m_hPlacer from SUIPlacer, and
 * forwards every setting to native API calls. One of the two Create overloads must succeed before
 * any other member is used, since each checks that m_hPlacer is non-zero. Opacity can be set as a
 * fixed float or bound to an animation. A graph resource can be attached either directly through
 * Resource or through an SUIClass object, and read back in either form. Each native call's result
 * is passed to QEDebug.QE.Verify rather than returned.
 */
namespace QESUI
{
    public class SUIOpacityStylist : SUIPlacer
    {
        /// <summary>
        /// Creates the native stylist under an existing window, passing the result of Attach() to
        /// the native create call, and returns false if the native side returns a null handle. The
        /// window must already be created, and this object must not already hold a placer.
        /// </summary>
        public bool Create( SUIWindow window )
        {
            QEDebug.QE.Verify( window.Handle != System.IntPtr.Zero );
            QEDebug.QE.Verify( m_hPlacer == System.IntPtr.Zero );

            m_hPlacer = API.QESUICreateOpacityStylist( window.Handle, Attach() );

            // On failure m_GCHandle is freed, so no handle is left referring to this object while
            // m_hPlacer is still zero.
            if( m_hPlacer == System.IntPtr.Zero )
            {
                m_GCHandle.Free();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Does the same as the window overload, but creates the stylist inside a state. The
        /// state's m_hState must already be non-zero.
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state ) where _Class : SUIClass<_Class>, new() where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() where _EnterParam : struct
        {
            QEDebug.QE.Verify( state.m_hState != System.IntPtr.Zero );
            QEDebug.QE.Verify( m_hPlacer == System.IntPtr.Zero );

            m_hPlacer = API.QESUICreateOpacityStylistWithinState( state.m_hState, Attach() );

            if( m_hPlacer == System.IntPtr.Zero )
            {
                m_GCHandle.Free();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both bind methods call the same native binder, one with a single-float animation and one
        /// with a multi-animation. Neither returns the native result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void BindOpacity( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindOpacityStylistOpacity( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void BindOpacityM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QEDebug.QE.Verify( API.QESUIBindOpacityStylistOpacity( m_hPlacer, animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Attaches the graph resource that the object returns from GetGraphResource(), not the
        /// object itself. A null object detaches any resource by passing a zero handle.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public void SetClassResource<_Class>( SUIClass<_Class> pObject ) where _Class : SUIClass<_Class>, new()
        {
            QEDebug.QE.Verify( m_hPlacer != System.IntPtr.Zero );
            if( pObject != null )
            {
                QEDebug.QE.Verify( pObject.m_hObject != System.IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetOpacityStylistResource( m_hPlacer, pObject.GetGraphResource().m_hResource ) != API.HM_FALSE );
            }
            else
            {
                QEDebug.QE.Verify( API.QESUISetOpacityStylistResource( m_hPlacer, System.IntPtr.Zero ) != API.HM_FALSE );
            }
        }

        /// <summary>
        /// Goes from the resource handle to its class object, then to that object's context, which
        /// ClassConvert turns back into the managed _Class. It returns default, which is null, when
        /// no resource is attached.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public _Class GetClassResource<_Class>() where _Class : SUIClass<_Class>, new()
        {
            QEDebug.QE.Verify( m_hPlacer != System.IntPtr.Zero );

            System.IntPtr hSUIGraphRes = API.QESUIGetOpacityStylistResource( m_hPlacer );
            if( hSUIGraphRes == System.IntPtr.Zero )
            {
                return default( _Class );
            }
            else
            {
                System.IntPtr hObject = API.QESUIGetClassFromGraphRes( hSUIGraphRes );
                QEDebug.QE.Verify( hObject != System.IntPtr.Zero );
                return QECommon.ClassConvert.IntPtrToClass<_Class>( API.QESUIGetObjectContext( hObject ) );
            }
        }

        /// <summary>
        /// This is the raw form of SetClassResource and GetClassResource. Setting it to null
        /// detaches the resource, and a non-null value must carry a live m_hResource.
        /// </summary>
        public SUIGraphRes Resource
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != System.IntPtr.Zero );
                if( value != null )
                {
                    QEDebug.QE.Verify( value.m_hResource != System.IntPtr.Zero );
                    QEDebug.QE.Verify( API.QESUISetOpacityStylistResource( m_hPlacer, value.m_hResource ) != API.HM_FALSE );
                }
                else
                {
                    QEDebug.QE.Verify( API.QESUISetOpacityStylistResource( m_hPlacer, System.IntPtr.Zero ) != API.HM_FALSE );
                }
            }
            get
            {
                QEDebug.QE.Verify( m_hPlacer != System.IntPtr.Zero );
                System.IntPtr hSUIGraphRes = API.QESUIGetOpacityStylistResource( m_hPlacer );
                if( hSUIGraphRes == System.IntPtr.Zero )
                {
                    return null;
                }

                // Each get builds a new SUIGraphRes wrapper around the native handle, so two reads
                // are not reference-equal even when the resource has not changed.
                var resource = new SUIGraphRes();
                resource.Attach( hSUIGraphRes );
                return resource;
            }
        }

        /// <summary>
        /// Reads and writes the fixed opacity value on the native stylist directly.
        /// </summary>
        public float Opacity
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != System.IntPtr.Zero );
                QEDebug.QE.Verify( API.QESUISetOpacityStylistOpacity( m_hPlacer, value ) != API.HM_FALSE );
            }
            get
            {
                QEDebug.QE.Verify( m_hPlacer != System.IntPtr.Zero );
                return API.QESUIGetOpacityStylistOpacity( m_hPlacer );
            }
        }
    }
}
