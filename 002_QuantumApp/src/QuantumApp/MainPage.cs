/*
 * Lays the router, a popup layer and an info tip over one another in one grid cell, with later
 * children drawn on top. The home view is a MACRO button that forwards the router to the edit view
 * from MacroClient. Popups are added to the layer and removed from it, and the layer shows only
 * while it holds any.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using QEClient;
using QECommon.Localization;
using QuantumApp.Controls;
using QuantumApp.Views;

namespace QuantumApp
{
    /// <summary>
    /// The window's page: the router with its home view (the entry to the macro editor), the
    /// popups over it and a short info tip at the bottom.
    /// </summary>
    public class MainPage : ContentPage
    {
        private readonly MacroClient m_MacroClient;
        private readonly Grid m_PopupLayer = new Grid { IsVisible = false };
        private readonly Label m_InfoTips = new Label { IsVisible = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 0, 48) };
        /// <summary>
        /// Counts tip calls, so a delayed hide can tell whether its tip is still the latest.
        /// </summary>
        private int m_InfoTipsId;

        public MainPage(MacroClient macroClient)
        {
            m_MacroClient = macroClient;
            m_InfoTips.SetDynamicResource(StyleProperty, "Body1_Lbl");

            var macroButton = new Button { Text = Localized.Str("MACRO"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            macroButton.Clicked += (_, _) => OpenMacroEditor();
            RouterView = new RouterView(macroButton);

            var root = new Grid();
            root.Add(RouterView);
            root.Add(m_PopupLayer);
            root.Add(m_InfoTips);
            Content = root;
        }

        public RouterView RouterView { get; }

        public void OpenMacroEditor()
        {
            RouterView.Forward(m_MacroClient.GetEditView(RouterView));
        }

        /// <summary>
        /// Shows a message for duration milliseconds; a newer message replaces it.
        /// </summary>
        public void ActivateInfoTips(string message, int duration)
        {
            int id = ++m_InfoTipsId;
            m_InfoTips.Text = message;
            m_InfoTips.IsVisible = true;
            // For example, a tip with id 1 for 3000 ms, then one with id 2 after 1000 ms: at 3000
            // the first timer sees id 2 and leaves the new tip shown until its own timer fires at
            // 4000.
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(duration), () =>
            {
                if (id == m_InfoTipsId)
                {
                    m_InfoTips.IsVisible = false;
                }
            });
        }

        internal void ShowPopup(QEPopup popup)
        {
            m_PopupLayer.Add(popup);
            m_PopupLayer.IsVisible = true;
        }

        internal void RemovePopup(QEPopup popup)
        {
            m_PopupLayer.Remove(popup);
            m_PopupLayer.IsVisible = m_PopupLayer.Count > 0;
        }
    }
}
