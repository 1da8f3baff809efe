/*
 * Plain argument holders for macro operations: the old and new item names when showing an item,
 * the name and display name when renaming, and a macro type with a view result slot when creating
 * a content view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;

namespace QuantumApp.Macro
{
    /// <summary>
    /// 启用Macro项时的参数
    /// </summary>
    public class MacroShowItemViewArguments
    {
        public string OldItemName { get; set; } = string.Empty;
        public string NewItemName { get; set; } = string.Empty;
    }

    /// <summary>
    /// 重命名Macro时的参数
    /// </summary>
    /// <remarks>
    /// 此函数作为传参使用，不要修改此结构
    /// </remarks>
    public class RenameMacroArgs
    {
        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
    }

    public class CreateMacroViewArguments
    {
        public QECommon.MacroType MacroType { get; set; }
        public Microsoft.Maui.Controls.View? Result { get; set; }
    }
}
