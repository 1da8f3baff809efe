using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace QuantumApp.Common
{
    /// <summary>
    /// Releases a view that has left the screen: every element below it, and the view itself,
    /// drops its binding context and disconnects its platform handler.
    /// </summary>
    public static class ViewTeardown
    {
        public static void Apply(Element element)
        {
            if (element == null)
            {
                return;
            }

            // Children first, so no child outlives the handler of its parent.
            foreach (var child in ((IVisualTreeElement)element).GetVisualTreeDescendants().OfType<Element>().Reverse())
            {
                child.BindingContext = null;
                child.Handler?.DisconnectHandler();
            }
        }
    }
}
