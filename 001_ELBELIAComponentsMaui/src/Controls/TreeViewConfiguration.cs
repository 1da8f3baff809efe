using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// Immutable rendering and interaction configuration captured for a single TreeView render pass.
/// The configuration is not a live view model. It stores the values that must stay stable while
/// one full TreeView pipeline run is in progress.
/// </summary>
internal readonly record struct TreeViewConfiguration(
    object? ItemsSource,
    DataTemplate? FolderTemplate,
    DataTemplate? FileTemplate,
    bool IsDragEnabled,
    bool IsDropReorderEnabled,
    double RootItemSpacing,
    double ChildItemIndent,
    bool ShowRootDivider,
    Color RootDividerColor,
    double RootDividerThickness,
    Thickness RootDividerMargin,
    Color HighlightColor,
    double DropIndicatorThickness,
    Thickness DropIndicatorMargin,
    Color FolderDropHighlightColor,
    double FolderDropHighlightThickness,
    bool TreatFolderAsGroup,
    double ContentMaxWidth,
    Thickness ContentMargin,
    bool VerticalScrollBarVisible,
    double VerticalScrollBarWidth,
    Color VerticalScrollBarTrackColor,
    Color VerticalScrollBarThumbColor,
    double VerticalScrollBarCornerRadius,
    Thickness VerticalScrollBarMargin,
    double VerticalScrollBarMinimumThumbHeight);
