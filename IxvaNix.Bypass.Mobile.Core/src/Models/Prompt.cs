/*
 * Holds a prompt's title, subtitle, body text, positive and negative button labels and an Image
 * flag, and exposes a PropertyChanged event for binding.
 */
using System.ComponentModel;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class Prompt : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Image { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Text { get; set; }
        public string PositiveText { get; set; }
        public string NegativeText { get; set; }
    }
}
