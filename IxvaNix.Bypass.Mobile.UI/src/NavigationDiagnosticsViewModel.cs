/*
 * Holds navigation diagnostics as preformatted display strings plus a count of tracked points. The
 * PropertyChanged attribute weaves change notification into every setter, raising the declared
 * PropertyChanged event.
 */
using System.ComponentModel;
using PropertyChanged;

namespace IxvaNix.Bypass.Mobile.UI
{
    [AddINotifyPropertyChangedInterface]
    public class NavigationDiagnosticsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string AverageSpeed { get; set; }
        public string AverageDirection { get; set; }
        public string AverageBearing { get; set; }

        public string CurrentSpeed { get; set; }
        public string CurrentDirection { get; set; }
        public string CurrentBearing { get; set; }
        public string CurrentDistance { get; set; }

        public string TotalBearing { get; set; }
        public string TotalDirection { get; set; }
        public string TotalDistance { get; set; }

        public int TrackedPoints { get; set; }
    }
}
