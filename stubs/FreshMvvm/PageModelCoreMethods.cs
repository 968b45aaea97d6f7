// Stands in for FreshMvvm's PageModelCoreMethods / IPageModelCoreMethods: navigation between page
// models on the page model's named navigation service, root switches, alerts through the page.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel;

        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        Task PopPageModel(bool modal = false, bool animate = true);

        Task PopToRoot(bool animate);

        void SwitchOutRootNavigation(string navigationServiceName);

        Task DisplayAlert(string title, string message, string cancel);

        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page _currentPage;
        readonly FreshBasePageModel _currentPageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            _currentPage = currentPage;
            _currentPageModel = pageModel;
        }

        string NavigationServiceName => _currentPageModel?.CurrentNavigationServiceName ?? (_currentPage as FreshNavigationContainer)?.NavigationServiceName;

        // The navigation service of that name, else the page's own navigation.
        INavigation Navigation => ((Page)FindContainer(NavigationServiceName) ?? _currentPage).Navigation;

        public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel
        {
            return PushPageModel<T>(null, false, animate);
        }

        public Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            ((FreshBasePageModel)page.BindingContext).CurrentNavigationServiceName = NavigationServiceName;

            return modal
                ? Application.Current.MainPage.Navigation.PushModalAsync(page, animate)
                : Navigation.PushAsync(page, animate);
        }

        public async Task PopPageModel(bool modal = false, bool animate = true)
        {
            if (modal)
            {
                var page = await Application.Current.MainPage.Navigation.PopModalAsync(animate);
                (page?.BindingContext as FreshBasePageModel)?.RaisePageWasPopped();
                return;
            }

            await Navigation.PopAsync(animate);
        }

        public Task PopToRoot(bool animate)
        {
            return Navigation.PopToRootAsync(animate);
        }

        public void SwitchOutRootNavigation(string navigationServiceName)
        {
            Application.Current.MainPage = FindContainer(navigationServiceName)
                ?? throw new System.InvalidOperationException($"No navigation service named {navigationServiceName}");
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return _currentPage.DisplayAlert(title, message, cancel);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return _currentPage.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        static FreshNavigationContainer FindContainer(string name)
        {
            if (name == null)
            {
                return null;
            }

            try
            {
                return (FreshNavigationContainer)FreshIOC.Container.Resolve(typeof(FreshNavigationContainer), name);
            }
            catch (System.InvalidOperationException)
            {
                return null;
            }
        }
    }
}
