// Stands in for Rg.Plugins.Popup's PopupNavigation: the stack of popups shown above the current
// page; pushing makes a popup appear, popping makes it disappear.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_popupStack)
                {
                    return _popupStack.ToList();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_popupStack)
            {
                if (_popupStack.Contains(page))
                {
                    throw new InvalidOperationException("The page has been pushed already");
                }

                _popupStack.Add(page);
            }

            // Shown as the plugin's platform part shows it: rendered (so its alerts go out) and appearing.
            page.Parent = Application.Current;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_popupStack)
            {
                page = _popupStack.LastOrDefault() ?? throw new InvalidOperationException("No popup in PopupStack");
                _popupStack.Remove(page);
            }

            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (PopupStack.Count > 0)
            {
                await PopAsync(animate);
            }
        }
    }
}
