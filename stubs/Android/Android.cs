// Stand-in for the Android platform types (Mono.Android bindings) that the head calls: plain objects keeping what is set on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }
        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
        public static implicit operator int(Color c) => c.ToArgb();
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class ColorFilter { }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }
        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
        public override string ToString() => $"{Mode} {Color}";
    }

    public class PorterDuff
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Multiply, Screen }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Drawable(string name) { Name = name; }
        public string Name { get; }
        public int? Tint { get; private set; }
        public void SetTint(int tintColor) => Tint = tintColor;
        public override string ToString() => Tint is int t ? $"{Name} tint {new Color(t)}" : Name;
    }
}

namespace Android.Content.Res
{
    public class ColorStateList
    {
        public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
        public int[][] States { get; }
        public int[] Colors { get; }
        public override string ToString() => string.Join(",", Colors.Select(c => new Android.Graphics.Color(c).ToString()));
    }

    // The app package's assets: the head's Assets folder, copied beside its assembly.
    public class AssetManager
    {
        public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateEnabled = 16842910;
            public const int StateActive = 16842914;
        }
    }
}

namespace Java.Lang
{
    public class Object { }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, IList<string>> stringArrayLists = new Dictionary<string, IList<string>>();
        public void PutStringArrayList(string key, IList<string> value) => stringArrayLists[key] = value;
        public IList<string> GetStringArrayList(string key) => stringArrayLists.TryGetValue(key, out var value) ? value : null;
    }
}

namespace Android.Content
{
    public class Context
    {
        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();
    }

    public class Intent
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        public Intent(string action) { Action = action; }
        public string Action { get; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
    }
}

namespace Android.Media
{
    public enum AudioSource { Mic = 1 }
    public enum OutputFormat { Mpeg4 = 2 }
    public enum AudioEncoder { Aac = 3 }

    // The phone's microphone: the recording is the audio file the phone is given at Stop, written whole to the output file
    // (source, format and encoder are the file's own; no file given, nothing is written).
    public class MediaRecorder
    {
        string outputFile;
        public void SetAudioSource(AudioSource audioSource) { }
        public void SetOutputFormat(OutputFormat outputFormat) { }
        public void SetAudioEncoder(AudioEncoder audioEncoder) { }
        public void SetOutputFile(string path) => outputFile = path;
        public void Prepare() { }
        public void Start() { }
        public void Release() { }

        public void Stop()
        {
            var recorded = StandIn.Phone.Ask("microphone", "Registrazione audio: percorso del file registrato")?.Trim().Trim('"');
            if (!string.IsNullOrEmpty(recorded) && System.IO.File.Exists(recorded)) System.IO.File.Copy(recorded, outputFile, true);
        }
    }
}

namespace Android.Speech
{
    using Android.Content;
    using Android.OS;

    public interface IRecognitionListener
    {
        void OnResults(Bundle results);
    }

    public class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
    }

    // Android's speech recogniser: the words it hears are the ones the phone is given, handed to the listener as the one result
    // (no words given, no result).
    public class SpeechRecognizer
    {
        public const string ResultsRecognition = "results_recognition";
        IRecognitionListener listener;

        public static SpeechRecognizer CreateSpeechRecognizer(Context context) => new SpeechRecognizer();
        public void SetRecognitionListener(IRecognitionListener listener) => this.listener = listener;
        public void StopListening() { }
        public void Cancel() { }
        public void Destroy() => listener = null;

        public void StartListening(Intent recognizerIntent)
        {
            var words = StandIn.Phone.Ask("speech", "Parla ora");
            if (string.IsNullOrWhiteSpace(words)) return;
            var results = new Bundle();
            results.PutStringArrayList(ResultsRecognition, new List<string> { words });
            listener?.OnResults(results);
        }
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    // The web views' cookie store. The stand-in web view keeps no cookies, so RemoveAllCookies removes nothing
    // and calls back at once (with no value, where Android gives whether any were removed).
    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();
        public void RemoveAllCookies(IValueCallback callback) => callback?.OnReceiveValue(null);
    }
}

namespace Android.Views
{
    public class View
    {
        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public void AddView(View child) => children.Add(child);
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
    }

    public class Window
    {
        public Android.Graphics.Color? StatusBarColor { get; private set; }
        public Android.Graphics.Color? NavigationBarColor { get; private set; }
        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
        public void SetNavigationBarColor(Android.Graphics.Color color) => NavigationBarColor = color;
    }
}

namespace Android.Widget
{
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Views;

    public class TextView : View
    {
        public string Text { get; set; }
        public Color? HighlightColor { get; private set; }
        public void SetHighlightColor(Color color) => HighlightColor = color;
        public Drawable[] CompoundDrawables { get; } = new Drawable[4];
        public Drawable[] GetCompoundDrawables() => CompoundDrawables;
    }

    public class EditText : TextView { }
    public class Button : TextView { }

    public class ImageView : View
    {
        public ColorFilter ColorFilter { get; private set; }
        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
    }

    public class ImageButton : ImageView { }
    public class LinearLayout : ViewGroup { }

    public enum ToastLength { Short, Long }

    public class Toast
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => StandIn.Phone.Show("toast", text);
    }
}

namespace Android.App
{
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    // The lifecycle Android drives; the phone calls the Perform* methods as Android's system would.
    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public bool IsFinishing { get; private set; }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        string State = "new";

        public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); State = "created"; }
        public void PerformStart() { if (State == "stopped") OnRestart(); OnStart(); State = "started"; }
        public void PerformResume() { OnResume(); State = "resumed"; }
        public void PerformPause() { if (State == "resumed") { OnPause(); State = "paused"; } }
        public void PerformStop() { PerformPause(); if (State == "paused" || State == "started") { OnStop(); State = "stopped"; } }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            PerformStop();
            OnDestroy();
            State = "destroyed";
            StandIn.Phone.Show("closed", StandIn.Phone.PackageName);
        }
    }
}
