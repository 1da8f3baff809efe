namespace ELBELIA.Components.Maui.Controls;

/// <summary>
/// Flattened visible-tree row consumed by the renderer.
/// It stores the spacing, connector flags, reserved extent, and animation metadata for one row.
/// </summary>
internal sealed class TreeViewVisibleItem<T>
{
    public TreeViewVisibleItem(TreeItem<T> item, double topSpacing, bool isEmbedded, bool showsDivider, bool animateOnBind, uint appearanceDelay = 0)
    {
        Item = item;
        TopSpacing = topSpacing;
        ConnectTop = isEmbedded;
        ConnectBottom = showsDivider;
        AnimateOnBind = animateOnBind;
        AppearanceDelay = appearanceDelay;
    }

    public TreeItem<T> Item { get; }

    public double TopSpacing { get; }

    public bool ConnectTop { get; }

    public bool ConnectBottom { get; }

    public bool AnimateOnBind { get; set; }

    public uint AppearanceDelay { get; set; }

    public double Offset { get; set; }

    public double ContentHeight { get; set; }

    public double Extent { get; set; }
}
