/*
 * Pushes and pops popup pages from page models. Each push resolves a page for a page model type
 * through FreshMvvm, requires that page to be a PopupPage, and shows it on the navigation of the
 * main container's current page. The session variants also require the page's BindingContext to be
 * a SessionPromptBasePageModel. They hand back either that model or the selection it later
 * reports.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace IxvaNix.Bypass.Mobile.UI.Extensions
{
    public static class IPageModelCoreMethodsExtensions
    {
        public static Task PushPopupPageModel<T>(this IPageModelCoreMethods coreMethods, object data, bool animate = true) where T : FreshBasePageModel
        {
            var nav = App.MainNavigationContainer.CurrentPage.Navigation;
            // The resolver builds the page and its model from the type and passes data to the
            // model. The as-cast yields null for any page that is not a popup, and that null
            // becomes an exception before anything is shown.
            var page = FreshPageModelResolver.ResolvePageModel<T>(data) as PopupPage;
            if (page == null)
            {
                throw new Exception("Page must be of type PopupPage to use PushPopupPageModel");
            }

            return nav.PushPopupAsync(page, animate);
        }

        /// <summary>
        /// Pops whatever popup is on top, with no check of its page model type.
        /// </summary>
        public static Task PopPopupPageModel(this IPageModelCoreMethods coreMethods, bool animate = true)
        {
            var nav = App.MainNavigationContainer.CurrentPage.Navigation;
            return nav.PopPopupAsync(animate);
        }

        public static async Task<SessionPromptBasePageModel> PushSessionPopupPageModel<T>(this IPageModelCoreMethods coreMethods, object data, bool animate = true) where T : SessionPromptBasePageModel
        {
            var nav = App.MainNavigationContainer.CurrentPage.Navigation;
            var page = FreshPageModelResolver.ResolvePageModel<T>(data) as PopupPage;
            if (page == null)
            {
                throw new Exception("Page must be of type PopupPage to use PushPopupPageModel");
            }

            var pageModel = page.BindingContext as SessionPromptBasePageModel;

            if (pageModel == null)
            {
                throw new Exception($"{page.GetType()} does not implement {nameof(SessionPromptBasePageModel)} for it's BindingContext");
            }
            
            // The model is returned only after the push finishes, so the caller gets a model whose
            // page is already on screen.
            await nav.PushPopupAsync(page, animate);  
            return pageModel; 
        }

        public static async Task<PromptSelection> PushSessionPopupPageModelAndAwaitResult<T>(this IPageModelCoreMethods coreMethods, bool animate = true) where T : SessionPromptBasePageModel
        {
            var nav = App.MainNavigationContainer.CurrentPage.Navigation;
            // No init data is passed to the page model here.
            var page = FreshPageModelResolver.ResolvePageModel<T>(null) as PopupPage;
            if (page == null)
            {
                throw new Exception("Page must be of type PopupPage to use PushPopupPageModel");
            }

            var pageModel = page.BindingContext as SessionPromptBasePageModel;

            if (pageModel == null)
            {
                throw new Exception($"{page.GetType()} does not implement {nameof(SessionPromptBasePageModel)} for it's BindingContext");
            }

            await nav.PushPopupAsync(page, animate);

            // The returned task completes only when AwaitUserSelection does, not when the popup
            // appears.
            return await pageModel.AwaitUserSelection();
        }

    }
}
