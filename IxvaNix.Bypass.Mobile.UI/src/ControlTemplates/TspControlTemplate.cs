/*
 * A content view exposing three bindable properties, Text, IsConnected and OnTap, plus a
 * ClickCommand built once in the constructor. ClickCommand runs OnClick, which asks the platform
 * launcher to open a fixed web address. Each property setter compares against the stored value
 * first and returns early when nothing changed; otherwise it stores the value and raises
 * PropertyChanged for that name.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.ControlTemplates
{
    public class TspControlTemplate : ContentView
    {
        public TspControlTemplate()
        {
            // Command takes a plain Action, so this async lambda runs fire-and-forget and Execute
            // returns before the launcher finishes.
            ClickCommand = new Command(async () =>
            {
                await OnClick();
            });
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TspControlTemplate), "", BindingMode.OneWay);

        /// <summary>
        /// Defaults to true until a binding or the setter supplies false.
        /// </summary>
        public static readonly BindableProperty IsConnectedProperty = BindableProperty.Create(nameof(IsConnected),
            typeof(bool), typeof(TspControlTemplate), true, BindingMode.OneWay);

        public static readonly BindableProperty OnTapProperty = BindableProperty.Create(nameof(OnTap),
            typeof(ICommand), typeof(TspControlTemplate), null, BindingMode.OneWay);

        public ICommand ClickCommand { get; }

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool IsConnected
        {
            get => (bool) GetValue(IsConnectedProperty);
            set
            {
                if (IsConnected == value)
                {
                    return;
                }

                SetValue(IsConnectedProperty, value);
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public ICommand OnTap
        {
            get => (ICommand) GetValue(OnTapProperty);
            set
            {
                if (Equals(OnTap, value))
                {
                    return;
                }

                SetValue(OnTapProperty, value);
                OnPropertyChanged(nameof(OnTap));
            }
        }

        /// <summary>
        /// The boolean returned by TryOpenAsync is not inspected, so callers only learn that the
        /// attempt finished, not whether anything opened.
        /// </summary>
        public async Task OnClick()
        {
            await Launcher.TryOpenAsync("https://vendor.example/");
        }
    }
}
