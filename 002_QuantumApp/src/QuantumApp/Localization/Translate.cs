using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using QECommon.Localization;

namespace QuantumApp.Localization
{
    /// <summary>
    /// XAML markup extension {lang:Translate 'text'}: gives the localized form of the text.
    /// </summary>
    [ContentProperty(nameof(Translatable))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Translatable { get; set; } = string.Empty;

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return Localized.Str(Translatable);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }

    public static class TranslateExtensions
    {
        /// <summary>
        /// Sets a text property of a view to the localized form of the text.
        /// </summary>
        public static void Translate(this BindableObject target, BindableProperty property, string text)
        {
            target.SetValue(property, Localized.Str(text));
        }
    }
}
