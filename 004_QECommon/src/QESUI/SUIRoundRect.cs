/*
 * Wraps a natively created rounded rectangle behind the handle m_hPlacer, which it shares with the
 * SUIPathElement base along with m_GCHandle and Attach(). One of the two Create overloads must
 * succeed first: it passes the window's handle or a state's handle, plus the result of Attach(),
 * to the API and stores the returned handle. Every Bind method and every property accessor after
 * that checks the handle and forwards to a matching API function. The class holds no copies of
 * geometry, radius, border or colour values. Each read and write goes to the native object through
 * m_hPlacer.
 */
using System.Runtime.CompilerServices;
using Debug = QEDebug.QE;
using HENGINE = System.IntPtr;
using HROUNDRECT = System.IntPtr;
using HSTATE = System.IntPtr;

namespace QESUI
{
    #region SUIRoundRect
    /// <summary>
    /// 圆角矩形实体。
    /// </summary>
    public class SUIRoundRect : SUIPathElement
    {
        /// <summary>
        /// 在窗口中创建圆角矩形。
        /// </summary>
        public bool Create( SUIWindow window )
        {
            // The window must already hold a native handle, so the window has to be created before
            // any round rect is placed in it.
            Debug.Verify( window.Handle != HENGINE.Zero, "ésole" );
            // Creating twice on the same instance is rejected, because m_hPlacer must still be
            // zero here; a successful Create therefore cannot be repeated on this object.
            Debug.Verify( m_hPlacer == HROUNDRECT.Zero, "Veuillez d'abord détruire le cercle assigné que vous tentez d'assigner、" );
            // Attach() runs before the native call and its result becomes the second argument, so
            // the native object is tied to this managed instance from the moment it exists.
            m_hPlacer = API.QESUICreateRoundRect( window.Handle, this.Attach() );
            // A zero handle is the only failure signal the API gives, and it is checked before the
            // handle is used.
            if ( m_hPlacer == HROUNDRECT.Zero ) //the creation of the round rect failed.
            {
                // m_GCHandle is freed on failure while m_hPlacer stays zero, so the precondition
                // check above passes again and Create may be retried on the same instance.
                m_GCHandle.Free();
                return false;
            }
            else //the round rect was created successfully.
            {
                // On success m_hPlacer keeps the new handle, and every Bind method and property
                // below depends on it being non-zero.
                return true;
            }
        }

        /// <summary>
        /// 在状态中创建圆角矩形。
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state ) where _Class : SUIClass<_Class>, new() where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() where _EnterParam : struct
        {
            // The state must already own a native handle in m_hState; the generic constraints only
            // tie the state type to its class type and a struct entry parameter.
            Debug.Verify( state.m_hState != HSTATE.Zero, "téfrontal" );
            Debug.Verify( m_hPlacer == HROUNDRECT.Zero, "Veuillez d'abord détruire le cercle assigné que vous tentez d'assigner、" );
            // This overload differs from the window overload only in the parent it passes, here
            // the state's handle through the WithinState API function; the single-instance check
            // and the failure handling are the same.
            m_hPlacer = API.QESUICreateRoundRectWithinState( state.m_hState, this.Attach() );
            if ( m_hPlacer == HROUNDRECT.Zero ) //the creation of the round rect failed.
            {
                // As with the window overload, a failed creation frees m_GCHandle and leaves
                // m_hPlacer zero.
                m_GCHandle.Free();
                return false;
            }
            else //the round rect was created successfully.
            {
                return true;
            }
        }

