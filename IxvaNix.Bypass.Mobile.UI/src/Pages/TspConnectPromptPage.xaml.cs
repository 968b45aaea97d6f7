/*
 * Builds the page's whole layout in code as three stacked sections, each shown or hidden by a
 * boolean on the page model it binds to. Every binding is by property path, so nothing resolves
 * until a BindingContext is assigned elsewhere. Typing in the application-name entry and tapping a
 * suggestion are forwarded to page-model commands through ExecuteCommand, which skips the call
 * when there is no context or the command refuses.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Essentials;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
        [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class TspConnectPromptPage : CenteredContentBasePage
        {
            /// <summary>
            /// Assigned once in BuildLayout, where it wraps the application-name entry.
            /// </summary>
            private Frame EntryFrame;
            private ListView lstSuggest;

            /// <summary>
            /// The layout is built before any BindingContext exists; the path bindings attach now
            /// and take their values once a context is set.
            /// </summary>
            public TspConnectPromptPage()
            {
                Content = BuildLayout();
            }

            private View BuildLayout()
            {
                // Using nameof ties each binding path to a page-model member, so renaming that
                // member breaks the build instead of silently breaking the binding.
                var promptSection = CreateSection(nameof(TspConnectPromptPageModel.ShowPrompt),
                    CreateLabel(nameof(TspConnectPromptPageModel.PromptText)),
                    CreateButton(nameof(TspConnectPromptPageModel.LinkCommand), text: "Link"),
                    CreateButton(nameof(TspConnectPromptPageModel.SkipCommand), text: "Skip"));

                var launchSection = CreateSection(nameof(TspConnectPromptPageModel.ShowLaunchPrompt),
                    CreateLabel(nameof(TspConnectPromptPageModel.LaunchPromptTitle)),
                    CreateLabel(nameof(TspConnectPromptPageModel.LaunchPromptSubText)),
                    CreateButton(nameof(TspConnectPromptPageModel.LaunchTSPAppCommand), nameof(TspConnectPromptPageModel.LaunchTSPAppButtonText)),
                    CreateButton(nameof(TspConnectPromptPageModel.SkipCommand), text: "Skip"));

                var networkErrorSection = CreateSection(nameof(TspConnectPromptPageModel.ShowNetworkConenctionError),
                    CreateLabel(nameof(TspConnectPromptPageModel.PromptErrorText)));

                var applicationErrorSection = CreateSection(nameof(TspConnectPromptPageModel.ShowApplicationConnectionError),
                    CreateLabel(nameof(TspConnectPromptPageModel.AppErrorTitle)),
                    CreateLabel(nameof(TspConnectPromptPageModel.ErrorCode)),
                    CreateLabel(nameof(TspConnectPromptPageModel.PromptErrorText)));

                var appNameEntry = new Entry { Placeholder = "Application name" };
                appNameEntry.SetBinding(Entry.TextProperty, nameof(TspConnectPromptPageModel.ApplicationName));
                // This fires on each keystroke and also when the ApplicationName binding writes
                // into the entry; without a context the cast yields null and ExecuteCommand does
                // nothing.
                appNameEntry.TextChanged += (sender, e) =>
                    ExecuteCommand((BindingContext as TspConnectPromptPageModel)?.AppNameTextChanged, null);

                EntryFrame = new Frame { Content = appNameEntry };

                lstSuggest = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
                // The template binding resolves against each row's item, so the list shows the
                // Name of every item in FilteredList.
                lstSuggest.ItemTemplate.SetBinding(TextCell.TextProperty, nameof(Core.Models.TelematicProviderConfiguration.Name));
                lstSuggest.SetBinding(VisualElement.IsVisibleProperty, nameof(TspConnectPromptPageModel.ShowList));
                lstSuggest.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(TspConnectPromptPageModel.FilteredList));
                lstSuggest.SetBinding(ListView.SelectedItemProperty, nameof(TspConnectPromptPageModel.SelectedApplication));
                // The tapped item is passed as the command parameter, so AppNameSelected receives
                // the row object itself rather than the entry text.
                lstSuggest.ItemTapped += (sender, e) =>
                    ExecuteCommand((BindingContext as TspConnectPromptPageModel)?.AppNameSelected, e.Item);

                var notFoundError = new Label();
                notFoundError.SetBinding(VisualElement.IsVisibleProperty, nameof(TspConnectPromptPageModel.ShowApplicationNotFoundError));

                // The two error sections are nested here, so they can appear only while
                // ShowSelector is also true, whatever their own flags say.
                var selectorSection = CreateSection(nameof(TspConnectPromptPageModel.ShowSelector),
                    networkErrorSection,
                    applicationErrorSection,
                    EntryFrame,
                    lstSuggest,
                    notFoundError,
                    CreateButton(nameof(TspConnectPromptPageModel.LinkAppCommand), nameof(TspConnectPromptPageModel.FinalActionButtonText)),
                    CreateButton(nameof(TspConnectPromptPageModel.SkipCommand), text: "Skip"));

                return new StackLayout
                {
                    Children = { promptSection, launchSection, selectorSection }
                };
            }

            /// <summary>
            /// Children are added in argument order, which is their top-to-bottom display order;
            /// with no children the section is an empty stack that still honours its visibility
            /// binding.
            /// </summary>
            private static StackLayout CreateSection(string visibilityPath, params View[] children)
            {
                var section = new StackLayout();
                section.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
                foreach (var child in children)
                {
                    section.Children.Add(child);
                }
                return section;
            }

            private static Label CreateLabel(string textPath)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, textPath);
                return label;
            }

            /// <summary>
            /// With no textPath the button shows the fixed text.
            /// </summary>
            private static Button CreateButton(string commandPath, string textPath = null, string text = null)
            {
                // The fixed text is set first; when textPath is given the binding then replaces
                // it, so a button can show text or a bound value.
                var button = new Button { Text = text };
                button.SetBinding(Button.CommandProperty, commandPath);
                if (textPath != null)
                {
                    button.SetBinding(Button.TextProperty, textPath);
                }
                return button;
            }

            /// <summary>
            /// Example: a keystroke before the context is set gives a null command and nothing
            /// runs; a command whose CanExecute returns false is likewise skipped.
            /// </summary>
            private static void ExecuteCommand(ICommand command, object parameter)
            {
                if (command != null && command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }
}
