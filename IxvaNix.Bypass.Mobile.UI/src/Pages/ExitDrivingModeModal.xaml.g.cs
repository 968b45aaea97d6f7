#pragma warning disable 1591

namespace IxvaNix.Bypass.Mobile.UI.Pages {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages/ExitDrivingModeModal.xaml")]
    public class ExitDrivingModeModal : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Frame MainFrame;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label Label1;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label Label2;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout Stack2;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button Button1;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button Button2;
        
        public ExitDrivingModeModal() {
            this.InitializeComponent();
            this.BindingContext = new global::IxvaNix.Bypass.Mobile.UI.PageModels.ExitDrivingModeModalPageModel();
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

            //Landscape
            if (width > height) {
                //Phone
                if (global::Xamarin.Forms.Device.Idiom == global::Xamarin.Forms.TargetIdiom.Phone) {
                    this.SetLandscapeUiPhone();
                }
                //Tablet
                else if (global::Xamarin.Forms.Device.Idiom == global::Xamarin.Forms.TargetIdiom.Tablet) {
                    this.SetLandscapeUiTablet();
                }
            }
            //Portrait
            else {
                //Phone
                if (global::Xamarin.Forms.Device.Idiom == global::Xamarin.Forms.TargetIdiom.Phone) {
                    this.SetPortraitUiPhone();
                }
                //Tablet
                else if (global::Xamarin.Forms.Device.Idiom == global::Xamarin.Forms.TargetIdiom.Tablet) {
                    this.SetPortraitUiTablet();
                }
            }
        }

        //Landscape - Phone
        private void SetLandscapeUiPhone() {
            this.MainFrame.WidthRequest = 360;
        }

        //Landscape - Tablet
        private void SetLandscapeUiTablet() {
            this.MainFrame.WidthRequest = 460;
            this.MainFrame.Padding = new Xamarin.Forms.Thickness(36d, 36d, 36d, 36d);
            this.Stack2.Margin = new Xamarin.Forms.Thickness(0d, 36d, 0d, 0d);
            this.Stack2.Spacing = 36;
            this.Label1.FontSize = 30 * 1.2d;
            this.Label2.FontSize = 20d;
            this.Button1.HeightRequest = 60d;
            this.Button1.FontSize = 20d;
            this.Button2.FontSize = 20d;
        }

        //Portrait - Phone
        private void SetPortraitUiPhone() {

        }

        //Portrait - Tablet
        private void SetPortraitUiTablet() {
            this.MainFrame.WidthRequest = 460;
            this.MainFrame.Padding = new Xamarin.Forms.Thickness(36d, 36d, 36d, 36d);
            this.Stack2.Margin = new Xamarin.Forms.Thickness(0d, 36d, 0d, 0d);
            this.Stack2.Spacing = 36;
            this.Label1.FontSize = 30 * 1.2d;
            this.Label2.FontSize = 20d;
            this.Button1.HeightRequest = 60d;
            this.Button1.FontSize = 20d;
            this.Button2.FontSize = 20d;
        }

