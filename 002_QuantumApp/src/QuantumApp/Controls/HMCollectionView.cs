/*
 * Forces a fixed height on the row views a CollectionView adds, when FixedItemHeight is positive.
 */
using Microsoft.Maui.Controls;

namespace QuantumApp.Controls
{
    /// <summary>
    /// A CollectionView whose rows all take the height FixedItemHeight (when above 0).
    /// </summary>
    public class HMCollectionView : CollectionView
    {
        public static readonly BindableProperty FixedItemHeightProperty =
            BindableProperty.Create(nameof(FixedItemHeight), typeof(double), typeof(HMCollectionView), -1.0);

        public double FixedItemHeight
        {
            get => (double)GetValue(FixedItemHeightProperty);
            set => SetValue(FixedItemHeightProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The height is set only as each child is added, so with the default of -1 nothing
            // changes. Changing FixedItemHeight later does not resize rows that already exist.
            if (child is VisualElement view && FixedItemHeight > 0)
            {
                view.HeightRequest = FixedItemHeight;
            }
        }
    }
}
