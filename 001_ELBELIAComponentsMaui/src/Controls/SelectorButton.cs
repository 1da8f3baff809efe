/*
 * Draws a row of selectable items on a GraphicsView and animates the change when the selection
 * moves. Items come from ItemsSource as SelectorButtonModel objects. Each item gets an equal-width
 * cell with an icon and, optionally, a caption underneath, and the item whose Value equals
 * CurrentModel is highlighted. OnSizeChanged computes the resting cell size, and UpdateModelRects
 * writes each model's Rect from it; Draw uses those rects and OnTapped hit-tests against them. A
 * tap calls SelectModel, which records the previous selection, sets CurrentModel, raises
 * SelectionModelChanged, runs Command and starts an 800 ms animation that drives the private
 * colour, size and blur fields Draw reads. When ShowItemHoverBubble is on and an ancestor named
 * "AbsLayout" is found at load, a transparent hotspot view per item is placed over each cell in
 * that layout and moved whenever this control or any ancestor changes position or size.
 */
using ELBELIA.Components.Maui.Extensions;
using ELBELIA.Components.Maui.Interfaces;
using ELBELIA.Components.Maui.Models;

using ELBELIA.Debug;

using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Layouts;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;
using IImage = Microsoft.Maui.Graphics.IImage;

namespace ELBELIA.Components.Maui.Controls
  {
  /// <summary>
  /// The control is its own IDrawable, so GraphicsView calls Draw on this instance. All visible
  /// state is either a bindable property or one of the private animation fields that SelectModel
  /// interpolates.
  /// </summary>
  public class SelectorButton : GraphicsView, //
                                IDrawable,
                                ISelectorButton,
                                IElement,
                                IBackElement,
                                IFontElement,
                                IShadowElement
    {
    #region ISelectorButton 接口
    /// <summary>
    /// Raised from SelectModel with the new CurrentModel value, after the selection fields are
    /// updated and before the animation starts.
    /// </summary>
    public event EventHandler<String> SelectionModelChanged;
    /// <summary>
    /// Raised with the Value of a disabled item that was tapped, either on the canvas or on its
    /// hotspot; the selection and CurrentModel stay unchanged.
    /// </summary>
    public event EventHandler<String> DisabledModelTapped;

    /// <summary>
    /// 选择框被禁用模型的透明度。
    /// </summary>
    public float DisabledItemOpacity
      {
      get
        {
        // The Verify call states the expected stored type before the unchecked cast; the same
        // pattern repeats in the getters below.
        HMDebug.Verify( GetValue( DisabledItemOpacityProperty ) is float );
        float fResult = (float)GetValue( DisabledItemOpacityProperty );
        return fResult;
        }
      set
        {
        SetValue( DisabledItemOpacityProperty , value );
        }
      }
    /// <summary>
    /// 可切换选择项列表
    /// </summary>
    public System.Collections.IEnumerable ItemsSource
      {
      get
        {
        // Null is accepted here, and LoadResources treats a null source by clearing hotspots only.
        HMDebug.Verify( GetValue( ItemsSourceProperty ) is System.Collections.IEnumerable || GetValue( ItemsSourceProperty ) is null );
        System.Collections.IEnumerable iresult = (System.Collections.IEnumerable)GetValue( ItemsSourceProperty );
        return iresult;
        }
      set
        {
        // Assigning a new source runs OnItemsSourceChanged, which moves PropertyChanged
        // subscriptions from the old items to the new ones and reloads models and icons.
        SetValue( ItemsSourceProperty , value );
        }
      }
    /// <summary>
    /// 字体名称
    /// </summary>
    public String FontFamily
      {
      get
        {
        HMDebug.Verify( GetValue( FontFamilyProperty ) is String );
        String strResult = (String)GetValue( FontFamilyProperty );
        return strResult;
        }
      set
        {
        // The propertyChanging callback on FontFamilyProperty rebuilds m_Font from the incoming
        // value before it is stored, so captions pick up the new family on the next draw.
        SetValue( FontFamilyProperty , value );
        }
      }
    /// <summary>
    /// 选择器各个选项之间间距（水平）
    /// </summary>
    public float Gap
      {
      // Gap is only used when DisplayText is true. OnSizeChanged, DrawBackGround and DrawText
      // subtract it from the height, so it is vertical space between the item strip and the
      // caption band.
      get
        {
        HMDebug.Verify( GetValue( GapProperty ) is float );
        float value = (float)GetValue( GapProperty );
        return value;
        }
      set
        {
        SetValue( GapProperty , value );
        }
      }
    /// <summary>
    /// 背景颜色
    /// </summary>
    public Color BackColor
      {
      get
        {
        HMDebug.Verify( GetValue( BackColorProperty ) is Color );
        Color result = (Color)GetValue( BackColorProperty );
        return result;
        }
      set
        {
        SetValue( BackColorProperty , value );
        }
      }
    /// <summary>
    /// 边框颜色
    /// </summary>
    public Color BorderColor
      {
      get
        {
        HMDebug.Verify( GetValue( BorderColorProperty ) is Color );
        Color pResult = (Color)GetValue( BorderColorProperty );
        return pResult;
        }
      set
        {
        SetValue( BorderColorProperty , value );
        }
      }
    /// <summary>
    /// 边框宽度
    /// </summary>
    public float BorderWidth
      {
      get
        {
        HMDebug.Verify( GetValue( BorderWidthProperty ) is float );
        float fResult = (float)GetValue( BorderWidthProperty );
        return fResult;
        }
      set
        {
        SetValue( BorderWidthProperty , value );
        }
      }
    /// <summary>
    /// 基础圆角半径
    /// </summary>
    public float CornerRadius
      {
      get
        {
        HMDebug.Verify( GetValue( CornerRadiusProperty ) is float );
        float value = (float)GetValue( CornerRadiusProperty );
        return value;
        }
      set
        {
        SetValue( CornerRadiusProperty , value );
        }
      }
    /// <summary>
    /// 内部边距
    /// </summary>
    public float InternalPadding
      {
      get
        {
        HMDebug.Verify( GetValue( InternalPaddingProperty ) is float );
        float value = (float)GetValue( InternalPaddingProperty );
        return value;
        }
      set
        {
        SetValue( InternalPaddingProperty , value );
        }
      }
    /// <summary>
    /// Resting fill of the selected cell. OnPropertyChanged copies it into m_SelectedBackColor, and
    /// SelectModel animates from a transparent copy of it back to full strength.
    /// </summary>
    public Microsoft.Maui.Graphics.Color SelectedItemBackColor
      {
      get
        {
        HMDebug.Verify( GetValue( SelectedItemBackColorProperty ) is Color );
        Color result = (Color)GetValue( SelectedItemBackColorProperty );
        return result;
        }
      set
        {
        SetValue( SelectedItemBackColorProperty , value );
        }
      }
    /// <summary>
    /// OnPropertyChanged copies this into m_SelectedBorderColor. During a selection the previous
    /// cell's border fades from this colour to transparent.
    /// </summary>
    public Microsoft.Maui.Graphics.Color SelectedItemBorderColor
      {
      get
        {
        HMDebug.Verify( GetValue( SelectedItemBorderColorProperty ) is Color );
        Color pResult = (Color)GetValue( SelectedItemBorderColorProperty );
        return pResult;
        }
      set
        {
        SetValue( SelectedItemBorderColorProperty , value );
        }
      }
    /// <summary>
    /// Used as the stroke width for both the selected cell and the fading previously selected cell.
    /// </summary>
    public float SelectedItemBorderWidth
      {
      get
        {
        HMDebug.Verify( GetValue( SelectedItemBorderWidthProperty ) is float );
        float fResult = (float)GetValue( SelectedItemBorderWidthProperty );
        return fResult;
        }
      set
        {
        SetValue( SelectedItemBorderWidthProperty , value );
        }
      }
    /// <summary>
    /// Corner radius for both the outline and the fill of the selected and previously selected
    /// cells.
    /// </summary>
    public float SelectedItemCornerRadius
      {
      get
        {
        HMDebug.Verify( GetValue( SelectedItemCornerRadiusProperty ) is float );
        float fResult = (float)GetValue( SelectedItemCornerRadiusProperty );
        return fResult;
        }
      set
        {
        SetValue( SelectedItemCornerRadiusProperty , value );
        }
      }
    /// <summary>
    /// Caption colour the newly selected item animates toward between 200 and 400 ms, and the
    /// colour the previous item's caption starts from.
    /// </summary>
    public Microsoft.Maui.Graphics.Color SelectedFontColor
      {
      get
        {
        HMDebug.Verify( GetValue( SelectedFontColorProperty ) is Color );
        Color pResult = (Color)GetValue( SelectedFontColorProperty );
        return pResult;
        }
      set
        {
        SetValue( SelectedFontColorProperty , value );
        }
      }
    /// <summary>
    /// 当前选中模型
    /// </summary>
    public String CurrentModel
      {
      // Compared to each model's Value with Object.Equals. An empty string means no selection, and
      // then DrawSelectedItem and DrawText return early, so no icons or captions are drawn at all.
      get
        {
        HMDebug.Verify( GetValue( CurrentModelProperty ) is String );
        String strResult = (String)GetValue( CurrentModelProperty );
        return strResult;
        }
      set
        {
        // A direct set changes the highlighted cell on the next draw without animation and without
        // updating m_PrevCurrentModel; only SelectModel does both.
        SetValue( CurrentModelProperty , value );
        }
      }
    #endregion
    #region IElement 接口

    /// <summary>
    /// Changing this runs UpdateHoverBubbleHotspots through the property callback, which creates
    /// the hotspot views or removes them.
    /// </summary>
    public bool ShowItemHoverBubble
      {
      get
        {
        HMDebug.Verify( GetValue( ShowItemHoverBubbleProperty ) is bool );
        bool result = (bool)GetValue( ShowItemHoverBubbleProperty );
        return result;
        }
      set
        {
        SetValue( ShowItemHoverBubbleProperty , value );
        }
      }
    /// <summary>
    /// On change the callback copies this value to the behavior of every existing hotspot.
    /// </summary>
    public HoverBubbleBehavior.TIP_POSITION HoverBubbleTipPosition
      {
      get
        {
        HMDebug.Verify( GetValue( HoverBubbleTipPositionProperty ) is HoverBubbleBehavior.TIP_POSITION );
        HoverBubbleBehavior.TIP_POSITION result = (HoverBubbleBehavior.TIP_POSITION)GetValue( HoverBubbleTipPositionProperty );
        return result;
        }
      set
        {
        SetValue( HoverBubbleTipPositionProperty , value );
        }
      }
    /// <summary>
    /// 字重
    /// </summary>
    public int FontWeight
      {
      get
        {
        // The FontWeightProperty callback rebuilds m_Font with the current FontFamily and the new
        // weight, then redraws.
        HMDebug.Verify( GetValue( FontWeightProperty ) is int );
        int value = (int)GetValue( FontWeightProperty );
        return value;
        }
      set
        {
        SetValue( FontWeightProperty , value );
        }
      }
    /// <summary>
    /// 字体颜色
    /// </summary>
    public Microsoft.Maui.Graphics.Color FontColor
      {
      // Caption colour of unselected items. It is also the start colour of the newly selected
      // caption and the end colour of the previous one during a selection.
      get
        {
        HMDebug.Verify( GetValue( FontColorProperty ) is Color );
        Color value = (Color)GetValue( FontColorProperty );
        return value;
        }
      set
        {
        SetValue( FontColorProperty , value );
        }
      }
    /// <summary>
    /// 字体类型
    /// </summary>
    public FontAttributes FontAttribute
      {
      get
        {
        HMDebug.Verify( GetValue( FontAttributesProperty ) is FontAttributes );
        FontAttributes result = (FontAttributes)GetValue( FontAttributesProperty );
        return result;
        }
      set
        {
        SetValue( FontAttributesProperty , value );
        }
      }
    /// <summary>
    /// 字符大小
    /// </summary>
    public float FontSize
      {
      // Applied to the canvas and passed to DrawText for every caption, regardless of its state.
      get
        {
        HMDebug.Verify( GetValue( FontSizeProperty ) is float );
        float value = (float)GetValue( FontSizeProperty );
        return value;
        }
      set
        {
        SetValue( FontSizeProperty , value );
        }
      }
    /// <summary>
    /// OnPropertyChanged copies this into m_SelectedShadowColor. SelectModel animates the selected
    /// shadow toward 70% alpha of it and the previous one toward 0%.
    /// </summary>
    public Microsoft.Maui.Graphics.Color ShadowColor
      {
      get
        {
        HMDebug.Verify( GetValue( ShadowColorProperty ) is Color );
        Color result = (Color)GetValue( ShadowColorProperty );
        return result;
        }
      set
        {
        SetValue( ShadowColorProperty , value );
        }
      }
    public float ShadowBlur
      {
      get
        {
        HMDebug.Verify( GetValue( ShadowBlurProperty ) is float );
        float result = (float)GetValue( ShadowBlurProperty );
        return result;
        }
      set
        {
        SetValue( ShadowBlurProperty , value );
        }
      }
    /// <summary>
    /// Offset for the shadow under the outline of the selected and previously selected cells.
    /// </summary>
    public Microsoft.Maui.Graphics.SizeF ShadowOffset
      {
      get
        {
        HMDebug.Verify( GetValue( ShadowOffsetProperty ) is Microsoft.Maui.Graphics.SizeF );
        Microsoft.Maui.Graphics.SizeF result = (Microsoft.Maui.Graphics.SizeF)GetValue( ShadowOffsetProperty );
        return result;
        }
      set
        {
        SetValue( ShadowOffsetProperty , value );
        }
      }
    /// <summary>
    /// Executed with CommandParameter on every SelectModel call, including a tap on the already
    /// selected item.
    /// </summary>
    public System.Windows.Input.ICommand Command
      {
      get
        {
        HMDebug.Verify( GetValue( CommandProperty ) is System.Windows.Input.ICommand || GetValue( CommandProperty ) is null );
        System.Windows.Input.ICommand result = (System.Windows.Input.ICommand)GetValue( CommandProperty );
        return result;
        }
      set
        {
        SetValue( CommandProperty , value );
        }
      }
    public object CommandParameter
      {
      get
        {
        // Passed to Command.Execute unchanged, without any type check.
        return GetValue( CommandParameterProperty );
        }
      set
        {
        SetValue( CommandParameterProperty , value );
        }
      }
    /// <summary>
    /// 是否自动换行
    /// </summary>
    public bool AutoWordWrap
      {
      // Forwarded as the last argument of the canvas DrawText call for each caption.
      get
        {
        HMDebug.Verify( GetValue( AutoWordWrapProperty ) is bool );
        bool value = (bool)GetValue( AutoWordWrapProperty );
        return value;
        }
      set
        {
        SetValue( AutoWordWrapProperty , value );
        }
      }
    /// <summary>
    /// 是否显示文字
    /// </summary>
    public bool DisplayText
      {
      get
        {
        // When false, the item strip takes the full height, Gap and the 32-unit caption band are
        // not subtracted, and Draw skips DrawText.
        bool value = (bool)GetValue( DisplayTextProperty );
        return value;
        }
      set
        {
        SetValue( DisplayTextProperty , value );
        }
      }
    /// <summary>
    /// 图标尺寸
    /// </summary>
    public SizeF IconSize
      {
      get
        {
        // Resting icon size for every cell. The selected icon pulses from it to 1.3 times, then
        // 0.7 times, and back during the selection animation.
        SizeF result = (SizeF)GetValue( IconSizeProperty );
        return result;
        }
      set
        {
        SetValue( IconSizeProperty , value );
        }
      }
    #endregion
    #region 成员

    /// <summary>
    /// Items copied from ItemsSource by LoadResources; list order decides cell order from left to
    /// right. Each model's Rect is rewritten by UpdateModelRects.
    /// </summary>
    private readonly List<SelectorButtonModel> m_Models = new List<SelectorButtonModel>();
    /// <summary>
    /// One decoded icon per model Value. Dictionary.Add throws on a duplicate Value, so Values in
    /// ItemsSource must be distinct. Old images are disposed on every reload.
    /// </summary>
    private readonly Dictionary<String , IImage> m_Resources = new Dictionary<String , IImage>();
    /// <summary>
    /// One hotspot per model in the same order, but only while hover bubbles are enabled and a host
    /// layout was found.
    /// </summary>
    private readonly List<HoverBubbleHotspot> m_HoverBubbleHotspots = new List<HoverBubbleHotspot>();
    /// <summary>
    /// Ancestors whose SizeChanged and PropertyChanged are subscribed, kept so every handler can be
    /// removed on unload or re-registration.
    /// </summary>
    private readonly List<VisualElement> m_ObservedAncestors = new List<VisualElement>();
    /// <summary>
    /// Layout that hosts the hotspot views. It is null before load, after unload, or when no
    /// ancestor named "AbsLayout" that is an AbsoluteLayout exists.
    /// </summary>
    private Microsoft.Maui.Controls.AbsoluteLayout? m_pHoverBubbleRoot = null;

    #region 动画

    /// <summary>
    /// Value of the item that was selected before the last SelectModel call; that cell is drawn
    /// with the fading m_PrevSelected* values.
    /// </summary>
    private String m_PrevCurrentModel;
    /// <summary>
    /// Resting cell size from OnSizeChanged. It is both the scale-down target of the selection
    /// animation and the base for every Rect.
    /// </summary>
    private SizeF m_ItemBackSize;

    /// <summary>
    /// Height reserved below the item strip for the captions when DisplayText is true.
    /// </summary>
    private const float TEXT_FIXED_HEIGHT = 32;
    /// <summary>
    /// Total selection animation length in milliseconds. The fractional segment bounds in
    /// SelectModel are fractions of it, so 0.125 is 100 ms.
    /// </summary>
    private const int SELECTD_ANIMATION_DURATION = 800;
    private const double SELECTD_SCALE_FACTOR = 1.25;
    /// <summary>
    /// Animation targets: the previous cell's fill fades to a transparent copy of this colour, and
    /// the selected border passes through copies of the border colour.
    /// </summary>
    private Color m_ExcessiveBackColor;
    private Color m_ExcessiveBorderColor;

    /// <summary>
    /// Current animated values for the selected cell, written by the animation callbacks and read
    /// by DrawSelectedItem and DrawText.
    /// </summary>
    private Color m_SelectedBackColor;
    private Color m_SelectedBorderColor;
    private Color m_SelectedShadowColor;
    private float m_SelectedShadowBlur;
    private Color m_SelectedFontColor;
    private SizeF m_SelectedBackSize;
    private SizeF m_SelectedIconSize;

    /// <summary>
    /// Current animated values for the previously selected cell. The animation fades them out so
    /// that cell returns to the plain style.
    /// </summary>
    private Color m_PrevSelectedBackColor;
    private Color m_PrevSelectedBorderColor;
    private Color m_PrevSelectedShadowColor;
    private float m_PrevSelectedShadowBlur;
    private Color m_PrevSelectedFontColor;

    /// <summary>
    /// Cached font for captions, rebuilt whenever FontFamily or FontWeight changes.
    /// </summary>
    private Microsoft.Maui.Graphics.Font m_Font;

    #endregion

    #endregion
    #region 构造

    /// <summary>
    /// Registers the tap recogniser, sets default colours, and seeds the animation fields from the
    /// property defaults before subscribing to the size and load events.
    /// </summary>
    public SelectorButton()
      {
      Drawable = this;
      TapGestureRecognizer tap = new TapGestureRecognizer();
      tap.Tapped += OnTapped;
      GestureRecognizers.Add( tap );

      // 默认值
      FontColor = Microsoft.Maui.Graphics.Color.FromRgba( "#67658C" );
      BackColor = Microsoft.Maui.Graphics.Color.FromRgba( "#262533" );
      ShadowColor = Microsoft.Maui.Graphics.Color.FromRgba( "#6100FF" );

      // Fixed colours used only as animation start and end points in SelectModel.
      m_ExcessiveBackColor = Microsoft.Maui.Graphics.Color.FromRgba( "#6100FF" );
      m_ExcessiveBorderColor = Microsoft.Maui.Graphics.Color.FromRgba( "#6100FF" );
      // Built from the default property values; the FontFamily and FontWeight callbacks replace it
      // later.
      m_Font = new Microsoft.Maui.Graphics.Font( FontFamily , FontWeight , Microsoft.Maui.Graphics.FontStyleType.Normal );
      // Starting equal to CurrentModel means no cell is drawn in the previous style before the
      // first selection, because the selected branch is checked first.
      m_PrevCurrentModel = CurrentModel;

      // Seeds the selected-cell fields from the bindable defaults so the first draw, before any
      // animation, uses the resting selected style.
      m_SelectedBackColor = SelectedItemBackColor;
      m_SelectedBorderColor = SelectedItemBorderColor;
      m_SelectedShadowColor = ShadowColor;
      m_SelectedShadowBlur = 10;
      m_SelectedFontColor = SelectedFontColor;

      // The previous-cell colours start with alpha multiplied by 0, so they stay invisible until
      // SelectModel assigns real colours.
      m_PrevSelectedBackColor = Microsoft.Maui.Graphics.Color.FromRgba( "#6100FF" ).MultiplyAlpha( 0 );
      m_PrevSelectedBorderColor = Microsoft.Maui.Graphics.Color.FromRgba( "#FFFFFF" ).MultiplyAlpha( 0 );
      m_PrevSelectedShadowColor = Microsoft.Maui.Graphics.Color.FromRgba( "#6100FF" ).MultiplyAlpha( 0 );
      m_PrevSelectedShadowBlur = 0;
      m_PrevSelectedFontColor = Microsoft.Maui.Graphics.Color.FromRgba( "#67658C" );

      // Overrides the shared padding default for this control. It sets the gaps between cells and
      // between the cells and the edges.
      InternalPadding = 4;
      ShadowBlur = 10 ;
      // Size and load events are hooked last, after all fields that OnSizeChanged and OnLoaded
      // read have values.
      SizeChanged += OnSizeChanged;
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
      }

    /// <summary>
    /// Recomputes the resting cell size from the control size. Example: Width 300, 3 items, padding
    /// 4 gives (300 − 4·4)/3 ≈ 94.67. Height 100 with DisplayText and Gap 4 gives 100 − 32 − 8 − 4
    /// = 56, or 92 without text. Both the resting and the selected size are reset, which cancels
    /// any scale still in progress.
    /// </summary>
    private void OnSizeChanged( object? sender , EventArgs e )
      {
      int iCount = m_Models.Count();
      // Returns before any work when the control has no size or no items, which also avoids
      // dividing by a zero item count.
      if ( Width == 0 || Height == 0 || iCount == 0 )
        {
        return;
        }
      // Resets the selected icon to the resting size, since a resize may land in the middle of an
      // animation.
      m_SelectedIconSize = IconSize;

      float width = (float)( ( Width - InternalPadding * ( iCount + 1 ) ) / iCount );
      float height = DisplayText
        ? (float)( Height - TEXT_FIXED_HEIGHT - InternalPadding * 2 - Gap ) //
        : (float)( Height - InternalPadding * 2 );
      m_ItemBackSize = new Microsoft.Maui.Graphics.Size( width , height );
      m_SelectedBackSize = new Microsoft.Maui.Graphics.Size( width , height );
      // The rects must be rebuilt first, because the hotspot layout copies them.
      UpdateModelRects();
      UpdateHoverBubbleHotspotsLayout();
      Invalidate();
      }
    private void OnLoaded( Object? pSender , EventArgs e )
      {
      // Looks for an ancestor by the name "AbsLayout" through an extension method. Any result that
      // is not an AbsoluteLayout becomes null, and then hotspots stay cleared.
      m_pHoverBubbleRoot = this.GetParentVisualElementByName( "AbsLayout" ) as Microsoft.Maui.Controls.AbsoluteLayout;
      // Ancestors are watched so that hotspots follow moves or resizes of any container above this
      // control, including scrolling.
      RegisterAncestorEvents();
      UpdateHoverBubbleHotspots();
      }
    private void OnUnloaded( Object? pSender , EventArgs e )
      {
      // Hotspots are cleared before the root is nulled, because ClearHoverBubbleHotspots needs the
      // root to remove the views from it.
      UnregisterAncestorEvents();
      ClearHoverBubbleHotspots();
      m_pHoverBubbleRoot = null;
      }
      /// <summary>
      /// 监听按钮单击事件。
      /// </summary>
      /// <remarks>
      /// 命中时只需要判断单击的区域，根据模型位置去切换就能够还原好动效。
      /// </remarks>
      /// <param name="sender">控件的实例对象</param>
      /// <param name="e">事件参数对象</param>
    private void OnTapped( object? sender , TappedEventArgs e )
      {
      // Taps on a disabled control do nothing, matching the reduced Opacity set in
      // OnPropertyChanged.
      if ( IsEnabled == false )
        {
        return;
        }
      // The position is relative to this control, the same coordinate space as the model Rects.
      Microsoft.Maui.Graphics.Point? pPoint = e.GetPosition( this );
      HMDebug.Verify( pPoint != null );
      // The first model whose Rect contains the point wins. While the selected cell is enlarged it
      // can overlap a neighbour, and the earlier model in the list then takes the tap. Taps in the
      // padding between cells match nothing.
      foreach ( SelectorButtonModel pModel in m_Models )
        {
        if ( pModel.Rect.Contains( pPoint.Value ) == false )
          {
          continue;
          }

        if ( pModel.IsEnabled == false )
          {
          DisabledModelTapped?.Invoke( this , pModel.Value );
          return;
          }
        else
          {
          SelectModel( pModel );
          return;
          }
        }
      }
    #endregion

    #region IDrawable 接口

    /// <summary>
    /// Drawing order is background, then cells and icons, then captions, so captions are painted on
    /// top.
    /// </summary>
    public void Draw( ICanvas canvas , RectF dirtyRect )
      {
      // A zero-sized dirty rect happens before the first layout; drawing is skipped then.
      if ( dirtyRect.Width == 0 || dirtyRect.Height == 0 )
        {
        return;// 还未正常进行初始化则不进行绘制
        }
      RefreshStateValue( canvas );

      DrawBackGround( canvas , ref dirtyRect );
      DrawSelectedItem( canvas , ref dirtyRect );
      if ( DisplayText )
        {
        DrawText( canvas , ref dirtyRect );
        }
      }
    private void RefreshStateValue( ICanvas canvas )
      {
      if ( m_Models.Count <= 0 )
        {
        return;
        }
      List<String> pList = new List<string>();
      foreach ( SelectorButtonModel pModel in m_Models )
        {
        pList.Add( pModel.Name );
        }
      }
    /// <summary>
    /// Fills the area above the caption band. Example: height 100 with DisplayText and Gap 4 gives
    /// a background 64 high; the band below is left unpainted.
    /// </summary>
    private void DrawBackGround( ICanvas canvas , ref RectF dirtyRect )
      {
      float width = dirtyRect.Width;
      float height = DisplayText
        ? dirtyRect.Height - TEXT_FIXED_HEIGHT - Gap //
        : dirtyRect.Height;
      canvas.DrawBackground( this , new RectF( 0 , 0 , width , height ) );
      }
    /// <summary>
    /// Draws every cell's icon and the two highlighted cells. Rects are recomputed on every frame
    /// so the animated m_SelectedBackSize takes effect. Each model gets one of three styles:
    /// selected, previously selected, or plain icon only.
    /// </summary>
    private void DrawSelectedItem( ICanvas canvas , ref RectF dirtyRect )
      {
      // With no selection the method returns before drawing anything, icons included.
      if ( Object.Equals( CurrentModel , String.Empty ) )
        {
        return;
        }
      HMDebug.Verify( m_Resources.ContainsKey( CurrentModel ) );
      UpdateModelRects();
      float fXPadding;
      float fYPadding;
      Int32 index = 0;
      foreach ( SelectorButtonModel pModel in m_Models )
        {
        Boolean bDisabled = pModel.IsEnabled == false;
        if ( bDisabled )
          {
          // SaveState and RestoreState wrap the whole iteration, so the reduced alpha for a
          // disabled item does not affect the following items.
          canvas.SaveState();
          canvas.Alpha = DisabledItemOpacity;
          }
        // 当前选中
        if ( Object.Equals( pModel.Value , CurrentModel ) )
          {
          canvas.StrokeSize = SelectedItemBorderWidth;
          canvas.StrokeColor = m_SelectedBorderColor;
          canvas.FillColor = m_SelectedBackColor;
          // The shadow is set only for the outline pass and reset to zero before the fill, so the
          // fill is painted over the outline without a second shadow.
          canvas.SetShadow( ShadowOffset , m_SelectedShadowBlur , m_SelectedShadowColor );
          canvas.DrawRoundedRectangle( pModel.Rect , SelectedItemCornerRadius );
          canvas.SetShadow( new Microsoft.Maui.Graphics.Size( 0 , 0 ) , 0 , new Microsoft.Maui.Graphics.Color( 0 , 0 , 0 , 0 ) );
          canvas.FillRoundedRectangle( pModel.Rect , SelectedItemCornerRadius );
          KeyValuePair<String , IImage>[] pResources = m_Resources.ToArray();

          // 中间显示Icon
          if ( pResources[ index ].Value != null )
            {
            // Centres the animated icon size on the cell. Example: cell centre X 150 with icon
            // width 31.2 gives X = 150 − 15.6 = 134.4.
            fXPadding = pModel.Rect.Center.X - m_SelectedIconSize.Width / 2;
            fYPadding = pModel.Rect.Center.Y - m_SelectedIconSize.Height / 2;
            canvas.DrawImage( pResources[ index ].Value , fXPadding , fYPadding , m_SelectedIconSize.Width , m_SelectedIconSize.Height );
            }
          }
        else if ( Object.Equals( pModel.Value , m_PrevCurrentModel ) )
          {
          // Same drawing steps as the selected branch, but with the fading m_PrevSelected* values,
          // so the old highlight dissolves while the new one appears.
          canvas.StrokeSize = SelectedItemBorderWidth;
          canvas.StrokeColor = m_PrevSelectedBorderColor;
          canvas.FillColor = m_PrevSelectedBackColor;
          canvas.SetShadow( ShadowOffset , m_PrevSelectedShadowBlur , m_PrevSelectedShadowColor );
          canvas.DrawRoundedRectangle( pModel.Rect , SelectedItemCornerRadius );
          canvas.SetShadow( new Microsoft.Maui.Graphics.Size( 0 , 0 ) , 0 , new Microsoft.Maui.Graphics.Color( 0 , 0 , 0 , 0 ) );
          canvas.FillRoundedRectangle( pModel.Rect , SelectedItemCornerRadius );
          KeyValuePair<String , IImage>[] pResources = m_Resources.ToArray();

          // 中间显示Icon
          if ( pResources[ index ].Value != null )
            {
            // The previous cell's icon uses the resting IconSize; only the selected icon pulses.
            fXPadding = pModel.Rect.Center.X - IconSize.Width / 2;
            fYPadding = pModel.Rect.Center.Y - IconSize.Height / 2;
            canvas.DrawImage( pResources[ index ].Value , fXPadding , fYPadding , IconSize.Width , IconSize.Height );
            }
          }
        else
          {
          // Plain cells get only their icon; no outline or fill is drawn.
          KeyValuePair<String , IImage>[] pResources = m_Resources.ToArray();
          // 中间显示Icon
          if ( pResources[ index ].Value != null )
            {
            fXPadding = pModel.Rect.Center.X - IconSize.Width / 2;
            fYPadding = pModel.Rect.Center.Y - IconSize.Height / 2;
            canvas.DrawImage( pResources[ index ].Value , fXPadding , fYPadding , IconSize.Width , IconSize.Height );
            }
          }
        if ( bDisabled )
          {
          canvas.RestoreState();
          }
        ++index;
        }
      // Hotspots are moved after every frame so they follow the animated rects.
      UpdateHoverBubbleHotspotsLayout();
      }
    /// <summary>
    /// Draws the caption of each item in the band below the strip. The cell width is recomputed
    /// from dirtyRect with the same formula as OnSizeChanged, and the selection state only picks
    /// the colour.
    /// </summary>
    private void DrawText( ICanvas canvas , ref RectF dirtyRect )
      {
      if ( Object.Equals( CurrentModel , String.Empty ) )
        {
        return;
        }
      float fElementX;
      float fElementY;
      float fElementWidth;
      Int32 iCount = m_Models.Count;
      fElementWidth = ( dirtyRect.Width - InternalPadding * ( iCount + 1 ) ) / iCount;
      for ( int index = 0 ; index < iCount ; ++index )
        {
        Boolean bDisabled = m_Models[ index ].IsEnabled == false;
        if ( bDisabled )
          {
          canvas.SaveState();
          canvas.Alpha = DisabledItemOpacity;
          }
        // Same x formula as UpdateModelRects, but without the shift for the enlarged selected
        // cell, so captions stay still while the selected cell scales. Example: index 1, width
        // 94.67, padding 4 gives 102.67.
        fElementX = index * fElementWidth + ( index + 1 ) * InternalPadding;
        // The top of the caption band. Example: height 100 and Gap 4 give y = 64.
        fElementY = DisplayText
          ? dirtyRect.Height - TEXT_FIXED_HEIGHT - Gap //
          : dirtyRect.Height;
        if ( Object.Equals( m_Models[ index ].Value , CurrentModel ) )
          {
          // 选中状态
          canvas.FontSize = FontSize;
          canvas.FontColor = m_SelectedFontColor;
          canvas.Font = m_Font;
          }
        else if ( Object.Equals( m_Models[ index ].Value , m_PrevCurrentModel ) )
          {
          // 过渡状态
          canvas.FontSize = FontSize;
          canvas.FontColor = m_PrevSelectedFontColor;
          canvas.Font = m_Font;
          }
        else
          {
          // 正常状态
          canvas.FontSize = FontSize;
          canvas.FontColor = FontColor;
          canvas.Font = m_Font;
          }

        // Centred horizontally in the cell and top-aligned at fElementY, clipped to bounds with
        // "..." as the overflow marker, and AutoWordWrap passed last.
        canvas.DrawText( m_Models[ index ].Name , fElementX , fElementY , fElementWidth , 2 , m_Font , FontSize , Microsoft.Maui.Graphics.HorizontalAlignment.Center , Microsoft.Maui.Graphics.VerticalAlignment.Top , Microsoft.Maui.Graphics.TextFlow.ClipBounds , 0 , 2 , "..." , AutoWordWrap );
        if ( bDisabled )
          {
          canvas.RestoreState();
          }
        }
      }
    #endregion
    #region BindableProperty 绑定器回调函数

    /// <summary>
    /// Copies public colours into the animation fields so a later change shows without a new
    /// selection. If an animation is running, its next tick overwrites the copied value.
    /// </summary>
    protected override void OnPropertyChanged( string? propertyName = null )
      {
      base.OnPropertyChanged( propertyName );
      if ( Object.Equals( propertyName , nameof( IsEnabled ) ) )
        {
        // A disabled control is drawn at half opacity, and its hotspots are made input-transparent
        // in the same step.
        Opacity = IsEnabled ? 1 : 0.5;
        UpdateHoverBubbleInteractionState();
        }

      if ( propertyName == nameof( SelectedItemBorderColor ) )
        {
        m_SelectedBorderColor = SelectedItemBorderColor;
        }
      if ( propertyName == nameof( SelectedItemBackColor ) )
        {
        m_SelectedBackColor = SelectedItemBackColor;
        }
      if ( propertyName == nameof( SelectedFontColor ) )
        {
        m_SelectedFontColor = SelectedFontColor;
        }
      if ( propertyName == nameof( ShadowColor ) )
        {
        m_SelectedShadowColor = ShadowColor;
        }
      }

    /// <summary>
    /// Public parameterless overload that only requests a redraw; ItemModelPropertyChanged uses it
    /// after an item changes.
    /// </summary>
    public void OnPropertyChanged()
      {
      Invalidate();
      }
    /// <summary>
    /// Refreshes hover texts and redraws when any subscribed item raises PropertyChanged. The model
    /// list, icons and rects are not rebuilt here.
    /// </summary>
    void ItemModelPropertyChanged( Object? pSender , EventArgs eventArgs )
      {
      UpdateHoverBubbleHotspotsText();
      OnPropertyChanged();
      }
    /// <summary>
    /// Rebuilds m_Models and m_Resources from ItemsSource, recomputes the layout and rebuilds the
    /// hotspots. A null source only clears hotspots and returns, so the existing models and icons
    /// stay in place.
    /// </summary>
    void LoadResources()
      {
      if ( ItemsSource == null )
        {
        ClearHoverBubbleHotspots();
        return;
        }
      m_Models.Clear();
      // Old images are disposed before the dictionary is cleared, because the references are lost
      // afterwards.
      foreach ( IImage pImage in m_Resources.Values )
        {
        pImage?.Dispose();
        }
      m_Resources.Clear();
      // The foreach casts each element to SelectorButtonModel, so any other element type throws
      // InvalidCastException.
      foreach ( SelectorButtonModel item in ItemsSource )
        {
        m_Models.Add( item );
        // The icon for item.Icon is loaded through the MainAssembly stream and image helpers, and
        // is keyed by item.Value for use in DrawSelectedItem.
        m_Resources.Add( item.Value , MainAssembly.GetImage( MainAssembly.GetResourceFileStream( item.Icon ) ) );
        }
      // The layout is recomputed at once, because the item count decides the cell width.
      OnSizeChanged( this , EventArgs.Empty );
      UpdateHoverBubbleHotspots();
      }
    /// <summary>
    /// Property callback for ItemsSource. It unsubscribes from the old items, subscribes to the new
    /// ones, then reloads. Only the items present at this moment are hooked; later additions to the
    /// same collection are not seen here.
    /// </summary>
    static void OnItemsSourceChanged( BindableObject bindable , Object oldValue , Object newValue )
      {
      HMDebug.Verify( bindable is IElement );
      HMDebug.Verify( bindable is SelectorButton );
      SelectorButton pThis = (SelectorButton)bindable;

      // 旧数据的回调
      {
      HMDebug.Verify( oldValue is System.Collections.IEnumerable || oldValue is null );
      // A null old or new value is replaced by an empty array, so the loop simply does nothing.
      foreach ( Object item in (System.Collections.IEnumerable?)oldValue ?? Array.Empty<Object>() )
        {
        ( (SelectorButtonModel)item ).PropertyChanged -= pThis.ItemModelPropertyChanged;
        }
      }

      // 新数据的回调
      {
      HMDebug.Verify( newValue is System.Collections.IEnumerable || newValue is null );
      foreach ( Object item in (System.Collections.IEnumerable?)newValue ?? Array.Empty<Object>() )
        {
        ( (SelectorButtonModel)item ).PropertyChanged += pThis.ItemModelPropertyChanged;
        }
      // Reloading follows the subscription so that model changes raised from now on reach an
      // already-loaded control.
      pThis.LoadResources();
      pThis.InvalidateMeasure();
      }
      }
    #endregion

    /// <summary>
    /// Starts the selection change. It sets the start values of both highlighted cells, stores the
    /// previous Value, updates CurrentModel, notifies listeners, then builds one 800 ms animation
    /// of many segments. The order matters: m_PrevCurrentModel must be captured before CurrentModel
    /// is overwritten.
    /// </summary>
    private void SelectModel( SelectorButtonModel model )
      {
      // The new cell starts transparent and is faded in by the segments below.
      m_SelectedBackColor = SelectedItemBackColor.MultiplyAlpha( 0 );
      m_SelectedBorderColor = m_ExcessiveBorderColor.MultiplyAlpha( 0 );

      // The old cell starts at the full selected style and fades to transparent in the first 200
      // ms.
      m_PrevSelectedBackColor = SelectedItemBackColor;
      m_PrevSelectedBorderColor = SelectedItemBorderColor;
      m_SelectedFontColor = FontColor;
      m_PrevSelectedFontColor = SelectedFontColor;
      // The new cell starts enlarged, 1.1 times as wide and 1.2 times as high. Example: 94.67×56
      // becomes 104.13×67.2 and shrinks back over the first 700 ms.
      m_SelectedBackSize = new Microsoft.Maui.Graphics.SizeF( 1.1f * m_ItemBackSize.Width , 1.2f * m_ItemBackSize.Height );
      m_PrevCurrentModel = CurrentModel;
      // Setting CurrentModel before the event means handlers and Command see the new value.
      CurrentModel = model.Value;

      SelectionModelChanged?.Invoke( this , CurrentModel );
      Command?.Execute( CommandParameter );

      // Stops a running selection so its callbacks no longer write the fields; the new segments
      // start from the values assigned above.
      this.AbortAnimation( "SelectedItemAnimation" );
      Animation pAnimation = new Microsoft.Maui.Controls.Animation();
      // 动态缩放背景和变色
      {
      pAnimation.Add( 0 ,
                     0.875 ,
                      AnimationExtension.AnimationSizeTo(
                        m_SelectedBackSize ,
                        m_ItemBackSize ,
                        Easing.CubicInOut ,
                        v => m_SelectedBackSize = v
                      )
                     );
      }
      // Icon的动态显示
      {
      // Icon grows to 1.3 times the resting width over 0–100 ms. The single-value Size gives a
      // square, so 24 becomes 31.2×31.2.
      pAnimation.Add( 0 ,
                       0.125 ,
                       AnimationExtension.AnimationSizeTo(
                          m_SelectedIconSize ,
                          new Microsoft.Maui.Graphics.Size( IconSize.Width * 1.3 ) ,
                          Easing.CubicInOut ,
                          v => m_SelectedIconSize = v
                       )
                     );
      }
      {
      // Selected fill goes to 60% alpha over 0–100 ms, then 10% over 100–200 ms, then full
      // SelectedItemBackColor over 200–400 ms.
      pAnimation.Add( 0 ,
                       0.125 ,
                       AnimationExtension.AnimationColorTo(
                         m_SelectedBackColor ,
                         SelectedItemBackColor.MultiplyAlpha( 0.6f ) ,
                         Easing.CubicInOut ,
                         v => m_SelectedBackColor = v
                       )
                     );
      }
      {
      pAnimation.Add( 0 ,
                       0.125 ,
                       AnimationExtension.AnimationColorTo(
                         m_SelectedBorderColor ,
                         m_ExcessiveBorderColor.MultiplyAlpha( 0.6f ) ,
                         Easing.CubicInOut ,
                         v => m_SelectedBorderColor = v
                       )
                     );
      }

      {
      // The previous cell's fill, border, shadow blur (10 to 0) and shadow colour all fade out
      // over 0–200 ms.
      pAnimation.Add( 0 ,
                       0.25 ,
                       AnimationExtension.AnimationColorTo(
                          m_PrevSelectedBackColor ,
                          m_ExcessiveBackColor.MultiplyAlpha( 0 ) ,
                          Easing.CubicInOut ,
                          v => m_PrevSelectedBackColor = v
                         )
                     );
      }
      {
      pAnimation.Add( 0 ,
                       0.25 ,
                       AnimationExtension.AnimationColorTo(
                         m_PrevSelectedBorderColor ,
                         SelectedItemBorderColor.MultiplyAlpha( 0 ) ,
                         Easing.CubicInOut ,
                         v => m_PrevSelectedBorderColor = v
                       )
                     );
      }
      {
      pAnimation.Add( 0 ,
                       0.25 ,
                        new Microsoft.Maui.Controls.Animation(
                          v => m_PrevSelectedShadowBlur = (float)v ,
                          10 ,
                          0 ,
                          Easing.CubicInOut
                        )
                      );
      }
      {
      pAnimation.Add( 0 ,
                      0.25 ,
                      AnimationExtension.AnimationColorTo(
                         m_PrevSelectedShadowColor ,
                         ShadowColor.MultiplyAlpha( 0 ) ,
                         Easing.CubicInOut ,
                         v => m_PrevSelectedShadowColor = v
                      )
                     );
      }
      {
      // The selected shadow blur rises from 0 to 10 over 0–200 ms, while its colour moves to 70%
      // alpha of ShadowColor over 0–400 ms.
      pAnimation.Add( 0 ,
                      0.25 ,
                       new Microsoft.Maui.Controls.Animation(
                        v => m_SelectedShadowBlur = (float)v ,
                        0 ,
                        10 ,
                        Easing.CubicInOut
                        )
                     );
      }
      {
      pAnimation.Add( 0 ,
                      0.5 ,
                     AnimationExtension.AnimationColorTo(
                         m_SelectedShadowColor ,
                         ShadowColor.MultiplyAlpha( 0.7f ) ,
                         Easing.CubicInOut ,
                         v => m_SelectedShadowColor = v
                       )
                     );
      }
      {
      // The previous caption returns from SelectedFontColor to FontColor over 0–200 ms.
      pAnimation.Add( 0 ,
                       0.25 ,
                       AnimationExtension.AnimationColorTo(
                         m_PrevSelectedFontColor ,
                         FontColor ,
                         Easing.CubicInOut ,
                         v => m_PrevSelectedFontColor = v
                       )
                     );
      }
      // Icon的动态显示
      {
      // The icon then shrinks to 0.7 times the resting width over 100–500 ms, so 24 becomes 16.8.
      pAnimation.Add( 0.125 ,
                       0.625 ,
                       AnimationExtension.AnimationSizeTo(
                          m_SelectedIconSize ,
                          new Microsoft.Maui.Graphics.Size( IconSize.Width * 0.7 ) ,
                          Easing.CubicInOut ,
                          v => m_SelectedIconSize = v
                       )
                     );
      }
      {
      // Second and third steps of the selected fill and border fade-in; they start where the 0–100
      // ms segments ended.
      pAnimation.Add( 0.125 ,
                       0.25 ,
                       AnimationExtension.AnimationColorTo(
                         m_SelectedBackColor ,
                         SelectedItemBackColor.MultiplyAlpha( 0.1f ) ,
                         Easing.CubicInOut ,
                         v => m_SelectedBackColor = v
                       )
                     );
      }
      {
      pAnimation.Add( 0.125 ,
                       0.25 ,
                       AnimationExtension.AnimationColorTo(
                         m_SelectedBorderColor ,
                         m_ExcessiveBorderColor.MultiplyAlpha( 0.1f ) ,
                         Easing.CubicInOut ,
                         v => m_SelectedBorderColor = v
                       )
                     );
      }
      {
      pAnimation.Add( 0.25 ,
                       0.5 ,
                       AnimationExtension.AnimationColorTo(
                         m_SelectedBackColor ,
                         SelectedItemBackColor ,
                         Easing.CubicInOut ,
                         v => m_SelectedBackColor = v
                       )
                     );
      }
      {
      pAnimation.Add( 0.25 ,
                       0.5 ,
                       AnimationExtension.AnimationColorTo(
                         m_SelectedBorderColor ,
                         m_ExcessiveBorderColor ,
                         Easing.CubicInOut ,
                         v => m_SelectedBorderColor = v
                       )
                     );
      }
      {
      pAnimation.Add( 0.25 ,
                       0.5 ,
                       AnimationExtension.AnimationColorTo(
                         m_SelectedBorderColor ,
                         SelectedItemBorderColor ,
                         Easing.CubicInOut ,
                          v => m_SelectedBorderColor = v
                       )
                     );
      }
      {
      // The new caption moves from FontColor to SelectedFontColor over 200–400 ms.
      pAnimation.Add( 0.25 ,
                       0.5 ,
                       AnimationExtension.AnimationColorTo(
                         m_SelectedFontColor ,
                         SelectedFontColor ,
                         Easing.CubicInOut ,
                         v => m_SelectedFontColor = v
                       )
                     );
      }
      // Icon的动态显示
      {
      // The icon returns to IconSize over 500–800 ms, ending the pulse at rest.
      pAnimation.Add( 0.625 ,
                       1 ,
                       AnimationExtension.AnimationSizeTo(
                          m_SelectedIconSize ,
                          IconSize ,
                          Easing.CubicInOut ,
                          v => m_SelectedIconSize = v
                       )
                     );
      }
      // 使用动画来以相同速率驱动控件重绘
      // 由于动效组件中不少组件的动效时间没有切割动画时间的整数倍，这样会导致重绘->动画->重绘的循环里，不是所有子动画都能进行驱动
      // 因此需要增加一条贯穿全程的动画用来持续驱动重绘
      {
      pAnimation.Add( 0 ,
                       1 ,
                       new Microsoft.Maui.Controls.Animation(
                         v => Invalidate() ,
                         0.0 ,
                         1 ,
                         Easing.CubicInOut
                       )
                     );
      }
      // Steps every 10 ms for 800 ms. The name must match the AbortAnimation call above so that a
      // new tap cancels this run.
      pAnimation.Commit(
        this , //
        "SelectedItemAnimation" , // handle
        10 ,
        SELECTD_ANIMATION_DURATION ,
        Easing.CubicInOut
      );
      }

    /// <summary>
    /// Places every cell in one row. The selected cell uses m_SelectedBackSize and is shifted so it
    /// stays centred on its resting position. Example: index 1, width 94.67, padding 4 gives x =
    /// 102.67, y = 4. Enlarged to 104.13×67.2, x becomes 97.93 and y becomes −1.6. It does nothing
    /// until OnSizeChanged has produced a positive size.
    /// </summary>
    private void UpdateModelRects()
      {
      if ( m_Models.Count == 0 || m_ItemBackSize.Width <= 0 || m_ItemBackSize.Height <= 0 )
        {
        return;
        }

      for ( int i = 0; i < m_Models.Count; i++ )
        {
        SelectorButtonModel model = m_Models[ i ];
        float width = m_ItemBackSize.Width;
        float height = m_ItemBackSize.Height;
        float x = i * m_ItemBackSize.Width + ( i + 1 ) * InternalPadding;
        float y = InternalPadding;

        if ( Object.Equals( model.Value , CurrentModel ) )
          {
          width = m_SelectedBackSize.Width;
          height = m_SelectedBackSize.Height;
          x -= ( m_SelectedBackSize.Width - m_ItemBackSize.Width ) / 2;
          y -= ( m_SelectedBackSize.Height - m_ItemBackSize.Height ) / 2;
          }

        model.Rect = new RectF( x , y , width , height );
        }
      }

    /// <summary>
    /// Makes one hotspot per model when hover bubbles are on and a root layout exists, and clears
    /// them otherwise. Views are rebuilt only when the count or the model sequence changed, under
    /// the default equality of SelectorButtonModel. Layout, tip position, text and enabled state
    /// are then refreshed in every case.
    /// </summary>
    private void UpdateHoverBubbleHotspots()
      {
      if ( ShowItemHoverBubble == false || m_pHoverBubbleRoot is null || m_Models.Count == 0 )
        {
        ClearHoverBubbleHotspots();
        return;
        }

      if ( m_HoverBubbleHotspots.Count != m_Models.Count || m_HoverBubbleHotspots.Select( h => h.Model ).SequenceEqual( m_Models ) == false )
        {
        ClearHoverBubbleHotspots();
        foreach ( SelectorButtonModel model in m_Models )
          {
          // A transparent host view sized to the cell, so the bubble behavior has a hover target
          // without covering the drawing.
          ContentView hostView = new ContentView
            {
            BackgroundColor = Colors.Transparent
            };

          HoverBubbleBehavior behavior = new HoverBubbleBehavior
            {
            TipPosition = HoverBubbleTipPosition,
            FontFamily = FontFamily
            };
          // The behavior's BindingContext is the model itself, so bindings inside the behavior
          // resolve against the item.
          behavior.BindingContext = model;
          behavior.Text = ResolveHoverBubbleText( model );
          hostView.Behaviors.Add( behavior );

          TapGestureRecognizer tapGesture = new TapGestureRecognizer();
          // The hotspot handles its own taps with the same rules as OnTapped, because a tap that
          // lands on it selects the item directly.
          tapGesture.Tapped += ( _ , _ ) =>
          {
          if ( IsEnabled == false )
            {
            return;
            }

          if ( model.IsEnabled )
            {
            SelectModel( model );
            return;
            }

          DisabledModelTapped?.Invoke( this , model.Value );
          };
          hostView.GestureRecognizers.Add( tapGesture );

          // No proportional flags, so the bounds set in UpdateHoverBubbleHotspotsLayout are
          // absolute units in the root.
          AbsoluteLayout.SetLayoutFlags( hostView , AbsoluteLayoutFlags.None );
          m_pHoverBubbleRoot.Children.Add( hostView );

          m_HoverBubbleHotspots.Add( new HoverBubbleHotspot
            {
            Model = model,
            HostView = hostView,
            Behavior = behavior
            }
          );
          }
        }

      UpdateHoverBubbleHotspotsLayout();
      UpdateHoverBubbleHotspotsTipPosition();
      UpdateHoverBubbleHotspotsText();
      UpdateHoverBubbleInteractionState();
      }

    private void UpdateHoverBubbleHotspotsTipPosition()
      {
      foreach ( HoverBubbleHotspot hotspot in m_HoverBubbleHotspots )
        {
        hotspot.Behavior.TipPosition = HoverBubbleTipPosition;
        }
      }

    /// <summary>
    /// Disabling the control disables the hotspots and makes them input-transparent, so taps pass
    /// through them.
    /// </summary>
    private void UpdateHoverBubbleInteractionState()
      {
      foreach ( HoverBubbleHotspot hotspot in m_HoverBubbleHotspots )
        {
        hotspot.HostView.IsEnabled = IsEnabled;
        hotspot.HostView.InputTransparent = !IsEnabled;
        }
      }

    /// <summary>
    /// Copies each model Rect into root-layout coordinates by adding this control's position
    /// relative to the root. Example: offset (20, 100) and rect (102.67, 4) give (122.67, 104).
    /// </summary>
    private void UpdateHoverBubbleHotspotsLayout()
      {
      if ( ShowItemHoverBubble == false || m_pHoverBubbleRoot is null || m_HoverBubbleHotspots.Count == 0 )
        {
        return;
        }

      Microsoft.Maui.Graphics.Point rootPoint = this.GetRelativeLocation( m_pHoverBubbleRoot );
      foreach ( HoverBubbleHotspot hotspot in m_HoverBubbleHotspots )
        {
        RectF bounds = hotspot.Model.Rect;
        AbsoluteLayout.SetLayoutBounds( hotspot.HostView , new Microsoft.Maui.Graphics.Rect( //
          rootPoint.X + bounds.X,
          rootPoint.Y + bounds.Y,
          bounds.Width,
          bounds.Height
        ) );
        }
      }

    /// <summary>
    /// Walks Parent upward and hooks every VisualElement until the first parent that is not one.
    /// Earlier hooks are removed first so a second load does not double-subscribe.
    /// </summary>
    private void RegisterAncestorEvents()
      {
      UnregisterAncestorEvents();
      Element? parent = Parent;
      while ( parent is VisualElement parentVisualElement )
        {
        parentVisualElement.SizeChanged += OnAncestorLayoutChanged;
        parentVisualElement.PropertyChanged += OnAncestorPropertyChanged;
        m_ObservedAncestors.Add( parentVisualElement );
        parent = parentVisualElement.Parent;
        }
      }

    /// <summary>
    /// Removes exactly the handlers added by RegisterAncestorEvents, then forgets the list.
    /// </summary>
    private void UnregisterAncestorEvents()
      {
      foreach ( VisualElement visualElement in m_ObservedAncestors )
        {
        visualElement.SizeChanged -= OnAncestorLayoutChanged;
        visualElement.PropertyChanged -= OnAncestorPropertyChanged;
        }
      m_ObservedAncestors.Clear();
      }

    private void OnAncestorLayoutChanged( Object? sender , EventArgs e )
      {
      UpdateHoverBubbleHotspotsLayout();
      }

    /// <summary>
    /// Repositions hotspots only for properties that move this control on screen, including the
    /// scroll offsets of a ScrollView ancestor.
    /// </summary>
    private void OnAncestorPropertyChanged( Object? sender , System.ComponentModel.PropertyChangedEventArgs e )
      {
      if ( Object.Equals( e.PropertyName , nameof( VisualElement.X ) )
        || Object.Equals( e.PropertyName , nameof( VisualElement.Y ) )
        || Object.Equals( e.PropertyName , nameof( VisualElement.Width ) )
        || Object.Equals( e.PropertyName , nameof( VisualElement.Height ) )
        || Object.Equals( e.PropertyName , nameof( VisualElement.TranslationX ) )
        || Object.Equals( e.PropertyName , nameof( VisualElement.TranslationY ) )
        || Object.Equals( e.PropertyName , nameof( ScrollView.ScrollX ) )
        || Object.Equals( e.PropertyName , nameof( ScrollView.ScrollY ) ) )
        {
        UpdateHoverBubbleHotspotsLayout();
        }
      }

    /// <summary>
    /// Without a root the views cannot be detached, but the list is still emptied so the next
    /// rebuild starts fresh.
    /// </summary>
    private void ClearHoverBubbleHotspots()
      {
      if ( m_pHoverBubbleRoot is not null )
        {
        foreach ( HoverBubbleHotspot hotspot in m_HoverBubbleHotspots )
          {
          m_pHoverBubbleRoot.Children.Remove( hotspot.HostView );
          }
        }
      m_HoverBubbleHotspots.Clear();
      }

    private void UpdateHoverBubbleHotspotsText()
      {
      foreach ( HoverBubbleHotspot hotspot in m_HoverBubbleHotspots )
        {
        hotspot.Behavior.Text = ResolveHoverBubbleText( hotspot.Model );
        }
      }

    /// <summary>
    /// Uses HoverBubbleText unless it is null, empty or whitespace; otherwise falls back to the
    /// item Name.
    /// </summary>
    private static String ResolveHoverBubbleText( SelectorButtonModel model )
      {
      if ( String.IsNullOrWhiteSpace( model.HoverBubbleText ) == false )
        {
        return model.HoverBubbleText;
        }
      return model.Name;
      }

    /// <summary>
    /// Ties a model to its host view and bubble behavior, so later updates can reach both without
    /// searching the layout.
    /// </summary>
    private sealed class HoverBubbleHotspot
      {
      public required SelectorButtonModel Model { get; init; }
      public required ContentView HostView { get; init; }
      public required HoverBubbleBehavior Behavior { get; init; }
      }

    #region BindableProperty 静态成员
    /// <summary>
    /// Default 1 means disabled items draw at full alpha until this is lowered; any change redraws.
    /// </summary>
    public static readonly BindableProperty DisabledItemOpacityProperty = BindableProperty.Create(
      propertyName: nameof( DisabledItemOpacity ),
      returnType: typeof( float ),
      declaringType: typeof( SelectorButton ),
      defaultValue: 1f,
      propertyChanged: static ( bindable , oldValue , newValue ) =>
      {
      HMDebug.Verify( bindable is SelectorButton );
      ( (SelectorButton)bindable ).Invalidate();
      } );
    /// <summary>
    /// Defaults to an empty array, so enumeration works before a source is bound.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
      propertyName: nameof( ItemsSource ),
      returnType: typeof( System.Collections.IEnumerable ),
      declaringType: typeof( SelectorButton ),
      defaultValue: Array.Empty<SelectorButtonModel>() ,
      BindingMode.OneWay , // 这种属性属于完全使用外界的数据源的情况
      propertyChanging: null,
      propertyChanged: OnItemsSourceChanged
      );
    /// <summary>
    /// Uses propertyChanging so m_Font is rebuilt from the incoming value, keeping the current
    /// FontWeight.
    /// </summary>
    public static readonly BindableProperty FontFamilyProperty = IElement.CreateProperty(
      propertyName: nameof( FontFamily ),
      returnType: typeof( String ),
      declaringType: typeof( SelectorButton ),
      defaultValue: String.Empty,
      propertyChanged: null,
      propertyChanging: static ( bindable , oldvalue , newvalue ) =>
      {
      HMDebug.Verify( bindable is IElement );
      HMDebug.Verify( bindable is SelectorButton );
      SelectorButton pThis = (SelectorButton)bindable;
      pThis.m_Font = new Microsoft.Maui.Graphics.Font( newvalue.ToString() , pThis.FontWeight );
      }
    );
    /// <summary>
    /// Default vertical space of 4 between the strip and the caption band.
    /// </summary>
    public static readonly BindableProperty GapProperty = IElement.CreateProperty(
      propertyName: nameof( Gap ),
      returnType: typeof( float ),
      declaringType: typeof( SelectorButton ),
      defaultValue: 4f );
    /// <summary>
    /// These fields reuse the property objects declared on the shared interfaces, so styles and
    /// bindings written for those interfaces also apply here.
    /// </summary>
    public static readonly BindableProperty BackColorProperty = IBackElement.BackColorProperty;
    public static readonly BindableProperty BorderColorProperty = IBackElement.BorderColorProperty;
    public static readonly BindableProperty BorderWidthProperty = IBackElement.BorderWidthProperty;
    public static readonly BindableProperty CornerRadiusProperty = IBackElement.CornerRadiusProperty;
    public static readonly BindableProperty InternalPaddingProperty = IBackElement.InternalPaddingProperty;
    public static readonly BindableProperty SelectedItemBackColorProperty = ISelectorButton.SelectedItemBackColorProperty;
    public static readonly BindableProperty SelectedItemBorderColorProperty = ISelectorButton.SelectedItemBorderColorProperty;
    public static readonly BindableProperty SelectedItemBorderWidthProperty = ISelectorButton.SelectedItemBorderWidthProperty;
    public static readonly BindableProperty SelectedItemCornerRadiusProperty = ISelectorButton.SelectedItemCornerRadiusProperty;
    public static readonly BindableProperty SelectedFontColorProperty = IElement.CreateProperty(
      propertyName: nameof( SelectedFontColor ),
      returnType: typeof( Microsoft.Maui.Graphics.Color ),
      declaringType: typeof( IFontElement ),
      defaultValue: Microsoft.Maui.Graphics.Color.FromRgba( "FFFFFF" ) );
    public static readonly BindableProperty CurrentModelProperty = ISelectorButton.CurrentModelProperty;
    /// <summary>
    /// Turning bubbles on or off creates or removes the hotspots, then invalidates measure.
    /// </summary>
    public static readonly BindableProperty ShowItemHoverBubbleProperty = BindableProperty.Create(
      propertyName: nameof( ShowItemHoverBubble ),
      returnType: typeof( bool ),
      declaringType: typeof( SelectorButton ),
      defaultValue: false,
      propertyChanged: static ( bindable , oldValue , newValue ) =>
      {
      HMDebug.Verify( bindable is SelectorButton );
      SelectorButton pThis = (SelectorButton)bindable;
      pThis.UpdateHoverBubbleHotspots();
      pThis.InvalidateMeasure();
      }
    );
    /// <summary>
    /// Copies the new tip position to every existing hotspot behavior.
    /// </summary>
    public static readonly BindableProperty HoverBubbleTipPositionProperty = BindableProperty.Create(
      propertyName: nameof( HoverBubbleTipPosition ),
      returnType: typeof( HoverBubbleBehavior.TIP_POSITION ),
      declaringType: typeof( SelectorButton ),
      defaultValue: HoverBubbleBehavior.TIP_POSITION.BOTTOM_CENTER,
      propertyChanged: static ( bindable , oldValue , newValue ) =>
      {
      HMDebug.Verify( bindable is SelectorButton );
      SelectorButton pThis = (SelectorButton)bindable;
      pThis.UpdateHoverBubbleHotspotsTipPosition();
      pThis.InvalidateMeasure();
      }
    );
    /// <summary>
    /// Default weight 300. The callback checks the type with a pattern match and rebuilds m_Font
    /// with the current family.
    /// </summary>
    public static readonly BindableProperty FontWeightProperty = BindableProperty.Create(
      propertyName: nameof( FontWeight ),
      returnType: typeof( int ),
      declaringType: typeof( IFontElement ),
      defaultValue: 300,
      propertyChanged: static ( bindable , oldValue , newValue ) =>
      {
      if ( bindable is SelectorButton pThis )
        {
        pThis.m_Font = new Microsoft.Maui.Graphics.Font( pThis.FontFamily , (int)newValue );
        pThis.Invalidate();
        }
      } );
    public static readonly BindableProperty FontColorProperty = IFontElement.FontColorProperty;
    public static readonly BindableProperty FontAttributesProperty = IFontElement.FontAttributesProperty;
    public static readonly BindableProperty FontSizeProperty = IFontElement.FontSizeProperty;
    public static readonly BindableProperty ShadowColorProperty = IShadowElement.ShadowColorProperty;
    public static readonly BindableProperty ShadowBlurProperty = IShadowElement.ShadowBlurProperty;
    public static readonly BindableProperty ShadowOffsetProperty = IShadowElement.ShadowOffsetProperty;
    public static readonly BindableProperty CommandProperty = ICommandElement.CommandProperty;
    public static readonly BindableProperty CommandParameterProperty = ICommandElement.CommandParameterProperty;
    public static readonly BindableProperty AutoWordWrapProperty = BindableProperty.Create(
      propertyName: nameof( AutoWordWrap ),
      returnType: typeof( bool ),
      declaringType: typeof( SelectorButton ),
      defaultValue: false );
    /// <summary>
    /// 额外属性
    /// </summary>
    public static readonly BindableProperty DisplayTextProperty = IElement.CreateProperty(
      propertyName: nameof( DisplayText ),
      returnType: typeof( bool ),
      declaringType: typeof( SelectorButton ),
      defaultValue: true );
    /// <summary>
    /// Default resting icon size of 24×24, which is also the base for the pulse sizes in
    /// SelectModel.
    /// </summary>
    public static readonly BindableProperty IconSizeProperty = IElement.CreateProperty(
      propertyName: nameof( IconSize ),
      returnType: typeof( Microsoft.Maui.Graphics.SizeF ),
      declaringType: typeof( SelectorButton ),
      defaultValue: new Microsoft.Maui.Graphics.SizeF( 24 , 24 ) );
    #endregion
    }

  
  }
