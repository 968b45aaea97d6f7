/*
 * Shows a popup asking the user to grant the draw-over-other-apps permission and reports the
 * outcome through the task returned by GetResult. Enable completes it with the native service's
 * answer, Cancel with false, and any other disappearance with null. Each path then pops the popup.
 */
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using IxvaNix.Bypass.Mobile.UI.Extensions;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class DrawOverAppPermissionsPage : PopupPage
    {
        private readonly INativeInteractionService nativeInteractionService;
        public Task<bool?> GetResult() => _tcs.Task;
        /// <summary>
        /// Completed at most once, so the first of Enable, Cancel or disappearing decides the value
        /// that awaiting callers see.
        /// </summary>
        private readonly TaskCompletionSource<bool?> _tcs = new TaskCompletionSource<bool?>();

        public DrawOverAppPermissionsPage(bool showCancel)
        {
            InitializeComponent();
            nativeInteractionService = FreshIOC.Container.Resolve<INativeInteractionService>();
            CancelButton.IsVisible = showCancel;
        }

        async void Enable_Click(object sender, EventArgs args)
        {
            bool result = await nativeInteractionService.RequestDrawOverAppPermission();
            await SetResultAndClose(result);
        }

        async void Cancel_Click(object sender, EventArgs args)
        {
            await SetResultAndClose(false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This call is not awaited. It keeps callers from waiting forever when the popup
            // closes without a button press.
            SetResultAndClose();
        }

        async Task SetResultAndClose(bool? result = null)
        {
            if (!_tcs.Task.IsCompleted && !_tcs.Task.IsCanceled)
            {
                _tcs.TrySetResult(result);
            }
            await App.MainNavigationContainer.Navigation.TryPopPopupAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            //Prevent back button from being pressed
            return true;
        }
    }
}
