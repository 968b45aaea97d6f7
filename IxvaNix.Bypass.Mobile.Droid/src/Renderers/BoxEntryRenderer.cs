/*
 * Replaces the default renderer for every plain Entry on Android. The native field gets a white
 * background and a plain-text or password input type taken from IsPassword. Its cursor is set in
 * one of two ways by OS level: a blue cursor drawable on SDK 29 and above, or the cursor resource
 * field set to zero through JNI on older versions.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using IxvaNix.Bypass.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(BoxEntryRenderer))]
namespace IxvaNix.Bypass.Mobile.Droid.Renderers
{
    public class BoxEntryRenderer : EntryRenderer
    {
        public BoxEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> args)
        {
            base.OnElementChanged(args);

            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.White);

                // The input type is reassigned on each element change. A password Entry gets the
                // password variation, and every other Entry gets bare ClassText with no variation
                // flags.
                if (args.NewElement.IsPassword)
                {
                    Control.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
                }
                else
                {
                    Control.InputType = Android.Text.InputTypes.ClassText;
                }

                // Android 10+ supports setting the cursor drawable via styles.
                if ((int)Build.VERSION.SdkInt >= 29)
                {
                    Control.SetTextCursorDrawable(Resource.Drawable.CursorStyleBlue);
                }
                else
                {
                    // Android OS < 10 (SDK < 29) is not able to process the VectorDrawable that contains "tint" as android namespace tags. 
                    // It causes the app to crash.
                    var textViewClass = JNIEnv.FindClass(typeof(TextView));
                    // mCursorDrawableRes is a private int field of TextView, as the signature "I"
                    // shows. Its field id is looked up so the value can be written directly, since
                    // SetTextCursorDrawable exists only from SDK 29.
                    var mCursorDrawableResProperty = JNIEnv.GetFieldID(textViewClass, "mCursorDrawableRes", "I");
                    JNIEnv.SetField(Control.Handle, mCursorDrawableResProperty, 0);
                }
            }
        }
    }
}
