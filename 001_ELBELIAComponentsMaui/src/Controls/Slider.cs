using Microsoft.Maui.Platform;
#if WINDOWS
using Microsoft.UI.Xaml;
using WinRT;
#endif
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
#if WINDOWS
using Microsoft.UI.Xaml.Controls;
#endif
using System.Text.RegularExpressions;
#if WINDOWS
using Microsoft.UI.Xaml.Input;
#endif
using ELBELIA.Debug;
using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// A slider control that allows you to select a value by dragging an element within a range.
/// </summary>
public class Slider : GraphicsView, IDrawable, IBackElement
{
	/// <summary>
	/// Semicircle radius.
	/// </summary>
	private float m_Cap;
	/// <summary>
	/// Length of the bar.
	/// </summary>
	private float m_BarLengthWidth;
	/// <summary>
	/// Gesture of slider.
	/// </summary>
	private readonly PointerGestureRecognizer m_PointerGesture = new();

	/// <summary>
	/// Creates a new slider instance.
	/// </summary>
	public Slider()
	{
		VerticalOptions = new(LayoutAlignment.Fill, true);
		HorizontalOptions = new(LayoutAlignment.Fill, true);

		SetDefaultVaue();

		Loaded += OnLoaded;
		Unloaded += OnUnloaded;
	}

	/// <summary>
	/// Implements the default properties.
	/// </summary>
	public void SetDefaultVaue()
	{
		BarCornerRadius = 2;
		HeightRequest = 16;

		InternalPadding = 0;
		BackColor = Colors.Transparent;
	}

	#region implicit
	/// <summary>
	/// Sets things up once loaded.
	/// </summary>
	private void OnLoaded(object? pSender, EventArgs e)
	{
		Drawable = this;

		m_PointerGesture.PointerMoved += OnPointerMoved;
		m_PointerGesture.PointerPressed += OnPointerPressed;
		m_PointerGesture.PointerReleased += OnPointerReleased;
		m_PointerGesture.PointerEntered += OnPointerEntered;
		m_PointerGesture.PointerExited += OnPointerExited;

		GestureRecognizers.Add(m_PointerGesture);
	}

	/// <summary>
	/// Unloads things once the control has disappeared.
	/// </summary>
	private void OnUnloaded(object? pSender, EventArgs e)
	{
		Drawable = null;

		m_PointerGesture.PointerMoved -= OnPointerMoved;
		m_PointerGesture.PointerPressed -= OnPointerPressed;
		m_PointerGesture.PointerReleased -= OnPointerReleased;
		m_PointerGesture.PointerEntered -= OnPointerEntered;
		m_PointerGesture.PointerExited -= OnPointerExited;

		GestureRecognizers.Remove(m_PointerGesture);
	}
	#endregion
	#region Draw
	/// <inheritdoc cref="IDrawable.Draw(ICanvas, RectF)"/>
	public void Draw(ICanvas canvas, RectF dirtyRect)
	{
		DrawBackground(canvas, dirtyRect);
		DrawBar(canvas, dirtyRect);
		DrawTrackBar(canvas, dirtyRect);
		DrawThumb(canvas, dirtyRect);
	}

	/// <summary>
	/// Draws the background.
	/// </summary>
	private void DrawBackground(ICanvas canvas, in RectF dirtyRect)
	{
		canvas.DrawBackground(this, dirtyRect);
	}

	/// <summary>
	/// Draws the full-length side of the bar.
	/// </summary>
	private void DrawBar(ICanvas canvas, in RectF dirtyRect)
	{
		//Semicircle radius.
		//半圆半径。
		m_Cap = (dirtyRect.Height - InternalPadding * 2) / 2;
		//Total length of the bar(excluding the semicircular length).
		//条形长度(不包括半圆长度)。
		m_BarLengthWidth = dirtyRect.Width - InternalPadding * 2 - m_Cap * 2;
		
		//Bar background color.
		//底部条形背景颜色
		canvas.FillColor = BarColor;
		canvas.FillRoundedRectangle(InternalPadding, InternalPadding + (dirtyRect.Height - InternalPadding * 2 - BarHeight) / 2, dirtyRect.Width - InternalPadding * 2, BarHeight, BarCornerRadius);
	}

