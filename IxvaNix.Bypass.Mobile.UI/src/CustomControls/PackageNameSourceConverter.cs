/*
 * XAML type converter that turns an attribute string into a PackageNameSource through
 * FromPackageName; a null string throws InvalidOperationException, and the message shows that
 * value as empty.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.CustomControls
{
    [TypeConversion(typeof(PackageNameSource))]
    public sealed class PackageNameSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value != null)
            {
                return PackageNameSource.FromPackageName(value);
            }

            throw new InvalidOperationException
                (string.Format("Cannot convert \"{0}\" into {1}", value, typeof(PackageNameSource)));
        }
    }
}
