/*
 * XAML markup extension that looks up its Text key in the shared AppResources resource set. On iOS
 * and Android it uses the culture reported by the platform locale service.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string resourceId = "IxvaNix.Bypass.Mobile.Core.Resources.AppResources";
        public string Text { get; set; }

        public TranslateExtension()
        {
            // On other platforms ci stays null, and ResourceManager then falls back to the current
            // UI culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                ci = DependencyService.Get<ILocaleConfigurationService>().GetCurrentCulture();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty; ;

            var assembly = typeof(IxvaNix.Bypass.Mobile.Core.PlatformCulture).GetTypeInfo().Assembly;
            var resourceManager = new ResourceManager(resourceId, assembly);
            // Lookup order is the plain key, then a platform-suffixed key such as "Title_Android",
            // then the key text itself.
            var translation = resourceManager.GetString(Text, ci);
            if (translation == null)
            {

                var key = Text + "_" + Device.RuntimePlatform;
                translation = resourceManager.GetString(key, ci);
            }
            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }
    }
}
