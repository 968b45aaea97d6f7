/*
 * Renders BorderlessEntry on Android. Painting the native field with the element's background
 * colour replaces the default background drawable, which removes its underline. The text size is
 * set one below FontSize; for example, FontSize 16 gives 15.
 */
using Android.Content;
using Android.Widget;
using IxvaNix.Bypass.Mobile.Droid.Renderers;
using IxvaNix.Bypass.Mobile.UI.CustomControls;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(BorderlessEntry), typeof(BorderlessEntryRenderer))]
namespace IxvaNix.Bypass.Mobile.Droid.Renderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// The context comes from the CurrentActivity plugin, not from a constructor argument.
        /// </summary>
        public BorderlessEntryRenderer() : base(CrossCurrentActivity.Current.Activity)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetBackgroundColor(e.NewElement.BackgroundColor.ToAndroid());
                if (Element is BorderlessEntry customEntry)
                {
                    ((TextView)Control).TextSize = (float)customEntry.FontSize - 1;
                }
            }
        }
    }
}
