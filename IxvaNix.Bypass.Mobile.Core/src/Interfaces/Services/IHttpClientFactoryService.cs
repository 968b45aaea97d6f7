using System;
using System.Net.Http;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	/// <summary>
	/// A service for getting instances of configured HttpClient objects.
	/// </summary>
	public interface IHttpClientFactoryService
    {
		/// <summary>
		/// logContent is on by default, so request and response bodies are logged unless it is set
		/// to false.
		/// </summary>
		HttpClient GetClient(Uri endpoint, string authToken, bool logContent = true);
    }
}
