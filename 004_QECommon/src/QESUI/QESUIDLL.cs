/*
 * Wraps native SUI handles (graphic resources, images, GIFs, placers, layout boxes) in managed
 * objects that pin themselves with a GCHandle, so native code can hold a pointer back to the
 * wrapper. Each wrapper either adopts an existing handle (Attach/Detach) or owns one it created
 * (Create/Destroy), and m_bCreated records which pair is in force; Verify calls reject mixing
 * them. Placers pass their GCHandle pointer to native code as the context of animation callbacks.
 * OnAnimationFinishedProc turns that context back into the placer and runs whatever delegate Bind
 * stored.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QECommon;
using HOBJECT = System.IntPtr;
using HGRAPHRES = System.IntPtr;
using HIMAGE = System.IntPtr;
using HGIF = System.IntPtr;
using HPLACER = System.IntPtr;
using HWINDOW = System.IntPtr;
using HSTATE = System.IntPtr;
using HLAYOUTBOUND = System.IntPtr;

namespace QESUI
{
    public class SUIInterfaceClass<_Class, _Interface> : SUIClass<_Class> where _Class : SUIInterfaceClass<_Class, _Interface>, new() where _Interface : class
    {
        /// <summary>
        /// Forwards to the base class registration unchanged.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        new private static bool Register( SUIEngine engine, string name, string constructState )
        {
            return SUIClass<_Class>.Register( engine, name, constructState );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        new private static void Unregister( SUIEngine engine )
        {
            SUIClass<_Class>.Unregister( engine );
        }

        /// <summary>
        /// The interface object is the native object's current state context, converted back to a
        /// managed _Interface through ClassConvert. It needs a live m_hObject and a current state,
        /// and both are checked before the conversion.
        /// </summary>
        public _Interface Interface
        {
            get
            {
                QEDebug.QE.Verify( m_hObject != HOBJECT.Zero );
                IntPtr hCurState = API.QESUIGetCurStateContext( m_hObject );
                QEDebug.QE.Verify( hCurState != IntPtr.Zero );
                return ClassConvert.IntPtrToClass<_Interface>( hCurState );
            }
        }
    }

    // wrapper
    public class SUIGraphRes
    {
        public IntPtr m_hResource;
        /// <summary>
        /// Allocated by Attach or Create and freed by Detach or Destroy. While it is allocated,
        /// GetIntPtr can give native code a pointer that leads back to this wrapper.
        /// </summary>
        protected GCHandle m_GCHandle;
        /// <summary>
        /// True only between Create and Destroy. An attached handle leaves it false, so Detach and
        /// Destroy can each check that they undo the matching call.
        /// </summary>
        bool m_bCreated;

        public SUIGraphRes()
        {
            m_hResource = HGRAPHRES.Zero;
            m_bCreated = false;
        }

        /// <summary>
        /// For a non-created wrapper, the handle and the GCHandle must agree: either both are set,
        /// in which case the GCHandle is freed here, or both are empty.
        /// </summary>
        ~SUIGraphRes()
        {
            if( m_bCreated == false )
            {
                if( m_GCHandle.IsAllocated == true )
                {
                    QEDebug.QE.Verify( m_hResource != HGRAPHRES.Zero );
                    m_GCHandle.Free();
                }
                else
                {
                    QEDebug.QE.Verify( m_hResource == HGRAPHRES.Zero );
                }
            }
        }

        /// <summary>
        /// Adopts a handle without taking ownership. The wrapper must be fully empty first, so
        /// attaching twice, or attaching after Create, fails verification.
        /// </summary>
        public void Attach( IntPtr hResource )
        {
            QEDebug.QE.Verify( hResource != HGRAPHRES.Zero );
            QEDebug.QE.Verify( !m_bCreated );
            QEDebug.QE.Verify( m_hResource == HGRAPHRES.Zero );
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );

            m_GCHandle = GCHandle.Alloc( this );
            m_hResource = hResource;
        }

        /// <summary>
        /// Gives the adopted handle back to the caller and unpins the wrapper. On an empty wrapper
        /// it returns Zero, so calling it twice is harmless. On a created wrapper it fails
        /// verification, because Destroy is the matching release.
        /// </summary>
        public IntPtr Detach()
        {
            if( m_hResource != HGRAPHRES.Zero )
            {
                QEDebug.QE.Verify( !m_bCreated );
                QEDebug.QE.Verify( m_GCHandle.IsAllocated );

                IntPtr hResource = m_hResource;
                m_hResource = HGRAPHRES.Zero;
                m_GCHandle.Free();
                return hResource;
            }
            return HGRAPHRES.Zero;
        }

        /// <summary>
        /// Same preconditions as Attach. It also sets m_bCreated, so the handle must later be
        /// released through Destroy, not Detach.
        /// </summary>
        public void Create( IntPtr hResource )
        {
            QEDebug.QE.Verify( hResource != HGRAPHRES.Zero );
            QEDebug.QE.Verify( !m_bCreated );
            QEDebug.QE.Verify( m_hResource == HGRAPHRES.Zero );
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );

            m_GCHandle = GCHandle.Alloc( this );
            m_hResource = hResource;
            m_bCreated = true;
        }

        /// <summary>
        /// Clears the handle and the flag before freeing the GCHandle, which leaves the wrapper
        /// empty and ready for another Attach or Create.
        /// </summary>
        public void Destroy()
        {
            QEDebug.QE.Verify( m_bCreated );
            QEDebug.QE.Verify( m_hResource != HGRAPHRES.Zero );
            QEDebug.QE.Verify( m_GCHandle.IsAllocated );

            m_hResource = HGRAPHRES.Zero;
            m_bCreated = false;
            m_GCHandle.Free();
        }

        /// <summary>
        /// Returns the pointer form of the GCHandle, which native code can pass back to reach this
        /// object. It is valid only between Attach/Create and Detach/Destroy.
        /// </summary>
        protected IntPtr GetIntPtr()
        {
            QEDebug.QE.Verify( m_GCHandle.IsAllocated );
            return GCHandle.ToIntPtr( m_GCHandle );
        }
    }

    // wrapper
    public class SUIImage : SUIGraphRes
    {
        public float Width
        {
            get
            {
                QEDebug.QE.Verify( m_hResource != HIMAGE.Zero );
                return API.QESUIGetImageWidth( m_hResource );
            }
        }
        public float Height
        {
            get
            {
                QEDebug.QE.Verify( m_hResource != HIMAGE.Zero );
                return API.QESUIGetImageHeight( m_hResource );
            }
        }
    }

    // wrapper
    public class SUIGIF : SUIGraphRes
    {
        public uint FrameIndex
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            set 
            {
                QEDebug.QE.Verify( m_hResource != HGIF.Zero );
                // The native setter returns HM_FALSE on failure, for example for an index the GIF
                // rejects, and that result is verified.
                QEDebug.QE.Verify( API.QESUISetGIFFrameIndex( m_hResource, value ) != API.HM_FALSE );
            }
            get
            {
                QEDebug.QE.Verify( m_hResource != HGIF.Zero );
                return API.QESUIGetGIFFrameIndex( m_hResource );
            }
        }
        public uint FrameCount
        {
            get
            {
                QEDebug.QE.Verify( m_hResource != HGIF.Zero );
                return API.QESUIGetGIFFrameCount( m_hResource );
            }
        }
        public float Width
        {
            get
            {
                QEDebug.QE.Verify( m_hResource != HGIF.Zero );
                return API.QESUIGetGIFWidth( m_hResource );
            }
        }
        public float Height
        {
            get
            {
                QEDebug.QE.Verify( m_hResource != HGIF.Zero );
                return API.QESUIGetGIFHeight( m_hResource );
            }
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Play()
        {
            QEDebug.QE.Verify( m_hResource != HGIF.Zero );
            QEDebug.QE.Verify( API.QESUIPlayGIF( m_hResource ) != API.HM_FALSE );
        }
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Pause()
        {
            QEDebug.QE.Verify( m_hResource != HGIF.Zero );
            QEDebug.QE.Verify( API.QESUIPauseGIF( m_hResource ) != API.HM_FALSE );
        }
    }

    // base
    public class SUIPlacer
    {
        /// <summary>
        /// Attach and Create below do not assign this field. It has to be set before Bind, Unbind,
        /// Enable or the public Destroy overloads are used, because each of them requires it to be
        /// nonzero.
        /// </summary>
        protected IntPtr m_hPlacer;
        protected GCHandle m_GCHandle;
        /// <summary>
        /// Held only while bound. Detach, Attach and Create all require it to be null, so a placer
        /// bound with a callback must be unbound before it is released.
        /// </summary>
        protected OnPlacerAnimationFinished m_pOnAnimationFinished;
        bool m_bCreated;

        public delegate void OnPlacerAnimationFinished();

        public SUIPlacer()
        {
            m_hPlacer = HPLACER.Zero;
            m_pOnAnimationFinished = null;
            m_bCreated = false;
        }

        /// <summary>
        /// The finalizer only verifies that a non-created placer has been fully detached. It frees
        /// nothing.
        /// </summary>
        ~SUIPlacer()
        {
            if( m_bCreated == false )
            {
                QEDebug.QE.Verify( m_hPlacer == HPLACER.Zero );
                QEDebug.QE.Verify( !m_GCHandle.IsAllocated );
            }
        }

        /// <summary>
        /// Stores the callback before binding, because native code may report the animation
        /// finishing as soon as the bind succeeds. A null callback registers EMPTY_CALLBACKS, so
        /// native code has no managed procedure to call.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Bind<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state, uint animationLength, OnPlacerAnimationFinished pOnAnimationFinished = null ) 
            where _Class : SUIClass<_Class>, new() 
            where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() 
            where _EnterParam : struct
        {
            QEDebug.QE.Verify( m_pOnAnimationFinished == null );
            QEDebug.QE.Verify( m_hPlacer != HPLACER.Zero );
            QEDebug.QE.Verify( m_GCHandle.IsAllocated );

            m_pOnAnimationFinished = pOnAnimationFinished;
            QEDebug.QE.Verify( API.QESUIBindPlacer( state.m_hState,
                                            m_hPlacer,
                                            animationLength,
                                            pOnAnimationFinished != null ? CALLBACKS : EMPTY_CALLBACKS ) != API.HM_FALSE );
        }

        /// <summary>
        /// Clears the stored delegate even if native code still fires a callback later.
        /// OnAnimationFinishedProc then finds null and does nothing.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Unbind<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state ) 
            where _Class : SUIClass<_Class>, new() 
            where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() 
            where _EnterParam : struct
        {
            QEDebug.QE.Verify( m_hPlacer != HPLACER.Zero );
            QEDebug.QE.Verify( m_GCHandle.IsAllocated );

            m_pOnAnimationFinished = null;
            QEDebug.QE.Verify( API.QESUIUnbindPlacer( state.m_hState, m_hPlacer ) != API.HM_FALSE );
        }

        /// <summary>
        /// Used for attached placers: Detach hands the native handle back to the window to be
        /// destroyed. A placer with no handle is skipped, so a second call does nothing.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Destroy( SUIWindow window )
        {
            QEDebug.QE.Verify( window.Handle != HWINDOW.Zero );
            if( m_hPlacer != HPLACER.Zero )
            {
                QEDebug.QE.Verify( API.QESUIDestroyPlacer( window.Handle, Detach() ) != API.HM_FALSE );
            }
        }

        /// <summary>
        /// Used for created placers. Unbind must run first, while m_hPlacer is still set, because
        /// the protected Destroy() then clears it and returns the handle that is passed to
        /// QESUIReleasePlacer.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Destroy<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state ) 
            where _Class : SUIClass<_Class>, new() 
            where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() 
            where _EnterParam : struct
        {
            QEDebug.QE.Verify( state.m_hState != HSTATE.Zero );
            if( m_hPlacer != HPLACER.Zero )
            {
                Unbind( state );
                QEDebug.QE.Verify( API.QESUIReleasePlacer( state.m_hState, Destroy() ) != API.HM_FALSE );
            }
        }

        public bool Enable
        {
            get 
            {
                QEDebug.QE.Verify( m_hPlacer != HPLACER.Zero );
                return API.QESUIIsPlacerEnabled( m_hPlacer ) != API.HM_FALSE;
            }
            set
            {
                QEDebug.QE.Verify( m_hPlacer != HPLACER.Zero );
                // The bool is turned into the native HM_TRUE/HM_FALSE pair, and the call's own
                // result is verified.
                QEDebug.QE.Verify( API.QESUIEnablePlacer( m_hPlacer, value ? API.HM_TRUE : API.HM_FALSE ) != API.HM_FALSE );
            }
        }
        public IntPtr Handle 
        {
            get
            {
                return m_hPlacer;
            }
        }

        /// <summary>
        /// Pins the wrapper and returns the context pointer for native calls. m_hPlacer is left at
        /// Zero here.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        protected IntPtr Attach()
        {
            QEDebug.QE.Verify( !m_bCreated );
            QEDebug.QE.Verify( m_hPlacer == HPLACER.Zero );
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );
            QEDebug.QE.Verify( m_pOnAnimationFinished == null );

            m_GCHandle = GCHandle.Alloc( this );
            return GCHandle.ToIntPtr( m_GCHandle );
        }

        /// <summary>
        /// Returns Zero when there is no handle. Otherwise it clears the field and unpins the
        /// wrapper, so any context pointer handed out earlier becomes invalid.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        protected IntPtr Detach()
        {
            QEDebug.QE.Verify( m_pOnAnimationFinished == null );
            if( m_hPlacer != HPLACER.Zero )
            {
                QEDebug.QE.Verify( !m_bCreated );
                QEDebug.QE.Verify( m_GCHandle.IsAllocated );

                var hPlacer = m_hPlacer;
                m_hPlacer = HPLACER.Zero;
                m_GCHandle.Free();

                return hPlacer;
            }
            return HPLACER.Zero;
        }

        /// <summary>
        /// Same as Attach, except that m_bCreated is set, so the placer must be released through
        /// the protected Destroy.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        protected IntPtr Create()
        {
            QEDebug.QE.Verify( !m_bCreated );
            QEDebug.QE.Verify( m_hPlacer == HPLACER.Zero );
            QEDebug.QE.Verify( !m_GCHandle.IsAllocated );
            QEDebug.QE.Verify( m_pOnAnimationFinished == null );

            m_bCreated = true;
            m_GCHandle = GCHandle.Alloc( this );
            return GCHandle.ToIntPtr( m_GCHandle );
        }

        /// <summary>
        /// Returns the handle while resetting the placer to empty. The caller, such as the
        /// state-based Destroy, decides how the native side releases it.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        protected IntPtr Destroy()
        {
            QEDebug.QE.Verify( m_bCreated );
            QEDebug.QE.Verify( m_hPlacer != HPLACER.Zero );
            QEDebug.QE.Verify( m_GCHandle.IsAllocated );

            var hPlacer = m_hPlacer;
            m_bCreated = false;
            m_hPlacer = HPLACER.Zero;
            m_GCHandle.Free();

            return hPlacer;
        }

        /// <summary>
        /// Kept in static readonly fields, so the delegates they contain stay reachable for as long
        /// as native code may call them.
        /// </summary>
        static protected readonly PLACER_CALLBACKS CALLBACKS = new PLACER_CALLBACKS() { pOnAnimationFinished = OnAnimationFinishedProc };
        static protected readonly PLACER_CALLBACKS EMPTY_CALLBACKS = new PLACER_CALLBACKS() { pOnAnimationFinished = null };

        /// <summary>
        /// The context is the GCHandle pointer produced by Attach or Create. The ?. makes a
        /// callback that arrives after Unbind a no-op.
        /// </summary>
        static void OnAnimationFinishedProc( IntPtr context )
        {
            QEDebug.QE.Verify( context != IntPtr.Zero );
            SUIPlacer placer = ClassConvert.IntPtrToClass<SUIPlacer>( context );
            placer.m_pOnAnimationFinished?.Invoke();
        }
    }

    // wrapper
    public class SUILayoutBox : SUIPlacer
    {
        /// <summary>
        /// This is the same value as Handle. The layout box keeps its box handle in the placer
        /// field.
        /// </summary>
        public IntPtr BoxHandle
	    {
		    get { return m_hPlacer; }
	    }
        /// <summary>
        /// A second handle, separate from the placer handle and from the GCHandle. Only AttachBound
        /// and DetachBound change it.
        /// </summary>
        IntPtr m_hBound;

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void AttachBound( IntPtr hBound )
        {
            // A bound handle can be attached only once. It must be taken back with DetachBound
            // before another one is set.
            QEDebug.QE.Verify( m_hBound == HLAYOUTBOUND.Zero );
            QEDebug.QE.Verify( hBound != HLAYOUTBOUND.Zero );

            m_hBound = hBound;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public IntPtr DetachBound()
        {
            // Detaching without a bound handle fails verification rather than returning Zero,
            // unlike the placer Detach.
            QEDebug.QE.Verify( m_hBound != HLAYOUTBOUND.Zero );

            IntPtr hBound = m_hBound;
            m_hBound = HLAYOUTBOUND.Zero;
            return hBound;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public IntPtr GetBound()
        {
            QEDebug.QE.Verify( m_hBound != HLAYOUTBOUND.Zero );

            return m_hBound;
        }
    }

    // wrapper
    public class SUIPathElement : SUILayoutBox
    {
        /// <summary>
        /// The path element's handle is also the placer handle stored in the base class.
        /// </summary>
        public IntPtr ElementHandle
		{
			get { return m_hPlacer; }
		}
    }
}
