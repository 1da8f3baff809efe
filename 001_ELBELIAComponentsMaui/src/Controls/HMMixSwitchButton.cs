/*
 * Adds a mixed third state to the switch button, drawn as the "on" background with a short bar
 * centred in place of the knob. While IsMixed is false, drawing and tapping use the base switch;
 * changing IsMixed repaints.
 */
using ELBELIA.Debug;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// Mixed status switch button.
/// </summary>
public class HMMixSwitchButton : HMSwitchButton
{
	#region WinRT_implicit
	/// <summary>
	/// identifies the IsMixed dependency property.
	/// </summary>
	public static readonly BindableProperty IsMixedProperty = BindableProperty.Create(nameof(IsMixed), typeof(bool), typeof(HMMixSwitchButton), false, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
	{
		HMDebug.Verify(bindable is HMSwitchButton);
		((HMSwitchButton)bindable).Invalidate();
	});

	/// <summary>
	/// IsMixed property.
	/// </summary>
	public bool IsMixed
	{
		get
		{
			HMDebug.Verify(GetValue(IsMixedProperty) is bool);
			return (bool)GetValue(IsMixedProperty);
		}
		set
		{
			SetValue(IsMixedProperty, value);
		}
	}
	#endregion

	/// <inheritdoc cref="IDrawable.Draw(ICanvas, RectF)"/>
	public override void Draw(ICanvas canvas, RectF dirtyRect)
	{
		if (!IsMixed)
		{
			base.Draw(canvas, dirtyRect);
			return;
		}

		canvas.FillColor = m_OnBackColor;
		canvas.FillRoundedRectangle(dirtyRect, Width / 4);

		canvas.StrokeColor = m_OnBorderColor;
		canvas.StrokeSize = 1;
		// Insetting by half a pixel and shrinking by one keeps the 1-wide stroke inside the
		// rectangle.
		canvas.DrawRoundedRectangle(dirtyRect.X + 0.5f, dirtyRect.Y + 0.5f, dirtyRect.Width - 1, dirtyRect.Height - 1, (float)Width / 4);

		canvas.FillColor = m_OnColor;
		var mixCircle = m_CircleRect;
		// Only the height shrinks, so a 16-high knob rect gives a 4-high bar with corner radius 1,
		// keeping the knob's width.
		mixCircle.Height = m_CircleRect.Height / 4;
		mixCircle.X = (dirtyRect.Width - mixCircle.Width) / 2;
		mixCircle.Y = (dirtyRect.Height - mixCircle.Height) / 2;
		canvas.FillRoundedRectangle(mixCircle, mixCircle.Height / 4);
	}

	/// <summary>
	/// Toggle ownership state.
	/// </summary>
	protected override void Toggle()
	{
		base.Toggle();
		IsMixed = false;
	}

	/// <inheritdoc />
	protected override void OnTapped(object? sender, TappedEventArgs e)
	{
		if (!IsMixed)
		{
			base.OnTapped(sender, e);
			return;
		}
		
		// Clicked fires even when toggling is not allowed; mixed is cleared only when CanToggle is
		// true.
		Clicked?.Invoke();
		if (!CanToggle)
		{
			return;
		}
		
		IsMixed = false;
		// A pending press cancels its zoom animation and sets IsToggle to true directly.
		if (m_bPressed)
		{
			m_bPressed = false;
			this.AbortAnimation("ZoomInCircle");
			IsToggle = true;
			InvalidateTapped();
		}
	}
}
