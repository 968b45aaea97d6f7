/*
 * Shows a modal popup that asks the user for location permission and reports the outcome as a
 * boolean through a task that callers await via GetResult. The button asks for when-in-use access
 * first and then for always access. Cancel, the page disappearing, or the app returning to the
 * foreground with permission already granted also settle the task. Every path checks whether the
 * task is already completed before setting it, so it resolves at most once.
 */
using FreshMvvm;
using Microsoft.AppCenter.Crashes;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.UI.Extensions;
using Rg.Plugins.Popup.Pages;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPermissionPage : PopupPage
    {
        private readonly IPermissionsUIService _permissionsUIService;
        private readonly INativeInteractionService _nativeInteractionService;
        private readonly IAppLifeCycleService _appLifeCycleService;
        private bool _isWaitingForPermissions = false;

        /// <summary>
        /// Completed once with the outcome; later attempts to set it are ignored.
        /// </summary>
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        public LocationPermissionPage()
        {
            // Background taps do not dismiss the popup, and OnBackButtonPressed blocks the back
            // button, so it closes only through its own handlers.
            CloseWhenBackgroundIsClicked = false;
            _permissionsUIService = FreshIOC.Container.Resolve<IPermissionsUIService>();
            _nativeInteractionService = FreshIOC.Container.Resolve<INativeInteractionService>();
            _appLifeCycleService = FreshIOC.Container.Resolve<IAppLifeCycleService>();
            // Lets the popup finish on its own when the user grants access in system settings and
            // then returns to the app.
            _appLifeCycleService.OnForegrounded += OnForegrounded;

            InitializeComponent();
        }

        ~LocationPermissionPage()
        {
            _appLifeCycleService.OnForegrounded -= OnForegrounded;
        }

        private async void OnForegrounded()
        {
            var isGranted = await _permissionsUIService.IsPermissionGranted(PPPermissions.Location);
            // The completion check avoids a second pop when the button flow has already closed the
            // popup.
            if (isGranted && !_tcs.Task.IsCompleted)
            {
                await SetResultAndClose(true);
            }
        }

        public Task<bool> GetResult()
        {
            return _tcs.Task;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Ignores repeated taps while the system prompts are still open.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var value =
                    await _permissionsUIService
                        .HandleGenericPermission
                            <Permissions.LocationWhenInUse>
                                (true);

                // Always access is requested only after when-in-use succeeds; if when-in-use is
                // denied, the result is false with no second prompt.
                if (value)
                {
                    value = await _permissionsUIService.HandleGenericPermission<Permissions.LocationAlways>(true);
                }

                await SetResultAndClose(value);
            }
            catch (Exception ex)
            {
                // Callers awaiting GetResult observe the failure, and the popup is then closed.
                _tcs.TrySetException(ex);
                Log.Error(ex, "Error requesting location permission");
                // The task is already faulted at this point, so this call only closes the popup.
                await SetResultAndClose(false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Any other way of closing resolves awaiting callers with false instead of leaving
            // them waiting.
            if (!_tcs.Task.IsCompleted)
            {
                _tcs.TrySetResult(false);
            }
        }

        private async void Cancel_Click(object sender, EventArgs args)
        {
            await SetResultAndClose(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true to disable the back button
            return true;
        }

        private async Task SetResultAndClose(bool result)
        {
            if (!_tcs.Task.IsCompleted && !_tcs.Task.IsCanceled)
            {
                _tcs.TrySetResult(result);
            }

            // The popup is popped even when the result was set earlier.
            await App.MainNavigationContainer.Navigation.TryPopPopupAsync(true);
        }
    }
}
