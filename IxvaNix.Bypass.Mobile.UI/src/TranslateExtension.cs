/*
 * XAML markup extension that turns the Text key into a localized string from the AppResources
 * resources in the assembly that holds PlatformCulture. On iOS and Android the culture comes from
 * the locale configuration service. When the key is missing, lookup tries the key with a platform
 * suffix and then falls back to the key itself.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private const string resourceId = "IxvaNix.Bypass.Mobile.Core.Resources.AppResources";
        /// <summary>
        /// Left null on other platforms, in which case ResourceManager uses the current UI culture.
        /// </summary>
        private readonly CultureInfo ci;

        public TranslateExtension()
        {
            // For WPF and UWP to be able to override the culture of each element
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                // Use the locale configuration service to GetCurrent not "CurrentCulture"
                ci = DependencyService.Get<ILocaleConfigurationService>().GetCurrentCulture();
            }
        }

        public string Text { set; get; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                // A missing key yields an empty string rather than null.
                return string.Empty;
            }

            Assembly assembly = typeof(PlatformCulture).GetTypeInfo().Assembly;
            var resManager = new ResourceManager(resourceId, assembly);
            var returnvalue = resManager.GetString(Text, ci);

            if (returnvalue == null)
            {
                // This is a platform-specific override; for example, Text "Title" on Android looks
                // up "Title_Android".
                var textWithPlatform = Text + "_" + Device.RuntimePlatform;
                returnvalue = resManager.GetString(textWithPlatform, ci);
            }

            // Return Text if still no match found for platform.
            if (returnvalue == null)
            {
                // The raw key is shown, so a missing translation remains visible instead of blank.
                returnvalue = Text;
            }

            return returnvalue;
        }
    }
}
