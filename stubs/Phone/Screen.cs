// Stand-in for the phone's screen: the shown page as numbered lines of text (what a person would see and touch).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace StandIn
{
    // The navigation bar's back button of a page pushed on a Shell section (the page's Shell.BackButtonBehavior, else its Shell's).
    public sealed class BackButton : Element
    {
        Page page;
        BackButtonBehavior behavior;

        internal static BackButton Of(Page page)
        {
            if (!(page?.Parent is ShellSection section) || !section.Stack.Contains(page)) return null;
            var back = new BackButton { page = page };
            for (Element e = page; e != null && back.behavior == null; e = e.Parent) back.behavior = Shell.GetBackButtonBehavior(e);
            return back;
        }

        internal string Text => "[Back] " + (behavior?.IconOverride != null ? Screen.IconName(behavior.IconOverride) : "'" + (behavior?.TextOverride ?? "") + "'");

        // What Shell's back button does: its Command if set, else a pop.
        internal void Press()
        {
            if (behavior?.Command == null) { page.Navigation.PopAsync(); return; }
            if (behavior.Command.CanExecute(behavior.CommandParameter)) behavior.Command.Execute(behavior.CommandParameter);
        }
    }

    public static class Screen
    {
        public static List<(Element Element, string Text, int Depth)> Collect(Page page)
        {
            var list = new List<(Element, string, int)>();
            if (page == null) return list;
            foreach (var t in page.ToolbarItems) list.Add((t, "[Toolbar] " + Quote(t.Text ?? IconName(t.IconImageSource)), 0));
            Walk(page, 0, list);
            if (BackButton.Of(page) is BackButton back) list.Add((back, back.Text, 0));
            return list;
        }

        // The flyout footer's elements, as the open flyout shows them under its items.
        public static List<(Element Element, string Text, int Depth)> Footer(Shell shell)
        {
            var list = new List<(Element, string, int)>();
            if (shell?.FlyoutFooter is Element footer) Walk(footer, 0, list);
            return list;
        }

        static void Walk(Element e, int depth, List<(Element, string, int)> list)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            var text = Describe(e);
            if (text == null && (e.Parent is ListView || e.Parent is SelectableItemsView)) text = "[Row] " + Quote(Summary(e));
            if (text != null) { list.Add((e, text + Tint(e), depth)); depth++; }
            var shown = e is Xamarin.Forms.CarouselView cv && cv.Position >= 0 && cv.Position < cv.RealizedItems.Count ? new[] { cv.RealizedItems[cv.Position] } : e.LogicalChildren;
            foreach (var c in shown) Walk(c, depth, list);
        }

        // The colours the head's effects put on the element's stand-in native control.
        static string Tint(Element e) => Renderer.Current?.GetNative(e) switch
        {
            Android.Widget.ImageView iv when iv.ColorFilter != null => "  {tint " + iv.ColorFilter + "}",
            Android.Widget.TextView tv when tv.HighlightColor != null => "  {tint " + tv.BackgroundTintList + ", highlight " + tv.HighlightColor + "}",
            Android.Widget.TextView tv when tv.CompoundDrawables.Any(d => d?.Tint != null) => "  {icon " + string.Join(", ", tv.CompoundDrawables.Where(d => d?.Tint != null)) + "}",
            _ => ""
        };

        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        public static string Describe(Element e)
        {
            string dis = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Label l: return string.IsNullOrEmpty(l.Text) ? (Tappable(l) ? "[Tap] Label" : null) : (Tappable(l) ? "[Tap] " : "") + Quote(l.Text) + dis;
                case Button b:
                    var over = string.IsNullOrEmpty(b.Text) && b.ImageSource == null && b.Parent != null ? Summary(b.Parent) : "";
                    if (over != "") return "[Button] (over " + Quote(over) + ")" + dis;
                    return "[Button] " + Quote(string.IsNullOrEmpty(b.Text) && b.ImageSource != null ? IconName(b.ImageSource) : b.Text) + dis;
                case ImageButton ib: return "[ImageButton] " + IconName(ib.Source) + dis;
                case MenuItem mi when mi.Parent is Cell: return "[Action] " + Quote(mi.Text) + (mi.IsEnabled ? "" : " (disabled)");
                case Image im: return (Tappable(im) ? "[Tap] " : "") + "Image " + IconName(im.Source);
                case Entry en: return "[Entry] " + Quote(en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text) + Hint(en.Placeholder) + dis;
                case Editor ed: return "[Editor] " + Quote(ed.Text) + Hint(ed.Placeholder) + dis;
                case SearchBar sb: return "[Search] " + Quote(sb.Text) + Hint(sb.Placeholder) + dis;
                case Picker p:
                    var items = PickerItems(p);
                    return "[Picker] " + (p.Title != null ? p.Title + ": " : "") + (p.SelectedIndex >= 0 && p.SelectedIndex < items.Count ? Quote(items[p.SelectedIndex]) : "(none)")
                        + "  {" + string.Join(" | ", items) + "}" + dis;
                case Switch sw: return "[Switch] " + (sw.IsToggled ? "on" : "off") + dis;
                case CheckBox cb: return "[CheckBox] " + (cb.IsChecked ? "[x]" : "[ ]") + dis;
                case RadioButton rb: return "[Radio] " + (rb.IsChecked ? "(o) " : "( ) ") + rb.Content + dis;
                case Stepper st: return "[Stepper] " + st.Value.ToString(CultureInfo.InvariantCulture) + $" ({st.Minimum.ToString(CultureInfo.InvariantCulture)}..{st.Maximum.ToString(CultureInfo.InvariantCulture)})" + dis;
                case DatePicker dp: return "[Date] " + dp.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + dis;
                case TimePicker tp: return "[Time] " + tp.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + dis;
                case ActivityIndicator ai: return ai.IsRunning ? "(attendere...)" : null;
                case WebView wv: return "WebView " + (wv.Source is UrlWebViewSource u ? u.Url : wv.Source is HtmlWebViewSource h ? "(html " + (h.Html?.Length ?? 0) + " chars)" : "(empty)");
                case ListView lv: return "[List] " + lv.Items.Count + " rows";
                case Xamarin.Forms.CarouselView cv: return "[Carousel] " + cv.Items.Count + " items, at " + (cv.Position + 1) + (cv.Items.Count == 0 && cv.EmptyView is string ev && ev != "" ? " " + Quote(ev) : "");
                case global::CarouselView.FormsPlugin.Abstractions.CarouselViewControl cc: return "[Carousel] " + cc.Count + " items, at " + (cc.Position + 1) + ": " + cc.CurrentItem;
                case ItemsView iv: return "[List] " + iv.Items.Count + " items";
            }
            if (Tappable(e)) return "[Tap] " + e.GetType().Name + " " + Quote(Summary(e));
            return null;
        }

        static string Summary(Element e)
        {
            var texts = new List<string>();
            void Go(Element x)
            {
                if (x is VisualElement v && !v.IsVisible) return;
                if (x is Label l && !string.IsNullOrWhiteSpace(l.Text)) texts.Add(l.Text);
                foreach (var c in x.LogicalChildren) Go(c);
            }
            Go(e);
            var s = string.Join(" / ", texts).Replace('\n', ' ');
            return s.Length > 60 ? s.Substring(0, 57) + "..." : s;
        }

        static string Quote(string s) => "'" + (s ?? "").Replace("\n", "\\n") + "'";
        static string Hint(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : " (" + placeholder + ")";

        public static string IconName(ImageSource s) => s switch
        {
            null => "(none)",
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            _ => s.GetType().Name
        };

        public static List<string> PickerItems(Picker p)
        {
            if (p.Items.Count > 0 || p.ItemsSource == null) return p.Items.ToList();
            return p.ItemsSource.Cast<object>().Select(o => o?.ToString()).ToList();
        }

        public static string Text(Page page)
        {
            var sb = new StringBuilder();
            var shell = Application.Current?.MainPage as Shell;
            sb.AppendLine("=== " + (page?.Title ?? "") + " === " + (page?.GetType().Name ?? "(no page)") + (shell?.FlyoutIsPresented == true ? "   [menu open: 'flyout' lists it]" : ""));
            var window = Renderer.Current?.Activity.Window;
            if (window?.StatusBarColor != null || window?.NavigationBarColor != null)
                sb.AppendLine($"    (status bar {window.StatusBarColor}, navigation bar {window.NavigationBarColor})");
            var n = 0;
            foreach (var (_, text, depth) in Collect(page))
                sb.AppendLine($"{++n,3} {new string(' ', depth * 2)}{text}");
            return sb.ToString();
        }

        public static List<(string Title, BaseShellItem Item)> FlyoutEntries(Shell shell) =>
            shell == null ? new List<(string, BaseShellItem)>() : shell.FlyoutItems.Select(i => (TitleOf(i), i)).ToList();

        static string TitleOf(BaseShellItem i) => i.Title ?? (i is ShellItem si ? si.Items.Select(TitleOf).FirstOrDefault() : i is ShellSection ss ? ss.Items.Select(c => c.Title).FirstOrDefault() : null);
    }
}
