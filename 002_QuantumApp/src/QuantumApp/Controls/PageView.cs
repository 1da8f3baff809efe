/*
 * Builds a two-row page: a header with a back button and a title, and a content slot below it that
 * holds MainArea. The content slot is rebuilt whenever MainArea or HasContentAreaScroll changes.
 * Its hooks are protected virtuals, and internal wrappers expose them to other types in the
 * assembly.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using QuantumApp.Views;

namespace QuantumApp.Controls
{
    /// <summary>
    /// A page shown in a RouterView: a header with a back button and the page name over its
    /// MainArea. Going back asks OnBackwardRequestedAsync first; OnPreBackward runs before the
    /// page leaves the router and OnPostBackward after.
    /// </summary>
    public class PageView : ContentView
    {
        /// <summary>
        /// Both properties rebuild the content slot, so the order in which they are set does not
        /// matter.
        /// </summary>
        public static readonly BindableProperty MainAreaProperty =
            BindableProperty.Create(nameof(MainArea), typeof(View), typeof(PageView), null,
                propertyChanged: (bindable, _, _) => ((PageView)bindable).UpdateContentArea());

        public static readonly BindableProperty HasContentAreaScrollProperty =
            BindableProperty.Create(nameof(HasContentAreaScroll), typeof(bool), typeof(PageView), false,
                propertyChanged: (bindable, _, _) => ((PageView)bindable).UpdateContentArea());

        private readonly ContentView m_ContentArea = new ContentView();

        public PageView(RouterView routerView, string pageName)
        {
            RouterView = routerView;
            PageName = pageName;

            var backButton = new Button { Text = "<", WidthRequest = 40 };
            // The back button goes through the router rather than removing the page itself, so the
            // router's backward sequence decides whether the page leaves.
            backButton.Clicked += async (_, _) => await RouterView.BackwardAsync();
            var title = new Label { Text = pageName, VerticalTextAlignment = TextAlignment.Center };
            // A dynamic resource, so the title's style follows later changes to the "Heading2_Lbl"
            // resource.
            title.SetDynamicResource(StyleProperty, "Heading2_Lbl");

            // The Auto column fits the 40-wide button and the Star column gives the title the rest
            // of the width.
            var header = new Grid { ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star)), Padding = new Thickness(16) };
            header.Add(backButton, 0, 0);
            header.Add(title, 1, 0);

            // The Auto row sizes to the header and the Star row gives the content slot the
            // remaining height.
            var root = new Grid { RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star)) };
            root.Add(header, 0, 0);
            root.Add(m_ContentArea, 0, 1);
            Content = root;
        }

        public RouterView RouterView { get; }

        public string PageName { get; }

        public View MainArea
        {
            get => (View)GetValue(MainAreaProperty);
            set => SetValue(MainAreaProperty, value);
        }

        public bool HasContentAreaScroll
        {
            get => (bool)GetValue(HasContentAreaScrollProperty);
            set => SetValue(HasContentAreaScrollProperty, value);
        }

        private void UpdateContentArea()
        {
            // Detaches MainArea from the previous ScrollView before the view is placed again,
            // since a view can have only one parent.
            if (m_ContentArea.Content is ScrollView scrollView)
            {
                scrollView.Content = null;
            }
            // With scrolling on and MainArea set, a new ScrollView wraps it. With scrolling off,
            // MainArea goes in directly. A null MainArea leaves the slot empty either way.
            m_ContentArea.Content = HasContentAreaScroll && MainArea != null ? new ScrollView { Content = MainArea } : MainArea;
        }

        /// <summary>
        /// Called when the user goes back; false keeps the page.
        /// </summary>
        protected virtual Task<bool> OnBackwardRequestedAsync()
        {
            // The default allows every backward request.
            return Task.FromResult(true);
        }

        protected virtual void OnPreBackward()
        {
        }

        protected virtual void OnPostBackward()
        {
        }

        /// <summary>
        /// These wrappers let other types in the assembly invoke the protected hooks without making
        /// them public.
        /// </summary>
        internal Task<bool> RequestBackwardAsync() => OnBackwardRequestedAsync();

        internal void PreBackward() => OnPreBackward();

        internal void PostBackward() => OnPostBackward();
    }
}
