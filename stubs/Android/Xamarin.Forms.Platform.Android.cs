// Stands in for the Android platform: Xamarin.Forms.Platform.Android - Forms.Init (the platform
// services Xamarin.Forms runs on: main-thread dispatch and timers on the phone's main loop, device
// info, system resources, Application.Properties kept in the app's files), FormsAppCompatActivity
// (loads the Forms Application, turns the activity lifecycle into Application start / sleep / resume,
// hands VIEW links to OnAppLinkRequestReceived, shows page Appearing / Disappearing as the visible
// page changes, handles back, shows alerts, action sheets and prompts as Android.Host.Dialog),
// and the renderer base classes (nothing is drawn; a renderer only holds its element and native view).
//
// Host API: Phone.Dialogs lists the open dialogs, each printed when shown as one line
//   "[alert] Title: Message [Accept | Cancel]"; Dialog.Answer(button) answers it (for a prompt,
//   Answer(text) accepts with that text), Dialog.Cancel() dismisses it as the back key does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>Names the renderer class of a Forms view (kept in the Forms registrar).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;

            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone in this stub; Xamarin.Forms on Android picks Tablet on
            // wide screens.
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new MainLoopTicker());
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            // Only ExportRenderer is registered in this stub; Xamarin.Forms also registers cell,
            // image-source-handler and font attributes, so handlers declared with those are not
            // found here.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        enum Lifecycle { None, OnCreate, OnStart, OnRestart, OnResume, OnPause, OnStop, OnDestroy }

        Application _application;
        Lifecycle _previous, _current;
        List<Page> _shown = new List<Page>();

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Show(new Dialog("alert", args.Title, args.Message,
                new[] { args.Accept, args.Cancel }, button => args.SetResult(button != null && button == args.Accept), () => args.SetResult(false))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Show(new Dialog("action sheet", args.Title, null,
                (args.Buttons ?? new string[0]).Concat(new[] { args.Destruction, args.Cancel }), args.SetResult, () => args.SetResult(args.Cancel))));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Show(new Dialog("prompt", args.Title, args.Message,
                new[] { args.Accept, args.Cancel }, text => args.SetResult(text == args.Cancel ? null : text == args.Accept ? "" : text), () => args.SetResult(null))));

            MainLoop.AfterWork -= ShowVisiblePages;
            MainLoop.AfterWork += ShowVisiblePages;
            CheckForAppLink(Intent);
        }

        protected override void OnNewIntent(global::Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        /// <summary>A VIEW intent with a link reaches Application.OnAppLinkRequestReceived.</summary>
        void CheckForAppLink(global::Android.Content.Intent intent)
        {
            var link = intent?.Data?.ToString();
            if (intent?.Action != global::Android.Content.Intent.ActionView || string.IsNullOrWhiteSpace(link))
                return;
            _application?.SendOnAppLinkRequestReceived(new Uri(link));
        }

        static void Show(Dialog dialog)
        {
            Phone.Dialogs.Add(dialog);
            Phone.Print(dialog.ToString());
        }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Moved(Lifecycle.OnCreate);
        }

        protected override void OnStart() { base.OnStart(); Moved(Lifecycle.OnStart); }
        protected override void OnRestart() { base.OnRestart(); Moved(Lifecycle.OnRestart); }
        protected override void OnResume() { base.OnResume(); Moved(Lifecycle.OnResume); }
        protected override void OnPause() { base.OnPause(); Moved(Lifecycle.OnPause); }
        protected override void OnStop() { base.OnStop(); Moved(Lifecycle.OnStop); }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MainLoop.AfterWork -= ShowVisiblePages;
            base.OnDestroy();
            Moved(Lifecycle.OnDestroy);
        }

        /// <summary>First start: Application.OnStart; restart: OnResume; stop after pause: OnSleep.</summary>
        void Moved(Lifecycle state)
        {
            _previous = _current;
            _current = state;
            if (_application == null)
                return;
            if (_previous == Lifecycle.OnCreate && _current == Lifecycle.OnStart)
                _application.SendStart();
            else if (_previous == Lifecycle.OnRestart && _current == Lifecycle.OnStart)
                _application.SendResume();
            else if (_previous == Lifecycle.OnPause && _current == Lifecycle.OnStop)
                _application.SendSleep();
        }

        /// <summary>Back goes to the top modal page (popped when it does not handle it), else to the main page.</summary>
        public override void OnBackPressed()
        {
            var main = _application?.MainPage;
            if (main == null)
            {
                base.OnBackPressed();
                return;
            }

            var modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
                return;
            }

            if (!main.SendBackButtonPressed())
                base.OnBackPressed();
        }

        /// <summary>The pages on screen (top modal or main page, down through the current pages).</summary>
        public IReadOnlyList<Page> VisiblePages
        {
            get
            {
                var pages = new List<Page>();
                var page = _application?.MainPage;
                var modals = page?.Navigation.ModalStack;
                if (modals != null && modals.Count > 0)
                    page = modals[modals.Count - 1];
                while (page != null && !pages.Contains(page))
                {
                    pages.Add(page);
                    page = page is IPageContainer<Page> container ? container.CurrentPage
                        : page is FlyoutPage flyout ? flyout.Detail
                        : page is MasterDetailPage masterDetail ? masterDetail.Detail
                        : null;
                }
                return pages;
            }
        }

        /// <summary>As the renderers do: pages leaving the screen disappear, pages coming on it are platform-enabled and appear.</summary>
        void ShowVisiblePages()
        {
            if (_application == null || IsDestroyed)
                return;
            var visible = VisiblePages;
            foreach (var page in Enumerable.Reverse(_shown).Where(p => !visible.Contains(p)).ToList())
                page.SendDisappearing();
            var shown = _shown;
            _shown = visible.ToList();
            foreach (var page in visible.Where(p => !shown.Contains(p)))
            {
                page.IsPlatformEnabled = true; // it has a renderer now: alerts it held back are shown
                page.SendAppearing();
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>A renderer holds its Forms element and its native view; SetElement makes the view and tells OnElementChanged.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(global::Android.Content.Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected abstract TNativeView CreateNativeControl();

        public void SetElement(TView element)
        {
            var old = Element;
            Element = element;
            // Unlike the Forms renderers, which set their native view themselves in
            // OnElementChanged, this stub makes Control before OnElementChanged runs and keeps the
            // same view when the element changes.
            Control ??= CreateNativeControl();
            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(global::Android.Content.Context context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(global::Android.Content.Context context) : base(context) { }
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(global::Android.Content.Context context) : base(context) { }
        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, global::Android.Content.Context context, CancellationToken cancelationToken = default);
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            self.IsDefault
                ? global::Android.Graphics.Color.Transparent
                : new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler());

        public bool IsInvokeRequired => !MainLoop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light in this stub; Xamarin.Forms on Android reads the system night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    MainLoop.PostDelayed(Tick, interval);
            }
            MainLoop.PostDelayed(Tick, interval);
        }

        public Ticker CreateTicker() => new MainLoopTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FilesStore(Path.Combine(Phone.DataDirectory, "files"));

        public void OpenUriAction(Uri uri) =>
            Phone.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.OriginalString))
                .AddFlags(global::Android.Content.ActivityFlags.NewTask));

        public void QuitApplication() => Phone.CurrentActivity?.Finish();

        /// <summary>No native view measures here: text is 8 units a character and 20 high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = view.GetType().GetProperty("Text")?.GetValue(view) as string ?? "";
            var width = Math.Min(widthConstraint, Math.Max(40, text.Length * 8));
            var lines = Math.Max(1, Math.Ceiling(text.Length * 8 / Math.Max(1, width)));
            return new SizeRequest(new Size(width, Math.Min(heightConstraint, 20 * lines)));
        }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Orientation stays Portrait in this stub; Xamarin.Forms updates it when the device
        /// configuration changes.
        /// </summary>
        public AndroidDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }

        public override Size PixelScreenSize => new Size(Phone.Display.WidthPixels, Phone.Display.HeightPixels);
        public override Size ScaledScreenSize => new Size(Phone.Display.WidthPixels / ScalingFactor, Phone.Display.HeightPixels / ScalingFactor);
        public override double ScalingFactor => Phone.Display.Density;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty in this stub, so Device.Styles keys such as TitleStyle resolve to nothing;
        /// Xamarin.Forms fills them from the Android theme.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties in the app's private files (PropertyStore.forms), kept across starts.</summary>
    sealed class Deserializer : IDeserializer
    {
        static string FilePath => Path.Combine(Phone.DataDirectory, "PropertyStore.forms");

        static System.Runtime.Serialization.DataContractSerializer Serializer => new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(FilePath))
                return Task.FromResult<IDictionary<string, object>>(null);
            using var stream = File.OpenRead(FilePath);
            return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)Serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using var stream = File.Create(FilePath);
            Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>Animation frames every 16 ms on the main loop while an animation runs.</summary>
    sealed class MainLoopTicker : Ticker
    {
        bool _enabled;

        protected override void EnableTimer()
        {
            if (_enabled)
                return;
            _enabled = true;
            MainLoop.PostDelayed(Frame, TimeSpan.FromMilliseconds(16));
        }

        protected override void DisableTimer() => _enabled = false;

        void Frame()
        {
            if (!_enabled)
                return;
            SendSignals();
            if (_enabled)
                MainLoop.PostDelayed(Frame, TimeSpan.FromMilliseconds(16));
        }
    }

    /// <summary>The app's files folder (Forms keeps its image cache there).</summary>
    sealed class FilesStore : IIsolatedStorageFile
    {
        readonly string _root;

        public FilesStore(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}

namespace Android.Host
{
    /// <summary>An alert, action sheet or prompt on screen, waiting for the user.</summary>
    public sealed class Dialog
    {
        readonly Action<string> _answer;
        readonly Action _cancel;

        internal Dialog(string kind, string title, string message, IEnumerable<string> buttons, Action<string> answer, Action cancel)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            _answer = answer;
            _cancel = cancel;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        public void Answer(string buttonOrText) => Close(() => _answer(buttonOrText));
        public void Cancel() => Close(_cancel);

        void Close(Action result) => MainLoop.Invoke(() =>
        {
            if (Phone.Dialogs.Remove(this))
                result();
        });

        public override string ToString() =>
            $"[{Kind}] {Title}{(string.IsNullOrEmpty(Message) ? "" : ": " + Message)} [{string.Join(" | ", Buttons)}]";
    }
}
