// Stands in for the Android device's screen: reads what the running app shows from the Xamarin.Forms
// element tree - the main page (its navigation stack), modal pages and popups on top, the visible
// views of the top-most page (labels, buttons, entries, switches, search bars, list items, toolbar
// items) and the open dialogs - one line a view. Read() runs on the main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Host;
using FreshMvvm;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PhoneHost
{
    /// <summary>One view, list item or toolbar item on the screen; Line is null for one only findable (a label inside a list item).</summary>
    public sealed class ShownView
    {
        public string Kind { get; internal set; }
        public object Target { get; internal set; }
        public string AutomationId { get; internal set; }
        public string Text { get; internal set; }
        public string Placeholder { get; internal set; }
        public ListItem Item { get; internal set; }
        public string Line { get; internal set; }
    }

    /// <summary>An item of a ListView (its cell) or of a CollectionView.</summary>
    public sealed class ListItem
    {
        public View List { get; internal set; }
        public object Item { get; internal set; }
        public Cell Cell { get; internal set; }
        public int Group { get; internal set; }
        public int Index { get; internal set; }
    }

    public sealed class ScreenReader
    {
        // Item views of CollectionViews, made once for each item (as the platform keeps them).
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public List<string> Header { get; } = new List<string>();
        public List<ShownView> Views { get; } = new List<ShownView>();
        public List<string> Dialogs { get; } = new List<string>();
        public Page TopPage { get; private set; }

        public override string ToString() =>
            string.Join(Environment.NewLine, Header.Concat(Views.Where(v => v.Line != null).Select(v => v.Line)).Concat(Dialogs));

        public void Read()
        {
            Header.Clear();
            Views.Clear();
            Dialogs.Clear();
            TopPage = null;

            var activity = Phone.CurrentActivity;
            var main = Application.Current?.MainPage;
            if (activity == null)
            {
                Header.Add("== (app closed) ==");
                return;
            }
            if (main == null)
            {
                Header.Add("== (no page) ==");
                return;
            }

            Header.Add($"== {Describe(main)} =={(activity.State == Android.App.Activity.LifecycleState.Resumed ? "" : " (app in background)")}");
            var layers = main.Navigation.ModalStack.Select(page => "modal: " + Describe(page))
                .Concat(PopupNavigation.Instance.PopupStack.Select(page => "popup: " + Describe(page)))
                .ToList();
            for (var i = 0; i < layers.Count; i++)
                Header.Add(layers[i] + (i == layers.Count - 1 ? "  <- top" : ""));

            var top = (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? main.Navigation.ModalStack.LastOrDefault() ?? main;
            var pages = Chain(top);
            TopPage = pages.Last();

            // The title and toolbar items are in the navigation bar: shown by a navigation page whose current page has one.
            var navigation = pages.OfType<NavigationPage>().LastOrDefault();
            if (navigation != null && NavigationPage.GetHasNavigationBar(navigation.CurrentPage) && !(top is Rg.Plugins.Popup.Pages.PopupPage))
            {
                if (!string.IsNullOrEmpty(TopPage.Title))
                    Header.Add("title: " + TopPage.Title);
                foreach (var item in pages.SkipWhile(page => page != navigation).SelectMany(page => page.ToolbarItems))
                    Add(Views, "toolbar", item, item.AutomationId, item.Text, 0, null,
                        (item.Order == ToolbarItemOrder.Secondary ? " (menu)" : "") + (item.IsEnabled ? "" : " (disabled)"));
            }

            if (!TopPage.BackgroundColor.IsDefault)
                Header.Add("background: " + TopPage.BackgroundColor.ToHex());
            Walk(TopPage, 0, null, Views);

            foreach (var dialog in Phone.Dialogs)
                Dialogs.Add("dialog: " + dialog);
        }

        /// <summary>The page and the pages shown inside it (current page of a navigation or tabbed page, flyout detail).</summary>
        static List<Page> Chain(Page page)
        {
            var pages = new List<Page>();
            while (page != null && !pages.Contains(page))
            {
                pages.Add(page);
                page = page is IPageContainer<Page> container ? container.CurrentPage
                    : page is FlyoutPage flyout ? flyout.Detail
                    : null;
            }
            return pages;
        }

        static string Describe(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    var name = navigation is FreshNavigationContainer container ? container.NavigationServiceName : navigation.GetType().Name;
                    return $"{Describe(navigation.CurrentPage)} ({name}, depth {navigation.Navigation.NavigationStack.Count})";
                case TabbedPage tabs:
                    return $"{Describe(tabs.CurrentPage)} (tab {tabs.Children.IndexOf(tabs.CurrentPage) + 1} of {tabs.Children.Count})";
                case FlyoutPage flyout:
                    return $"{Describe(flyout.Detail)} (flyout)";
                case null:
                    return "(none)";
                default:
                    return page.GetType().Name;
            }
        }

        void Walk(Element element, int indent, ListItem item, List<ShownView> into)
        {
            // Only IsVisible hides a view here, so a view with zero opacity, zero size or covered
            // by another is still listed, though a real screen would not show it.
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                        Add(into, "label", label, label.AutomationId, text, indent, item, Tappable(label) ? " (tap)" : "");
                    return;
                case Button button:
                    Add(into, "button", button, button.AutomationId, button.Text, indent, item, button.IsEnabled ? "" : " (disabled)");
                    return;
                case ImageButton imageButton:
                    Add(into, "imagebutton", imageButton, imageButton.AutomationId, null, indent, item, imageButton.IsEnabled ? "" : " (disabled)");
                    return;
                case Entry entry:
                    AddInput(into, "entry", entry, entry.Text, entry.Placeholder, entry.IsPassword, indent, item);
                    return;
                case Editor editor:
                    AddInput(into, "editor", editor, editor.Text, editor.Placeholder, false, indent, item);
                    return;
                case SearchBar search:
                    AddInput(into, "search", search, search.Text, search.Placeholder, false, indent, item);
                    return;
                case Switch toggle:
                    Add(into, "switch", toggle, toggle.AutomationId, toggle.IsToggled ? "on" : "off", indent, item, toggle.IsEnabled ? "" : " (disabled)");
                    return;
                case CheckBox check:
                    Add(into, "checkbox", check, check.AutomationId, check.IsChecked ? "on" : "off", indent, item, check.IsEnabled ? "" : " (disabled)");
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Add(into, "busy", busy, busy.AutomationId, null, indent, item, "");
                    return;
                case ProgressBar progress:
                    Add(into, "progress", progress, progress.AutomationId, progress.Progress.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), indent, item, "");
                    return;
                case WebView web:
                    var source = web.Source is UrlWebViewSource url ? url.Url
                        : web.Source is HtmlWebViewSource html ? $"html ({html.Html?.Length ?? 0} chars)"
                        : "(empty)";
                    Add(into, "web", web, web.AutomationId, source, indent, item, "");
                    return;
                case Image image:
                    if (Tappable(image))
                        Add(into, "image", image, image.AutomationId, null, indent, item, " (tap)");
                    else if (!string.IsNullOrEmpty(image.AutomationId))
                        Add(into, "image", image, image.AutomationId,
                            image.Source is FileImageSource file ? file.File
                            : image.Source is UriImageSource uri ? uri.Uri?.ToString()
                            : image.Source is StreamImageSource ? "stream"
                            : "(empty)", indent, item, "");
                    return;
                case ListView list:
                    WalkList(list, indent, into);
                    return;
                case ItemsView items:
                    WalkItems(items, indent, into);
                    return;
            }

            // A tappable area (a frame or layout with a tap gesture) is shown when it is named.
            if (element is View view && !string.IsNullOrEmpty(view.AutomationId) && Tappable(view))
                Add(into, "area", view, view.AutomationId, null, indent, item, " (tap)");

            foreach (var child in element.LogicalChildren.ToList())
                Walk(child, indent, item, into);
        }

        void WalkList(ListView list, int indent, List<ShownView> into)
        {
            var header = Add(into, "list", list, list.AutomationId, null, indent, null, "");
            var cells = new List<(Cell Cell, int Group, int Index)>();
            var templated = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < templated.Count; g++)
                {
                    var group = ((ITemplatedItemsList<Cell>)templated).GetGroup(g);
                    if (group.HeaderContent is TextCell headerCell && !string.IsNullOrEmpty(headerCell.Text))
                        Add(into, "group", headerCell, null, headerCell.Text, indent + 1, null, "");
                    for (var i = 0; i < group.Count; i++)
                        cells.Add((group[i], g, i));
                }
            }
            else
            {
                for (var i = 0; i < templated.Count; i++)
                    cells.Add((templated[i], 0, i));
            }

            // Every cell is listed, also those a real screen would have scrolled out of sight.
            foreach (var (cell, group, index) in cells)
            {
                var item = new ListItem { List = list, Item = cell.BindingContext, Cell = cell, Group = group, Index = index };
                var children = new List<ShownView>();
                string text = null;
                switch (cell)
                {
                    case ViewCell viewCell:
                        if (viewCell.View == null || !viewCell.View.IsVisible)
                            continue;
                        Walk(viewCell.View, indent + 2, item, children);
                        break;
                    case TextCell textCell:
                        text = string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " | " + textCell.Detail;
                        break;
                    case SwitchCell switchCell:
                        text = switchCell.Text + ": " + (switchCell.On ? "on" : "off");
                        break;
                    case EntryCell entryCell:
                        text = entryCell.Label + ": " + entryCell.Text;
                        break;
                }
                AddItem(into, item, text, Equals(list.SelectedItem, item.Item) && item.Item != null, indent + 1, children);
            }
            header.Line += $" ({cells.Count} items)";
        }

        void WalkItems(ItemsView items, int indent, List<ShownView> into)
        {
            var header = Add(into, "list", items, items.AutomationId, null, indent, null, "");
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (!_itemViews.TryGetValue(items, out var made))
                _itemViews.Add(items, made = new Dictionary<object, View>());

            // Every item of the source gets a view and a line, also those a real screen would have
            // scrolled out of sight and not yet made.
            for (var i = 0; i < source.Count; i++)
            {
                var data = source[i];
                var item = new ListItem { List = items, Item = data, Index = i };
                var children = new List<ShownView>();
                View view = null;
                if (data != null && !made.TryGetValue(data, out view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(data, items) : items.ItemTemplate;
                    view = template?.CreateContent() as View;
                    if (view != null)
                    {
                        view.BindingContext = data;
                        view.Parent = items;
                    }
                    made[data] = view;
                }

                if (view != null)
                {
                    if (!view.IsVisible)
                        continue;
                    Walk(view, indent + 2, item, children);
                }

                var selected = items is SelectableItemsView selectable
                    && (Equals(selectable.SelectedItem, data) || (selectable.SelectedItems?.Contains(data) ?? false));
                AddItem(into, item, view == null ? data?.ToString() : null, selected, indent + 1, children);
            }
            header.Line += $" ({source.Count} items)";
        }

        /// <summary>The item line shows the texts of its labels; its other views follow it, indented.</summary>
        static void AddItem(List<ShownView> into, ListItem item, string text, bool selected, int indent, List<ShownView> children)
        {
            text ??= string.Join(" | ", children.Where(c => c.Kind == "label").Select(c => c.Text));
            Add(into, "item", item.Cell ?? item.Item, null, text, indent, item, selected ? " (selected)" : "");
            foreach (var child in children)
            {
                if (child.Kind == "label" && !Tappable((View)child.Target))
                    child.Line = null;
                into.Add(child);
            }
        }

        static void AddInput(List<ShownView> into, string kind, InputView input, string text, string placeholder, bool password, int indent, ListItem item)
        {
            var shown = password ? new string('*', text?.Length ?? 0) : text ?? "";
            var notes = new List<string>();
            if (!string.IsNullOrEmpty(placeholder))
                notes.Add("placeholder " + placeholder);
            if (password)
                notes.Add("password");
            if (!input.IsEnabled)
                notes.Add("disabled");
            if (input.IsReadOnly)
                notes.Add("read-only");
            var view = Add(into, kind, input, input.AutomationId, text, indent, item, "");
            view.Placeholder = placeholder;
            view.Line = $"{new string(' ', indent * 2)}{kind}{Id(input.AutomationId)}: \"{shown}\"{(notes.Count > 0 ? " (" + string.Join(", ", notes) + ")" : "")}";
        }

        static ShownView Add(List<ShownView> into, string kind, object target, string automationId, string text, int indent, ListItem item, string suffix)
        {
            var view = new ShownView
            {
                Kind = kind,
                Target = target,
                AutomationId = string.IsNullOrEmpty(automationId) ? null : automationId,
                Text = text,
                Item = item,
                Line = $"{new string(' ', indent * 2)}{kind}{Id(automationId)}{(text == null ? "" : ": " + OneLine(text))}{suffix}",
            };
            into.Add(view);
            return view;
        }

        static string Id(string automationId) => string.IsNullOrEmpty(automationId) ? "" : $"[{automationId}]";

        static string OneLine(string text) => text.Replace("\r", "").Replace("\n", " / ").Trim();

        public static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
    }
}
