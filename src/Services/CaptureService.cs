using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Calvotec.Services;

/// <summary>Grabs the screen and turns the editor's surface into PNG pixels.</summary>
public static class CaptureService
{
    /// <summary>The whole virtual desktop in physical pixels (the app is per-monitor DPI aware).</summary>
    public static System.Drawing.Rectangle VirtualScreenBounds() => System.Windows.Forms.SystemInformation.VirtualScreen;

    /// <summary>A frozen snapshot of every screen, one bitmap pixel per screen pixel.</summary>
    public static BitmapSource CaptureVirtualScreen()
    {
        var b = VirtualScreenBounds();
        using var bmp = new System.Drawing.Bitmap(b.Width, b.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
        using (var g = System.Drawing.Graphics.FromImage(bmp))
            g.CopyFromScreen(b.Left, b.Top, 0, 0, b.Size);
        var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, b.Width, b.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);
        try
        {
            var src = BitmapSource.Create(b.Width, b.Height, 96, 96, PixelFormats.Bgr32, null,
                data.Scan0, data.Stride * b.Height, data.Stride);
            src.Freeze();
            return src;
        }
        finally { bmp.UnlockBits(data); }
    }

    /// <summary>Renders <paramref name="element"/> at exactly the given pixel size, whatever
    /// scaling its parents apply on screen. It is laid out first, so a child added just before
    /// (a committed text) is drawn with its content.</summary>
    public static BitmapSource RenderToBitmap(FrameworkElement element, int pixelWidth, int pixelHeight)
    {
        element.UpdateLayout();
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            var brush = new VisualBrush(element)
            {
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, pixelWidth, pixelHeight),
                Stretch = Stretch.Fill,
            };
            dc.DrawRectangle(brush, null, new Rect(0, 0, pixelWidth, pixelHeight));
        }
        var rtb = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(visual);
        rtb.Freeze();
        return rtb;
    }

    public static void SavePng(BitmapSource bitmap, string path) => File.WriteAllBytes(path, PngBytes(bitmap));

    public static byte[] PngBytes(BitmapSource bitmap)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var ms = new MemoryStream();
        encoder.Save(ms);
        return ms.ToArray();
    }
}
