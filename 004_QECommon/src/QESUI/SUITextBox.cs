/*
 * Wraps a native text box element whose handle, m_hPlacer, is set by one of two Create overloads:
 * one places the box in a window, the other inside a state-machine state. Create must succeed
 * before any other member is used. Every other member first verifies that m_hPlacer is set and
 * then forwards to the matching native function from API. Setters and Bind calls pass the native
 * result to Verify, which treats HM_FALSE as failure. Text can be pushed directly, or produced on
 * demand by a managed callback that native code reaches through a static trampoline.
 */
using System;
using System.Runtime.InteropServices;
using System.Numerics;
using System.Runtime.CompilerServices;
using QEDebug;
using static QESUI.API;
using static QEDebug.QE;

namespace QESUI
{
	/// <summary>
	/// 文本框
	/// </summary>
	public class SUITextBox : SUIPathElement
	{
		/// <summary>
		/// 创建文本框
		/// 
		/// 通过窗口创建后默认参数
		/// 
		///		尺寸: 由文本自动计算
		///		文本: 文本为空时不显示，默认英文字体
		///		文本框颜色: 由文本颜色叠加文本框颜色后的结果，文本空时不显示
		///		位置: 窗口客户区左上角
		///		文本框对齐: 左上
		///		文本框文本对齐: 左上
		///		行宽度: 无限
		///		字号: 16
		///		字距: 0
		///		行距: 0
		///		段落间距: 字号* 1/ 4
		///		文本: 空
		///		显示: 是
		///		
		/// </summary>
		/// <param name="window"></param>
		/// <returns></returns>
		public bool Create( SUIWindow window )
		{
			// Both checks guard against misuse: the window must already exist, and a zero
			// m_hPlacer means this object has not been created yet, so each instance is created at
			// most once.
			Verify( window.Handle != IntPtr.Zero );
			Verify( m_hPlacer == IntPtr.Zero );

			// Attach() from the base class supplies the value passed to native code along with the
			// window handle, and the returned placer handle becomes the key for every later call.
			m_hPlacer = QESUICreateTextBox( window.Handle, Attach() );
			// On failure m_GCHandle is released and m_hPlacer stays zero, so the object returns to
			// its uncreated state and Create can be called again.
			if( m_hPlacer == IntPtr.Zero )
			{
				m_GCHandle.Free();
				return false;
			}

			return true;
		}

		/// <summary>
		/// 创建文本框( 卷入状态机 )
		/// </summary>
		/// <typeparam name="_Class"></typeparam>
		/// <typeparam name="_State"></typeparam>
		/// <typeparam name="_EnterParam"></typeparam>
		/// <param name="state"></param>
		/// <returns></returns>
		public bool Create<
			_Class,
			_State,
			_EnterParam >( SUIClass<_Class>.SUIState<_State, _EnterParam> state )
			where _Class : SUIClass<_Class>, new()
			where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
			where _EnterParam : struct
		{
			// Same creation rules as the window overload, except the parent is the state's native
			// handle rather than a window.
			Verify( state.m_hState != IntPtr.Zero );
			Verify( m_hPlacer == IntPtr.Zero );

			// The text box is created through the state handle instead of a window, and it shares
			// the same release-on-failure path below.
			m_hPlacer = QESUICreateTextBoxWithinState( state.m_hState, Attach() );
			if( m_hPlacer == IntPtr.Zero )
			{
				m_GCHandle.Free();
				return false;
			}

			return true;
		}

		//字号大小
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindTextSize( in ANIMATION_UINT32 animation )
		{
			// The plain and M overloads call the same native function name, and the animation
			// struct type picks the overload, so single and multi animations take one code path.
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxFontSize( m_hPlacer, animation ) != HM_FALSE );
		}

