/*
 * Wraps native state-UI hot areas so managed code can receive their mouse events as delegates:
 * button down, up and double-click, move, enter and leave. A hot area is first created by
 * SUIRectHotArea.Create, which stores the native placer handle together with the GC handle set up
 * by Attach. Bind then hands the native library, for one state, a table of static forwarding
 * procedures. Each procedure turns the native context pointer back into the managed object and
 * calls the delegate stored on it. Unbind detaches from the state and clears every stored
 * delegate, while the rectangle class reads, sets or animates position and size through the placer
 * handle.
 */
using System;
using System.Runtime.CompilerServices;
using QECommon;

namespace QESUI {
    /// <summary>
    /// Holds the user's event delegates between Bind and Unbind; the native side receives only the
    /// static forwarding procedures below, never these delegates.
    /// </summary>
    public class SUIHotArea : SUIPlacer {
		/// <summary>
		/// Each event carries the x and y the native side passes with it; the nine types share one
		/// signature but stay distinct, so each Bind argument is typed by its event.
		/// </summary>
		public delegate void OnHotAreaLButtonDown( int x, int y );
		public delegate void OnHotAreaLButtonUp( int x, int y );
		public delegate void OnHotAreaLButtonDblClick( int x, int y );

		public delegate void OnHotAreaRButtonDown( int x, int y );
		public delegate void OnHotAreaRButtonUp( int x, int y );
		public delegate void OnHotAreaRButtonDblClick( int x, int y );
		
		public delegate void OnHotAreaMouseMove( int x, int y );
		public delegate void OnHotAreaMouseIn( int x, int y );
		public delegate void OnHotAreaMouseOut( int x, int y );

        /// <summary>
        /// Null whenever no delegate is bound for that event; set in Bind and reset in Unbind.
        /// </summary>
        private OnHotAreaLButtonDown m_pOnLButtonDown;
        private OnHotAreaLButtonUp m_pOnLButtonUp;
        private OnHotAreaLButtonDblClick m_pOnLButtonDblClick;

        private OnHotAreaRButtonDown m_pOnRButtonDown;
        private OnHotAreaRButtonUp m_pOnRButtonUp;
        private OnHotAreaRButtonDblClick m_pOnRButtonDblClick;

        private OnHotAreaMouseMove m_pOnMouseMove;
        private OnHotAreaMouseIn m_pOnMouseIn;
        private OnHotAreaMouseOut m_pOnMouseOut;

        /// <summary>
        /// Starts without a native placer and with no delegates, which is the state the destructor
        /// checks for.
        /// </summary>
        public SUIHotArea()
        {
            m_hPlacer = IntPtr.Zero;
            m_pOnAnimationFinished = null;
            m_pOnLButtonDown = null;
            m_pOnLButtonUp = null;
            m_pOnLButtonDblClick = null;
            m_pOnRButtonDown = null;
            m_pOnRButtonUp = null;
            m_pOnRButtonDblClick = null;
            m_pOnMouseMove = null;
            m_pOnMouseIn = null;
            m_pOnMouseOut = null;
        }
        /// <summary>
        /// Only asserts and releases nothing: by finalization the placer handle must be cleared,
        /// the GC handle freed and any binding with an animation callback undone by Unbind.
        /// </summary>
        ~SUIHotArea()
		{
            QEDebug.QE.Verify(m_hPlacer == IntPtr.Zero, "", "");
            QEDebug.QE.Verify(m_GCHandle.IsAllocated == false, "", "");
            QEDebug.QE.Verify(m_pOnAnimationFinished == null, "", "");
        }
        /// <summary>
        /// Binds this hot area to a state with the given animation length and the chosen event
        /// delegates; a null delegate means the native side gets no procedure for that event.
        /// Requires a created placer and an allocated GC handle, so Create must have succeeded
        /// first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Bind<_Class, _State, _EnterParam>(
            SUIClass<_Class>.SUIState<_State, _EnterParam> state,
            UInt32 animationLength,
            OnPlacerAnimationFinished? pOnAnimationFinished = null,
            OnHotAreaLButtonDown? pOnLButtonDown = null,
            OnHotAreaLButtonUp? pOnLButtonUp = null,
            OnHotAreaLButtonDblClick? pOnLButtonDblClick = null,
            OnHotAreaRButtonDown? pOnRButtonDown = null,
            OnHotAreaRButtonUp? pOnRButtonUp = null,
            OnHotAreaRButtonDblClick? pOnRButtonDblClick = null,
            OnHotAreaMouseMove? pOnMouseMove = null,
            OnHotAreaMouseIn? pOnMouseIn = null,
            OnHotAreaMouseOut? pOnMouseOut = null )
            where _Class : SUIClass<_Class>, new()
			where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
			where _EnterParam : struct
		{
            // Catches a second Bind without an Unbind in between, as far as an animation-finished
            // delegate was set.
            QEDebug.QE.Verify(m_pOnAnimationFinished == null, "", "");
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "");
            QEDebug.QE.Verify( m_GCHandle.IsAllocated, "", "");

