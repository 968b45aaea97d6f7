/*
 * Colours the underline of LineEntry fields by tinting the native field's background drawable with
 * BorderColor. SrcAtop keeps the colour within the drawable's own shape.
 */
using IxvaNix.Bypass.Mobile.UI.CustomControls;
using IxvaNix.Bypass.Mobile.Droid.Renderers;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Graphics;

[assembly: ExportRenderer(typeof(LineEntry), typeof(LineEntryRenderer))]
namespace IxvaNix.Bypass.Mobile.Droid.Renderers
{
    public class LineEntryRenderer : EntryRenderer
    {
        public LineEntryRenderer() : base(CrossCurrentActivity.Current.Activity)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The tint is applied only when an element is first attached. A replaced element,
            // where OldElement is set, returns early, and so does a missing control or element.
            if (Control == null || Element == null || e.OldElement != null)
            {
                return;
            }

            LineEntry entry = ((LineEntry)Element);
            Android.Graphics.Color col = entry.BorderColor.ToAndroid();
            Control.Background.SetColorFilter(col, PorterDuff.Mode.SrcAtop);
        }
    }
}
