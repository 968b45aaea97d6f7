/*
 * Reads and sets the culture the app uses, as a CultureInfo.
 */
using System.Globalization;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface ILocaleConfigurationService
    {
        CultureInfo GetCurrentCulture();

        void SetCurrentCulture(CultureInfo ci);
    }
}
