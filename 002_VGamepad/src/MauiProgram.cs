using SkiaSharp.Views.Maui.Controls.Hosting;
#if ANDROID
using AudioPlayEx;
using AudioPlayEx.Droid;
using Microsoft.Maui.Controls.Compatibility.Hosting;
using VGamepad.CustomControls;
using VGamepad.Droid.CustomRenderers;
#endif

namespace VGamepad;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app with App as its application, the SkiaSharp views, and on Android the audio
    /// service that MainPage resolves plus the native views behind TouchButton and XYBAButton.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseSkiaSharp();
#if ANDROID
        builder.Services.AddSingleton<IAudio, AudioService>();
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<TouchButton, TouchButtonHandler>();
            handlers.AddCompatibilityRenderer(typeof(XYBAButton), typeof(XYBAButtonRenderer));
        });
#endif
        return builder.Build();
    }
}
