/*
 * Draws a toggle switch whose track is filled with a horizontal gradient between two bindable
 * colours when on, and with a flat off colour when off. Changing either colour calls Invalidate,
 * so the next Draw picks up the new values. The border and the knob are painted over the track
 * using state that the base class holds.
 */
using ELBELIA.Debug;
namespace ELBELIA.Components.Maui.Controls;
public class HMSwitchButtonWithGradient : HMSwitchButton
{
    public static readonly BindableProperty StartColorProperty =
        BindableProperty.Create( nameof( StartColor ),
                                 typeof( Color ),
                                 typeof( HMSwitchButtonWithGradient ),
                                 Color.FromArgb( "#FF7308" ),
                                 BindingMode.OneWay,
                                 propertyChanged: ( bindable, _, _ ) =>
                                 {
                                     // Because the property is registered with this type as owner,
                                     // the callback casts the bindable object straight to it after
                                     // the check.
                                     HMDebug.Verify( bindable is HMSwitchButtonWithGradient );
                                     ( ( HMSwitchButtonWithGradient )bindable ).Invalidate();
                                 } );

    public Color StartColor
    {
        get
        {
            // GetValue returns object, so the getter casts to Color; the registered default
            // ensures a Color is there unless something else was stored.
            HMDebug.Verify( GetValue( StartColorProperty ) is Color );
            return (Color)GetValue( StartColorProperty );
        }
        set => SetValue( StartColorProperty, value );
    }

    public static readonly BindableProperty EndColorProperty =
        BindableProperty.Create( nameof( EndColor ),
                                 typeof( Color ),
                                 typeof( HMSwitchButtonWithGradient ),
                                 Color.FromArgb( "#8B61E8" ),
                                 BindingMode.OneWay,
                                 propertyChanged: ( bindable, _, _ ) =>
                                 {
                                     HMDebug.Verify( bindable is HMSwitchButtonWithGradient );
                                     ( ( HMSwitchButtonWithGradient )bindable ).Invalidate();
                                 } );

    public Color EndColor
    {
        get
        {
            HMDebug.Verify( GetValue( EndColorProperty ) is Color );
            return (Color)GetValue( EndColorProperty );
        }
        set => SetValue( EndColorProperty, value );
    }

    public override void Draw(
        ICanvas canvas,
        RectF dirtyRect )
    {
        // Painting order matters: track first, then border, then knob, so each later shape lands
        // on top of the earlier ones.
        if( IsToggle )
        {
            // An EndPoint of (1,0) makes the gradient run along the horizontal axis of the
            // rectangle passed to SetFillPaint, from StartColor on the left to EndColor on the
            // right.
            var lGradientPaint =
                new LinearGradientPaint { StartColor = StartColor,
                                          EndColor = EndColor,
                                          EndPoint = new Point( 1, 0 ) };

            canvas.SetFillPaint( lGradientPaint, dirtyRect );
            // The corner radius scales with the control width; for example, a width of 60 gives a
            // radius of 15.
            canvas.FillRoundedRectangle( dirtyRect,
                                         Width / 4d );
        }
        else
        {
            canvas.FillColor = m_OffBackColor;
            canvas.FillRoundedRectangle( dirtyRect,
                                         Width / 4d );
        }

        canvas.StrokeColor = IsToggle ? m_OnBorderColor : m_OffBorderColor;
        canvas.StrokeSize = 1;
        // The rectangle is inset by half a unit and shrunk by one so the 1-unit stroke, centred on
        // its path, stays inside dirtyRect instead of being clipped.
        canvas.DrawRoundedRectangle( ( float )dirtyRect.X + 0.5F,
                                     ( float )dirtyRect.Y + 0.5F,
                                     ( float )dirtyRect.Width - 1,
                                     ( float )dirtyRect.Height - 1.0F,
                                     ( float )Width / 4 );

        canvas.FillColor = IsToggle ? m_OnColor : m_OffColor;
        // A radius of half the height rounds the knob rectangle into a circle or pill shape.
        canvas.FillRoundedRectangle( m_CircleRect,
                                     m_CircleRect.Height / 2d );
    }
}
