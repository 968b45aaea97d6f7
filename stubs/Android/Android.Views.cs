// Stands in for the Android platform: Android.Views, Android.Webkit, Android.Widget and
// Android.Text - the native views behind the Forms renderers, the window and toasts. Views keep
// what they are set to; nothing is drawn. A shown toast is printed (Android.Host.Phone.Toasts).
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
    }

    public interface IMenuItem
    {
        Java.Lang.ICharSequence TitleFormatted { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Height { get; set; }
        public int Width { get; set; }
        /// <summary>
        /// Background starts as a transparent ColorDrawable in this stub, while on Android a view
        /// with no background set returns null.
        /// </summary>
        public Drawable Background { get; set; } = new ColorDrawable(Color.Transparent);

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }

        public void ScrollTo(int x, int y)
        {
            int oldX = ScrollX, oldY = ScrollY;
            if (x == oldX && y == oldY)
                return;
            ScrollX = x;
            ScrollY = y;
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, x, y, oldX, oldY));
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                V = v;
                ScrollX = scrollX;
                ScrollY = scrollY;
                OldScrollX = oldScrollX;
                OldScrollY = oldScrollY;
            }

            public View V { get; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }
        public int ContentHeight { get; set; }
        public float Scale { get; set; } = 1f;
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        TextVariationPassword = 0x80,
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }
        public float TextSize { get; set; } = 14f;
        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;
        public int TextCursorDrawable { get; private set; }
        public void SetTextCursorDrawable(int drawable) => TextCursorDrawable = drawable;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        Toast(string text) { Text = text; }

        public string Text { get; }

        /// <summary>
        /// The duration is ignored in this stub, and Show only prints the text; Android shows the
        /// toast for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Phone.Toast(Text);
    }
}
