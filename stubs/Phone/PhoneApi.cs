// Stand-in for the Android phone as tests drive it: launch, the shown page, taps and typing, navigation, lifecycle, what the phone showed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;

namespace StandIn
{
    // A test's user: answers each question with the given function (null answer => nothing given).
    public class ScriptedUser : IPhoneUser
    {
        readonly Func<string, string, string[], string> answer;
        public List<(string Kind, string Prompt)> Asked { get; } = new List<(string, string)>();
        public ScriptedUser(Func<string, string, string[], string> answer) { this.answer = answer; }
        public string Ask(string kind, string prompt, string[] choices)
        {
            lock (Asked) Asked.Add((kind, prompt));
            return answer?.Invoke(kind, prompt, choices);
        }
    }

    public sealed class PhoneApi : IDisposable
    {
        readonly List<(string Kind, string Text)> shown = new List<(string, string)>();
        public Activity Activity { get; private set; }
        public Application App => Application.Current;
        public bool Closed => Activity != null && Activity.IsFinishing;
        public int SettleMs { get; set; } = 100;

        public IReadOnlyList<(string Kind, string Text)> Shown { get { lock (shown) return shown.ToList(); } }
        public event Action<string, string> ShownNow;

        PhoneApi() { Phone.Shown += Record; }

        void Record(string kind, string text)
        {
            lock (shown) shown.Add((kind, text));
            ShownNow?.Invoke(kind, text);
        }

        public void Dispose()
        {
            Phone.Shown -= Record;
            if (Activity != null && !Activity.IsFinishing) Ui(() => Activity.Finish());
        }

        // Android's part: start the head's launcher activity (OnCreate), open the start route if any, then start/resume and show the page.
        public static PhoneApi Launch(string startRoute = null, IPhoneUser user = null, string dataDirectory = null)
        {
            if (dataDirectory != null) Phone.DataDirectory = dataDirectory;
            Phone.User = user;
            DependencyService.Reset(); // a launch is a new process: no services of an earlier launch (stores read from the old data folder)
            Plugin.LocalNotification.NotificationCenter.Rearm(); // the phone keeps scheduled notifications across app runs
            var api = new PhoneApi();
            var launcher = typeof(FOG.Droid.MainActivity).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            try
            {
                UiThread.InvokeAsync(async () =>
                {
                    api.Activity = (Activity)Activator.CreateInstance(launcher);
                    api.Activity.PerformCreate(null);
                    if (!string.IsNullOrWhiteSpace(startRoute)) await Shell.Current.GoToAsync(startRoute);
                    api.Activity.PerformStart();
                    api.Activity.PerformResume();
                    api.RenderOnUi();
                }).GetAwaiter().GetResult();
            }
            catch { Phone.Shown -= api.Record; throw; }
            api.Idle();
            return api;
        }

        void RenderOnUi()
        {
            if (Activity?.IsFinishing != false) return;
            Renderer.Current?.Render(Application.Current?.MainPage);
        }

        // Runs on the UI thread, then waits until the UI thread has nothing more to do.
        public void Ui(Action a) { UiThread.InvokeAsync(() => { a(); RenderOnUi(); }).GetAwaiter().GetResult(); Idle(); }
        public T Ui<T>(Func<T> f) { var r = UiThread.InvokeAsync(f).GetAwaiter().GetResult(); Idle(); return r; }
        public void UiAsync(Func<Task> f) { UiThread.InvokeAsync(async () => { await f(); RenderOnUi(); }).GetAwaiter().GetResult(); Idle(); }

        public void Idle()
        {
            UiThread.Idle();
            if (SettleMs > 0) { Thread.Sleep(SettleMs); UiThread.Idle(); }
            UiThread.InvokeAsync(RenderOnUi).Wait(2000);
            UiThread.Idle();
        }

        // Waits (pumping nothing: the UI thread runs on its own) until cond holds on the UI thread; false on timeout.
        public bool WaitUntil(Func<bool> cond, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                if (UiThread.InvokeAsync(cond).GetAwaiter().GetResult()) { Idle(); return true; }
                Thread.Sleep(50);
            }
            return false;
        }

        public Page CurrentPage => UiThread.InvokeAsync(() => CurrentPageOnUi()).GetAwaiter().GetResult();

        internal static Page CurrentPageOnUi()
        {
            var main = Application.Current?.MainPage;
            if (main is Shell shell) return shell.CurrentPage;
            return main;
        }

        public T Find<T>(string xName) where T : class => UiThread.InvokeAsync(() => CurrentPageOnUi()?.FindByName(xName) as T).GetAwaiter().GetResult();

        public void Go(string route) => UiAsync(() => Shell.Current.GoToAsync(route));

        // Android's back key: the page (then the Shell) handles it; false when there was nothing to go back to.
        public bool Back() => Ui(() =>
        {
            var handled = Application.Current.MainPage.SendBackButtonPressed();
            RenderOnUi();
            return handled;
        });

        public void Sleep() => Ui(() => Activity.PerformStop());
        public void Resume() => Ui(() => { Activity.PerformStart(); Activity.PerformResume(); });
        public void Network(bool on) => Phone.NetworkOn = on;

