using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Routing;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// View model for the exit-confirmation popup. A one-second timer closes the popup and sends
    /// CANCEL_EXIT_DRIVING_MODE once 30 ticks have passed.
    /// </summary>
    public class ExitDrivingModeModalPageModel
    {
        public ICommand ExitDrivingModeCommand { get; set; }

        public ICommand CancelModalCommand { get; set; }

		IDrivingModeRouter _drivingModeRouter;
		bool _popupClosed = false;
		Core.Generic.Timer _timer;
		int _openTime = 0;

		public ExitDrivingModeModalPageModel()
		{
			ExitDrivingModeCommand = new Command(async () =>
			{
				await ExitDrivingModeClicked();
			});

			CancelModalCommand = new Command(async () =>
			{
			   await CancelModalClicked();
			});

			_drivingModeRouter = FreshIOC.Container.Resolve<IDrivingModeRouter>();
			// First tick after one second, then one tick per second. At 30 ticks the next tick,
			// about 31 seconds in, cancels the popup.
			_timer = new Core.Generic.Timer(OnTick, null, 1000, 1000);
		}

		~ExitDrivingModeModalPageModel()
		{
			_timer.Dispose();
		}

		private async Task ExitDrivingModeClicked()
		{
			// The timer is stopped before the pop so that a late tick cannot pop the popup a
			// second time.
			_openTime = 0;
			_timer.Dispose();

			await PopupNavigation.Instance.PopAsync();
			await _drivingModeRouter.ExitDrivingMode();

		}

		private async Task CancelModalClicked()
		{
			_openTime = 0;
			_timer.Dispose();
			MessagingCenter.Send(this, "CANCEL_EXIT_DRIVING_MODE");
			await PopupNavigation.Instance.PopAsync();
		}

		private async Task OnTick(object state)
		{
			// Ticks count up to 30. The tick after that resets the count, stops the timer, and
			// cancels the popup as if the user tapped Cancel. Once the popup is closed (a back press
			// closes it without either button) the ticks do nothing.
			_popupClosed = !PopupNavigation.Instance.PopupStack.Any(popup => popup.BindingContext == this);
			if (!_popupClosed && _openTime < 30)
			{
				_openTime++;
			}

			else if (!_popupClosed && _openTime >= 30)
			{
				_openTime = 0;
				_timer.Dispose();
				MessagingCenter.Send(this, "CANCEL_EXIT_DRIVING_MODE");
				await PopupNavigation.Instance.PopAsync();
			}
		}
	}
}
