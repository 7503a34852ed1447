// Stand-in for the phone's touch screen: it lists what the top page shows (texts, fields, buttons,
// list rows with their swipe actions), numbered, and lets a user tap, type, swipe and go back by
// typing commands, as a finger would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace RaldeVik.Stubs.Host
{
    public static class HostTouch
    {
        static readonly List<Action<string>> _targets = new List<Action<string>>();
        static readonly StringBuilder _out = new StringBuilder();

        public const string Help = "commands: show | tap N | type N text | done N | back | answer text | wait ms | quit";

        /// <summary>Runs one command on the main thread and returns what it printed.</summary>
        public static string Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            switch (words[0])
            {
                case "show":
                    return HostPlatform.InvokeAsync(Show).Result;
                case "back":
                    HostPlatform.InvokeAsync(() =>
                    {
                        // As Android's platform does: the top modal page first, popped when it doesn't take the press.
                        Page modal = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();
                        if (!Rg.Plugins.Popup.Popup.SendBackPressed() && !(modal ?? Application.Current.MainPage).SendBackButtonPressed() && modal != null)
                        {
                            Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                    }).Wait();
                    return "";
                case "answer":
                    HostPlatform.Answers.Enqueue(words.Length > 1 ? string.Join(" ", words.Skip(1)) : "");
                    return "";
                case "wait":
                    System.Threading.Thread.Sleep(int.Parse(words[1]));
                    return "";
                case "tap":
                case "type":
                case "done":
                    if (words.Length < 2 || !int.TryParse(words[1], out int n) || n < 0 || n >= _targets.Count)
                    {
                        return "no such number; show first";
                    }
                    string text = words.Length > 2 ? words[2] : "";
                    HostPlatform.InvokeAsync(() => _targets[n](words[0] + " " + text)).Wait();
                    return "";
                default:
                    return Help;
            }
        }

        static string Show()
        {
            _targets.Clear();
            _out.Clear();
            Page top = HostScreen.TopPage;
            _out.AppendLine($"== {top?.GetType().Name}" + (string.IsNullOrEmpty(top?.Title) ? "" : $" \"{top.Title}\""));
            if (top?.Parent is TabbedPage tabs)
            {
                foreach (Page tab in tabs.Children)
                {
                    Line(1, $"#{Target(c => tabs.CurrentPage = tab)} [tab] {tab.Title}" + (tab == top ? " (shown)" : ""));
                }
            }
            if (top != null)
            {
                Walk(top, 1);
            }
            return _out.ToString();
        }

        static void Line(int depth, string text) => _out.Append(' ', depth * 2).AppendLine(text);

        static int Target(Action<string> action)
        {
            _targets.Add(action);
            return _targets.Count - 1;
        }

        static void Walk(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Entry entry:
                    Line(depth, $"#{Target(c => Type(entry, c))} [entry] {entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text)}");
                    return;
                case Editor editor:
                    Line(depth, $"#{Target(c => Type(editor, c))} [editor] {editor.Placeholder}: {editor.Text}");
                    return;
                case Switch sw:
                    Line(depth, $"#{Target(c => sw.IsToggled = !sw.IsToggled)} [switch] {(sw.IsToggled ? "on" : "off")}");
                    return;
                case WebView web:
                    Line(depth, "[web] " + (web.Source as UrlWebViewSource)?.Url);
                    return;
                case Button button:
                    Line(depth, $"#{Target(c => button.SendClicked())} [button] {Printable(button.Text ?? "")}");
                    return;
                case SfListView list:
                    Rows(list, depth);
                    return;
                case RaldeVik.Teacher.Control.WheelView wheel:
                    int w = 0;
                    foreach (object item in wheel.ItemsSource ?? new object[0])
                    {
                        int index = w++;
                        Line(depth, $"#{Target(c => wheel.RaiseOnSeleted(index))} [wheel] {item}" + (index == wheel.SelectedIndex ? " (selected)" : ""));
                    }
                    return;
                case ListView listView:
                    Rows(listView, listView.ItemsSource, listView.ItemTemplate, depth, (item, i) => listView.NotifyRowTapped(i, null));
                    return;
                case ItemsView itemsView when itemsView is CarouselView carousel:
                    Rows(itemsView, itemsView.ItemsSource, itemsView.ItemTemplate, depth, (item, i) => carousel.Position = i);
                    return;
                case ItemsView itemsView when itemsView is SelectableItemsView selectable:
                    Rows(itemsView, itemsView.ItemsSource, itemsView.ItemTemplate, depth, (item, i) => selectable.SelectedItem = item);
                    return;
            }
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
            {
                View view = (View)element;
                Line(depth, $"#{Target(c => tap.SendTapped(view))} [tap] {Describe(element)}");
                return;
            }
            string own = Own(element);
            if (own != null)
            {
                Line(depth, own);
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, depth + (own != null ? 1 : 0));
            }
        }

        static string Own(Element element)
        {
            switch (element)
            {
                case Label label:
                    string text = label.Text ?? string.Concat(label.FormattedText?.Spans.Select(s => s.Text) ?? Enumerable.Empty<string>());
                    return string.IsNullOrWhiteSpace(text) ? null : Printable(text);
                case RaldeVik.Teacher.CheckBox check:
                    return null;
                case RaldeVik.Shared.Control.CircleBadge badge when !badge.ShowNumber:
                    return "(red dot)";
                case Image image when image.Source is UriImageSource uri:
                    return "<" + uri.Uri + ">";
                default:
                    return null;
            }
        }

        /// <summary>The texts, fields and pictures inside a tappable thing, in one line.</summary>
        static string Describe(Element element)
        {
            var parts = new List<string>();
            foreach (Element e in new[] { element }.Concat(element.Descendants()))
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    continue;
                }
                if (e is VisualElement faded && faded.Opacity < 1)
                {
                    parts.Add("(dim)");
                }
                string own = Own(e);
                if (own != null)
                {
                    parts.Add(own);
                }
                else if (e is RaldeVik.Teacher.CheckBox check)
                {
                    parts.Add((check.IsChecked ? "[x] " : "[ ] ") + check.Text);
                }
                else if (e is Image image && (image.Source is FileImageSource || image.Source is UriImageSource))
                {
                    parts.Add("<" + ((image.Source as FileImageSource)?.File ?? ((UriImageSource)image.Source).Uri.ToString()) + ">");
                }
            }
            return string.Join(" | ", parts.Distinct());
        }

        static string Printable(string text) => string.Concat(text.Select(ch => ch >= '\uE000' && ch <= '\uF8FF' ? $"\\u{(int)ch:X4}" : ch.ToString())).Replace("\n", " ");

        static void Type(InputView input, string command)
        {
            string text = command.Substring(command.IndexOf(' ') + 1);
            var focused = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) as BindablePropertyKey;
            if (command.StartsWith("done"))
            {
                (input as Entry)?.SendCompleted();
                return;
            }
            ((IElementController)input).SetValueFromRenderer(focused, true);
            // The whole text is set in one step between focusing and unfocusing, so TextChanged
            // fires once with the full text, where a phone's keyboard raises it per keystroke;
            // Completed comes only from done.
            input.Text = text;
            ((IElementController)input).SetValueFromRenderer(focused, false);
        }

        static void Rows(SfListView list, int depth)
        {
            HeaderOrFooter(list, list.HeaderTemplate, depth);
            IList rows = list.DataSource.DisplayItems;
            for (int i = 0; i < rows.Count; i++)
            {
                object row = rows[i];
                int index = i;
                DataTemplate template = row is GroupResult ? list.GroupHeaderTemplate : list.ItemTemplate;
                View view = Realize(list, template, row);
                // A finger on the row also touches the row's own tap gesture, if its template has one.
                var rowTap = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                Line(depth, $"#{Target(c => { list.RaiseItemTapped(row); rowTap?.SendTapped(view); })} [row {i}] {(view == null ? row.ToString() : Describe(view))}");
                if (view != null)
                {
                    foreach (Element child in ((IElementController)view).LogicalChildren)
                    {
                        WalkTappablesOnly(child, depth + 1, null);
                    }
                }
                if (list.AllowSwiping && list.RightSwipeTemplate != null && !(row is GroupResult))
                {
                    View swipe = Realize(list, list.RightSwipeTemplate, row);
                    if (swipe != null)
                    {
                        WalkTappablesOnly(swipe, depth + 1, () => !list.RaiseSwipeStarted(index));
                    }
                }
            }
            HeaderOrFooter(list, list.FooterTemplate, depth);
        }

        /// <summary>The texts of a list's header or footer, in one line.</summary>
        static void HeaderOrFooter(SfListView list, DataTemplate template, int depth)
        {
            View view = Realize(list, template, list.BindingContext);
            string text = view == null ? "" : Describe(view);
            if (text.Length > 0)
            {
                Line(depth, text);
            }
        }

        static void Rows(View list, IEnumerable items, DataTemplate template, int depth, Action<object, int> tapRow)
        {
            int i = 0;
            foreach (object item in items ?? new object[0])
            {
                int index = i++;
                View view = Realize(list, template, item);
                Line(depth, $"#{Target(c => tapRow(item, index))} [row {index}] {(view == null ? item.ToString() : Describe(view))}" + (list is CarouselView carousel && carousel.Position == index ? " (shown)" : ""));
                if (view != null)
                {
                    WalkTappablesOnly(view, depth + 1, null);
                }
            }
        }

        static void WalkTappablesOnly(Element element, int depth, Func<bool> swipeAllowed)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
            {
                View view = (View)element;
                string label = swipeAllowed != null ? "[swipe, tap]" : "[tap]";
                Line(depth, $"#{Target(c => { if (swipeAllowed == null || swipeAllowed()) tap.SendTapped(view); else Console.WriteLine("[touch] the swipe did not open"); })} {label} {Describe(element)}");
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                WalkTappablesOnly(child, depth, swipeAllowed);
            }
        }

        static View Realize(View list, DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, list);
            }
#pragma warning disable CS0612
            if (template == null || ((Xamarin.Forms.Internals.IDataTemplate)template).LoadTemplate == null)
#pragma warning restore CS0612
            {
                return null;
            }
            // A fresh view is built from the template on every show, not the one the list
            // displays, so any state a tap leaves on it is gone at the next show.
            object content = template.CreateContent();
            View view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
            {
                view.BindingContext = item;
                view.Parent = list;
            }
            return view;
        }
    }
}