	/// <summary>
	/// Draws the sides of the Mark.
	/// </summary>
	private void DrawTrackBar(ICanvas canvas, in RectF dirtyRect)
	{
		HMDebug.Verify(Maximum > Minimum);

		//Length of bar per value(Maximum-Minimum).
		//每个值条形长度(最大值-最小值)。
		float barLengthPerValue = m_BarLengthWidth / (Maximum - Minimum);
		//Width of the Mark: the distance the Mark advances from the starting position to the current value.
		//该标记的宽度：该标记从起始位置到当前值所前进的距离。
		float labelLengthWidth = (Value - Minimum) * barLengthPerValue;
		
		//Bar Mark background color.
		//底部条Mark形背景颜色
		canvas.FillColor = TrackColor;
		canvas.FillRoundedRectangle(InternalPadding, InternalPadding + (dirtyRect.Height - InternalPadding * 2 - BarHeight) / 2, labelLengthWidth + m_Cap, BarHeight, BarCornerRadius);
	}

	/// <summary>
	/// Draws the thumb button in the position of the Mark end.
	/// </summary>
	private void DrawThumb(ICanvas canvas, in RectF dirtyRect)
	{
		HMDebug.Verify(Maximum > Minimum);

		//Length of bar per value(Maximum-Minimum).
		//每个值条形长度(最大值-最小值)。
		float barLengthPerValue = m_BarLengthWidth / (Maximum - Minimum);
		//Width of the Mark: the distance the Mark advances from the starting position to the current value.
		//该标记的宽度：该标记从起始位置到当前值所前进的距离。
		float labelLengthWidth = (Value - Minimum) * barLengthPerValue;
		//The radius of the circle minus half of the stroke size.
		//圆的半径减去描边宽度的一半。
		float radiusAndPadding = m_Cap - ThumbStrokeSize / 2;
		
		//Draw Thumb
		canvas.DrawCircle(labelLengthWidth + m_Cap + InternalPadding, InternalPadding + (dirtyRect.Height - InternalPadding * 2) / 2, radiusAndPadding, ThumbStrokeSize, ThumbStrokeColor, ThumbColor);
		MouseDragPoint = new (labelLengthWidth + m_Cap + InternalPadding, InternalPadding + (dirtyRect.Height - InternalPadding * 2) / 2);
	}
	#endregion

	protected override void OnPropertyChanged(string propertyName)
	{
		base.OnPropertyChanged(propertyName);
		if (propertyName == nameof(IsEnabled))
		{
			Opacity = IsEnabled ? 1 : 0.5;
			if (!IsEnabled)
			{
				MouseHold = false;
			}
		}
		else if (propertyName == nameof(Minimum))
		{
			Value = MathF.Max(Value, Minimum);
		}
	}

	/// <summary>
	/// Property changed.
	/// </summary>
	public void OnPropertyChanged()
	{
		Invalidate();
	}

	#region Method

