// Stand-in for the AndroidX (Jetpack) bindings the head uses, and FFImageLoading's Android platform namespace.
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatButton : Android.Widget.Button { }
    public class AppCompatImageButton : Android.Widget.ImageButton { }
    public class AppCompatEditText : Android.Widget.EditText { }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static class DrawableCompat
    {
        public static global::Android.Graphics.Drawables.Drawable Wrap(global::Android.Graphics.Drawables.Drawable drawable) => drawable;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat { } // the head imports the namespace only
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool Initialized { get; private set; }
        public static void Init(bool? enableFastRenderer) => Initialized = true;
    }
}
