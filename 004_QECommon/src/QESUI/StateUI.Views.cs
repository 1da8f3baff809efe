/*
 * Managed wrappers over native views: SUIView holds a graphic resource plus position, offset and
 * size, and SUIPathView holds a resource plus a path element. Each object must first be created
 * with Create, against a window or inside a state, which stores the native handle in the inherited
 * m_hPlacer. Every other member checks that handle with QE.Verify before calling into API. Nothing
 * is cached on the managed side, so each getter reads the native view and each setter writes
 * through at once. The handle aliases below all map to IntPtr, so a comparison against any of
 * their Zero values tests the same null handle.
 */
using System;
using System.Runtime.CompilerServices;
using QEDebug;

using HENGINE           = System.IntPtr;
using HVIEW             = System.IntPtr;
using HPATHVIEW         = System.IntPtr;
using HSTATE            = System.IntPtr;
using HOBJECT           = System.IntPtr;
using HGRAPHRES         = System.IntPtr;
using HPATHELEMENT      = System.IntPtr;
using HOPACITYSTYLIST   = System.IntPtr;

namespace QESUI
{
//------------------------------------------------------------------------

    public class SUIView : SUILayoutBox
    {
        /// <summary>
        /// Creates a view owned by the window's engine handle. The window must already have a
        /// handle and this instance must not, so a second Create on the same object fails the
        /// check. Attach( ) is evaluated as the argument, before the native call, and its result is
        /// handed to the new view.
        /// </summary>
        public bool     Create                      ( SUIWindow window )
        {
            QE.Verify( window.Handle != HENGINE.Zero );
            QE.Verify( m_hPlacer == HVIEW.Zero );

            m_hPlacer = API.QESUICreateView( window.Handle,
                                             Attach( )
                                           );

            // A zero handle means creation failed: m_GCHandle is freed and false returned. Since
            // m_hPlacer is still zero, the instance can be given another Create call.
            if ( m_hPlacer == HVIEW.Zero )
            {
                m_GCHandle.Free( );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like the window overload, but the view is created inside an existing state, whose
        /// native handle must already be set. The generic parameters only let any SUIState type be
        /// passed in.
        /// </summary>
        public bool     Create                      <_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state )
                                                    where _Class    : SUIClass<_Class>, new ( )
                                                    where _State    : SUIClass<_Class>.SUIState<_State, _EnterParam>,  new ( )
                                                    where _EnterParam :     struct
        {
            QE.Verify( state.m_hState != HSTATE.Zero );
            QE.Verify( m_hPlacer == HVIEW.Zero );

            // The state's handle, not a window's, is the parent here; on failure the same cleanup
            // as the window overload runs.
            m_hPlacer = API.QESUICreateViewWithinState( state.m_hState,
                                                        Attach( )
                                                      );

            if ( m_hPlacer == HVIEW.Zero )
            {
                m_GCHandle.Free( );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Binds an animation to the view's X value, and the native call must not return HM_FALSE.
        /// Each Bind method has an M variant taking MULTI_ANIMATION_FLOAT that calls the same-named
        /// API function, so single and multi bindings differ only in the overload chosen.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindX                   ( in ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindXM                   ( in MULTI_ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindY                   ( in ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindYM                   ( in MULTI_ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindOffsetX             ( in ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewOffsetX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindOffsetXM                   ( in MULTI_ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewOffsetX( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindOffsetY             ( in ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewOffsetY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindOffsetYM                   ( in MULTI_ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewOffsetY( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindWidth               ( in ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewWidth( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindWidthM                   ( in MULTI_ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewWidth( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindHeight              ( in ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewHeight( m_hPlacer, animation ) != API.HM_FALSE );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       BindHeightM                   ( in MULTI_ANIMATION_FLOAT        animation )
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUIBindViewHeight( m_hPlacer, animation ) != API.HM_FALSE );
        }

        /// <summary>
        /// Points the view at the graph resource of a SUIClass object, found through
        /// GetGraphResource. The check uses HOPACITYSTYLIST.Zero, the same IntPtr.Zero as
        /// HVIEW.Zero, so it only requires that Create succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       SetClassResource        <_Class>( SUIClass<_Class> pObject )
                                                    where _Class : SUIClass<_Class>, new ( )
        {
            QE.Verify( m_hPlacer != HOPACITYSTYLIST.Zero );

            // A non-null object must already have its native object handle; passing null clears
            // the view's resource by sending a zero handle.
            if ( pObject != null )
            {
                QE.Verify( pObject.m_hObject != HOBJECT.Zero );

                QE.Verify( API.QESUISetViewResource( m_hPlacer, pObject.GetGraphResource( ).m_hResource ) != API.HM_FALSE );
            }
            else
            {
                QE.Verify( API.QESUISetViewResource( m_hPlacer, HOBJECT.Zero ) != API.HM_FALSE );
            }
        }

        /// <summary>
        /// Reverses SetClassResource by walking from the view's resource handle to the owning
        /// native object, then to that object's context pointer. The context is converted back to
        /// the managed _Class instance. Returns null only when the view has no resource.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public _Class     GetClassResource<_Class>()
            where _Class : SUIClass<_Class>, new ()
        {
            QE.Verify( m_hPlacer != HOPACITYSTYLIST.Zero );

            HGRAPHRES hResource = API.QESUIGetViewResource( m_hPlacer );

            if ( hResource == HGRAPHRES.Zero )
            {
                return null;
            }

            HOBJECT hObject = API.QESUIGetClassFromGraphRes( hResource );

            // Once a resource exists it must belong to a class object; a resource without one
            // fails this check instead of yielding null.
            QE.Verify( hObject != HOBJECT.Zero );

            // The context pointer, not the object handle, is what gets converted to the managed
            // object.
            return QECommon.ClassConvert.IntPtrToClass<_Class>( API.QESUIGetObjectContext( hObject ) );
        }

        /// <summary>
        /// Reading returns null when no resource is set; otherwise it builds a new SUIGraphRes
        /// wrapper on every call, so two reads give different instances around the same handle.
        /// Assigning null clears the resource, and a non-null value must carry a non-zero handle.
        /// </summary>
        public SUIGraphRes  Resource                    { get
        {
             QE.Verify( m_hPlacer != HVIEW.Zero );

            HGRAPHRES hResource = API.QESUIGetViewResource( m_hPlacer );

            if ( hResource == HGRAPHRES.Zero )
            {
                return null;
            }

            // The wrapper is attached to the existing native handle and is not stored in the view.
            var resource = new SUIGraphRes();
            resource.Attach( hResource );
            return resource;
        } set {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            if ( value != null )
            {
	            QE.Verify( value.m_hResource != HGRAPHRES.Zero );
	
	            QE.Verify( API.QESUISetViewResource( m_hPlacer, value.m_hResource ) != API.HM_FALSE );
            }
            else
            {
                QE.Verify( API.QESUISetViewResource( m_hPlacer, HGRAPHRES.Zero ) != API.HM_FALSE );
            }
        } }

        /// <summary>
        /// The position, offset and size properties are thin pass-throughs: each getter returns the
        /// native value directly and each setter checks that the native call did not return
        /// HM_FALSE.
        /// </summary>
        public Single       X                           { get
        {
             QE.Verify( m_hPlacer != HVIEW.Zero );

             return API.QESUIGetViewX( m_hPlacer );
        } set {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUISetViewX( m_hPlacer, value ) != API.HM_FALSE );
        } }

