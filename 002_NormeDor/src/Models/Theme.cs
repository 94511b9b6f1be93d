/*
 * Holds a primary color as a System.Drawing.Color; the parameterless constructor leaves it at its
 * default value.
 */
using System.Drawing;

namespace NormeDor.Models
{
    public class Theme
    {
        public Color ColorPrimary { get; set; }

        public Theme()
        {
        }

        public Theme(Color colorPrimary)
        {
            ColorPrimary = colorPrimary;
        }
    }
}
