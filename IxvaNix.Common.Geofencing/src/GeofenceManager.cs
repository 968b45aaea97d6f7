using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using IxvaNix.Common.Geofencing.Geofences;
using IxvaNix.Common.Geofencing.Helpers;
using IxvaNix.Common.Gis.Calculations;

namespace IxvaNix.Common.Geofencing
{
	/// <summary>
	/// Singleton manager that tracks registered fences in three sets: all registered fences, fences
	/// currently entered, and nearby fences eligible to be entered.
	/// </summary>
	public class GeofenceManager : IGeofenceManager
	{
		static Lazy<IGeofenceManager> implementation = new Lazy<IGeofenceManager>(() => CreateGeolocator(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

		ConcurrentDictionary<string, RegisteredGeofence> _registeredGeofences = new ConcurrentDictionary<string, RegisteredGeofence>();
		ConcurrentDictionary<string, bool> _activeGeofences = new ConcurrentDictionary<string, bool>();
		/// <summary>
		/// Fences within 65 km of the last registration check point; only these are tested for
		/// entry.
		/// </summary>
		ConcurrentDictionary<string, bool> _nearbyGeofences = new ConcurrentDictionary<string, bool>();
		ConcurrentQueue<string> _newRegistrations = new ConcurrentQueue<string>();
		const int TripPointsTtlSeconds = 30;
		/// <summary>
		/// Static and shared by every manager and every DistanceOverTime trigger, so all fences see
		/// one trip history.
		/// </summary>
		static List<TripPoint> _tripPoints;
		bool _isUpdatingRegistrations;
		TripPoint _lastGeofenceCheckTripPoint;
		TimeSpan TripPointsTtl => TimeSpan.FromSeconds(TripPointsTtlSeconds);
		/// <summary>
		/// Distance in meters the vehicle must move from the last registration check before the
		/// nearby set is rebuilt.
		/// </summary>
		public double TriggerCheckDistance { get; set; } = 10000;
		public double TripTimeThreshold { get; set; } = 8000;

		/// <summary>
		/// Current settings to use for the current platform
		/// </summary>
		public static IGeofenceManager Current
		{
			get
			{
				var ret = implementation.Value;
				if (ret == null)
				{
					throw new Exception("IGeofenceManager NotImplementedInReferenceAssembly");
				}
				return ret;
			}
		}

		/// <summary>
		/// Gets the trip points used to tabulate <see cref="TripPoint.AvgSpeed"/>
		/// </summary>
		public static List<TripPoint> TripPoints
		{
			get
			{
				if (_tripPoints == null)
				{
					_tripPoints = new List<TripPoint>();
				}
				return _tripPoints;
			}
		}

		static IGeofenceManager CreateGeolocator()
		{
			return new GeofenceManager();
		}

		/// <summary>
		/// Adds a geofence to be processed
		/// </summary>
		/// <param name="id">Id of the geofence, to be used to remove the geofence</param>
		/// <param name="fence">IDetectionAlgorithm of the fence to register</param>
		/// <param name="isOneTimeTrigger">If True, the fence will only trigger once</param>
		/// <param name="entered">Callback called when the trip point enters the fence</param>
		/// <param name="exited">Callback called when the trip point exits the fence</param>
		public string RegisterGeofence(string id, IDetectionAlgorithm fence, bool isOneTimeTrigger, GeofenceTriggerCallback entered, GeofenceTriggerCallback exited = null)
		{
			var registeredRegion = new RegisteredGeofence(id, fence, isOneTimeTrigger, entered, exited);

			// Re-registering an existing id replaces the fence but does not queue it again, so its
			// nearby status is left as it was.
			if (_registeredGeofences.ContainsKey(id))
			{
				_registeredGeofences[id] = registeredRegion;
			}
			else
			{
				_registeredGeofences[id] = registeredRegion;
				// New ids are queued so the next ProcessGeofences call can add them to the nearby
				// set without waiting for a full rebuild.
				_newRegistrations.Enqueue(id);
			}
			return registeredRegion.Id;
		}

		/// <summary>
		/// Adds a geofence to be processed with an automatically generated id
		/// </summary>
		/// <param name="fence">IDetectionAlgorithm of the fence to register</param>
		/// <param name="isOneTimeTrigger">If True, the fence will only trigger once</param>
		/// <param name="entered">Callback called when the trip point enters the fence</param>
		/// <param name="exited">Callback called when the trip point exits the fence</param>
		public string RegisterGeofence(IDetectionAlgorithm fence, bool isOneTimeTrigger, GeofenceTriggerCallback entered, GeofenceTriggerCallback exited = null)
		{
			string id = Guid.NewGuid().ToString();
			return RegisterGeofence(id, fence, isOneTimeTrigger, entered, exited);
		}

		/// <summary>
		/// Stops processing the specified fence
		/// </summary>
		/// <param name="id">The id of the fence to remove</param>
		public void UnregisterGeofence(string id)
		{
			// Active and nearby entries are cleared only if the id was actually registered.
			if (ConcurrencyHelper.SafeRemoveConcurrentDictionary(_registeredGeofences, id) != null)
			{
				ConcurrencyHelper.SafeRemoveConcurrentDictionary(_activeGeofences, id);
				ConcurrencyHelper.SafeRemoveConcurrentDictionary(_nearbyGeofences, id);
			}
		}

		/// <summary>
		/// Stop processing all fences
		/// </summary>
		public void UnregisterAllGeofences()
		{
			_registeredGeofences.Clear();
			_activeGeofences.Clear();
			_nearbyGeofences.Clear();
		}

		/// <summary>
		/// Call this method with each new TripPoint in order to update Geofence triggers and registrations.
		/// </summary>
		/// <param name="curTripPoint">The current trip point to use when calculating geofencing points and registrations</param>
		public void ProcessGeofences(TripPoint curTripPoint)
		{
			// The list is shared and static, so adding and trimming happen under one lock to keep
			// readers from seeing a half-pruned list.
			lock (TripPoints)
			{
				TripPoints.Add(curTripPoint);
				// Pruning uses the wall clock, not the new point's timestamp, so points with old
				// timestamps are dropped at once. With a 30 s TTL, a point stamped 31 s ago never
				// stays.
				TripPoints.RemoveAll((t) => DateTime.Now - t.Timestamp > TripPointsTtl);
			}

            // Pending registrations are drained before the enter check so that a fence registered
            // since the last point can fire on this one.
            while (!_newRegistrations.IsEmpty)
            {
                if (_newRegistrations.TryDequeue(out var id))
                {
                    UpdateRegistration(id, curTripPoint);
                }
            }

            // The order matters: the nearby set is refreshed first, then entry is tested, then
            // exit. A fence entered on this point is also tested for exit on the same point.
            CheckForCloseGeofences(curTripPoint);
			CheckGeofenceEnter(curTripPoint);
			CheckGeofenceExit(curTripPoint);
		}

		/// <summary>
		/// Call manually if you are registering a fence with IsOneTimeTrigger = true, in order to test if the fence has triggered
		/// </summary>
		/// <param name="curTripPoint"></param>
		/// <param name="trigger"></param>
		/// <returns>If True, the trigger was just triggered</returns>
		public bool RunOneTimeCheck(TripPoint curTripPoint, IDetectionAlgorithm trigger)
		{
			return trigger.IsMatch(curTripPoint);
		}

		/// <summary>
		/// Returns a list of currently registered fences
		/// </summary>
		/// <returns></returns>
		public List<RegisteredGeofence> GetRegisteredGeofences()
		{
			return _registeredGeofences.Values.ToList();
		}

		void CheckForCloseGeofences(TripPoint curTripPoint)
		{
			var temp = _lastGeofenceCheckTripPoint;
			// On the first point there is no previous check point, so the nearby set is always
			// built.
			if (temp == null)
			{
				UpdateRegistrations(curTripPoint);
				return;
			}

			if (Derived.GetDistance(temp.ToGisPosition(), curTripPoint.ToGisPosition()) >= TriggerCheckDistance)
			{
				UpdateRegistrations(curTripPoint);
			}
		}

		void CheckGeofenceEnter(TripPoint curTripPoint)
		{
			// Only nearby, not-yet-active fences are candidates. TryAdd makes sure a fence that is
			// already active cannot fire enter twice.
			foreach (var key in _nearbyGeofences.Keys.ToArray())
			{
				if (_registeredGeofences.TryGetValue(key, out var value) &&
					value.GeolocationTrigger.IsMatch(curTripPoint) &&
					_activeGeofences.TryAdd(key, true))
				{
					// An entered fence leaves the nearby set so it is not re-tested for entry
					// until it exits.
					ConcurrencyHelper.SafeRemoveConcurrentDictionary(_nearbyGeofences, key);
					value.TriggerIsMatch(this, curTripPoint);
				}
			}
		}

		void CheckGeofenceExit(TripPoint curTripPoint)
		{
			// The keys are copied into an array because entries are removed during the loop.
			foreach (var key in _activeGeofences.Keys.ToArray())
			{
				if (_registeredGeofences.TryGetValue(key, out var value) &&
					!value.GeolocationTrigger.IsStillMatch(curTripPoint) &&
					_activeGeofences.ContainsKey(key))
				{
					ConcurrencyHelper.SafeRemoveConcurrentDictionary(_activeGeofences, key);

					// One-time fences are unregistered on exit. Other fences go back into the
					// nearby set so they can be entered again.
					if (value.IsOneTimeTrigger)
					{
						ConcurrencyHelper.SafeRemoveConcurrentDictionary(_registeredGeofences, key);
					}
					else
					{
						_nearbyGeofences.AddOrUpdate(key, true, (k, v) => true);
					}
					// The exit callback runs after state is updated, so a callback that
					// re-registers or unregisters sees consistent sets.
					value.TriggerIsNoLongerMatch(this, curTripPoint);
				}
			}
		}

		void UpdateRegistrations(TripPoint current)
		{
			// Plain bool reentrancy flag; it prevents nested rebuilds but is not an atomic lock.
			if (_isUpdatingRegistrations)
			{
				return;
			}
			_isUpdatingRegistrations = true;
			_lastGeofenceCheckTripPoint = current;
			Dictionary<string, bool> temp = new Dictionary<string, bool>();
			foreach (var key in _registeredGeofences.Keys.ToArray())
			{
				if (_registeredGeofences.TryGetValue(key, out var value) && IsWithin65Km(current, value))
				{
					temp.Add(key, true);
				}
			}
			// The nearby set is replaced wholesale, so fences farther than 65 km drop out until a
			// later rebuild.
			_nearbyGeofences = new ConcurrentDictionary<string, bool>(temp);
			_isUpdatingRegistrations = false;
		}

		void UpdateRegistration(string id, TripPoint current)
		{
            if (_registeredGeofences.TryGetValue(id, out var value))
            {
                if (IsWithin65Km(current, value))
                {
                    _nearbyGeofences.AddOrUpdate(id, true, (k, v) => true);
                }
            }
		}

		/// <summary>
		/// Returns whether a given point is within 65km of a given geofence
		/// </summary>
		/// <param name="point">The point to compare</param>
		/// <param name="reg">The geofence to compare</param>
		/// <returns></returns>
		bool IsWithin65Km(TripPoint point, RegisteredGeofence reg)
		{
			// 65000 m cutoff measured from the fence's own latitude and longitude, not from its
			// shape.
			return Derived.GetDistance(point.ToGisPosition(), reg.GeolocationTrigger.ToGisPosition()) < 65000;
		}
	}
}
