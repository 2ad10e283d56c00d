// Stand-in for the Rg.Plugins.Popup package, which NuGet does not serve here: popup pages shown
// over the app. It keeps the stack of shown popups and raises Pushed and Popped, so that the host
// (the phone, or its stand-in) runs their lifecycle; it draws nothing itself.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => stack;

        public static event EventHandler<PopupPage> Pushed;
        public static event EventHandler<PopupPage> Popped;

        /// <summary>
        /// The platform shows a popup asynchronously (it animates it in), so the page joins the
        /// stack once the caller has yielded; a pop meanwhile closes the popup that was on top.
        /// </summary>
        public static async Task PushAsync(PopupPage page)
        {
            await Task.Yield();
            stack.Add(page);
            Pushed?.Invoke(null, page);
        }

        public static Task PopAsync()
        {
            if (stack.Count == 0) throw new InvalidOperationException("No popup is shown.");
            PopupPage page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            Popped?.Invoke(null, page);
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// The INavigation these are called on is not used: popups live on their own stack
    /// (PIN is pushed with a null navigation).
    /// </summary>
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.PushAsync(page);
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.PopAsync();
        }
    }
}