        /// <summary>
        /// 绑定圆角矩形X坐标动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindX( in ANIMATION_FLOAT animation )
        {
            // Each Bind method and property accessor begins with this check, so calling one before
            // a successful Create, or after a failed Create, trips it.
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            // The native bind call is made inside the Verify argument, and any result other than
            // API.HM_FALSE counts as success.
            Debug.Verify( API.QESUIBindRoundRectX( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 多重帧绑定圆角矩形X坐标动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindXM( in MULTI_ANIMATION_FLOAT animation )
        {
            // The multi-frame variant sends a MULTI_ANIMATION_FLOAT to the same API function name
            // as BindX. The API overload therefore chooses the multi-frame binding from the
            // argument type.
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectX( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 绑定圆角矩形Y坐标动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindY( in ANIMATION_FLOAT animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            // The single and multi-frame Y binds follow the same pattern as X, with
            // QESUIBindRoundRectY overloaded on the animation type.
            Debug.Verify( API.QESUIBindRoundRectY( m_hPlacer, in animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 多重帧绑定圆角矩形Y坐标动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindYM( in MULTI_ANIMATION_FLOAT animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectY( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 绑定圆角矩形宽度动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindWidth( in ANIMATION_FLOAT animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            // Width binding uses float animations, as the position binds do.
            Debug.Verify( API.QESUIBindRoundRectWidth( m_hPlacer, in animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 多重帧绑定圆角矩形宽度动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindWidthM( in MULTI_ANIMATION_FLOAT animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectWidth( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 绑定圆角矩形高度动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindHeight( in ANIMATION_FLOAT animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            // Height binding mirrors Width, with one API function overloaded for ANIMATION_FLOAT
            // and MULTI_ANIMATION_FLOAT.
            Debug.Verify( API.QESUIBindRoundRectHeight( m_hPlacer, in animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 多重帧绑定圆角矩形高度动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindHeightM( in MULTI_ANIMATION_FLOAT animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectHeight( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 绑定圆角矩形圆角半径动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindCornerRadius( in ANIMATION_FLOAT animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            // The corner radius is animated as a float, the same as the geometry values above.
            Debug.Verify( API.QESUIBindRoundRectCornerRadius( m_hPlacer, in animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 多重帧绑定圆角矩形圆角半径动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindCornerRadiusM( in MULTI_ANIMATION_FLOAT animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectCornerRadius( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 绑定圆角矩形边框宽度动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindBorderWidth( in ANIMATION_UINT32 animation )
        {
            // Border width takes an ANIMATION_UINT32 rather than a float animation, which matches
            // the uint type of the BorderWidth property below.
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectBorderWidth( m_hPlacer, in animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 多重帧绑定圆角矩形边框宽度动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindBorderWidthM( in MULTI_ANIMATION_UINT32 animation )
        {
            // The multi-frame border width bind passes MULTI_ANIMATION_UINT32 to the same
            // overloaded API function.
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectBorderWidth( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 绑定圆角矩形边框颜色动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindBorderColor( in ANIMATION_COLOR animation )
        {
            // Colour bindings take ANIMATION_COLOR, which lines up with the SUICOLOR type of the
            // BorderColor and FillColor properties.
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectBorderColor( m_hPlacer, in animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 多重帧绑定圆角矩形边框颜色动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindBorderColorM( in MULTI_ANIMATION_COLOR animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectBorderColor( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 绑定圆角矩形填充颜色动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindFillColor( in ANIMATION_COLOR animation )
        {
            // Fill colour binding works like border colour binding but calls the FillColor API
            // function.
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectFillColor( m_hPlacer, in animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 多重帧绑定圆角矩形填充颜色动画。
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindFillColorM( in MULTI_ANIMATION_COLOR animation )
        {
            Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
            Debug.Verify( API.QESUIBindRoundRectFillColor( m_hPlacer, animation ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
        }

        /// <summary>
        /// 圆角矩形X坐标。
        /// </summary>
        public float X
        {
            // The getter asks the native object each time it is read, so it returns whatever the
            // native side holds at that moment.
            get
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                return API.QESUIGetRoundRectX( m_hPlacer );
            }
            set
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // The setter sends the value straight to the native object and treats API.HM_FALSE
                // as a failed write. No managed copy is updated.
                Debug.Verify( API.QESUISetRoundRectX( m_hPlacer, value ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
            }
        }

        /// <summary>
        /// 圆角矩形Y坐标。
        /// </summary>
        public float Y
        {
            get
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // Like X, Y is read from the native object on every access.
                return API.QESUIGetRoundRectY( m_hPlacer );
            }
            set
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                Debug.Verify( API.QESUISetRoundRectY( m_hPlacer, value ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
            }
        }

        /// <summary>
        /// 圆角矩形宽度。
        /// </summary>
        public float Width
        {
            get
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // Width is fetched from the native side on every read.
                return API.QESUIGetRoundRectWidth( m_hPlacer );
            }
            set
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                Debug.Verify( API.QESUISetRoundRectWidth( m_hPlacer, value ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
            }
        }

        /// <summary>
        /// 圆角矩形高度。
        /// </summary>
        public float Height
        {
            get
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // Height is fetched from the native side on every read.
                return API.QESUIGetRoundRectHeight( m_hPlacer );
            }
            set
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                Debug.Verify( API.QESUISetRoundRectHeight( m_hPlacer, value ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
            }
        }

        /// <summary>
        /// 圆角矩形圆角半径。
        /// </summary>
        public float CornerRadius
        {
            get
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // The corner radius is a float read from the native side through the same handle
                // check as the other geometry values.
                return API.QESUIGetRoundRectCornerRadius( m_hPlacer );
            }
            set
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                Debug.Verify( API.QESUISetRoundRectCornerRadius( m_hPlacer, value ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
            }
        }

        /// <summary>
        /// 圆角矩形边框宽度。
        /// </summary>
        public uint BorderWidth
        {
            // Border width is an unsigned integer, so negative widths cannot be passed from this
            // side.
            get
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                return API.QESUIGetRoundRectBorderWidth( m_hPlacer );
            }
            set
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // The uint value is handed over unchanged, and success is judged against
                // API.HM_FALSE as with the float setters.
                Debug.Verify( API.QESUISetRoundRectBorderWidth( m_hPlacer, value ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
            }
        }

        /// <summary>
        /// 圆角矩形边框颜色。
        /// </summary>
        public SUICOLOR BorderColor
        {
            get
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // The border colour comes back as an SUICOLOR value from the native getter.
                return API.QESUIGetRoundRectBorderColor( m_hPlacer );
            }
            set
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                Debug.Verify( API.QESUISetRoundRectBorderColor( m_hPlacer, value ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
            }
        }

        /// <summary>
        /// 圆角矩形填充颜色。
        /// </summary>
        public SUICOLOR FillColor
        {
            get
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // Fill colour is read through its own API getter, separate from the border colour.
                return API.QESUIGetRoundRectFillColor( m_hPlacer );
            }
            set
            {
                Debug.Verify( m_hPlacer != HROUNDRECT.Zero, "rFont d'abord finron créer une trigonométrie moutH'" );
                // As with every setter in the class, a write before a successful Create trips the
                // handle check before any native call is made.
                Debug.Verify( API.QESUISetRoundRectFillColor( m_hPlacer, value ) != API.HM_FALSE, "Échec de la lecture du trésor de la bibliothèque: {0}" );
            }
        }
    }
    #endregion //SUIRoundRect
} //namespace QESUI
