/*
 * A Xamarin.Forms image source that holds an app's package name as a bindable value; each change
 * of PackageName goes through the property-changed callback to OnSourceChanged, so images using
 * this source reload.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.CustomControls
{
    /// <summary>
    /// An image source naming an installed app by its package name; the platform shows that
    /// app's icon.
    /// </summary>
    [TypeConverter(typeof(PackageNameSourceConverter))]
    public sealed class PackageNameSource : ImageSource
    {
        public static readonly BindableProperty PackageNameProperty = BindableProperty.Create(nameof(PackageName),
            typeof(string), typeof(PackageNameSource), default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((PackageNameSource)bindable).OnSourceChanged());

        public string PackageName
        {
            get => (string)GetValue(PackageNameProperty);
            set => SetValue(PackageNameProperty, value);
        }

        /// <summary>
        /// A null name and an empty name both count as empty.
        /// </summary>
        public override bool IsEmpty => string.IsNullOrEmpty(PackageName);

        public static PackageNameSource FromPackageName(string packageName)
        {
            // The initializer sets the name through the bindable property, so its change callback
            // runs here as well.
            return new PackageNameSource { PackageName = packageName };
        }
    }
}
