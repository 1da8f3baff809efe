/*
 * Holds the bindable state of one macro entry; the toolkit generates a change-notifying property
 * from each marked field, so bound views update when a value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using QECommon;

namespace QuantumApp.Macro;

public partial class MacroItemModel : ObservableObject
{
    /// <summary>
    /// The generated property drops the m_ prefix, so this field becomes IsSelected.
    /// </summary>
    [ObservableProperty]
    private bool m_IsSelected = false;

    //是否正在添加或编辑
    [ObservableProperty]
    private bool m_IsModifying = false;

    [ObservableProperty]
    private bool m_IsLoop = false;

    [ObservableProperty]
    private string m_MacroDisplayName = "";

    [ObservableProperty]
    private string m_MacroName = "";
    [ObservableProperty]
    private string m_MacroIcon = "";

    [ObservableProperty]
    private MacroType m_MacroType = MacroType.KEY_BOARD;
}
