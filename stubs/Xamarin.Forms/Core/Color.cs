// Stand-in for Xamarin.Forms: Color (RGBA doubles, hex, named colors, System.Drawing interop) and its type converter.
using System;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public readonly struct Color : IEquatable<Color>
    {
        readonly bool isDefault;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        Color(double r, double g, double b, double a, bool isDefault)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); this.isDefault = isDefault;
            if (isDefault) { R = G = B = A = -1; }
        }

        public Color(double r, double g, double b, double a) : this(r, g, b, a, false) { }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color Default => new Color(0, 0, 0, 0, true);

        public double Hue { get { ToHsl(out var h, out _, out _); return h; } }
        public double Saturation { get { ToHsl(out _, out var s, out _); return s; } }
        public double Luminosity { get { ToHsl(out _, out _, out var l); return l; } }

        void ToHsl(out double h, out double s, out double l)
        {
            double max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
            l = (max + min) / 2; h = s = 0;
            if (max == min) return;
            double d = max - min;
            s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
            if (max == R) h = (G - B) / d + (G < B ? 6 : 0);
            else if (max == G) h = (B - R) / d + 2;
            else h = (R - G) / d + 4;
            h /= 6;
        }

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0, 1);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return Default;
            hex = hex.Trim();
            if (hex.StartsWith("#")) hex = hex.Substring(1);
            int H(int i) => int.Parse(hex.Substring(i, 1), NumberStyles.HexNumber) * 17;
            int HH(int i) => int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber);
            try
            {
                switch (hex.Length)
                {
                    case 3: return FromRgb(H(0), H(1), H(2));
                    case 4: return FromRgba(H(1), H(2), H(3), H(0));
                    case 6: return FromRgb(HH(0), HH(2), HH(4));
                    case 8: return FromRgba(HH(2), HH(4), HH(6), HH(0));
                }
            }
            catch (FormatException) { }
            return Default;
        }

        public static bool IsValidHex(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return false;
            var h = hex.Trim().TrimStart('#');
            if (h.Length != 3 && h.Length != 4 && h.Length != 6 && h.Length != 8) return false;
            foreach (var c in h) if (!Uri.IsHexDigit(c)) return false;
            return true;
        }

        static int Byte(double v) => (int)Math.Round(v * 255);
        public string ToHex() => isDefault ? "#00000000" : $"#{Byte(A):X2}{Byte(R):X2}{Byte(G):X2}{Byte(B):X2}";
        public override string ToString() => isDefault ? "[Color: Default]" : string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}, Hue={4}, Saturation={5}, Luminosity={6}]", A, R, G, B, Hue, Saturation, Luminosity);

        public bool Equals(Color o) => isDefault == o.isDefault && (isDefault || (R == o.R && G == o.G && B == o.B && A == o.A));
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A, isDefault);

        public static implicit operator System.Drawing.Color(Color c) =>
            c.isDefault ? System.Drawing.Color.Empty : System.Drawing.Color.FromArgb(Byte(c.A), Byte(c.R), Byte(c.G), Byte(c.B));

        public static implicit operator Color(System.Drawing.Color c) =>
            c.IsEmpty ? Default : FromRgba(c.R, c.G, c.B, c.A);

        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
    }

    public class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) throw new InvalidOperationException("Cannot convert null into Color");
            var v = value.Trim();
            if (v.StartsWith("#") && Color.IsValidHex(v)) return Color.FromHex(v);
            if (v.StartsWith("Color.", StringComparison.OrdinalIgnoreCase)) v = v.Substring(6);
            if (v.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Color.Default;
            var f = typeof(Color).GetField(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null && f.FieldType == typeof(Color)) return (Color)f.GetValue(null);
            if (v.StartsWith("rgb", StringComparison.OrdinalIgnoreCase) && v.Contains("("))
            {
                var inner = v.Substring(v.IndexOf('(') + 1).TrimEnd(')').Split(',');
                double P(int i) => double.Parse(inner[i].Trim().TrimEnd('%'), CultureInfo.InvariantCulture);
                if (inner.Length >= 3) return Color.FromRgba(P(0) / 255, P(1) / 255, P(2) / 255, inner.Length > 3 ? P(3) : 1);
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Color");
        }

        public override string ConvertToInvariantString(object value) => value is Color c ? c.ToHex() : base.ConvertToInvariantString(value);
    }
}