        public void Tap(Element e) => Ui(() => TapOnUi(e));

        static void TapOnUi(Element e)
        {
            switch (e)
            {
                case Button b: if (b.IsEnabled) b.SendClicked(); return;
                case ImageButton ib: if (ib.IsEnabled) ib.SendClicked(); return;
                case MenuItem mi: if (mi.IsEnabled) mi.Activate(); return;
                case CheckBox cb: if (cb.IsEnabled) cb.IsChecked = !cb.IsChecked; return;
                case Switch sw: if (sw.IsEnabled) sw.IsToggled = !sw.IsToggled; return;
                case RadioButton rb: if (rb.IsEnabled) rb.IsChecked = true; return;
                case InputView iv: iv.Focus(); return;
                case BackButton back: back.Press(); return;
            }
            for (var v = e; v != null && !(v is Page); v = v.Parent)
            {
                if (v is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    if (!view.IsEnabled) return;
                    foreach (var t in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) t.SendTapped(view);
                    return;
                }
                if (v.Parent is ListView lv) { lv.SendItemTapped(v.BindingContext); return; }
                if (v.Parent is SelectableItemsView sv) { sv.SendItemTapped(v.BindingContext); return; }
            }
        }

        public void Type(Element e, string text) => Ui(() =>
        {
            switch (e)
            {
                case Entry en: en.Focus(); en.Text = text; en.SendCompleted(); en.Unfocus(); break;
                case Editor ed: ed.Focus(); ed.Text = text; ed.SendCompleted(); ed.Unfocus(); break;
                case SearchBar sb: sb.Text = text; sb.OnSearchButtonPressed(); break;
                default: throw new ArgumentException("Not a text field: " + e.GetType().Name);
            }
        });

        public void Pick(Element e, string choice) => Ui(() =>
        {
            if (!(e is Picker p)) throw new ArgumentException("Not a picker: " + e.GetType().Name);
            var items = Screen.PickerItems(p);
            var i = items.FindIndex(s => string.Equals(s, choice, StringComparison.OrdinalIgnoreCase));
            if (i < 0 && int.TryParse(choice, out var n) && n >= 1 && n <= items.Count) i = n - 1;
            if (i < 0) throw new ArgumentException($"No item '{choice}' in the picker");
            p.SelectedIndex = i;
        });

        public void Set(Element e, string value) => Ui(() =>
        {
            var ci = CultureInfo.InvariantCulture;
            bool On() => new[] { "on", "yes", "si", "sì", "true", "1", "x" }.Contains(value.Trim().ToLowerInvariant());
            switch (e)
            {
                case Stepper st: st.Value = double.Parse(value.Replace(',', '.'), ci); break;
                case Switch sw: sw.IsToggled = On(); break;
                case CheckBox cb: cb.IsChecked = On(); break;
                case RadioButton rb: rb.IsChecked = On(); break;
                case DatePicker dp: dp.Date = DateTime.ParseExact(value, new[] { "dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd" }, ci, DateTimeStyles.None); break;
                case TimePicker tp: tp.Time = TimeSpan.Parse(value, ci); break;
                case Entry en: en.Text = value; break;
                case Editor ed: ed.Text = value; break;
                default: throw new ArgumentException("Nothing to set on " + e.GetType().Name);
            }
        });

        // The numbered visible elements of the current page (toolbar items first), and the page as text.
        public IReadOnlyList<Element> Elements() => Ui(() => Screen.Collect(CurrentPageOnUi()).Select(x => x.Element).ToList());
        public string Text() => Ui(() => Screen.Text(CurrentPageOnUi()));
        public (string Text, IReadOnlyList<Element> Elements) Snapshot() => Ui(() =>
        {
            var page = CurrentPageOnUi();
            return (Screen.Text(page), (IReadOnlyList<Element>)Screen.Collect(page).Select(x => x.Element).ToList());
        });
        public bool FlyoutIsPresented => Ui(() => (Application.Current.MainPage as Shell)?.FlyoutIsPresented == true);

        // The Shell's flyout entries as the flyout lists them.
        public IReadOnlyList<(string Title, BaseShellItem Item)> Flyout() => Ui(() => Screen.FlyoutEntries(Application.Current.MainPage as Shell));

        // The flyout footer's elements as text, with their depth.
        public IReadOnlyList<(string Text, int Depth)> FlyoutFooter() => Ui(() => Screen.Footer(Application.Current.MainPage as Shell).Select(x => (x.Text, x.Depth)).ToList());

        public void OpenFlyout() => Ui(() => { if (Application.Current.MainPage is Shell s) { s.FlyoutIsPresented = true; _ = s.FlyoutHeaderView; } });

        public void GoFlyout(int index)
        {
            var entries = Flyout();
            if (index < 1 || index > entries.Count) throw new ArgumentOutOfRangeException(nameof(index), "no flyout item " + index);
            UiAsync(() => ((Shell)Application.Current.MainPage).SelectFlyoutItem(entries[index - 1].Item));
        }
    }
}
