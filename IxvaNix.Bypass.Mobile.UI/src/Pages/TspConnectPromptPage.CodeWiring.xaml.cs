/*
 * Connects a prompt page to its page model and builds its list rows in code. The constructor sets
 * the model as the binding context, then chooses the skip and back navigation targets from the
 * model's IsDeadEndErrorCode flag. It binds the action button's text, enabled state and command to
 * model properties. Each list row shows an icon, resolved from the item's PackageName, beside the
 * item's Name.
 */
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class TspConnectPromptPage : CenteredContentBasePage
    {
        public TspConnectPromptPage(TspConnectPromptPageModel pageModel)
        {
            // This must run first: it creates ActionButton, RentalListView and
            // MoveToPreviousPageButton, which the lines below use.
            InitializeComponent();

            BindingContext = pageModel;
            // The flag is read each time the command runs, so skipping goes to
            // ReviewCredentialsPage while IsDeadEndErrorCode is true and to JurisdictionsPage
            // otherwise.
            pageModel.SkipCommand = new Command(() => MoveToPage(pageModel.IsDeadEndErrorCode ? typeof(ReviewCredentialsPage) : typeof(JurisdictionsPage)));
            ActionButton.BindingContext = pageModel;
            RentalListView.BindingContext = pageModel;
            ActionButton.SetBinding(Button.TextProperty, nameof(TspConnectPromptPageModel.FinalActionButtonText));
            // The button stays disabled until AppSelected becomes true.
            ActionButton.SetBinding(Button.IsEnabledProperty, nameof(TspConnectPromptPageModel.AppSelected));
            ActionButton.SetBinding(Button.CommandProperty, nameof(TspConnectPromptPageModel.LinkAppCommand));
            // Unlike the skip command, this flag is read once, at construction, so a later change
            // to IsDeadEndErrorCode does not change the back button.
            MoveToPreviousPageButton.Command = pageModel.IsDeadEndErrorCode ? pageModel.DismissCommand : new Command(() => MoveToPage(typeof(TspConnectPage)));

            // The template runs once per row, and its bindings resolve against that row's item.
            RentalListView.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Rows are a fixed 40 units tall, and the icon column sizes itself to the 25x25
                // image.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var iconSource = new CustomControls.PackageNameSource();
                iconSource.SetBinding(CustomControls.PackageNameSource.PackageNameProperty, "PackageName");

                var appIcon = new Image
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = iconSource,
                };
                Grid.SetColumn(appIcon, 0);
                grid.Children.Add(appIcon);

                var appName = new Label()
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    TextColor = (Color)Application.Current.Resources["PrimaryTextLight"],
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                appName.SetBinding(Label.TextProperty, "Name");
                Grid.SetColumn(appName, 1);
                grid.Children.Add(appName);

                var stacklayout = new StackLayout { Padding = new Thickness(5, 10, 0, 0) };
                stacklayout.Children.Add(grid);
                cell.View = stacklayout;

                return cell;
            });
        }
    }
}
