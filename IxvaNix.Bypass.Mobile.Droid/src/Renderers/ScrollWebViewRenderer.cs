/*
 * Sets ScrollingWebView.IsBottomReached once the user scrolls to within 50 scaled pixels of the
 * end of the page. OnElementChanged stores the element in a static field and hooks the native
 * WebView's scroll event. The handler compares ScrollY with content height times scale, minus the
 * view height and the margin.
 */
using IxvaNix.Bypass.Mobile.UI.CustomControls;
using IxvaNix.Bypass.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using System;
using Android.Content;
using Serilog;

[assembly: ExportRenderer(typeof(ScrollingWebView), typeof(ScrollWebViewRenderer))]
namespace IxvaNix.Bypass.Mobile.Droid.Renderers
{
    public class ScrollWebViewRenderer : WebViewRenderer
    {
        public static ScrollingWebView view;
        public ScrollWebViewRenderer(Android.Content.Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            view = (ScrollingWebView)Element;
            if (Control != null)
            {
                Control.ScrollChange += Control_ScrollChange;
            }
        }

        private void Control_ScrollChange(object sender, Android.Views.View.ScrollChangeEventArgs e)
        {
            var webView = e.V as Android.Webkit.WebView;
            int scaledHeight = (int)Math.Floor(webView.ContentHeight * webView.Scale);
            int height = webView.Height;
            int minBottomSpace = (int)(50 * webView.Scale);
            // Example: ContentHeight 2000, Scale 2 and Height 1600 give 4000 − 1600 − 100 = 2300,
            // so a ScrollY of 2300 or more counts as the bottom.
            int scrollLimit = scaledHeight - height - minBottomSpace;

            if (e.ScrollY >= scrollLimit)
            {
                // The flag is only ever set to true here; because view is static, it is set on the
                // most recently attached element.
                view.IsBottomReached = true;
                Log.Debug("Scroll Bottom Reached");
            }
        }
    }
}
