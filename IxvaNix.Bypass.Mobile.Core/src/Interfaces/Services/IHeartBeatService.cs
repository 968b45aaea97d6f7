using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	/// <summary>
	/// Tells the provider that the app is working.
	/// </summary>
	public interface IHeartBeatService
	{
		/// <summary>
		/// Sends a heartbeat ping to the Service Provider that all is well with the app.
		/// </summary>
		/// <returns>Task.</returns>
		Task SendInMotionHeartbeatEvent();
	}
}
