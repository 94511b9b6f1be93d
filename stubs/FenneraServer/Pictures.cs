// Stand-in for the Fennera platform web API: the Fila Via pictures (queue icons open/closed and the ticket), drawn with SkiaSharp.
using System;
using SkiaSharp;

namespace FenneraServer
{
    public static class Pictures
    {
        static readonly SKTypeface Bold = SKTypeface.FromFamilyName("DejaVu Sans", SKFontStyle.Bold) ?? SKTypeface.Default;
        static readonly SKTypeface Regular = SKTypeface.FromFamilyName("DejaVu Sans") ?? SKTypeface.Default;

        static byte[] Draw(int width, int height, Action<SKCanvas> draw)
        {
            using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            surface.Canvas.Clear(SKColors.Transparent);
            draw(surface.Canvas);
            using var image = surface.Snapshot();
            using var png = image.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }

        static void Text(SKCanvas canvas, string text, float x, float y, float size, SKColor color, bool bold = false)
        {
            using var font = new SKFont(bold ? Bold : Regular, size);
            using var paint = new SKPaint { Color = color, IsAntialias = true };
            canvas.DrawText(text ?? "", x, y, SKTextAlign.Center, font, paint);
        }

        public static byte[] QueueIcon(string code, bool open) => Draw(96, 96, c =>
        {
            var color = open ? new SKColor(0x2E, 0x7D, 0x32) : new SKColor(0x9E, 0x9E, 0x9E);
            using var fill = new SKPaint { Color = color, IsAntialias = true };
            c.DrawRoundRect(new SKRect(4, 4, 92, 92), 18, 18, fill);
            Text(c, code, 48, 66, 52, SKColors.White, true);
            if (!open)
            {
                using var bar = new SKPaint { Color = new SKColor(0xC6, 0x28, 0x28), StrokeWidth = 8, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round };
                c.DrawLine(16, 80, 80, 16, bar);
            }
        });

        public static byte[] Ticket(string facility, string queue, string number, DateTime issued, int ahead) => Draw(400, 560, c =>
        {
            using var paper = new SKPaint { Color = SKColors.White, IsAntialias = true };
            using var band = new SKPaint { Color = new SKColor(0x15, 0x65, 0xC0), IsAntialias = true };
            using var border = new SKPaint { Color = new SKColor(0x15, 0x65, 0xC0), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 4 };
            c.DrawRoundRect(new SKRect(2, 2, 398, 558), 16, 16, paper);
            c.DrawRect(new SKRect(2, 2, 398, 92), band);
            c.DrawRoundRect(new SKRect(2, 2, 398, 558), 16, 16, border);
            Text(c, facility, 200, 44, 24, SKColors.White, true);
            Text(c, "FILA VIA", 200, 78, 20, SKColors.White);
            Text(c, queue, 200, 150, 26, SKColors.Black, true);
            Text(c, "Il tuo numero", 200, 210, 22, SKColors.DimGray);
            Text(c, number, 200, 330, 110, new SKColor(0x15, 0x65, 0xC0), true);
            Text(c, ahead == 0 ? "Primo biglietto della giornata" : ahead == 1 ? "1 biglietto emesso prima del tuo" : ahead + " biglietti emessi prima del tuo", 200, 400, 20, SKColors.Black);
            Text(c, "Emesso il " + issued.ToString("dd/MM/yyyy") + " alle " + issued.ToString("HH:mm"), 200, 450, 20, SKColors.DimGray);
            Text(c, "Presentati allo sportello quando", 200, 510, 18, SKColors.DimGray);
            Text(c, "il tuo numero viene chiamato", 200, 534, 18, SKColors.DimGray);
        });
    }
}
