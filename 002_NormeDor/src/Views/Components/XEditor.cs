using Xamarin.Forms;

namespace NormeDor.Views.Components
{
    public class XEditor : Editor
    {
        public XEditor()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }
    }
}
