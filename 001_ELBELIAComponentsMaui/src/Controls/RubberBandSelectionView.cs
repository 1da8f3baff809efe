/*
 * Stacks a transparent Skia canvas over hosted content inside a grid and draws a translucent
 * selection rectangle while the user drags. A pointer press starts a selection unless it falls in
 * the right-hand lane sized by RightScrollBarAreaWidth. Pan updates then move the current corner
 * and report the bounds to MainContent when it implements IRubberBand. Release, pan completion or
 * cancel reset the state and tell the content the band is hidden. The start point, current point
 * and active flag are shared by the pointer, pan and paint handlers. Recognizers, handlers and the
 * canvas are wired in Loaded and unwired in Unloaded.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
namespace ELBELIA.Components.Maui.Controls;
/// <summary>
/// Root surface for rubber-band selection.
/// </summary>
[ContentProperty( nameof( MainContent ) )]
public class RubberBandSelectionView : ContentView
{
    private readonly Grid m_RootGrid = new();
    private readonly SKCanvasView m_CanvasView = new();
    private readonly PanGestureRecognizer m_PanGesture = new();
    private readonly PointerGestureRecognizer m_PointerGesture = new();
    /// <summary>
    /// Press position in view units, already clamped horizontally; pan offsets are measured from
    /// here.
    /// </summary>
    private Point m_StartPoint;
    private Point m_CurrentPoint;
    /// <summary>
    /// Gates both pan tracking and drawing; it is set only by a press inside the interactive area.
    /// </summary>
    private bool m_IsSelectionActive;

    public static readonly BindableProperty MainContentProperty =
        BindableProperty.Create( nameof( MainContent ),
                                 typeof( View ),
                                 typeof( RubberBandSelectionView ),
                                 null,
                                 BindingMode.OneWay,
                                 propertyChanged: ( b, oldValue, newValue ) =>
                                 {
                                     ( ( RubberBandSelectionView )b ).UpdateMainContent( ( View ) oldValue,
                                        ( View ) newValue );
                                 } );

    /// <summary>
    /// An alpha of 101 out of 255 keeps the fill translucent so the content underneath stays
    /// visible.
    /// </summary>
    public static readonly BindableProperty FillColorProperty =
        BindableProperty.Create( nameof( FillColor ),
                                 typeof( Color ),
                                 typeof( RubberBandSelectionView ),
                                 Color.FromRgba( 136,
                                                 98,
                                                 255,
                                                 101 ),
                                 BindingMode.OneWay,
                                 propertyChanged: ( b, _, _ ) => ( ( RubberBandSelectionView )b ).m_CanvasView.InvalidateSurface() );

    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create( nameof( BorderColor ),
                                 typeof( Color ),
                                 typeof( RubberBandSelectionView ),
                                 Color.FromRgb( 136,
                                                98,
                                                255 ),
                                 BindingMode.OneWay,
                                 propertyChanged: ( b, _, _ ) => ( ( RubberBandSelectionView )b ).m_CanvasView.InvalidateSurface() );

    public static readonly BindableProperty BorderWidthProperty =
        BindableProperty.Create( nameof( BorderWidth ),
                                 typeof( float ),
                                 typeof( RubberBandSelectionView ),
                                 1F,
                                 BindingMode.OneWay,
                                 propertyChanged: ( b, _, _ ) => ( ( RubberBandSelectionView )b ).m_CanvasView.InvalidateSurface() );

    /// <summary>
    /// The default of 0 makes the whole width interactive.
    /// </summary>
    public static readonly BindableProperty RightScrollBarAreaWidthProperty =
        BindableProperty.Create( nameof( RightScrollBarAreaWidth ),
                                 typeof( double ),
                                 typeof( RubberBandSelectionView ),
                                 0d,
                                 BindingMode.OneWay,
                                 propertyChanged: ( b, _, _ ) => ( ( RubberBandSelectionView )b ).m_CanvasView.InvalidateSurface() );

    public RubberBandSelectionView()
    {
        // Wiring happens on Loaded rather than here so that each attach has a matching detach in
        // Unloaded.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(
        object? pSender,
        EventArgs e )
    {
        m_CanvasView.BackgroundColor = Colors.Transparent;
        // Input transparency lets touches reach MainContent and this view's recognizers instead of
        // being swallowed by the overlay.
        m_CanvasView.InputTransparent = true;
        m_CanvasView.PaintSurface += OnPaintSurface;
        m_PanGesture.PanUpdated += OnPanUpdated;
        m_PointerGesture.PointerPressed += OnPointerPressed;
        m_PointerGesture.PointerReleased += OnPointerReleased;

        GestureRecognizers.Add( m_PanGesture );
        GestureRecognizers.Add( m_PointerGesture );
        // MainContent is always inserted at index 0 and the canvas is appended, so the canvas
        // draws above the content whichever is added first.
        m_RootGrid.Add( m_CanvasView );
        Content = m_RootGrid;
    }

    private void OnUnloaded(
        object? pSender,
        EventArgs e )
    {
        m_StartPoint = Point.Zero;
        m_CurrentPoint = Point.Zero;
        Content = m_RootGrid;
        // Teardown undoes OnLoaded in reverse order; a later Loaded adds everything back.
        m_RootGrid.Remove( m_CanvasView );
        GestureRecognizers.Remove( m_PointerGesture );
        GestureRecognizers.Remove( m_PanGesture );
        m_PointerGesture.PointerPressed -= OnPointerPressed;
        m_PointerGesture.PointerReleased -= OnPointerReleased;
        m_PanGesture.PanUpdated -= OnPanUpdated;
        m_CanvasView.PaintSurface -= OnPaintSurface;
    }

    private void OnPaintSurface(
        object? pSender,
        SKPaintSurfaceEventArgs e )
    {
        var lCanvas = e.Surface.Canvas;
        // Clearing each frame is what erases the band once the selection ends and the surface is
        // invalidated.
        lCanvas.Clear();

        // Before layout the width is 0; this guard avoids dividing by zero in the scale below.
        if( Width <= 0 )
        {
            return;
        }

        // Maps view units to surface pixels; for example, an 800-pixel surface on a 400-unit view
        // gives a scale of 2.
        var lScale = e.Info.Width / ( float )Width;

        lCanvas.Scale( lScale );

        if( !m_IsSelectionActive )
        {
            return;
        }

        var lSelectionBounds = BuildSelectionBounds();

        // A press without a drag gives zero width or height, so nothing is drawn.
        if( lSelectionBounds.Width <= 0
         || lSelectionBounds.Height <= 0 )
        {
            return;
        }

        var lRect = new SKRect( ( float )lSelectionBounds.Left,
                                ( float )lSelectionBounds.Top,
                                ( float )lSelectionBounds.Right,
                                ( float )lSelectionBounds.Bottom );
        using var lFillPaint =
            new SKPaint { Style = SKPaintStyle.Fill,
                          Color = FillColor.ToSKColor(),
                          IsAntialias = true };
        // Negative border widths are clamped to 0. Both paints are disposed when the method
        // returns.
        using var lStrokePaint =
            new SKPaint { Style = SKPaintStyle.Stroke,
                          StrokeWidth = Math.Max( 0,
                                                  BorderWidth ),
                          Color = BorderColor.ToSKColor(),
                          IsAntialias = true };
        lCanvas.DrawRect( lRect,
                          lFillPaint );
        lCanvas.DrawRect( lRect,
                          lStrokePaint );
    }

    private void OnPointerPressed(
        object? pSender,
        PointerEventArgs e )
    {
        // If no position is available the press counts as (0,0), which is inside the interactive
        // area whenever the right boundary is above 0.
        var lPosition = e.GetPosition( this ) ?? Point.Zero;

        // A press in the scroll-bar lane cancels any selection in progress and hides the band.
        if( !IsPointInInteractiveArea( lPosition ) )
        {
            ResetSelectionState();

            if( MainContent is IRubberBand lRubberBand )
            {
                lRubberBand.OnRubberBandIsVisibleChanged( false );
            }

            m_CanvasView.InvalidateSurface();
            return;
        }

        m_IsSelectionActive = true;
        m_StartPoint = ClampPointToInteractiveArea( lPosition );
        m_CurrentPoint = m_StartPoint;
    }

    private void OnPointerReleased(
        object? pSender,
        PointerEventArgs e )
    {
        // Without an IRubberBand there is nothing to notify, so only local state is cleared and
        // the canvas repainted.
        if( MainContent is IRubberBand lRubberBand )
        {
            EndSelection( lRubberBand );
        }
        else
        {
            ResetSelectionState();
            m_CanvasView.InvalidateSurface();
        }
    }

    private void OnPanUpdated(
        object? pSender,
        PanUpdatedEventArgs e )
    {
        // Disabled views and content that does not implement IRubberBand ignore pans entirely, so
        // no band is drawn or reported.
        if( !IsEnabled
         || MainContent is not IRubberBand lRubberBand )
        {
            return;
        }

        switch( e.StatusType )
        {
            // Running updates are ignored unless a press started a selection, so a drag that began
            // in the scroll-bar lane never draws.
            case GestureStatus.Running
                when m_IsSelectionActive:
            {
                // TotalX and TotalY are cumulative since the pan began. For example, start
                // (100,50) with totals (30,-20) gives (130,30), and X is then clamped to the
                // interactive range.
                m_CurrentPoint =
                    ClampPointToInteractiveArea( new Point( m_StartPoint.X + e.TotalX,
                                                            m_StartPoint.Y + e.TotalY ) );

                lRubberBand.OnRubberBandChange( BuildSelectionBounds() );
                break;
            }

            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                EndSelection( lRubberBand );
                return;
        }

        // Started, or Running while inactive, reports the band as hidden; only an active Running
        // update reports it as visible.
        lRubberBand.OnRubberBandIsVisibleChanged( e.StatusType == GestureStatus.Running && m_IsSelectionActive );
        m_CanvasView.InvalidateSurface();
    }

    /// <summary>
    /// Shared by pointer release and pan completion or cancel, so either path may run first and the
    /// second call just repeats the reset.
    /// </summary>
    private void EndSelection(
        IRubberBand rubberBand )
    {
        ResetSelectionState();
        rubberBand.OnRubberBandIsVisibleChanged( false );
        m_CanvasView.InvalidateSurface();
    }

    private void ResetSelectionState()
    {
        m_IsSelectionActive = false;
        m_StartPoint = Point.Zero;
        m_CurrentPoint = Point.Zero;
    }

    private Rect BuildSelectionBounds()
    {
        // Clamping only changes X, so using the raw Y values below gives the same result. For
        // example, start (100,50) and current (40,120) give x 40, y 50, width 60, height 70.
        var lStart = ClampPointToInteractiveArea( m_StartPoint );
        var lCurrent = ClampPointToInteractiveArea( m_CurrentPoint );
        var lMinX = Math.Min( lStart.X,
                              lCurrent.X );
        var lMinY = Math.Min( m_StartPoint.Y,
                              m_CurrentPoint.Y );
        var lMaxX = Math.Max( lStart.X,
                              lCurrent.X );
        var lMaxY = Math.Max( m_StartPoint.Y,
                              m_CurrentPoint.Y );

        return new Rect( lMinX,
                         lMinY,
                         lMaxX - lMinX,
                         lMaxY - lMinY );
    }

    /// <summary>
    /// The comparison is strict, so a point exactly on the boundary counts as inside the lane.
    /// </summary>
    private bool IsPointInInteractiveArea(
        Point point )
    {
        // Keep the vertical scroll bar lane free for native pointer interactions.
        return point.X < GetInteractiveRightBoundary();
    }

    private Point ClampPointToInteractiveArea(
        Point point )
    {
        var lRightBoundary = GetInteractiveRightBoundary();

        // For example, with Width 300 and a lane of 20, the boundary is 280: an X of 295 becomes
        // 280 and an X of -5 becomes 0.
        return new Point( Math.Clamp( point.X,
                                      0,
                                      lRightBoundary ),
                          point.Y );
    }

    /// <summary>
    /// If the lane is wider than the view, the boundary is 0, so no press can start a selection.
    /// </summary>
    private double GetInteractiveRightBoundary() => Math.Max( 0,
                                                              Width - RightScrollBarAreaWidth );

    private void UpdateMainContent(
        View pOldContent,
        View pNewContent )
    {
        if( pOldContent is not null )
        {
            m_RootGrid.Remove( pOldContent );
        }

        if( pNewContent is not null )
        {
            // Index 0 keeps the content beneath the overlay canvas.
            m_RootGrid.Insert( 0, pNewContent );
        }
    }

    public View MainContent
    {
        get => ( View )GetValue( MainContentProperty );
        set => SetValue( MainContentProperty, value );
    }

    public Color FillColor
    {
        get => ( Color )GetValue( FillColorProperty );
        set => SetValue( FillColorProperty, value );
    }

    public Color BorderColor
    {
        get => ( Color )GetValue( BorderColorProperty );
        set => SetValue( BorderColorProperty, value );
    }

    public float BorderWidth
    {
        get => ( float )GetValue( BorderWidthProperty );
        set => SetValue( BorderWidthProperty, value );
    }

    /// <summary>
    /// Width of the vertical scrollbar dead zone on the right side.
    /// Rubber band does not start from this lane.
    /// </summary>
    public double RightScrollBarAreaWidth
    {
        get => ( double )GetValue( RightScrollBarAreaWidthProperty );
        // Only this setter turns negative values into 0; values set through SetValue or a binding
        // bypass the clamp.
        set => SetValue( RightScrollBarAreaWidthProperty, Math.Max( 0,
                                                                    value ) );
    }
}