        private static global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider CreateServiceProvider(object[] objectAndParents, object targetProperty, global::Xamarin.Forms.Internals.INameScope nameScope, int lineNumber, int linePosition) {
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider serviceProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider valueTargetProvider = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(objectAndParents, targetProperty, nameScope);
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), valueTargetProvider);
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), valueTargetProvider);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver namespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            namespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
            namespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            namespaceResolver.Add("pages", "clr-namespace:Rg.Plugins.Popup.Pages;assembly=Rg.Plugins.Popup");
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(namespaceResolver, typeof(global::IxvaNix.Bypass.Mobile.UI.Pages.ExitDrivingModeModal).Assembly));
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(lineNumber, linePosition)));
            return serviceProvider;
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery {AssemblyName = typeof(global::IxvaNix.Bypass.Mobile.UI.Pages.ExitDrivingModeModal).Assembly.GetName(), ResourcePath = "Pages/ExitDrivingModeModal.xaml", Instance = this})) {
                this.__InitComponentRuntime();
                return;
            }
            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null))
            {
                __InitComponentRuntime();
                return;
            }
            global::Xamarin.Forms.Xaml.StaticResourceExtension @__mcTag2_1_2 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Label @label = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.Span @__genSpan4 = new global::Xamarin.Forms.Span();
            global::Xamarin.Forms.Span @__genSpan5 = new global::Xamarin.Forms.Span();
            global::Xamarin.Forms.FormattedString @__fmstr3 = new global::Xamarin.Forms.FormattedString();
            global::Xamarin.Forms.Label @label2 = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.Xaml.StaticResourceExtension @__mcTag7_1_2 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.BindingExtension @__bind8 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Button @button = new global::Xamarin.Forms.Button();
            global::Xamarin.Forms.Xaml.StaticResourceExtension @__mcTag9_1_2 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Xaml.BindingExtension @__bind11 = new global::Xamarin.Forms.Xaml.BindingExtension();
            global::Xamarin.Forms.Button @button2 = new global::Xamarin.Forms.Button();
            global::Xamarin.Forms.StackLayout @stackLayout = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.StackLayout @stackLayout2 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Frame @frame = new global::Xamarin.Forms.Frame();
            global::IxvaNix.Bypass.Mobile.UI.Pages.ExitDrivingModeModal @__rootElement = this;
            global::Xamarin.Forms.Internals.INameScope @__nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(@__rootElement);
            if (@__nameScope == null)
                @__nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(@__rootElement, @__nameScope);
            @__nameScope.RegisterName ("MainFrame", @frame);
            if (((global::Xamarin.Forms.Element)@frame).StyleId == null)
                ((global::Xamarin.Forms.Element)@frame).StyleId = "MainFrame";
            @__nameScope.RegisterName ("Label1", @label);
            if (((global::Xamarin.Forms.Element)@label).StyleId == null)
                ((global::Xamarin.Forms.Element)@label).StyleId = "Label1";
            @__nameScope.RegisterName ("Label2", @label2);
            if (((global::Xamarin.Forms.Element)@label2).StyleId == null)
                ((global::Xamarin.Forms.Element)@label2).StyleId = "Label2";
            @__nameScope.RegisterName ("Stack2", @stackLayout);
            if (((global::Xamarin.Forms.Element)@stackLayout).StyleId == null)
                ((global::Xamarin.Forms.Element)@stackLayout).StyleId = "Stack2";
            @__nameScope.RegisterName ("Button1", @button);
            if (((global::Xamarin.Forms.Element)@button).StyleId == null)
                ((global::Xamarin.Forms.Element)@button).StyleId = "Button1";
            @__nameScope.RegisterName ("Button2", @button2);
            if (((global::Xamarin.Forms.Element)@button2).StyleId == null)
                ((global::Xamarin.Forms.Element)@button2).StyleId = "Button2";
            this.MainFrame = @frame;
            this.Label1 = @label;
            this.Label2 = @label2;
            this.Stack2 = @stackLayout;
            this.Button1 = @button;
            this.Button2 = @button2;
            @__rootElement.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Color(0.14117647707462311d, 0.16862745583057404d, 0.19215686619281769d, 0.9333333373069763d));
            @__rootElement.SetValue(global::Rg.Plugins.Popup.Pages.PopupPage.CloseWhenBackgroundIsClickedProperty, false);
            @__rootElement.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "ExitDriveMode");
            ((global::Xamarin.Forms.BindableObject)@frame).SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            ((global::Xamarin.Forms.BindableObject)@frame).SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            ((global::Xamarin.Forms.BindableObject)@frame).SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 320d);
            @__mcTag2_1_2.Key = "White";
            object @__value = @__mcTag2_1_2.ProvideValue(CreateServiceProvider(new object[]{@frame, @__rootElement}, global::Xamarin.Forms.VisualElement.BackgroundColorProperty, @__nameScope, 14, 12));
            ((global::Xamarin.Forms.VisualElement)@frame).BackgroundColor = (global::Xamarin.Forms.Color)@__value;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@__value, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 14, 12);
            ((global::Xamarin.Forms.BindableObject)@frame).SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(24d));
            ((global::Xamarin.Forms.BindableObject)@frame).SetValue(global::Xamarin.Forms.Frame.CornerRadiusProperty, 5f);
            ((global::Xamarin.Forms.BindableObject)@label).SetValue(global::Xamarin.Forms.Label.TextProperty, "Please Confirm");
            ((global::Xamarin.Forms.BindableObject)@label).SetValue(global::Xamarin.Forms.Label.TextColorProperty, new global::Xamarin.Forms.Color(0.14117647707462311d, 0.16862745583057404d, 0.19215686619281769d, 1d));
            ((global::Xamarin.Forms.BindableObject)@label).SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString("30", CreateServiceProvider(new object[]{@label, @stackLayout2, @frame, @__rootElement}, global::Xamarin.Forms.Label.FontSizeProperty, @__nameScope, 21, 20)));
            ((global::Xamarin.Forms.BindableObject)@label).SetValue(global::Xamarin.Forms.Label.FontFamilyProperty, "Roboto#400");
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)@stackLayout2).Children.Add(@label);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@label, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 18, 14);
            ((global::Xamarin.Forms.BindableObject)@label2).SetValue(global::Xamarin.Forms.Label.TextColorProperty, new global::Xamarin.Forms.Color(0.14117647707462311d, 0.16862745583057404d, 0.19215686619281769d, 1d));
            ((global::Xamarin.Forms.BindableObject)@label2).SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString("16", CreateServiceProvider(new object[]{@label2, @stackLayout2, @frame, @__rootElement}, global::Xamarin.Forms.Label.FontSizeProperty, @__nameScope, 25, 20)));
            ((global::Xamarin.Forms.BindableObject)@label2).SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 12d));
            ((global::Xamarin.Forms.BindableObject)@label2).SetValue(global::Xamarin.Forms.Label.LineHeightProperty, 1.5d);
            ((global::Xamarin.Forms.BindableObject)@__genSpan4).SetValue(global::Xamarin.Forms.Span.TextProperty, "This action ends the currently active Driving Mode. ");
            ((global::Xamarin.Forms.FormattedString)@__fmstr3).Spans.Add(@__genSpan4);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@__genSpan4, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 30, 26);
            ((global::Xamarin.Forms.BindableObject)@__genSpan5).SetValue(global::Xamarin.Forms.Span.TextProperty, "Are you sure you want to do this?");
            ((global::Xamarin.Forms.FormattedString)@__fmstr3).Spans.Add(@__genSpan5);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@__genSpan5, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 31, 26);
            ((global::Xamarin.Forms.BindableObject)@label2).SetValue(global::Xamarin.Forms.Label.FormattedTextProperty, @__fmstr3);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@__fmstr3, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 29, 22);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)@stackLayout2).Children.Add(@label2);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@label2, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 23, 14);
            ((global::Xamarin.Forms.BindableObject)@stackLayout).SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 24d, 0d, 0d));
            ((global::Xamarin.Forms.BindableObject)@stackLayout).SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 24d);
            ((global::Xamarin.Forms.BindableObject)@button).SetValue(global::Xamarin.Forms.Button.TextProperty, "End Driving Mode");
            ((global::Xamarin.Forms.BindableObject)@button).SetValue(global::Xamarin.Forms.Button.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString("16", CreateServiceProvider(new object[]{@button, @stackLayout, @stackLayout2, @frame, @__rootElement}, global::Xamarin.Forms.Button.FontSizeProperty, @__nameScope, 39, 25)));
            ((global::Xamarin.Forms.BindableObject)@button).SetValue(global::Xamarin.Forms.Button.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
            ((global::Xamarin.Forms.BindableObject)@button).SetValue(global::Xamarin.Forms.Button.FontFamilyProperty, "Roboto#400");
            ((global::Xamarin.Forms.BindableObject)@button).SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 44d);
            @__mcTag7_1_2.Key = "PrimaryButtonStyle";
            @__value = @__mcTag7_1_2.ProvideValue(CreateServiceProvider(new object[]{@button, @stackLayout, @stackLayout2, @frame, @__rootElement}, global::Xamarin.Forms.VisualElement.StyleProperty, @__nameScope, 43, 25));
            ((global::Xamarin.Forms.NavigableElement)@button).Style = (global::Xamarin.Forms.Style)@__value;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@__value, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 43, 25);
            @__bind8.Path = "ExitDrivingModeCommand";
            global::Xamarin.Forms.BindingBase @__binding8 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)@__bind8).ProvideValue(null);
            ((global::Xamarin.Forms.BindableObject)@button).SetBinding(global::Xamarin.Forms.Button.CommandProperty, @__binding8);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)@stackLayout).Children.Add(@button);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@button, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 37, 18);
            ((global::Xamarin.Forms.BindableObject)@button2).SetValue(global::Xamarin.Forms.Button.TextProperty, "Cancel");
            ((global::Xamarin.Forms.BindableObject)@button2).SetValue(global::Xamarin.Forms.Button.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString("16", CreateServiceProvider(new object[]{@button2, @stackLayout, @stackLayout2, @frame, @__rootElement}, global::Xamarin.Forms.Button.FontSizeProperty, @__nameScope, 47, 25)));
            ((global::Xamarin.Forms.BindableObject)@button2).SetValue(global::Xamarin.Forms.Button.FontFamilyProperty, "Roboto#400");
            ((global::Xamarin.Forms.BindableObject)@button2).SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);
            @__mcTag9_1_2.Key = "PrimaryButtonBackground";
            @__value = @__mcTag9_1_2.ProvideValue(CreateServiceProvider(new object[]{@button2, @stackLayout, @stackLayout2, @frame, @__rootElement}, global::Xamarin.Forms.Button.TextColorProperty, @__nameScope, 50, 25));
            ((global::Xamarin.Forms.Button)@button2).TextColor = (global::Xamarin.Forms.Color)@__value;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@__value, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 50, 25);
            @__bind11.Path = "CancelModalCommand";
            global::Xamarin.Forms.BindingBase @__binding11 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)@__bind11).ProvideValue(null);
            ((global::Xamarin.Forms.BindableObject)@button2).SetBinding(global::Xamarin.Forms.Button.CommandProperty, @__binding11);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)@stackLayout).Children.Add(@button2);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@button2, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 45, 18);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)@stackLayout2).Children.Add(@stackLayout);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@stackLayout, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 35, 14);
            ((global::Xamarin.Forms.BindableObject)@frame).SetValue(global::Xamarin.Forms.ContentView.ContentProperty, @stackLayout2);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@stackLayout2, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 17, 10);
            @__rootElement.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, @frame);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@frame, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 10, 6);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(@__rootElement, new global::System.Uri("Pages/ExitDrivingModeModal.xaml;assembly=IxvaNix.Bypass.Mobile.UI", global::System.UriKind.RelativeOrAbsolute), 3, 2);
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ExitDrivingModeModal));
            MainFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "MainFrame");
            Label1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Label1");
            Label2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Label2");
            Stack2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Stack2");
            Button1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "Button1");
            Button2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "Button2");
        }
    }
}
