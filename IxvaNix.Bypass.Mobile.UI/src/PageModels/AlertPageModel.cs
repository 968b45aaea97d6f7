/*
 * Shows one safety alert on a page and, when the alert asks for it, dismisses it after a set time.
 * Init copies the text, category and image from a SafetyAlertModel into bindable properties and
 * may start a timer. When that timer fires, the callback hands the alert back to the driving-mode
 * router on the main thread. It then cancels, disposes and clears the timer so the page model no
 * longer holds it.
 */
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Routing;
using Serilog;
using System;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
	public class AlertPageModel : OrientationAwareBasePageModel
	{
		/// <summary>
		/// Null unless Init received a model with a positive DisplayTimeSeconds; the elapsed
		/// callback resets it to null after dismissal, so the cleanup block runs once.
		/// </summary>
		private Timer? alertDisplayTimer = null;
		private readonly IDrivingModeRouter uiRouter;

		private string _alertDescription;
		public string AlertDescription
		{
			get => _alertDescription;
			set
			{
				// The ordinal check returns early on an unchanged value, so bindings are notified
				// only on real changes; the other setters here follow the same pattern.
				if (string.Equals(_alertDescription, value, StringComparison.Ordinal)) return;
		
				_alertDescription = value;
				RaisePropertyChanged("AlertDescription");
			}
		}

		private string _alertMessage;
		public string AlertMessage
		{
			get => _alertMessage;
			set
			{
				if (string.Equals(_alertMessage, value, StringComparison.Ordinal)) return;
		
				_alertMessage = value;
				RaisePropertyChanged("AlertMessage");
			}
		}

		private string _alertSecondaryMessage;
		public string AlertSecondaryMessage
		{
			get => _alertSecondaryMessage;
			set
			{
				if (string.Equals(_alertSecondaryMessage, value, StringComparison.Ordinal)) return;
		
				_alertSecondaryMessage = value;
				RaisePropertyChanged("AlertSecondaryMessage");
			}
		}

		private string _alertCategory;
		public string AlertCategory
		{
			get => _alertCategory;
			set
			{
				if (string.Equals(_alertCategory, value, StringComparison.Ordinal)) return;

				_alertCategory = value;
				RaisePropertyChanged("AlertCategory");
			}
		}	
	
		private ImageSource _svgImageSource;
		public ImageSource SVGImageSource
		{
			get => _svgImageSource;
			set
			{
				if (Equals(_svgImageSource, value)) return;
		
				_svgImageSource = value;
				RaisePropertyChanged("SVGImageSource");
			}
		}

		public AlertPageModel(ICoreServices coreServices, INotificationScheduler  notificatonScheduler, IDrivingModeRouter uiRouter) : base(coreServices, notificatonScheduler)
		{
			this.uiRouter = uiRouter;
		}

		public override void Init(object initData)
		{
			base.Init(initData);
	
			// Any other init data leaves every property at its previous value and starts no timer.
			if (!(initData is SafetyAlertModel safetyAlertModel)) return;

			AlertDescription = safetyAlertModel.AlertDescription;
			AlertMessage = safetyAlertModel.AlertMessage;
			AlertSecondaryMessage = safetyAlertModel.AlertSecondaryMessage;
			AlertCategory = safetyAlertModel.AlertCategory;
			SVGImageSource = safetyAlertModel.SVGImageSource;

			// Setup timer to dismiss alert after displaytime, if displaytime > 0, otherwise leave it displayed until the alert is dismissed internally
			if (safetyAlertModel.DisplayTimeSeconds > 0)
			{
				Log.Verbose("AlertPageModel:Init - Displaying Alert for {DisplayTimeSeconds} seconds", safetyAlertModel.DisplayTimeSeconds);
				// The due time is in milliseconds: a DisplayTimeSeconds of 8 gives 8000, and the
				// safety alert model is passed as the callback state.
				alertDisplayTimer = new Timer(OnDisplayAlertTimerElapsed, safetyAlertModel, safetyAlertModel.DisplayTimeSeconds * 1000, 2000);
            }
		}

		private async Task OnDisplayAlertTimerElapsed(object? state)
		{
			Log.Verbose("AlertPageModel:OnDisplayAlertTimerElapsed - Dismissing Alert");

			// Dismissal and timer cleanup both run on the main thread; if state is not a
			// SafetyAlertModel, null is passed to the router.
			await Device.InvokeOnMainThreadAsync(async () =>
			{
				var model = state as SafetyAlertModel;
				await uiRouter.DismissAlertInterface(model?.BaseAlert);

				//This is required since if you try to pop the pages off the stack then the timer is never called to be disposed...bypassing using statement

				if(alertDisplayTimer != null)
				{
					alertDisplayTimer.Cancel();
					alertDisplayTimer.Dispose();
					alertDisplayTimer = null;
				}
			});
		}
	}
}
