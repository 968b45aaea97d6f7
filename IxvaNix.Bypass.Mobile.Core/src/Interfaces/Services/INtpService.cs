using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	public interface INtpService
    {
		/// <summary>
		/// Gets the network time.
		/// </summary>
		/// <returns>The ntp time.</returns>
		/// <param name="forceRefresh">If set to <c>true</c> force refresh.</param>
		/// <param name="currentTime"></param>
		Task<NtpTimestamp> GetNtpTime(bool forceRefresh, DateTimeOffset currentTime);
    }
}
