/*
 * Wraps a native locator handle, m_hPlacer, which carries a graph resource plus X, Y, scale, angle
 * and shear values and can have animations bound to those channels. One of the two Create
 * overloads must succeed first: every other member checks that the handle is non-zero before
 * calling into API. Values can be set directly through the float properties or driven by a single
 * or multi animation through the Bind methods. The resource can be given as a raw SUIGraphRes or
 * as an SUIClass object and read back either way, since GetClassResource maps the resource back to
 * the class object that owns it.
 */
using System.Runtime.CompilerServices;
using QEDebug;
using QECommon;
using HENGINE = System.IntPtr;
using HGRAPHRES = System.IntPtr;
using HLOCATOR = System.IntPtr;
using HOBJECT = System.IntPtr;
using HOPACITYSTYLIST = System.IntPtr;
using HSTATE = System.IntPtr;

namespace QESUI
{
    public class SUILocator : SUILayoutBox
    {
        /// <summary>
        /// Creates the locator under a window's engine handle. m_hPlacer must still be zero, so a
        /// locator is created at most once. If the native call fails, the GC handle is freed to
        /// undo the Attach() whose result was passed in, and false is returned. m_hPlacer stays
        /// zero in that case, so Create may be called again.
        /// </summary>
        public bool Create( SUIWindow window )
        {
            QE.Verify( window.Handle != HENGINE.Zero );
            QE.Verify( m_hPlacer == HLOCATOR.Zero );
            m_hPlacer = API.QESUICreateLocator( window.Handle, Attach() );
            if( m_hPlacer == HLOCATOR.Zero )
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as the window overload, but the locator is created inside an SUIState, so the
        /// state's m_hState must already exist. The failure path is the same: the GC handle is
        /// freed, false is returned and m_hPlacer stays zero.
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state ) where _Class : SUIClass<_Class>, new() where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() where _EnterParam : struct
        {
            QE.Verify( state.m_hState != HSTATE.Zero );
            QE.Verify( m_hPlacer == HLOCATOR.Zero );
            m_hPlacer = API.QESUICreateLocatorWithinState( state.m_hState, Attach() );
            if( m_hPlacer == HLOCATOR.Zero )
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Binds an animation to the X channel. The API result is checked against HM_FALSE with
        /// QE.Verify, and nothing is returned to the caller. The other Bind methods follow the same
        /// pattern for their own channel.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindX( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindXM( in MULTI_ANIMATION_FLOAT animation )
        {
            // The multi-animation form calls the same API entry point, QESUIBindLocatorX, with a
            // MULTI_ANIMATION_FLOAT. The overload chosen depends on the argument type, not on the
            // method name.
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindY( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Scale is bound through its own API call, separate from ScaleX and ScaleY.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindScale( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorScale( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindScaleM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorScale( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindScaleX( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorScaleX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindScaleXM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorScaleX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindScaleY( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorScaleY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindScaleYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorScaleY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Angle has its own API entry point, so binding it is separate from the scale and shear
        /// channels.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindAngle( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorAngle( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindAngleM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorAngle( m_hPlacer, animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Shear, ShearX and ShearY each have their own API call, just as the scale channels do.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindShear( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorShear( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindShearM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorShear( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindShearX( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorShearX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindShearXM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorShearX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindShearY( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorShearY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        // --- (M)ulti ---

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindShearYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HLOCATOR.Zero );
            QE.Verify( API.QESUIBindLocatorShearY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Sets the locator's resource from a class object's graph resource. Passing null clears
        /// the resource by sending a zero handle. A non-null object must already have its native
        /// m_hObject. The check on m_hPlacer uses the HOPACITYSTYLIST alias, which is also IntPtr,
        /// so it compares against the same zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetClassResource<_Class>( SUIClass<_Class> pObject ) where _Class : SUIClass<_Class>, new()
        {
            QE.Verify( m_hPlacer != HOPACITYSTYLIST.Zero );
            if( pObject != null )
            {
                QE.Verify( pObject.m_hObject != HOBJECT.Zero );
                // Only the handle from GetGraphResource() is passed on, so the locator ends up
                // holding the same resource that the Resource setter would store.
                QE.Verify( API.QESUISetLocatorResource( m_hPlacer, pObject.GetGraphResource().m_hResource ) != API.HM_FALSE );
            }
            else
            {
                QE.Verify( API.QESUISetLocatorResource( m_hPlacer, HOBJECT.Zero ) != API.HM_FALSE );
            }
        }

        /// <summary>
        /// Reverses SetClassResource: resource handle, then the owning class object handle, then
        /// that object's context pointer, which ClassConvert turns into a managed _Class. It
        /// returns null when no resource is set. A resource that has no owning class object fails
        /// the Verify that follows.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public _Class GetClassResource<_Class>() where _Class : SUIClass<_Class>, new()
        {
            QE.Verify( m_hPlacer != HOPACITYSTYLIST.Zero );
            var hResource = API.QESUIGetLocatorResource( m_hPlacer );
            if( hResource == HGRAPHRES.Zero )
            {
                return null;
            }
            else
            {
                var hObject = API.QESUIGetClassFromGraphRes( hResource );
                QE.Verify( hObject != HOBJECT.Zero );
                // The context pointer comes from the native object, so the managed instance
                // returned is resolved from native state rather than from any field kept on this
                // class.
                return ClassConvert.IntPtrToClass<_Class>( API.QESUIGetObjectContext( hObject ) );
            }
        }

        /// <summary>
        /// Gets or sets the resource as a raw graph resource. A null value means no resource in
        /// both directions.
        /// </summary>
        public SUIGraphRes Resource
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                var hResource = API.QESUIGetLocatorResource( m_hPlacer );
                if( hResource == HGRAPHRES.Zero )
                {
                    return null;
                }
                // A new SUIGraphRes wrapper is built on every read. Two reads of the same resource
                // therefore give different objects around one handle, and reference comparison
                // between them is false.
                var resource = new SUIGraphRes();
                resource.Attach( hResource );
                return resource;
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                if( value != null )
                {
                    // A non-null wrapper must hold a live handle, so an SUIGraphRes that was never
                    // attached fails here instead of clearing the resource the way null does.
                    QE.Verify( value.m_hResource != HGRAPHRES.Zero );
                    QE.Verify( API.QESUISetLocatorResource( m_hPlacer, value.m_hResource ) != API.HM_FALSE );
                }
                else
                {
                    QE.Verify( API.QESUISetLocatorResource( m_hPlacer, HGRAPHRES.Zero ) != API.HM_FALSE );
                }
            }
        }

        /// <summary>
        /// Direct pass-through to the locator's X value. The getter returns whatever the API
        /// reports without a success check, while the setter Verifies the HM_FALSE result. Every
        /// float property below follows this same pattern.
        /// </summary>
        public float X
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorX( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorX( m_hPlacer, value ) != API.HM_FALSE );
            }
        }

        public float Y
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorY( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorY( m_hPlacer, value ) != API.HM_FALSE );
            }
        }

        /// <summary>
        /// Scale has its own API getter and setter, alongside ScaleX and ScaleY. This class does
        /// not derive one of them from the others.
        /// </summary>
        public float Scale
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorScale( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorScale( m_hPlacer, value ) != API.HM_FALSE );
            }
        }

        public float ScaleX
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorScaleX( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorScaleX( m_hPlacer, value ) != API.HM_FALSE );
            }
        }

        public float ScaleY
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorScaleY( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorScaleY( m_hPlacer, value ) != API.HM_FALSE );
            }
        }

        /// <summary>
        /// Angle is stored and read as a float through the API, and no unit conversion is done
        /// here.
        /// </summary>
        public float Angle
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorAngle( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorAngle( m_hPlacer, value ) != API.HM_FALSE );
            }
        }

        /// <summary>
        /// Shear, ShearX and ShearY map one-to-one onto their API calls, like the scale properties.
        /// </summary>
        public float Shear
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorShear( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorShear( m_hPlacer, value ) != API.HM_FALSE );
            }
        }

        public float ShearX
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorShearX( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorShearX( m_hPlacer, value ) != API.HM_FALSE );
            }
        }

        public float ShearY
        {
            get
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                return API.QESUIGetLocatorShearY( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HLOCATOR.Zero );
                QE.Verify( API.QESUISetLocatorShearY( m_hPlacer, value ) != API.HM_FALSE );
            }
        }
    };
}