        public Single       Y                           { get
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            return API.QESUIGetViewY( m_hPlacer );
        } set {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUISetViewY( m_hPlacer, value ) != API.HM_FALSE );
        } }

        public Single       OffsetX                           { get
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            return API.QESUIGetViewOffsetX( m_hPlacer );
        } set {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUISetViewOffsetX( m_hPlacer, value ) != API.HM_FALSE );
        } }

        public Single       OffsetY                           { get
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            return API.QESUIGetViewOffsetY( m_hPlacer );
        } set {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUISetViewOffsetY( m_hPlacer, value ) != API.HM_FALSE );
        } }

        public Single       Width                           { get
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            return API.QESUIGetViewWidth( m_hPlacer );
        } set {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUISetViewWidth( m_hPlacer, value ) != API.HM_FALSE );
        } }

        public Single       Height                           { get
        {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            return API.QESUIGetViewHeight( m_hPlacer );
        } set {
            QE.Verify( m_hPlacer != HVIEW.Zero );

            QE.Verify( API.QESUISetViewHeight( m_hPlacer, value ) != API.HM_FALSE );
        } }
    };

//------------------------------------------------------------------------

    public class SUIPathView : SUILayoutBox
    {
        /// <summary>
        /// Path-view counterpart of SUIView.Create(window), with the same preconditions and the
        /// same failure path that frees m_GCHandle, but the native object created is a path view.
        /// </summary>
        public bool     Create                      ( SUIWindow window )
        {
            QE.Verify( window.Handle != HENGINE.Zero );
            QE.Verify( m_hPlacer == HPATHVIEW.Zero );

            m_hPlacer = API.QESUICreatePathView( window.Handle,
                                                 Attach( )
                                               );

            if ( m_hPlacer == HPATHVIEW.Zero )
            {
                m_GCHandle.Free( );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the path view inside an existing state. The state's handle must be non-zero and
        /// this instance must not yet have been created.
        /// </summary>
        public bool     Create                      <_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state )
                                                    where _Class    : SUIClass<_Class>, new ( )
                                                    where _State    : SUIClass<_Class>.SUIState<_State, _EnterParam>,  new ( )
                                                    where _EnterParam :     struct
        {
            QE.Verify( state.m_hState != HSTATE.Zero );
            QE.Verify( m_hPlacer == HPATHVIEW.Zero );

            m_hPlacer = API.QESUICreatePathViewWithinState( state.m_hState,
                                                            Attach( )
                                                          );

            if ( m_hPlacer == HPATHVIEW.Zero )
            {
                m_GCHandle.Free( );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same steps as SUIView.SetClassResource, routed through the path-view API; null clears
        /// the resource.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void       SetClassResource        <_Class>( SUIClass<_Class> pObject )
                                                    where _Class : SUIClass<_Class>, new ( )
        {
            QE.Verify( m_hPlacer != HOPACITYSTYLIST.Zero );

            if ( pObject != null )
            {
                QE.Verify( pObject.m_hObject != HOBJECT.Zero );

                QE.Verify( API.QESUISetPathViewResource( m_hPlacer, pObject.GetGraphResource( ).m_hResource ) != API.HM_FALSE );
            }
            else
            {
                QE.Verify( API.QESUISetPathViewResource( m_hPlacer, HOBJECT.Zero ) != API.HM_FALSE );
            }
        }

        /// <summary>
        /// Resolves the resource, then its owning object, then that object's context, into the
        /// managed _Class. Returns null only when no resource is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public _Class     GetClassResource<_Class>()
            where _Class : SUIClass<_Class>, new ()
        {
            QE.Verify( m_hPlacer != HOPACITYSTYLIST.Zero );

            HGRAPHRES hResource = API.QESUIGetPathViewResource( m_hPlacer );

            if ( hResource == HGRAPHRES.Zero )
            {
                return null;
            }

            HOBJECT hObject = API.QESUIGetClassFromGraphRes( hResource );

            QE.Verify( hObject != HOBJECT.Zero );

            return QECommon.ClassConvert.IntPtrToClass<_Class>( API.QESUIGetObjectContext( hObject ) );
        }

        /// <summary>
        /// Behaves like SUIView.Resource: a fresh SUIGraphRes wrapper per read, null when none is
        /// set, and assigning null clears it.
        /// </summary>
        public SUIGraphRes  Resource                    { get
        {
             QE.Verify( m_hPlacer != HPATHVIEW.Zero );

            HGRAPHRES hResource = API.QESUIGetPathViewResource( m_hPlacer );

            if ( hResource == HGRAPHRES.Zero )
            {
                return null;
            }

            var resource = new SUIGraphRes();
            resource.Attach( hResource );
            return resource;
        } set {
            QE.Verify( m_hPlacer != HPATHVIEW.Zero );

            if ( value != null )
            {
	            QE.Verify( value.m_hResource != HGRAPHRES.Zero );
	
	            QE.Verify( API.QESUISetPathViewResource( m_hPlacer, value.m_hResource ) != API.HM_FALSE );
            }
            else
            {
                QE.Verify( API.QESUISetPathViewResource( m_hPlacer, HGRAPHRES.Zero ) != API.HM_FALSE );
            }
        } }

        /// <summary>
        /// The path element assigned to the view. Unlike GetClassResource, the getter converts the
        /// element handle itself into SUIPathElement, with no object-context lookup in between, and
        /// returns null when no element is set.
        /// </summary>
        public SUIPathElement
                            PathElement                 { get
        {
             QE.Verify( m_hPlacer != HPATHVIEW.Zero );

            HPATHELEMENT hElement = API.QESUIGetPathViewElement( m_hPlacer );

            if ( hElement == HPATHELEMENT.Zero )
            {
                return null;
            }

            return QECommon.ClassConvert.IntPtrToClass<SUIPathElement>( hElement );
        } set {
            QE.Verify( m_hPlacer != HPATHVIEW.Zero );

            // A non-null element must expose a non-zero ElementHandle; null detaches the element
            // by passing a zero handle.
            if ( value != null )
            {
	            QE.Verify( value.ElementHandle != HPATHELEMENT.Zero );
	
	            QE.Verify( API.QESUISetPathViewElement( m_hPlacer, value.ElementHandle ) != API.HM_FALSE );
            }
            else
            {
                QE.Verify( API.QESUISetPathViewElement( m_hPlacer, HPATHELEMENT.Zero ) != API.HM_FALSE );
            }
        } }
    };
}