            // Each entry is a static forwarding procedure, or null when no delegate was given;
            // Base takes CALLBACKS when an animation-finished delegate exists and EMPTY_CALLBACKS
            // otherwise. For example, passing only pOnMouseIn gives a table whose pOnMouseIn is
            // OnMouseInProc, whose other eight event entries are null and whose Base is
            // EMPTY_CALLBACKS.
            HOT_AREA_CALLBACKS callbacks = new HOT_AREA_CALLBACKS()
            {
                Base = pOnAnimationFinished != null ? CALLBACKS : EMPTY_CALLBACKS,
                pOnLButtonDown = pOnLButtonDown != null ? OnLButtonDownProc : null,
                pOnLButtonUp = pOnLButtonUp != null ? OnLButtonUpProc : null,
                pOnLButtonDblClick = pOnLButtonDblClick != null ? OnLButtonDblClickProc : null,
                pOnRButtonDown = pOnRButtonDown != null ? OnRButtonDownProc : null,
                pOnRButtonUp = pOnRButtonUp != null ? OnRButtonUpProc : null,
                pOnRButtonDblClick = pOnRButtonDblClick != null ? OnRButtonDblClickProc : null,
                pOnMouseMove = pOnMouseMove != null ? OnMouseMoveProc : null,
                pOnMouseIn = pOnMouseIn != null ? OnMouseInProc : null,
                pOnMouseOut = pOnMouseOut != null ? OnMouseOutProc : null
            };

            // The delegates are stored before the native bind call, so any event raised once the
            // binding exists finds its delegate already in place.
            m_pOnAnimationFinished = pOnAnimationFinished;
            m_pOnLButtonDown = pOnLButtonDown;
            m_pOnLButtonUp = pOnLButtonUp;
            m_pOnLButtonDblClick = pOnLButtonDblClick;
            m_pOnRButtonDown = pOnRButtonDown;
            m_pOnRButtonUp = pOnRButtonUp;
            m_pOnRButtonDblClick = pOnRButtonDblClick;
            m_pOnMouseMove = pOnMouseMove;
            m_pOnMouseIn = pOnMouseIn;
            m_pOnMouseOut = pOnMouseOut;

