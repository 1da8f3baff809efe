/*
 * Draws a dimmed background with a centred host for MainArea in one Grid cell. Open and Close hand
 * that view to the main page, which shows or removes it, and IsOpen guards both calls. Subclasses
 * react to closing through OnClose.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace QuantumApp.Controls
{
    /// <summary>
    /// A modal popup over the main page: its MainArea sits centred on a dimmed background. With
    /// bCloseOnBackgroundTap, a tap on the background closes it.
    /// </summary>
    public class QEPopup : ContentView
    {
        /// <summary>
        /// Each new MainArea value is copied straight into the centred host.
        /// </summary>
        public static readonly BindableProperty MainAreaProperty =
            BindableProperty.Create(nameof(MainArea), typeof(View), typeof(QEPopup), null,
                propertyChanged: (bindable, _, newValue) => ((QEPopup)bindable).m_MainAreaHost.Content = (View)newValue);

        private readonly ContentView m_MainAreaHost = new ContentView { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        public QEPopup(bool bCloseOnBackgroundTap)
        {
            // The black background is 60% opaque, so the page behind it stays faintly visible.
            var background = new BoxView { Color = Colors.Black, Opacity = 0.6 };
            if (bCloseOnBackgroundTap)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += (_, _) => Close();
                background.GestureRecognizers.Add(tap);
            }

            var root = new Grid();
            // The background is added first, so the host added next is drawn above it and receives
            // taps first.
            root.Add(background);
            root.Add(m_MainAreaHost);
            Content = root;
        }

        public View MainArea
        {
            get => (View)GetValue(MainAreaProperty);
            set => SetValue(MainAreaProperty, value);
        }

        public bool IsOpen { get; private set; }

        public void Open()
        {
            // Open does nothing but log when the popup is already open or the current main page is
            // not a MainPage.
            if (IsOpen || !(Application.Current?.MainPage is MainPage mainPage))
            {
                QEDebug.Log.Error("Popup open failed: no main page.");
                return;
            }
            // IsOpen is set before the popup is shown.
            IsOpen = true;
            mainPage.ShowPopup(this);
        }

        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }
            // IsOpen is cleared before removal and OnClose, so a Close call made again from
            // OnClose returns at once.
            IsOpen = false;
            (Application.Current?.MainPage as MainPage)?.RemovePopup(this);
            OnClose();
        }

        protected virtual void OnClose()
        {
        }
    }
}