	/// <summary>
	/// The mouse was released.
	/// </summary>
	private void OnPointerReleased(object? sender, PointerEventArgs e)
	{
#if WINDOWS
		HMDebug.Verify(e.PlatformArgs != null);

		((UIElement)e.PlatformArgs!.Sender).ReleasePointerCapture(e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif

		MouseHold = false;
	}

	/// <summary>
	/// The mouse has been pressed.
	/// </summary>
	private void OnPointerPressed(object? sender, PointerEventArgs e)
	{
		MouseHold = true;

#if WINDOWS
		HMDebug.Verify(e.PlatformArgs != null);
		((UIElement)e.PlatformArgs!.Sender).CapturePointer(e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif

		Point? point = e.GetPosition(this);
		HMDebug.Verify(point != null);
		UpdateValue(point!.Value);
	}

	/// <summary>
	/// Move the mouse.
	/// </summary>
	private void OnPointerMoved(object? sender, PointerEventArgs e)
	{
		Point? point = e.GetPosition(this);
		HMDebug.Verify(point != null);
		if(!IsEnabled)
		{
#if WINDOWS
			HMDebug.Verify(e.PlatformArgs != null);
			((UIElement)e.PlatformArgs!.Sender).ReleasePointerCapture(e.PlatformArgs.PointerRoutedEventArgs.Pointer);
#endif
			return;
		}

		if (MouseHold)
		{
			UpdateValue(point!.Value);
		}
	}

	/// <summary>
	/// The mouse has entered.
	/// </summary>
	private void OnPointerEntered(object? sender, PointerEventArgs e)
	{
		MouseOver = true;
	}

	/// <summary>
	/// The mouse has exited.
	/// </summary>
	private void OnPointerExited(object? sender, PointerEventArgs e)
	{
		MouseOver = false;
	}

	/// <summary>
	/// Update Slider values based on mouse position.
	/// </summary>
	/// <param name="point">Slider mouse position.</param>
	private void UpdateValue(Point point)
	{
		//The current value calculated from the position of the mouse.
		//根据鼠标位置计算出的当前值。
		float tempValue = (float)((point.X - m_Cap - InternalPadding) / m_BarLengthWidth) * (Maximum - Minimum) + Minimum;
		//According to the step control of the value.
		//根据步长控制值。
		int placeNumber = Regex.Match(StepValue.ToString(CultureInfo.InvariantCulture), @"\.\d+").Value.Length;
		float stepValue = (float)Math.Round(Math.Round(tempValue / StepValue) * StepValue, placeNumber == 0 ? placeNumber : placeNumber - 1);
		//If less than the Minimum, equal to the Minimum; if greater than the Maximum, equal to the Maximum.
		//如果小于Minimum则等于Minimum,如果大于Maximum则等于Maximum
		Value = MathF.Max(MathF.Min(stepValue, Maximum), Minimum);
		ValueChanged?.Invoke(this, Value);
	}
	#endregion

	#region WinRT_implicit
	/// <summary>
	/// The slider value has been changed.
	/// </summary>
	public event EventHandler<float>? ValueChanged;

	/// <summary>
	/// identifies the Maximum dependency property.
	/// </summary>
	public static readonly BindableProperty MaximumProperty = IElement.CreateProperty(nameof(Maximum), typeof(float), typeof(Slider), 100f);

	/// <summary>
	/// identifies the Minimum dependency property.
	/// </summary>
	public static readonly BindableProperty MinimumProperty = IElement.CreateProperty(nameof(Minimum), typeof(float), typeof(Slider), 0f);

	/// <summary>
	/// identifies the Value dependency property.
	/// </summary>
	public static readonly BindableProperty ValueProperty = IElement.CreateProperty(nameof(Value), typeof(float), typeof(Slider), 0f, null, BindingMode.TwoWay);

	/// <summary>
	/// identifies the StepValue dependency property.
	/// </summary>
	public static readonly BindableProperty StepValueProperty = IElement.CreateProperty(nameof(StepValue), typeof(float), typeof(Slider), 1f);

	/// <summary>
	/// identifies the BarColor dependency property.
	/// </summary>
	public static readonly BindableProperty BarColorProperty = IElement.CreateProperty(nameof(BarColor), typeof(Color), typeof(Slider), Color.FromRgba("#8380B233"));

	/// <summary>
	/// identifies the BarHeight dependency property.
	/// </summary>
	public static readonly BindableProperty BarHeightProperty = IElement.CreateProperty(nameof(BarHeight), typeof(float), typeof(Slider), 4f);

	/// <summary>
	/// identifies the BarCornerRadius dependency property.
	/// </summary>
	public static readonly BindableProperty BarCornerRadiusProperty = IElement.CreateProperty(nameof(BarCornerRadius), typeof(float), typeof(Slider), 10f);

	/// <summary>
	/// identifies the TrackColor dependency property.
	/// </summary>
	public static readonly BindableProperty TrackColorProperty = IElement.CreateProperty(nameof(TrackColor), typeof(Color), typeof(Slider), Color.FromRgba("#8862FF"));

	/// <summary>
	/// identifies the ThumbColor dependency property.
	/// </summary>
	public static readonly BindableProperty ThumbColorProperty = IElement.CreateProperty(nameof(ThumbColor), typeof(Color), typeof(Slider), Colors.White);

	/// <summary>
	/// identifies the ThumbStrokeColor dependency property.
	/// </summary>
	public static readonly BindableProperty ThumbStrokeColorProperty = IElement.CreateProperty(nameof(ThumbStrokeColor), typeof(Color), typeof(Slider), Color.FromRgba("#6506FF"));

	/// <summary>
	/// identifies the ThumbStrokeSize dependency property.
	/// </summary>
	public static readonly BindableProperty ThumbStrokeSizeProperty = IElement.CreateProperty(nameof(ThumbStrokeSize), typeof(float), typeof(Slider), 2f);

	/// <summary>
	/// identifies the BackColor dependency property.
	/// </summary>
	public static readonly BindableProperty BackColorProperty = IBackElement.BackColorProperty;

	/// <summary>
	/// identifies the BorderColor dependency property.
	/// </summary>
	public static readonly BindableProperty BorderColorProperty = IBackElement.BorderColorProperty;

	/// <summary>
	/// identifies the BorderWidth dependency property.
	/// </summary>
	public static readonly BindableProperty BorderWidthProperty = IBackElement.BorderWidthProperty;

	/// <summary>
	/// identifies the CornerRadius dependency property.
	/// </summary>
	public static readonly BindableProperty CornerRadiusProperty = IBackElement.CornerRadiusProperty;

	/// <summary>
	/// identifies the InternalPadding dependency property.
	/// </summary>
	public static readonly BindableProperty InternalPaddingProperty = IBackElement.InternalPaddingProperty;

	/// <summary>
	/// identifies the MouseHold dependency property.
	/// </summary>
	public static readonly BindableProperty MouseHoldProperty = BindableProperty.Create(nameof(MouseHold), typeof(bool), typeof(Slider), false, BindingMode.OneWay);
	
	/// <summary>
	/// identifies the MouseOver dependency property.
	/// </summary>
	public static readonly BindableProperty MouseOverProperty = BindableProperty.Create(nameof(MouseOver), typeof(bool), typeof(Slider), false, BindingMode.OneWay);
	
	/// <summary>
	/// identifies the MouseDragPoint dependency property.
	/// </summary>
	public static readonly BindableProperty MouseDragPointProperty = BindableProperty.Create(nameof(MouseDragPoint), typeof(Point), typeof(Slider), default(Point), BindingMode.OneWay);

	/// <summary>
	/// Maximum property.
	/// </summary>
	public float Maximum
	{
		get
		{
			HMDebug.Verify(GetValue(MaximumProperty) is float);
			return (float)GetValue(MaximumProperty);
		}
		set
		{
			SetValue(MaximumProperty, value);
		}
	}

	/// <summary>
	/// Minimum property.
	/// </summary>
	public float Minimum
	{
		get
		{
			HMDebug.Verify(GetValue(MinimumProperty) is float);
			return (float)GetValue(MinimumProperty);
		}
		set
		{
			SetValue(MinimumProperty, value);
		}
	}

	/// <summary>
	/// Value property.
	/// </summary>
	public float Value
	{
		get
		{
			HMDebug.Verify(GetValue(ValueProperty) is float);
			return (float)GetValue(ValueProperty);
		}
		set
		{
			SetValue(ValueProperty, value);
		}
	}

	/// <summary>
	/// StepValue property.
	/// </summary>
	public float StepValue
	{
		get
		{
			HMDebug.Verify(GetValue(StepValueProperty) is float);
			return (float)GetValue(StepValueProperty);
		}
		set
		{
			SetValue(StepValueProperty, value);
		}
	}

	/// <summary>
	/// BarColor property.
	/// </summary>
	public Color BarColor
	{
		get
		{
			HMDebug.Verify(GetValue(BarColorProperty) is Color);
			return (Color)GetValue(BarColorProperty);
		}
		set
		{
			SetValue(BarColorProperty, value);
		}
	}

	/// <summary>
	/// BarHeight property.
	/// </summary>
	public float BarHeight
	{
		get
		{
			HMDebug.Verify(GetValue(BarHeightProperty) is float);
			return (float)GetValue(BarHeightProperty);
		}
		set
		{
			SetValue(BarHeightProperty, value);
		}
	}

	/// <summary>
	/// BarCornerRadius property.
	/// </summary>
	public float BarCornerRadius
	{
		get
		{
			HMDebug.Verify(GetValue(BarCornerRadiusProperty) is float);
			return (float)GetValue(BarCornerRadiusProperty);
		}
		set
		{
			SetValue(BarCornerRadiusProperty, value);
		}
	}

	/// <summary>
	/// TrackColor property.
	/// </summary>
	public Color TrackColor
	{
		get
		{
			HMDebug.Verify(GetValue(TrackColorProperty) is Color);
			return (Color)GetValue(TrackColorProperty);
		}
		set
		{
			SetValue(TrackColorProperty, value);
		}
	}

	/// <summary>
	/// ThumbColor property.
	/// </summary>
	public Color ThumbColor
	{
		get
		{
			HMDebug.Verify(GetValue(ThumbColorProperty) is Color);
			return (Color)GetValue(ThumbColorProperty);
		}
		set
		{
			SetValue(ThumbColorProperty, value);
		}
	}

	/// <summary>
	/// ThumbStrokeColor property.
	/// </summary>
	public Color ThumbStrokeColor
	{
		get
		{
			HMDebug.Verify(GetValue(ThumbStrokeColorProperty) is Color);
			return (Color)GetValue(ThumbStrokeColorProperty);
		}
		set
		{
			SetValue(ThumbStrokeColorProperty, value);
		}
	}

	/// <summary>
	/// ThumbStrokeSize property.
	/// </summary>
	public float ThumbStrokeSize
	{
		get
		{
			HMDebug.Verify(GetValue(ThumbStrokeSizeProperty) is float);
			return (float)GetValue(ThumbStrokeSizeProperty);
		}
		set
		{
			SetValue(ThumbStrokeSizeProperty, value);
		}
	}

	/// <summary>
	/// BackColor property.
	/// </summary>
	public Color BackColor
	{
		get
		{
			HMDebug.Verify(GetValue(BackColorProperty) is Color);
			return (Color)GetValue(BackColorProperty);
		}
		set
		{
			SetValue(BackColorProperty, value);
		}
	}

	/// <summary>
	/// BorderColor property.
	/// </summary>
	public Color BorderColor
	{
		get
		{
			HMDebug.Verify(GetValue(BorderColorProperty) is Color);
			return (Color)GetValue(BorderColorProperty);
		}
		set
		{
			SetValue(BorderColorProperty, value);
		}
	}

	/// <summary>
	/// BorderWidth property.
	/// </summary>
	public float BorderWidth
	{
		get
		{
			HMDebug.Verify(GetValue(BorderWidthProperty) is float);
			return (float)GetValue(BorderWidthProperty);
		}
		set
		{
			SetValue(BorderWidthProperty, value);
		}
	}

	/// <summary>
	/// CornerRadius property.
	/// </summary>
	public float CornerRadius
	{
		get
		{
			HMDebug.Verify(GetValue(CornerRadiusProperty) is float);
			return (float)GetValue(CornerRadiusProperty);
		}
		set
		{
			SetValue(CornerRadiusProperty, value);
		}
	}

	/// <summary>
	/// InternalPadding property.
	/// </summary>
	public float InternalPadding
	{
		get
		{
			HMDebug.Verify(GetValue(InternalPaddingProperty) is float);
			return (float)GetValue(InternalPaddingProperty);
		}
		set
		{
			SetValue(InternalPaddingProperty, value);
		}
	}

	/// <summary>
	/// MouseHold property.
	/// </summary>
	public bool MouseHold
	{
		get
		{
			HMDebug.Verify(GetValue(MouseHoldProperty) is bool);
			return (bool)GetValue(MouseHoldProperty);
		}
		set
		{
			SetValue(MouseHoldProperty, value);
		}
	}

	/// <summary>
	/// MouseOver property.
	/// </summary>
	public bool MouseOver
	{
		get
		{
			HMDebug.Verify(GetValue(MouseOverProperty) is bool);
			return (bool)GetValue(MouseOverProperty);
		}
		set
		{
			SetValue(MouseOverProperty, value);
		}
	}

	/// <summary>
	/// MouseDragPoint property.
	/// </summary>
	public Point MouseDragPoint
	{
		get
		{
			HMDebug.Verify(GetValue(MouseDragPointProperty) is Point);
			return (Point)GetValue(MouseDragPointProperty);
		}
		set
		{
			SetValue(MouseDragPointProperty, value);
		}
	}
	#endregion
}