            // The state handle and the placer handle together name the binding that Unbind later
            // removes.
            QEDebug.QE.Verify(API.QESUIBindHotArea(state.m_hState, m_hPlacer, animationLength, callbacks) != API.HM_FALSE, "", "");
        }
        /// <summary>
        /// Detaches from the given state through the generic placer unbind, then drops every
        /// delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unbind<_Class, _State, _EnterParam>(
            SUIClass<_Class>.SUIState<_State, _EnterParam> state )
            where _Class : SUIClass<_Class>, new()
			where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
			where _EnterParam : struct
		{
            QEDebug.QE.Verify( m_hPlacer != IntPtr.Zero, "", "");
            QEDebug.QE.Verify( m_GCHandle.IsAllocated, "", "");

            QEDebug.QE.Verify(API.QESUIUnbindPlacer(state.m_hState, m_hPlacer) != API.HM_FALSE, "", "");

            // Clearing comes only after the native unbind, so events arriving until then still
            // find their delegates; a null m_pOnAnimationFinished also lets a later Bind and the
            // destructor checks pass.
            m_pOnAnimationFinished = null;
            m_pOnLButtonDown = null;
            m_pOnLButtonUp = null;
            m_pOnLButtonDblClick = null;
            m_pOnRButtonDown = null;
            m_pOnRButtonUp = null;
            m_pOnRButtonDblClick = null;
            m_pOnMouseMove = null;
            m_pOnMouseIn = null;
            m_pOnMouseOut = null;
        }
		/// <summary>
		/// Called from the native side with the context passed at creation, which ClassConvert
		/// turns back into the owning SUIHotArea; being static, the procedure reaches the object
		/// only through that context.
		/// </summary>
		private static void OnLButtonDownProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            // Holds because Bind registers this procedure only when the matching delegate is
            // non-null.
            QEDebug.QE.Verify(hotArea.m_pOnLButtonDown != null, "", "");

            hotArea.m_pOnLButtonDown(x, y);
        }
		/// <summary>
		/// Same path as OnLButtonDownProc, forwarding to the left-button release delegate.
		/// </summary>
		private static void OnLButtonUpProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            QEDebug.QE.Verify(hotArea.m_pOnLButtonUp != null, "", "");

            hotArea.m_pOnLButtonUp(x, y);
        }
		/// <summary>
		/// Same path, forwarding to the left-button double-click delegate.
		/// </summary>
		private static void OnLButtonDblClickProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            QEDebug.QE.Verify(hotArea.m_pOnLButtonDblClick != null, "", "");

            hotArea.m_pOnLButtonDblClick(x, y);
        }
		/// <summary>
		/// Same path for the right button; the three right-button procedures mirror the left-button
		/// ones.
		/// </summary>
		private static void OnRButtonDownProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            QEDebug.QE.Verify(hotArea.m_pOnRButtonDown != null, "", "");

            hotArea.m_pOnRButtonDown(x, y);
        }
		private static void OnRButtonUpProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            QEDebug.QE.Verify(hotArea.m_pOnRButtonUp != null, "", "");

            hotArea.m_pOnRButtonUp(x, y);
        }
		private static void OnRButtonDblClickProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            QEDebug.QE.Verify(hotArea.m_pOnRButtonDblClick != null, "", "");

            hotArea.m_pOnRButtonDblClick(x, y);
        }
		/// <summary>
		/// Same path, forwarding to the move delegate with the coordinates unchanged.
		/// </summary>
		private static void OnMouseMoveProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            QEDebug.QE.Verify(hotArea.m_pOnMouseMove != null, "", "");

            hotArea.m_pOnMouseMove(x, y);
        }
		/// <summary>
		/// Same path for entering the area; OnMouseOutProc below does the same for leaving it.
		/// </summary>
		private static void OnMouseInProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            QEDebug.QE.Verify(hotArea.m_pOnMouseIn != null, "", "");

            hotArea.m_pOnMouseIn(x, y);
        }
		private static void OnMouseOutProc(
            IntPtr context, int x, int y )
		{
            QEDebug.QE.Verify(context != IntPtr.Zero, "", "");
            SUIHotArea hotArea = ClassConvert.IntPtrToClass<SUIHotArea>(context);
            QEDebug.QE.Verify(hotArea.m_pOnMouseOut != null, "", "");

            hotArea.m_pOnMouseOut(x, y);
        }
    }
	//
	//	SUIRectHotArea
	//	Rectangle hot area, whose position and size can be set or bound to animations
	//
    public class SUIRectHotArea : SUIHotArea
    {
		//make rect hot area
		public bool Create(
			SUIWindow window )
		{
            // The window must have a live handle and this object must not already own a placer, so
            // Create runs once per object until the placer is released.
            QEDebug.QE.Verify(window.Handle != IntPtr.Zero, "", "");
            QEDebug.QE.Verify(m_hPlacer == IntPtr.Zero, "", "");

            // The value from Attach is passed as the native context; when creation fails, the GC
            // handle is freed so the object returns to its uncreated state and the destructor
            // checks hold.
            m_hPlacer = API.QESUICreateRectHotArea(window.Handle, Attach());
			if( m_hPlacer == IntPtr.Zero )
			{
				m_GCHandle.Free();
				return false;
			}
			return true;
		}
		//make rect hot area within state
		public bool Create<_Class, _State, _EnterParam>(
			SUIClass<_Class>.SUIState<_State, _EnterParam> state )
			where _Class : SUIClass<_Class>, new()
			where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
			where _EnterParam : struct
		{
            // Same as the window overload, except that the area is created inside the given
            // state's handle.
            QEDebug.QE.Verify(state.m_hState != IntPtr.Zero, "", "");
            QEDebug.QE.Verify(m_hPlacer == IntPtr.Zero, "", "");

            m_hPlacer = API.QESUICreateRectHotAreaWithinState(state.m_hState, Attach());
			if( m_hPlacer == IntPtr.Zero )
			{
				m_GCHandle.Free();
				return false;
			}
			return true;
		}
        /// <summary>
        /// Drives X from an animation instead of a fixed value; every Bind method has an
        /// ANIMATION_FLOAT form and an M form taking MULTI_ANIMATION_FLOAT, and both forms call the
        /// same-named native overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindX(in ANIMATION_FLOAT animation)
		{
            QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");

			QEDebug.QE.Verify( API.QESUIBindRectHotAreaX( m_hPlacer, animation ) != API.HM_FALSE, "", "" );
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BindXM( in MULTI_ANIMATION_FLOAT animation )
		{
            QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");

            QEDebug.QE.Verify(API.QESUIBindRectHotAreaX(m_hPlacer, animation) != API.HM_FALSE, "", "");
		}
        /// <summary>
        /// Y, Width and Height follow the same pattern as X, each requiring a created placer.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindY(in ANIMATION_FLOAT animation)
		{
            QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");

            QEDebug.QE.Verify(API.QESUIBindRectHotAreaY(m_hPlacer, animation) != API.HM_FALSE, "", "");
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BindYM( in MULTI_ANIMATION_FLOAT animation )
		{
            QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");

            QEDebug.QE.Verify(API.QESUIBindRectHotAreaY(m_hPlacer, animation) != API.HM_FALSE, "", "");
		}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindWidth(in ANIMATION_FLOAT animation)
		{
            QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");

            QEDebug.QE.Verify(API.QESUIBindRectHotAreaWidth(m_hPlacer, animation) != API.HM_FALSE, "", "");
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BindWidthM( in MULTI_ANIMATION_FLOAT animation )
		{
            QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");

            QEDebug.QE.Verify(API.QESUIBindRectHotAreaWidth(m_hPlacer, animation) != API.HM_FALSE, "", "");
		}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindHeight(in ANIMATION_FLOAT animation)
		{
            QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");

			QEDebug.QE.Verify( API.QESUIBindRectHotAreaHeight( m_hPlacer, animation ) != API.HM_FALSE, "", "" );
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BindHeightM( in MULTI_ANIMATION_FLOAT animation )
		{
            QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");

            QEDebug.QE.Verify(API.QESUIBindRectHotAreaHeight(m_hPlacer, animation) != API.HM_FALSE, "", "");
		}
		/// <summary>
		/// Reads and writes go straight to the native placer with no managed cache, so a get after
		/// BindX returns whatever value the native side holds at that moment.
		/// </summary>
		public float X
        {
            get
            {
                QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");
                return API.QESUIGetRectHotAreaX(m_hPlacer);
            }
            set
            {
                QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");
                QEDebug.QE.Verify(API.QESUISetRectHotAreaX(m_hPlacer, value) != API.HM_FALSE, "", "");
            }
		}
		public float Y
        {
            get
            {
                QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");
                return API.QESUIGetRectHotAreaY(m_hPlacer);
            }
            set
            {
                QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");
                QEDebug.QE.Verify(API.QESUISetRectHotAreaY(m_hPlacer, value) != API.HM_FALSE, "", "");
            }
		}
		public float Width
        {
            get
            {
                QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");
                return API.QESUIGetRectHotAreaWidth(m_hPlacer);
            }
            set
            {
                QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");
                QEDebug.QE.Verify(API.QESUISetRectHotAreaWidth(m_hPlacer, value) != API.HM_FALSE, "", "");
            }
		}
		/// <summary>
		/// As with the other three properties, the setter checks the native result, while the
		/// getter has no error result to check.
		/// </summary>
		public float Height
        {
            get
            {
                QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");
                return API.QESUIGetRectHotAreaHeight(m_hPlacer);
            }
            set
            {
                QEDebug.QE.Verify(m_hPlacer != IntPtr.Zero, "", "");
                QEDebug.QE.Verify(API.QESUISetRectHotAreaHeight(m_hPlacer, value) != API.HM_FALSE, "", "");
            }
		}
	};
}
