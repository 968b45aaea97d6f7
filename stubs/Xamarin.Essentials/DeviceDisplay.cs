// Stands in for Xamarin.Essentials DeviceDisplay: the phone's main display, a 1080 x 2340 pixel
// portrait screen at density 2.625 until the phone stand-in sets another (a turn of the phone).
//
// Host API: DeviceDisplay.SetMainDisplayInfo(new DisplayInfo(width, height, density, orientation))
//           - raises MainDisplayInfoChanged on a change.
using System;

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
        public static DisplayInfo MainDisplayInfo { get; private set; } = new DisplayInfo(1080, 2340, 2.625, DisplayOrientation.Portrait);

        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

        public static void SetMainDisplayInfo(DisplayInfo displayInfo)
        {
            if (displayInfo.Equals(MainDisplayInfo))
                return;
            MainDisplayInfo = displayInfo;
            MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(displayInfo));
        }
    }
}
