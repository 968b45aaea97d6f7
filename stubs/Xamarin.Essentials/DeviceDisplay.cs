// Stands in for Xamarin.Essentials DeviceDisplay: the phone's main display (Android.Host.Phone.Display);
// it is landscape when wider than high.
//
// Host API: DeviceDisplay.SetMainDisplayInfo(new DisplayInfo(width, height, density, orientation))
//           - sets Phone.Display (a turn of the phone) and raises MainDisplayInfoChanged on a change.
using System;
using Android.Host;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;

        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var display = Phone.Display;
                // Orientation comes from the sizes only, so a square display counts as portrait;
                // Xamarin.Essentials asks Android for it instead.
                var orientation = display.WidthPixels > display.HeightPixels ? DisplayOrientation.Landscape : DisplayOrientation.Portrait;
                return new DisplayInfo(display.WidthPixels, display.HeightPixels, display.Density, orientation);
            }
        }

        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

        public static void SetMainDisplayInfo(DisplayInfo displayInfo)
        {
            if (displayInfo.Equals(MainDisplayInfo))
                return;
            Phone.Display.WidthPixels = (int)displayInfo.Width;
            Phone.Display.HeightPixels = (int)displayInfo.Height;
            Phone.Display.Density = (float)displayInfo.Density;
            MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(displayInfo));
        }
    }
}
