// Stand-in for Xamarin.Forms.Platform.Android (FormsAppCompatActivity, PlatformEffect, ColorExtensions, renderers) and the Android-side Forms/Essentials Init.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.OS;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static void Init(Android.Content.Context activity, Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }
        public static void Init(Android.App.Activity activity, Bundle bundle) => CurrentActivity = activity;
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((byte)(255 * Clamp(self.R)), (byte)(255 * Clamp(self.G)), (byte)(255 * Clamp(self.B)), (byte)(255 * Clamp(self.A)));
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;
    }

    public abstract class PlatformEffect : Effect
    {
        public global::Android.Views.ViewGroup Container { get; internal set; }
        public AView Control { get; internal set; }
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        bool started, slept;
        StandIn.Renderer Renderer;

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init() before LoadApplication");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            Renderer = new StandIn.Renderer(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started) { started = true; application?.SendStart(); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (slept) { slept = false; application?.SendResume(); }
            Renderer?.Show();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (!slept) { slept = true; application?.SendSleep(); }
        }
    }
}

namespace Xamarin.Forms.Platform.Android.FastRenderers
{
    public class ImageRenderer : global::Android.Widget.ImageView { }
}

namespace StandIn
{
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using global::Android.Views;

    // The stand-in renderer: gives each shown element a native stand-in control and, as its effect control provider,
    // attaches the platform effects its Effects resolve to (RoutingEffect "Group.Name" -> [ExportEffect] type, resolved by Forms).
    public class Renderer
    {
        public static Renderer Current { get; private set; }
        public global::Android.App.Activity Activity { get; }
        public Application Application { get; }
        readonly ConditionalWeakTable<Element, AView> natives = new ConditionalWeakTable<Element, AView>();

        Page shown;

        public Renderer(global::Android.App.Activity activity, Application application)
        {
            Activity = activity; Application = application; Current = this;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage) && shown != null) Show(); };
        }

        // The activity is on screen: its main page appears (a Shell then shows its current page) and is rendered.
        public void Show()
        {
            var page = Application.MainPage;
            if (page != shown)
            {
                if (shown != null)
                {
                    shown.SendDisappearing();
                    if (shown is Shell old) old.Navigated -= OnNavigated;
                }
                shown = page;
                if (page is Shell shell) shell.Navigated += OnNavigated;
            }
            if (page == null) return;
            Render(page);
            page.SendAppearing();
        }

        void OnNavigated(object sender, ShellNavigatedEventArgs e) => Render((Element)sender);

        public AView GetNative(Element element) => element != null && natives.TryGetValue(element, out var v) ? v : null;

        sealed class Provider : IEffectControlProvider
        {
            readonly Renderer renderer; readonly Element element;
            public Provider(Renderer r, Element e) { renderer = r; element = e; }
            public void RegisterEffect(Effect effect)
            {
                var platform = (effect is RoutingEffect re ? re.Inner : effect) as PlatformEffect;
                if (platform != null)
                {
                    platform.Element = element;
                    platform.Control = renderer.GetNative(element);
                    platform.Container = (element.Parent != null ? renderer.GetNative(element.Parent) : null) as ViewGroup;
                }
                effect.SendAttached();
            }
        }

        static AView Create(Element e)
        {
            switch (e)
            {
                case Entry _: case Editor _: case Picker _: case SearchBar _: case DatePicker _: case TimePicker _:
                    return new AndroidX.AppCompat.Widget.AppCompatEditText();
                case Button b:
                    var nb = new AndroidX.AppCompat.Widget.AppCompatButton { Text = b.Text };
                    if (b.ImageSource is FileImageSource f) nb.CompoundDrawables[0] = new global::Android.Graphics.Drawables.Drawable(f.File);
                    return nb;
                case ImageButton _: return new AndroidX.AppCompat.Widget.AppCompatImageButton();
                case Image _: return new Xamarin.Forms.Platform.Android.FastRenderers.ImageRenderer();
                case Label l: return new global::Android.Widget.TextView { Text = l.Text };
                case Stepper _:
                    var ll = new global::Android.Widget.LinearLayout();
                    ll.AddView(new global::Android.Widget.Button { Text = "-" });
                    ll.AddView(new global::Android.Widget.Button { Text = "+" });
                    return ll;
                case Layout _: case Page _: return new ViewGroup();
                default: return new AView();
            }
        }

        // Renders the tree under root (the Shell, the shown page): each element not yet rendered gets its native and its effects.
        public void Render(Element root)
        {
            if (root == null) return;
            var stack = new Stack<Element>();
            var seen = new HashSet<Element>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e == null || !seen.Add(e)) continue;
                if (!natives.TryGetValue(e, out _))
                {
                    natives.Add(e, Create(e));
                    if (e.EffectControlProvider == null) e.EffectControlProvider = new Provider(this, e);
                }
                foreach (var c in e.LogicalChildren) stack.Push(c);
                if (e is Shell shell && shell.CurrentPage != null) stack.Push(shell.CurrentPage);
            }
        }
    }
}
