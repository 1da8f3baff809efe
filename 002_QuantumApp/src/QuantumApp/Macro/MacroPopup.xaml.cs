/*
 * Popup that lets the user choose between a keyboard macro and a URL macro, then passes the choice
 * to a callback supplied by the caller. Tapping a card sets IsKeyboardSelected, and confirming
 * invokes the callback with the matching MacroType and closes the popup. Pointer recognizers are
 * attached on Loaded and detached on Unloaded. They drive a single hover state that swaps each
 * card's background resource.
 */
using ELBELIA.Components.Maui.Controls;
using ELBELIA.Components.Maui.Extensions;
using QuantumApp.Controls;
using QuantumApp.Localization;
using QECommon;

namespace QuantumApp.Macro;

public partial class MacroPopup : QEPopup
{
    /// <summary>
    /// These are dynamic resource keys rather than fixed colors, so the card backgrounds follow any
    /// change to the resources.
    /// </summary>
    private const string HOVER_BACKGROUND_KEY = "bg6";
    private const string DEFAULT_BACKGROUND_KEY = "bg3";

    /// <summary>
    /// The default is true, so the keyboard card starts selected and confirming without a tap
    /// yields KeyboardMacro.
    /// </summary>
    public static readonly BindableProperty IsKeyboardSelectedProperty = BindableProperty.Create(
        nameof(IsKeyboardSelected), typeof(bool), typeof(MacroPopup), true, BindingMode.OneWay);

    public Action<MacroType> OnMacroSelected;

    private HoverTarget m_HoverTarget = HoverTarget.NONE;
    private readonly PointerGestureRecognizer m_KeyboardPointer = new();
    private readonly PointerGestureRecognizer m_UrlPointer = new();

    public MacroPopup(Action<MacroType> action) : base(false)
    {
        InitializeComponent();
        // The callback may be null, in which case confirming only closes the popup.
        OnMacroSelected = action;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, EventArgs e)
    {
        m_KeyboardPointer.PointerEntered += OnKeyboardPointerEntered;
        m_KeyboardPointer.PointerExited += OnKeyboardPointerExited;
        // The Contains check keeps a repeated Loaded from adding the same recognizer to the border
        // twice.
        if (!KeyboardBorder.GestureRecognizers.Contains(m_KeyboardPointer))
            KeyboardBorder.GestureRecognizers.Add(m_KeyboardPointer);

        m_UrlPointer.PointerEntered += OnUrlPointerEntered;
        m_UrlPointer.PointerExited += OnUrlPointerExited;
        if (!UrlBorder.GestureRecognizers.Contains(m_UrlPointer))
            UrlBorder.GestureRecognizers.Add(m_UrlPointer);
    }

    private void OnUnloaded(object sender, EventArgs e)
    {
        m_KeyboardPointer.PointerEntered -= OnKeyboardPointerEntered;
        m_KeyboardPointer.PointerExited -= OnKeyboardPointerExited;
        KeyboardBorder.GestureRecognizers.Remove(m_KeyboardPointer);

        m_UrlPointer.PointerEntered -= OnUrlPointerEntered;
        m_UrlPointer.PointerExited -= OnUrlPointerExited;
        UrlBorder.GestureRecognizers.Remove(m_UrlPointer);

        // Only the field is reset here, and the borders keep their last background until the next
        // pointer event.
        m_HoverTarget = HoverTarget.NONE;
    }

    private void OnConfirmClicked(object sender, EventArgs e)
    {
        // True maps to KeyboardMacro and false to URLMacro, and the callback runs before Close.
        OnMacroSelected?.Invoke(IsKeyboardSelected ? MacroType.KeyboardMacro : MacroType.URLMacro);
        Close();
    }

    private void OnCloseButtonClicked(object sender, EventArgs e) => Close();

    protected override void OnClose()
    {
        base.OnClose();
    }

    private void OnKeyboardTapped(object sender, TappedEventArgs e)
    {
        IsKeyboardSelected = true;
    }

    private void OnUrlTapped(object sender, TappedEventArgs e)
    {
        IsKeyboardSelected = false;
    }

    private void OnKeyboardPointerEntered(object sender, PointerEventArgs e)
    {
        SetHoverTarget(HoverTarget.KEYBOARD);
    }

    private void OnKeyboardPointerExited(object sender, PointerEventArgs e)
    {
        SetHoverTarget(HoverTarget.NONE);
    }

    private void OnUrlPointerEntered(object sender, PointerEventArgs e)
    {
        SetHoverTarget(HoverTarget.URL);
    }

    private void OnUrlPointerExited(object sender, PointerEventArgs e)
    {
        SetHoverTarget(HoverTarget.NONE);
    }

    private void SetHoverTarget(HoverTarget target)
    {
        // Only one card can be hovered at a time: entering a card replaces the previous target,
        // and leaving either card clears it to NONE.
        m_HoverTarget = target;
        UpdateTypeCardHoverVisual();
    }

    private void UpdateTypeCardHoverVisual()
    {
        // Both borders are refreshed on every change, so moving from KEYBOARD to URL sets
        // KeyboardBorder back to bg3 and UrlBorder to bg6.
        KeyboardBorder.SetDynamicResource(BackgroundColorProperty, m_HoverTarget == HoverTarget.KEYBOARD ? HOVER_BACKGROUND_KEY : DEFAULT_BACKGROUND_KEY);
        UrlBorder.SetDynamicResource(BackgroundColorProperty, m_HoverTarget == HoverTarget.URL ? HOVER_BACKGROUND_KEY : DEFAULT_BACKGROUND_KEY);
    }

    public bool IsKeyboardSelected
    {
        get => (bool)GetValue(IsKeyboardSelectedProperty);
        set => SetValue(IsKeyboardSelectedProperty, value);
    }

    private enum HoverTarget
    {
        NONE,
        KEYBOARD,
        URL
    }
}
