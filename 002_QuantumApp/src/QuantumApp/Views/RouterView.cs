using Microsoft.Maui.Controls;
using QuantumApp.Controls;

namespace QuantumApp.Views
{
    /// <summary>
    /// Shows one page at a time over its home view: Forward puts a page on top, BackwardAsync
    /// takes the top page off once the page agrees to leave.
    /// </summary>
    public class RouterView : ContentView
    {
        private readonly Stack<PageView> m_Pages = new Stack<PageView>();
        private readonly View m_Home;

        public RouterView(View home)
        {
            m_Home = home;
            Content = home;
        }

        public PageView CurrentPage => m_Pages.Count > 0 ? m_Pages.Peek() : null;

        public void Forward(PageView page)
        {
            m_Pages.Push(page);
            Content = page;
        }

        public async Task<bool> BackwardAsync()
        {
            PageView page = CurrentPage;
            if (page == null || !await page.RequestBackwardAsync())
            {
                return false;
            }

            page.PreBackward();
            m_Pages.Pop();
            Content = CurrentPage ?? m_Home;
            page.PostBackward();
            return true;
        }
    }
}
