// Replacement for SkiaSharp.Views.Maui (the MAUI view part of SkiaSharp, not served here):
// SKCanvasView draws for real with SkiaSharp when the app invalidates it: it makes a surface of
// the view's size in pixels, raises PaintSurface and disposes the surface. As on Android, a hidden
// (gone) view is not drawn.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Microsoft.Maui.Graphics.Color color)
        {
            return new SKColor((byte)(color.Red * 255), (byte)(color.Green * 255), (byte)(color.Blue * 255), (byte)(color.Alpha * 255));
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            var density = DeviceDisplay.MainDisplayInfo.Density > 0 ? DeviceDisplay.MainDisplayInfo.Density : 1;
            var info = new SKImageInfo((int)(Width * density), (int)(Height * density));
            if (!IsVisible || info.Width <= 0 || info.Height <= 0)
            {
                return;
            }
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
