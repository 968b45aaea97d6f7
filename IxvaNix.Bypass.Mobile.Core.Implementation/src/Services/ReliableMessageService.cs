/*
 * Sends bypass and alert events to their repositories and keeps the ones that fail for another
 * try. Geolocation events for one site visit, keyed by site, plate and VIN, are gathered into a
 * BypassEvent, and a station decision message may attach an in-cab notification. A site-exit event
 * closes the visit and sends it. Failed events sit in two lists that are saved under fixed storage
 * keys and reloaded when processing starts. While the app is in the foreground a timer drives
 * OnTick over the lists, and regaining connectivity restarts processing. Events past their expiry
 * are dropped without being sent.
 */
using System;
using Serilog;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Xamarin.Forms;
using Timer = IxvaNix.Bypass.Mobile.Core.Generic.Timer;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class ReliableMessageService : IReliableMessageService
    {
		/// <summary>
		/// Measured from ReliableMessageTimestamp; a bypass event older than this is removed rather
		/// than sent.
		/// </summary>
		private TimeSpan ReliableBypassMessageExpiration = TimeSpan.FromHours(5);

		private TimeSpan ReliableAlertMessageExpiration = TimeSpan.FromDays(14);

		/// <summary>
		/// Visit still being gathered; it stays null until the first geolocation event, and again
		/// after each site exit.
		/// </summary>
		private BypassEvent _currentBE = null;

		private List<BypassEvent> _failedBE = new List<BypassEvent>();

		private List<AlertEvent> _failedAlertEvents = new List<AlertEvent>();

		/// <summary>
		/// Set while OnTick works through the lists so overlapping ticks return at once;
		/// connectivity restarts also wait for it to clear.
		/// </summary>
		private bool _running = false;

		private FileObjectPersistenceService _storageService;

		private IDecisionService _decisionService;

		private IBypassTransactionRepository _bypassTransactionRepository;

		private Timer _timer;

		private IAlertEventRepository _alertEventRepository;

		private IAppLifeCycleService _appLifeCycleService;


		public ReliableMessageService(IDecisionService decisionService, IBypassTransactionRepository bypassTransactionRepository,
		                              IAlertEventRepository alertEventRepository, IAppLifeCycleService appLifeCycleService, FileObjectPersistenceService storageService)
		{
			_decisionService = decisionService;
			_bypassTransactionRepository = bypassTransactionRepository;
			_alertEventRepository = alertEventRepository;
			_appLifeCycleService = appLifeCycleService;
			_storageService = storageService;

			// Decisions published under this message name fill the in-cab notification of the
			// visit in progress.
			MessagingCenter.Subscribe<ISiteListenerService, DecisionResult>(
				this,
				"Messages.Station.Decision",
				OnStationDecision
			);

			_appLifeCycleService.OnStarted += Start;
			_appLifeCycleService.OnForegrounded += OnForeground;
			_appLifeCycleService.OnBackgrounded += OnBackground;
		}

		~ReliableMessageService()
		{
			_appLifeCycleService.OnStarted -= Start;
			_appLifeCycleService.OnForegrounded -= OnForeground;
			_appLifeCycleService.OnBackgrounded -= OnBackground;
		}

		public void OnBackground()
		{
			StopProcessing();
		}

		public void OnForeground()
		{
			StartProcessingAsync();
		}

		public void Start()
		{
			StartProcessingAsync();
		}

		/// <summary>
		/// A null alert sends nothing. A missing vehicle leaves plate, state and VIN null, and a
		/// missing entry or exit point leaves that side's fields unset.
		/// </summary>
		public async Task PostAlertEvent(Alert alert, Vehicle vehicle, TripPoint entry, TripPoint exit)
		{
			if (alert == null)
				return;

			var ae = new AlertEvent()
			{
				ReliableMessageTimestamp = DateTime.Now,
				AlertId = alert.Id,
				AlertLocation = alert,
				Plate = vehicle?.LicensePlate,
				State = vehicle?.BaseState,
				Vin = vehicle?.Vin
			};

			if (entry != null)
			{
				ae.EntryTimestamp = entry.Timestamp;
				ae.EntryLocation = new Geolocation
				{
					Latitude = entry.Latitude,
					Longitude = entry.Longitude
				};
				ae.EntryDirectionOfTravel = GeolocationHelper.GetDirectionFromBearing(entry.Bearing);
			}

			if (exit != null)
			{
				ae.ExitTimestamp = exit.Timestamp;
				ae.ExitLocation = new Geolocation
				{
					Latitude = exit.Latitude,
					Longitude = exit.Longitude
				};
				ae.ExitDirectionOfTravel = GeolocationHelper.GetDirectionFromBearing(exit.Bearing);
			}

			await ProcessAlertEvent(ae);
		}

		public async Task PostGeolocation(GeolocationVehicle evt, DecisionResult result)
		{
			if (evt == null)
				return;

			// The ICN decision is posted only when it is known and the event is an ICN. Its
			// failure is logged and ignored, so the geolocation below is still posted.
			if (result != DecisionResult.Unknown && evt.EventType == GeolocationEventType.Icn)
			{
				try
				{
					var decision = new Decision
					{
						LicensePlateNumber = evt.LicensePlateNumber,
						LicensePlateState = evt.LicensePlateState,
						Vin = evt.Vin,
						SiteId = evt.SiteId,
						Result = result
					};
					await _decisionService.PostDecisionIcn(decision);
				}
				catch (Exception e)
				{
						Log.Warning(e, "Error posting ICN Decision");
				}
			}

			await PostGeolocation(evt);
		}

		public async Task PostGeolocation(GeolocationVehicle evt)
		{
			if (evt == null)
				return;

			if (evt.EventType == GeolocationEventType.Wim)
			{
				var cancellationToken = new System.Threading.CancellationToken();
				// A WIMTimeout of zero or less leaves the default token, which never cancels.
				if (evt.WIMTimeout > 0)
				{
					var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMilliseconds(evt.WIMTimeout));
					cancellationToken = cts.Token;
				}

				// maybe our decision service for some reason can't provide us a decision within the timeout.  If so, we will continue with our flow as if it was basic bypass.  FB-479

				var advDecisionResult = await _decisionService.PostGeolocation(evt, cancellationToken);
				// A null result is answered with a Cancel event stamped with device time. The type
				// is then set back to Wim so the event still fills the WIM slot below.
				if (advDecisionResult == null)
				{
					evt.EventType = GeolocationEventType.Cancel;
					evt.EventLocalDeviceCancellationTimestamp = new DateTimeOffset(DateTime.Now);
					await _decisionService.PostGeolocation(evt, System.Threading.CancellationToken.None);

					evt.EventType = GeolocationEventType.Wim;
				}
			}
			else
			{
				await _decisionService.PostGeolocation(evt, System.Threading.CancellationToken.None);
			}

			// Any change of site, plate or VIN starts a new visit. An unfinished visit is then
			// replaced without being sent.
			if (_currentBE == null || _currentBE.SiteId != evt.SiteId || _currentBE.LicensePlateNumber != evt.LicensePlateNumber || _currentBE.Vin != evt.Vin)
			{
				_currentBE = new BypassEvent
				{
					SiteId = evt.SiteId,
					Vin = evt.Vin,
					LicensePlateNumber = evt.LicensePlateNumber,
					LicensePlateState = evt.LicensePlateState
				};
			}

			// Types not listed here, such as Cancel, attach to no slot.
			switch (evt.EventType)
			{
				case GeolocationEventType.Advanced:
					_currentBE.AdvanceGeolocation = evt;
					break;
				case GeolocationEventType.Wim:
					_currentBE.WimGeolocation = evt;
					break;
				case GeolocationEventType.Icn:
					_currentBE.IcnGeolocation = evt;
					break;
				case GeolocationEventType.Compliance:
					_currentBE.ComplianceGeolocation = evt;
					break;
				case GeolocationEventType.SiteExit:
					_currentBE.SiteExitGeolocation = evt;
					break;
			}

			if (evt.EventType == GeolocationEventType.SiteExit)
			{
				// the event is complete
				var be = _currentBE;
				be.ReliableMessageTimestamp = DateTime.Now;
				_currentBE = null;

				await ProcessBE(be);
			}
		}

		private async Task ProcessAlertEvent(AlertEvent ae)
		{
			// Example: an alert stamped 15 days ago is taken off the queue without being posted.
			if (DateTime.Now - ae.ReliableMessageTimestamp > ReliableAlertMessageExpiration)
			{
				// destroy this message
				await RemoveAlertEventFromQueueAsync(ae);
			}
			else
			{
				try
				{
					await _alertEventRepository.PostEvent(ae);

					await RemoveAlertEventFromQueueAsync(ae);
				}
				catch (Exception e)
				{
						Log.Warning(e, "Error posting alert event");
						await AddAlertEventToQueueAsync(ae);
				}
			}
		}

		private async Task ProcessBE(BypassEvent be)
		{
			// Filled before the expiry check so every sent transaction carries a notification.
			if (be.InCabNotification == null)
			{
				// we didn't receive an ICN decision so we didn't know what the decision was at the time of ICN....  but we know that it happened and thus we want to send the transaction
				// this is due to TCP constraints (366)
				// at the very least we will assume that the user has displayed a notification.... a safe assumption due to our TCP duration (366)
				be.InCabNotification = new IcnEvent
				{
					DisplayedDecision = DecisionResult.Acknowledged,
					EventLocalDeviceTimestamp = DateTimeOffset.Now,
					LicensePlateNumber = be.LicensePlateNumber,
					LicensePlateState = be.LicensePlateState,
					Vin = be.Vin,
					SiteId = be.SiteId
				};
			}

			if (be.IcnGeolocation?.Geolocation != null && be.InCabNotification.GeoLocation == null)
			{
				// geolocation from ICN was not part of API response
				// FB-190
				// we copied over the geolocation from the actual ICN event payload accordingly
				be.InCabNotification.GeoLocation = be.IcnGeolocation.Geolocation;
			}

			// Success or expiry takes the event off the failed queue; a failed post adds it once.
			if (DateTime.Now - be.ReliableMessageTimestamp > ReliableBypassMessageExpiration)
			{
				// destroy this message
				await RemoveBypassEventFromQueueAsync(be);
			}
			else
			{
					try
					{
						await _bypassTransactionRepository.PostTransaction(be);

						await RemoveBypassEventFromQueueAsync(be);
					}
					catch (Exception e)
					{
							Log.Warning(e, "Error posting bypass event");
							await AddBypassEventToQueueAsync(be);
					}
			}
		}


		private async Task OnTick(object state)
		{
			if (_running)
				return;

			_running = true;

			// Snapshots, because ProcessBE and ProcessAlertEvent remove entries from these lists
			// while the loops run.
			foreach (var be in _failedBE.ToArray())
				await ProcessBE(be);

			await PersistBypassEventsAsync();

			foreach (var ae in _failedAlertEvents.ToArray())
				await ProcessAlertEvent(ae);

			await PersistAlertEventsAsync();

			_running = false;
		}

		/// <summary>
		/// A null timer means processing is already stopped.
		/// </summary>
		private void StopProcessing()
		{
			if (_timer == null)
				return;

			_timer.Dispose();
			_timer = null;

			CrossConnectivity.Current.ConnectivityChanged -= HandleConnectivityChanged;
		}

		#region Failed Queues

		private async Task PersistAlertEventsAsync()
		{
			await _storageService.Save("FailedAlertEvents", _failedAlertEvents);
		}

		private async Task AddAlertEventToQueueAsync(AlertEvent evt)
		{
			// Contains relies on the event type's equality, so the same event is queued only once.
			// Each change deletes the stored copy, then saves the whole list.
			if (_failedAlertEvents.Contains(evt) == false)
			{
				_failedAlertEvents.Add(evt);
				_storageService.Delete("FailedAlertEvents");

				await PersistAlertEventsAsync();
			}
		}

		private async Task RemoveAlertEventFromQueueAsync(AlertEvent evt)
		{
			if (_failedAlertEvents.Contains(evt))
			{
				_failedAlertEvents.Remove(evt);
				_storageService.Delete("FailedAlertEvents");

				await PersistAlertEventsAsync();
			}
		}

		private async Task PersistBypassEventsAsync()
		{
			await _storageService.Save("FailedBypassEvents", _failedBE);
		}

		private async Task AddBypassEventToQueueAsync(BypassEvent evt)
		{
			if (_failedBE.Contains(evt) == false)
			{
				_failedBE.Add(evt);
				_storageService.Delete("FailedBypassEvents");

				await PersistBypassEventsAsync();
			}
		}

		private async Task RemoveBypassEventFromQueueAsync(BypassEvent evt)
		{
			if (_failedBE.Contains(evt))
			{
				_failedBE.Remove(evt);
				_storageService.Delete("FailedBypassEvents");

				await PersistBypassEventsAsync();
			}
		}

		#endregion
		private async void StartProcessingAsync()
		{
			// Replaces the in-memory lists with the stored ones; a missing entry gives an empty
			// list.
			var failedBypassEvents = await _storageService.Fetch<List<BypassEvent>>("FailedBypassEvents");
			if (failedBypassEvents == null)
			{
				_failedBE = new List<BypassEvent>();
			}
			else
			{
				_failedBE = failedBypassEvents;
			}

			var failedAlertEvents = await _storageService.Fetch<List<AlertEvent>>("FailedAlertEvents");
			if (failedAlertEvents == null)
			{
				_failedAlertEvents = new List<AlertEvent>();
			}
			else
			{
				_failedAlertEvents = failedAlertEvents;
			}

			_running = false;
			// Removing before adding keeps the handler from being attached twice across restarts.
			CrossConnectivity.Current.ConnectivityChanged -= HandleConnectivityChanged;
			CrossConnectivity.Current.ConnectivityChanged += HandleConnectivityChanged;

			// OnTick goes to the timer with 1000 and 60000.
			_timer = new Timer(OnTick, null, 1000, 60000);
		}


		private void HandleConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			// Restarts only when something is queued, the device is connected and no tick is
			// running. The restart reloads both lists and creates a new timer.
			if (_failedBE.Count + _failedAlertEvents.Count > 0 && e.IsConnected && !_running)
			{
				StopProcessing();
				StartProcessingAsync();
			}
		}

		private void OnStationDecision(ISiteListenerService sender, DecisionResult decision)
		{
			// A decision that arrives with no visit in progress is dropped.
			if (_currentBE != null)
			{
				_currentBE.InCabNotification = new IcnEvent
				{
					DisplayedDecision = decision,
					EventLocalDeviceTimestamp = DateTimeOffset.Now,
					LicensePlateNumber = _currentBE.LicensePlateNumber,
					LicensePlateState = _currentBE.LicensePlateState,
					Vin = _currentBE.Vin,
					SiteId = _currentBE.SiteId
				};
			}
		}
	}
}
