using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	/// <summary>
	/// Repository for interacting with the NTP repo. Gets the NTP datetime from the Internet or NTP server.
	/// </summary>
	public interface INtpRepository
    {
		/// <summary>
		/// Gets the time from a network time source.
		/// </summary>
		Task<System.DateTimeOffset> GetNtpTime();
    }
}
