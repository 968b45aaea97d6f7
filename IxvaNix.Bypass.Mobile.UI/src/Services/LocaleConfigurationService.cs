using System.Globalization;
using System.Threading;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.UI.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(LocaleConfigurationService))]
namespace IxvaNix.Bypass.Mobile.UI.Services
{
    /// <summary>
    /// The culture TranslateExtension looks texts up in: the phone's UI culture unless one is set.
    /// </summary>
    public class LocaleConfigurationService : ILocaleConfigurationService
    {
        public CultureInfo GetCurrentCulture()
        {
            return CultureInfo.CurrentUICulture;
        }

        public void SetCurrentCulture(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