		//字号大小
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindTextSizeM( in MULTI_ANIMATION_UINT32 animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxFontSize( m_hPlacer, animation ) != HM_FALSE );
		}

		//自客户区左上角计算的文本框左上角位置
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindX( in ANIMATION_FLOAT animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			// The native bind result is checked, so a rejected animation is reported by Verify
			// instead of being silently dropped.
			Verify( QESUIBindTextBoxX( m_hPlacer, animation ) != HM_FALSE );
		}

		//自客户区左上角计算的文本框左上角位置
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindXM( in MULTI_ANIMATION_FLOAT animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxX( m_hPlacer, animation ) != HM_FALSE );
		}

		//自客户区左上角计算的文本框左上角位置
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindY( in ANIMATION_FLOAT animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxY( m_hPlacer, animation ) != HM_FALSE );
		}

		//自客户区左上角计算的文本框左上角位置
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindYM( in MULTI_ANIMATION_FLOAT animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxY( m_hPlacer, animation ) != HM_FALSE );
		}

		//文本框宽度
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindWidth( in ANIMATION_FLOAT animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			// Width and height can be animated here, even though the default size is computed from
			// the text.
			Verify( QESUIBindTextBoxWidth( m_hPlacer, animation ) != HM_FALSE );
		}

		//文本框宽度
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindWidthM( in MULTI_ANIMATION_FLOAT animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxWidth( m_hPlacer, animation ) != HM_FALSE );
		}

		//文本框高度
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindHeight( in ANIMATION_FLOAT animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxHeight( m_hPlacer, animation ) != HM_FALSE );
		}

		//文本框高度
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindHeightM( in MULTI_ANIMATION_FLOAT animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxHeight( m_hPlacer, animation ) != HM_FALSE );
		}

		//文本框文本颜色
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindTextColor( in ANIMATION_COLOR animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			// Text color and fill color are bound separately. By the Create defaults, the visible
			// box color is the text color blended over the fill color.
			Verify( QESUIBindTextBoxTextColor( m_hPlacer, animation ) != HM_FALSE );
		}

		//文本框文本颜色
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindTextColorM( in MULTI_ANIMATION_COLOR animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxTextColor( m_hPlacer, animation ) != HM_FALSE );
		}

		//文本框颜色
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindFillColor( in ANIMATION_COLOR animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxFillColor( m_hPlacer, animation ) != HM_FALSE );
		}

		//文本框颜色
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void BindFillColorM( in MULTI_ANIMATION_COLOR animation )
		{
			Verify( m_hPlacer != IntPtr.Zero );
			Verify( QESUIBindTextBoxFillColor( m_hPlacer, animation ) != HM_FALSE );
		}

		/// <summary>
		/// 文本
		/// * 控件的文本属性提供的默认文本获取和更新功能，本文本属性也设置本文本
		/// </summary>
		public string Text
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// The native side returns a pointer to its own string. A zero pointer stands for
				// no text.
				IntPtr pString = QESUIGetTextBoxText( m_hPlacer );
				// PtrToStringUni reads UTF-16 characters up to the terminating null, and both a
				// zero pointer and a null result give an empty string, so callers never receive
				// null.
				return pString == IntPtr.Zero ? "" : Marshal.PtrToStringUni( pString ) ?? "";
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// The third argument is 0 here, while DynamicText passes HM_TRUE, which is the
				// only difference between the two setters.
				Verify( QESUISetTextBoxText( m_hPlacer, value, 0 ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 动态文本
		/// * 控件的文本属性提供的默认文本获取和更新功能，本文本属性也设置本文本
		/// </summary>
		public string DynamicText
		{
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// Write-only property. It sends the same text call as Text but with the flag set
				// to HM_TRUE.
				Verify( QESUISetTextBoxText( m_hPlacer, value, HM_TRUE ) != HM_FALSE );
			}
		}

		//文本框动态文本更新
		public delegate string OnDynamicTextUpdate( string textBoxText, TextBoxTextMapper textMapper );

		//文本框动态文本更新
		private static string OnDynamicTextUpdateProc( IntPtr context, string textBoxText, in TEXT_BOX_TEXT_MAPPER textMapper, IntPtr mapperContext )
		{
			// The static trampoline turns the context pointer back into the registered
			// OnDynamicTextUpdate delegate. It wraps the native mapper struct and its own context
			// in a TextBoxTextMapper, and the returned string goes back to native code.
			return QECommon.ClassConvert.IntPtrToClass<OnDynamicTextUpdate>( context )( textBoxText, new TextBoxTextMapper( textMapper, mapperContext ) );
		}

		/// <summary>
		/// Write-only. Setting it registers value as the text provider, which native code calls
		/// through OnDynamicTextUpdateProc.
		/// </summary>
		public OnDynamicTextUpdate TextCallback
		{
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// AllocParam turns the delegate into the pointer that later reaches the trampoline
				// as context. The method is static, so it needs no instance: everything it uses
				// travels through that pointer.
				Verify( QESUISetTextBoxTextCB( m_hPlacer, OnDynamicTextUpdateProc, SUIEngine.AllocParam( value ) ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 字体
		/// </summary>
		public FONT Font
		{
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// Font and DynamicFont reach the same native setter, with the last flag HM_FALSE
				// here and HM_TRUE there.
				Verify( QESUISetTextBoxFont( m_hPlacer, value, HM_FALSE ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 动态字体
		/// </summary>
		public FONT DynamicFont
		{
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxFont( m_hPlacer, value, HM_TRUE ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 字号
		/// </summary>
		public uint FontSize
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// Getters return the native value without a success check. Only the handle
				// precondition is verified.
				return QESUIGetTextBoxFontSize( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// The default font size after creation is 16, as listed in the Create
				// documentation.
				Verify( QESUISetTextBoxFontSize( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 自客户区左上角计算的文本框左上角位置
		/// </summary>
		public float X
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// X and Y are measured from the top-left of the window client area to the box's
				// top-left corner.
				return QESUIGetTextBoxX( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxX( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 自客户区左上角计算的文本框左上角位置
		/// </summary>
		public float Y
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				return QESUIGetTextBoxY( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxY( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 文本框宽度
		/// </summary>
		public float Width
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				return QESUIGetTextBoxWidth( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxWidth( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 文本框高度
		/// </summary>
		public float Height
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				return QESUIGetTextBoxHeight( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxHeight( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 文本框文本颜色
		/// </summary>
		public SUICOLOR TextColor
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// SUICOLOR values cross the native boundary by value in both directions.
				return QESUIGetTextBoxTextColor( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxTextColor( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 文本框颜色
		/// </summary>
		public SUICOLOR FillColor
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				return QESUIGetTextBoxFillColor( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxFillColor( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 文本框水平对齐
		/// </summary>
		public Layout HorizontalTextAlignment
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// Horizontal and vertical text alignment are separate properties, and both default
				// to top-left after creation.
				return QESUIGetTextBoxHorizontalTextAlignment( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxHorizontalTextAlignment( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 文本框垂直对齐
		/// </summary>
		public Layout VerticalTextAlignment
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				return QESUIGetTextBoxVerticalTextAlignment( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxVerticalTextAlignment( m_hPlacer, value ) != HM_FALSE );
			}
		}

		/// <summary>
		/// 文本框折行模式
		/// </summary>
		public LineBreakMode LineBreakMode
		{
			get
			{
				Verify( m_hPlacer != IntPtr.Zero );
				// Line break mode is read and written directly. The Create documentation lists
				// unlimited line width as the default.
				return QESUIGetTextBoxLineBreakMode( m_hPlacer );
			}
			set
			{
				Verify( m_hPlacer != IntPtr.Zero );
				Verify( QESUISetTextBoxLineBreakMode( m_hPlacer, value ) != HM_FALSE );
			}
		}
	}
}
