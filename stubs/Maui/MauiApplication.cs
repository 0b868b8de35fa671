// Stand-in for MAUI's Android MauiApplication: installs the phone's Essentials, builds the app and is its IPlatformApplication.
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            Current = this;
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; protected set; }

        public IApplication Application { get; protected set; }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Phone.Essentials.Install();
            Controls.DependencyService.RegisterSingleton<Controls.Internals.IFontNamedSizeService>(new Phone.FontSizes());
            Services = CreateMauiApp().Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }
}
