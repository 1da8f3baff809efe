/*
 * Wraps a native rectangle in the QESUI layer. The rectangle is created either on a window or
 * inside a class state, and its native handle m_hPlacer then backs every position, size, border
 * and fill operation. The Bind methods attach a single or multi-track animation to one property
 * each. The properties read or write the current value through the API on each access, with no
 * local copy kept. Every member after creation checks with Verify that m_hPlacer is nonzero, so
 * Create must succeed first, and both Create overloads expect m_hPlacer to still be zero.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.JavaScript;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using static QEDebug.QE;
using HENGINE = System.IntPtr;
using HRECT = System.IntPtr;
using HSTATE = System.IntPtr;

#pragma warning disable IDE0060 // 删除未使用的参数
#pragma warning disable IDE0300 // 简化集合初始化
#pragma warning disable CA1069 // 在枚举中，值“401”被重复。

namespace QESUI
{
	// ==================== 矩形 ====================
	public class SUIRect : SUIPathElement
	{
		/// <summary>
		/// Creates the rectangle as a child of the window's native handle. The window must already
		/// have its handle, and this object must not yet own a rectangle.
		/// </summary>
		public bool Create(SUIWindow window)
		{
			Verify( window.Handle != HENGINE.Zero );
			Verify( m_hPlacer == HRECT.Zero );
			{
				// Attach() is evaluated before the native call, and its result is passed along
				// with the window handle. A zero return means the native side made no rectangle.
				m_hPlacer = API.QESUICreateRect( window.Handle, Attach() );
				if (m_hPlacer == 0)
				{
					// Because Attach() already ran, m_GCHandle is freed here on failure and
					// m_hPlacer is left at zero, so the zero check in Create passes on a later
					// try. On success both stay held.
					m_GCHandle.Free();
					return false;
				}

				return true;
			}
			
		}

		/// <summary>
		/// Follows the same flow as the window overload, but the rectangle is created inside a
		/// state. The type parameters let this accept any state type, and only state.m_hState is
		/// read, which must be nonzero.
		/// </summary>
		public bool Create<_Class, _State, _EnterParam>(SUIClass<_Class>.SUIState<_State, _EnterParam> state)
			where _Class : SUIClass<_Class>, new()
			where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
			where _EnterParam : struct
		{
			Verify( state.m_hState != HSTATE.Zero );
			Verify( m_hPlacer == HRECT.Zero );
			{
				m_hPlacer = API.QESUICreateRectWithinState( state.m_hState, Attach() );
				if (m_hPlacer == 0)
				{
					m_GCHandle.Free();
					return false;
				}

				return true;
			}	
		}

		// X坐标属性
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindX(in ANIMATION_FLOAT animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectX( m_hPlacer, animation ) != API.HM_FALSE );
		}
		/// <summary>
		/// The M variant passes a multi-track animation to the same API name, and overload
		/// resolution picks the entry by argument type. The checks are identical to BindX.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindXM(in MULTI_ANIMATION_FLOAT animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectX( m_hPlacer, animation ) != API.HM_FALSE );
		}

		// Y坐标属性
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindY(in ANIMATION_FLOAT animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectY( m_hPlacer, animation ) != API.HM_FALSE );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindYM(in MULTI_ANIMATION_FLOAT animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectY( m_hPlacer, animation ) != API.HM_FALSE );
		}

		// 宽度属性
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindWidth(in ANIMATION_FLOAT animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectWidth( m_hPlacer, animation ) != API.HM_FALSE );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindWidthM(in MULTI_ANIMATION_FLOAT animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectWidth( m_hPlacer, animation ) != API.HM_FALSE );
		}

		// 高度属性
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindHeight(in ANIMATION_FLOAT animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectHeight( m_hPlacer, animation ) != API.HM_FALSE );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindHeightM(in MULTI_ANIMATION_FLOAT animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectHeight( m_hPlacer, animation ) != API.HM_FALSE );
		}

		//边框宽度属性
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindBorderWidth(in ANIMATION_UINT32 animation)
		{
			// Border width is bound with the unsigned integer animation type rather than float,
			// matching the uint BorderWidth property.
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectBorderWidth( m_hPlacer, animation ) != API.HM_FALSE );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindBorderWidthM(in MULTI_ANIMATION_UINT32 animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectBorderWidth( m_hPlacer, animation ) != API.HM_FALSE );
		}

		//边框颜色属性
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindBorderColor(in ANIMATION_COLOR animation)
		{
			// Colors use ANIMATION_COLOR. The fill binding below follows the same pattern for the
			// interior color.
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectBorderColor( m_hPlacer, animation ) != API.HM_FALSE );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindBorderColorM(in MULTI_ANIMATION_COLOR animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectBorderColor( m_hPlacer, animation ) != API.HM_FALSE );
		}

		//填充颜色属性
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindFillColor(in ANIMATION_COLOR animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectFillColor( m_hPlacer, animation ) != API.HM_FALSE );
		}
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindFillColorM(in MULTI_ANIMATION_COLOR animation)
		{
			Verify( m_hPlacer != HRECT.Zero );
			Verify( API.QESUIBindRectFillColor( m_hPlacer, animation ) != API.HM_FALSE );
		}

		/// <summary>
		/// Each get goes straight to the native rectangle, so nothing is cached on this object and
		/// two reads make two API calls.
		/// </summary>
		public float X
		{
			get
			{
				Verify( m_hPlacer != HRECT.Zero );
				return API.QESUIGetRectX( m_hPlacer );
			}

			set
			{
				Verify( m_hPlacer != HRECT.Zero );
				// A setter counts as failed when the API returns HM_FALSE. The same rule holds for
				// every setter below.
				Verify( API.QESUISetRectX( m_hPlacer, value ) != API.HM_FALSE );
			}
		}

		public float Y
		{
			get
			{
				Verify( m_hPlacer != HRECT.Zero );
				return API.QESUIGetRectY( m_hPlacer );
			}

			set
			{
				Verify( m_hPlacer != HRECT.Zero );
				Verify( API.QESUISetRectY( m_hPlacer, value ) != API.HM_FALSE );
			}
		}

		public float Width
		{
			get
			{
				Verify( m_hPlacer != HRECT.Zero );
				return API.QESUIGetRectWidth( m_hPlacer );
			}

			set
			{
				Verify( m_hPlacer != HRECT.Zero );
				Verify( API.QESUISetRectWidth( m_hPlacer, value ) != API.HM_FALSE );
			}
		}

		public float Height
		{
			get
			{
				Verify( m_hPlacer != HRECT.Zero );
				return API.QESUIGetRectHeight( m_hPlacer );
			}

			set
			{
				Verify( m_hPlacer != HRECT.Zero );
				Verify( API.QESUISetRectHeight( m_hPlacer, value ) != API.HM_FALSE );
			}
		}

		/// <summary>
		/// Border width is unsigned, so a negative width cannot be passed. Zero is not rejected by
		/// this wrapper and is passed on unchanged.
		/// </summary>
		public uint BorderWidth
		{
			get
			{
				Verify( m_hPlacer != HRECT.Zero );
				return API.QESUIGetRectBorderWidth( m_hPlacer );
			}

			set
			{
				Verify( m_hPlacer != HRECT.Zero );
				Verify( API.QESUISetRectBorderWidth( m_hPlacer, value ) != API.HM_FALSE );
			}
		}

		public SUICOLOR BorderColor
		{
			get
			{
				Verify( m_hPlacer != HRECT.Zero );
				return API.QESUIGetRectBorderColor( m_hPlacer );
			}

			set
			{
				Verify( m_hPlacer != HRECT.Zero );
				Verify( API.QESUISetRectBorderColor( m_hPlacer, value ) != API.HM_FALSE );
			}
		}

		/// <summary>
		/// FillColor mirrors BorderColor using the fill functions and, like every other property
		/// here, needs a created rectangle.
		/// </summary>
		public SUICOLOR FillColor
		{
			get
			{
				Verify( m_hPlacer != HRECT.Zero );
				return API.QESUIGetRectFillColor( m_hPlacer );
			}

			set
			{
				Verify( m_hPlacer != HRECT.Zero );
				Verify( API.QESUISetRectFillColor( m_hPlacer, value ) != API.HM_FALSE );
			}
		}
	}
}
