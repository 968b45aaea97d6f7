// Stands in for FreshMvvm's FreshPageModelResolver: builds XPageModel from the container, finds
// XPage by name in the page model's assembly, binds the two and calls Init.
using System;
using System.Linq;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>() where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(null);
        }

        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel
        {
            var pageModel = (FreshBasePageModel)FreshIOC.Container.Resolve(typeof(T));
            var pageTypeName = typeof(T).FullName.Replace("PageModel", "Page");
            var pageType = typeof(T).Assembly.GetType(pageTypeName)
                ?? throw new InvalidOperationException($"No page {pageTypeName} for {typeof(T)}");

            // A page whose constructor takes its page model gets it there; other pages come from the container.
            var constructor = pageType.GetConstructors().FirstOrDefault(c =>
                c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsInstanceOfType(pageModel));
            var page = (Page)(constructor != null ? constructor.Invoke(new object[] { pageModel }) : FreshIOC.Container.Resolve(pageType));

            pageModel.WireEvents(page);
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }
    }
}
