/*
 * Draws one drop-down row on a canvas and animates its background and text colours in response to
 * pointer input. The item is its own drawable. Each animation step writes m_DrawBackColor or
 * m_DrawFontColor and calls Invalidate, and Draw then paints the background, icon and text from
 * those fields. InitAnimation builds the animations that the pointer handlers play.
 * AddSubscription hooks pointer and model events and needs Model set, and RemoveSubscription
 * detaches the same handlers and recognizer. Before starting its own animation, each handler
 * aborts the ones that would write the same colour field.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;
using ELBELIA.Components.Maui.Extensions;
using IImage = Microsoft.Maui.Graphics.IImage;

namespace ELBELIA.Components.Maui.Controls;

public partial class HMComboBox
{
	public partial class DropDownItem : GraphicsView, IDrawable, IFontElement
	{
		private const float COLOR_BADGE_ICON_SIZE = 24f;
		private const float COLOR_BADGE_OVERLAY_SIZE = 16f;
		private const string COLOR_BADGE_OVERLAY_RESOURCE = "profile_logo.png";

        /// <summary>
        /// Raised on pointer release just after UISelectionChanged, with this item and its Model.
        /// </summary>
        public System.Action<object, ItemModel> SelectionChanged;

		/// <summary>
		/// Raised first on a pointer release, and only while EnableSelection is true.
		/// </summary>
		public System.Action<object, ItemModel> UISelectionChanged;

		/// <summary>
		/// Each animation starts as an empty Animation, and InitAnimation replaces it; only the
		/// lambdas built there write the drawing colours.
		/// </summary>
		private Animation m_EnterBackColorAnimation = new Animation();

		private Animation m_LeaveBackColorAnimation = new Animation();

		private Animation m_PressAnimation = new Animation();

		private Animation m_TouchAnimation = new Animation();

		private Animation m_UnSelectAnimation = new Animation();

		private IImage m_pImage;
		private IImage m_pColorBadgeOverlayImage;

		private SizeF m_ImageSize;

		/// <summary>
		/// Cleared by PlayUnSelectedItem.
		/// </summary>
		protected bool m_bSelected;

		/// <summary>
		/// Colour actually painted behind the row. Animations and the hover handlers write it, and
		/// DrawBackGround reads it.
		/// </summary>
		protected Color m_DrawBackColor;

		protected Color m_DrawFontColor;

		private const string LEAVE_BACKCOLOR_ANIMATION  = "LeaveBackColorAnimation";

		private const string ENTER_BACKCOLOR_ANIMATION  = "EnterBackColorAnimation";

		private const string TOUCH_DOWM_ANIMATION       = "TouchDownAnimation";

		private const string PRESS_BACKCOLOR_ANIMATION  = "PressBackColorAnimation";

		private const string UNSELECTED_ITEM_ANIMATION  = "UnselectedItemAnimation";

		/// <summary>
		/// Milliseconds. With the rate of 16 ms passed to every Commit, a 200 ms run takes about
		/// 200 / 16 = 12.5 frames, and the 600 ms leave fade takes about 37.
		/// </summary>
		private const int ENTER_ANIMATION_DURATION          = 200;
		private const int LEAVE_ANIMATION_DURATION          = 600;
		private const int TOUCH_DOWN_ANIMATION_DURATION     = ENTER_ANIMATION_DURATION;

		/// <summary>
		/// A single recognizer instance is kept, so RemoveSubscription removes the very object that
		/// AddSubscription added.
		/// </summary>
		private readonly PointerGestureRecognizer m_PointerGestureRecognizer = new();

		public DropDownItem() 
		{
			Drawable                    = this;
			HorizontalOptions           = new LayoutOptions( LayoutAlignment.Fill, true );
            VerticalOptions             = new LayoutOptions( LayoutAlignment.Fill, true );
            // Drawing colours start from the current property values, so the row paints with them
            // before any animation runs.
            m_DrawBackColor              = BackColor;
            m_DrawFontColor              = FontColor;
		}

		public void AddSubscription()
		{
			m_PointerGestureRecognizer.PointerEntered   += OnPointerEntered;
            m_PointerGestureRecognizer.PointerExited    += OnPointerExited;
			m_PointerGestureRecognizer.PointerReleased  += OnPointerReleased;
            m_PointerGestureRecognizer.PointerPressed   += OnPointerPressed;
			GestureRecognizers.Add( m_PointerGestureRecognizer );

			// Model must be set before this call, and calls should be paired with
			// RemoveSubscription so the model handler is not attached twice.
			Model.PropertyChanged += ItemModelPropertyChanged;
		}

		public void RemoveSubscription()
		{
			m_PointerGestureRecognizer.PointerEntered   -= OnPointerEntered;
            m_PointerGestureRecognizer.PointerExited    -= OnPointerExited;
			m_PointerGestureRecognizer.PointerReleased  -= OnPointerReleased;
            m_PointerGestureRecognizer.PointerPressed   -= OnPointerPressed;
			GestureRecognizers.Remove( m_PointerGestureRecognizer );

			Model.PropertyChanged -= ItemModelPropertyChanged;
		}

        public void InitAnimation()
		{
			// The colours are read when this runs, so it has to run again for later changes to
			// ItemColorFrom, ItemColorTo or FontColor to reach the animations. Enter fades from
			// ItemColorFrom to ItemColorTo, and leave fades back.
			m_EnterBackColorAnimation   = ItemColorFrom.AnimationColorTo( ItemColorTo,                   Easing.Linear,       ( v ) =>
			{
				m_DrawBackColor = v;

				Invalidate();
			} );
			m_LeaveBackColorAnimation   = ItemColorTo.AnimationColorTo( ItemColorFrom,                   Easing.Linear,       ( v ) =>
			{
                m_DrawBackColor = v;
                
                Invalidate();
			} );
			// Press moves the background from the hover colour to the selected background.
			m_PressAnimation            = ItemColorTo.AnimationColorTo( SELECTED_BACK_COLOR,             Easing.Linear,       ( v ) =>
			{
				m_DrawBackColor = v;

				Invalidate();
			} );
			// Both children span 0 to 1, so in one run the text turns to the selected font colour
			// while the background eases from the selected colour back to ItemColorTo.
			m_TouchAnimation = new Animation()
			{
				{
                    0,
                    1,
                    FontColor.AnimationColorTo( SELECTED_FONT_COLOR,             Easing.CubicInOut,   ( v ) =>
					{
						m_DrawFontColor = v;

						Invalidate();
					} )
                },
                {
                    0,
                    1,
                    SELECTED_BACK_COLOR.AnimationColorTo( ItemColorTo,           Easing.CubicInOut,   ( v ) =>
					{
						m_DrawBackColor = v;

						Invalidate();
					} )
                },
            };
			// Only the text colour returns to FontColor; the background stays wherever the other
			// animations left it.
			m_UnSelectAnimation = new Animation()
			{
				{
					0,
					1,
					SELECTED_FONT_COLOR.AnimationColorTo( FontColor,                 Easing.CubicInOut,   ( v ) =>
					{
						m_DrawFontColor = v;

						Invalidate();
					} )
				}
			};
		}

		public void PlayUnSelectedItem()
		{
			m_bSelected = false;

			// Touch also writes the font colour and press writes the background, so both are
			// stopped before the fade starts.
			this.AbortAnimation( PRESS_BACKCOLOR_ANIMATION );
			this.AbortAnimation( TOUCH_DOWM_ANIMATION );
			m_UnSelectAnimation.Reset();
			m_UnSelectAnimation.Commit( this, UNSELECTED_ITEM_ANIMATION, rate: 16, 
				length: TOUCH_DOWN_ANIMATION_DURATION, Easing.CubicInOut );
		}

		private void OnPointerReleased( object sender, PointerEventArgs e )
		{
			if ( !EnableSelection )
			{
				return;
			}

			// UI listeners hear of the selection before SelectionChanged. The touch animation then
			// replaces any unselect or press run still in progress.
			UISelectionChanged?.Invoke( this, Model );

			SelectionChanged?.Invoke( this, this.Model );

			this.AbortAnimation( UNSELECTED_ITEM_ANIMATION );
			this.AbortAnimation( PRESS_BACKCOLOR_ANIMATION );
			m_TouchAnimation.Reset();
			m_TouchAnimation.Commit( this, TOUCH_DOWM_ANIMATION, rate: 16, 
				length: TOUCH_DOWN_ANIMATION_DURATION, Easing.CubicInOut );
		}

		private void OnPointerPressed( object sender, PointerEventArgs e )
		{
			if ( !EnableSelection )
			{
				return;
			}

			this.AbortAnimation( ENTER_BACKCOLOR_ANIMATION );
			this.AbortAnimation( TOUCH_DOWM_ANIMATION );
			m_PressAnimation.Reset();
            m_PressAnimation.Commit( this, PRESS_BACKCOLOR_ANIMATION, rate: 16, 
				length: TOUCH_DOWN_ANIMATION_DURATION, Easing.CubicInOut );
		}

		private void OnPointerExited( object sender, PointerEventArgs e )
		{
			if ( !EnableSelection )
			{
				return;
			}

			// Without hover animation, the colour snaps straight to the normal back colour.
			if ( !ShouldAnimateHover() )
			{
				m_DrawBackColor = GetNormalBackColor();
				Invalidate();
				return;
			}

			// The enter fade is stopped so it cannot write m_DrawBackColor at the same time as the
			// leave fade. A null easing is passed to Commit.
			this.AbortAnimation( ENTER_BACKCOLOR_ANIMATION );
            
			m_LeaveBackColorAnimation.Commit( this, LEAVE_BACKCOLOR_ANIMATION, rate: 16, LEAVE_ANIMATION_DURATION, null/*easing*/ );

			Invalidate();
		}

		private void OnPointerEntered( object sender, PointerEventArgs e )
		{
			if ( !EnableSelection )
			{
				return;
			}

			// Mirrors OnPointerExited: either snap to the hover colour, or stop the leave fade and
			// play the enter fade.
			if ( !ShouldAnimateHover() )
			{
				m_DrawBackColor = GetHoverBackColor();
				Invalidate();
				return;
			}

			this.AbortAnimation( LEAVE_BACKCOLOR_ANIMATION );

			m_EnterBackColorAnimation.Commit( this, ENTER_BACKCOLOR_ANIMATION, rate: 16, ENTER_ANIMATION_DURATION, null/*easing*/ );

			Invalidate();
		}

		/// <summary>
		/// Paint order: background first, then the icon and text on top of it.
		/// </summary>
		public virtual void Draw( ICanvas canvas, RectF dirtyRect )
		{
			DrawBackGround( canvas, dirtyRect );
			DrawIcon( canvas, dirtyRect );
			DrawText( canvas, dirtyRect );
		}

		private void DrawBackGround( ICanvas canvas, in RectF dirtyRect )
		{
			canvas.FillColor = m_DrawBackColor;
			// Only dirtyRect, the area the canvas was asked to redraw, is filled.
			canvas.FillRectangle( dirtyRect );
		}
	}
}
