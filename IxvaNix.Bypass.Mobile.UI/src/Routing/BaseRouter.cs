using System;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Routing
{
    public abstract class BaseRouter : FreshBasePageModel
    {
        public override void Init(object initData)
        {
            Log.ForContext(this.GetType()).Debug("Initializing router with initData: {@initData}", initData ?? "null");

            base.Init(initData);
        }

        public void ChangeRootNavigation(Page page, string navigationPageName)
        {
            Log.Verbose("Changing root navigation to {navigationPageName} and page {page}", navigationPageName, page.GetType().Name);

            // When no page model context exists yet, core methods are built from the current main
            // page so the root switch can run.
            if (CoreMethods == null)
            {
                CoreMethods = new PageModelCoreMethods(Application.Current.MainPage,
                    Application.Current.MainPage.BindingContext as FreshBasePageModel);
            }

            // ReSharper disable once PossibleNullReferenceException
            App.MainNavigationContainer = new FreshNavigationContainer(page, navigationPageName);
            // A new container replaces the previous one on each call, so bar colours must be set
            // again every time.
            App.MainNavigationContainer.BarBackgroundColor = Color.FromHex("#1F252C");
            App.MainNavigationContainer.BarTextColor = Color.White;

            CoreMethods.SwitchOutRootNavigation(navigationPageName);
        }

        /// <summary>
        /// This method will switch our root nav stack and wait to return until we are on the specified page model
        /// <b>Should be only be used for initial application flows, do not switch into other containers in modal stacks</b>
        /// </summary>
        /// <param name="navigationPageName">Name of the navigation page</param>
        /// <param name="initData">Data we should pass to the page model</param>
        public async Task ChangeRootNavigationAsync<T>(string navigationPageName, object initData = null)
            where T : BasePageModel
        {
            // Page resolution and the container swap run on the main thread because they change
            // the UI.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var page = FreshPageModelResolver.ResolvePageModel<T>(initData);
                ChangeRootNavigation(page, navigationPageName);
                var timeout = DateTime.Now.AddSeconds(5);

                // Waits in steps of 100 ms for at most 5 seconds until the new page is current; on
                // timeout it returns anyway without an error, so callers cannot assume the page is
                // shown.
                while (App.MainNavigationContainer?.CurrentPage?.GetType() != page.GetType() && DateTime.Now < timeout)
                {
                    await Task.Delay(100);
                }

                return;
            });
        }

        public bool IsPageTopOfStack<T>()
            where T : BasePage
        {
            var mainPage = Application.Current.MainPage as FreshNavigationContainer;

            // Only an exact type match counts; a subclass of T or a main page that is not a
            // navigation container returns false.
            return mainPage?.CurrentPage?.GetType() == typeof(T);
        }
    }
}
