// Stands in for FreshMvvm's FreshNavigationContainer: a NavigationPage that registers itself as
// the navigation service of its name and tells page models when their page is popped.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page, string navigationPageName) : base(page)
        {
            NavigationServiceName = navigationPageName;
            if (page.BindingContext is FreshBasePageModel pageModel)
            {
                pageModel.CurrentNavigationServiceName = navigationPageName;
            }

            FreshIOC.Container.Register(this, navigationPageName);

            Popped += (sender, e) => (e.Page.BindingContext as FreshBasePageModel)?.RaisePageWasPopped();
            PoppedToRoot += (sender, e) =>
            {
                foreach (var poppedPage in ((PoppedToRootEventArgs)e).PoppedPages)
                {
                    (poppedPage.BindingContext as FreshBasePageModel)?.RaisePageWasPopped();
                }
            };
        }

        public string NavigationServiceName { get; }

        public Task PopToRoot(bool animate = true)
        {
            return PopToRootAsync(animate);
        }
    }
}
