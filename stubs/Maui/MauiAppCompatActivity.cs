// Stand-in for MAUI's Android MauiAppCompatActivity: creates the app's window with handlers and dialogs, lays its page
// out on the phone's screen (again whenever the page asks), with each Android platform view in screen pixels at its
// element's place, and turns the activity's lifecycle into the window's.
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui
{
    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        IWindow window;
        bool layoutPending;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ApplicationModel.PlatformExtensions.Activity = this;
            var services = MauiApplication.Current.Services;
            StandInViewHandler.ReplaceMauiHandlers(services.GetRequiredService<IMauiHandlersFactory>().GetCollection());
            var context = new MauiContext(new PhoneServices(services));
            window = MauiApplication.Current.Application.CreateWindow(new ActivationState(context));
            window.ToHandler(context);
            var page = ((Window)window).Page;
            page.ToHandler(context);
            page.MeasureInvalidated += (s, e) => StandInViewHandler.LayoutRequested();
            StandInViewHandler.LayoutRequested = () =>
            {
                if (!layoutPending)
                {
                    layoutPending = true;
                    Phone.Loop.Main.Dispatch(LayOut);
                }
            };
            LayOut();
            window.Created();
            window.Activated();
        }

        void LayOut()
        {
            layoutPending = false;
            var display = DeviceDisplay.MainDisplayInfo;
            var page = (IView)((Window)window).Page;
            page.Measure(display.Width / display.Density, display.Height / display.Density);
            page.Arrange(new Rect(0, 0, display.Width / display.Density, display.Height / display.Density));
            // As MAUI's Android handlers arrange their platform views, so that a native view's Left/Top and
            // GetLocationOnScreen match a finger's RawX/RawY.
            foreach (var view in ((Element)page).GetVisualTreeDescendants().OfType<VisualElement>().Where(v => v.Handler?.PlatformView is Android.Views.View))
            {
                double x = view.Frame.X, y = view.Frame.Y;
                for (var parent = view.Parent as VisualElement; parent != null; parent = parent.Parent as VisualElement)
                {
                    x += parent.Frame.X;
                    y += parent.Frame.Y;
                }
                ((Android.Views.View)view.Handler.PlatformView).Layout((int)Math.Round(x * display.Density), (int)Math.Round(y * display.Density),
                    (int)Math.Round((x + view.Frame.Width) * display.Density), (int)Math.Round((y + view.Frame.Height) * display.Density));
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            window.Deactivated();
        }

        protected override void OnStop()
        {
            base.OnStop();
            window.Stopped();
        }

        protected override void OnResume()
        {
            base.OnResume();
            window.Resumed();
            window.Activated();
        }

        // The app's services plus the dialogs, which MAUI looks up as keyed services.
        class PhoneServices : IKeyedServiceProvider
        {
            readonly IServiceProvider services;

            public PhoneServices(IServiceProvider services)
            {
                this.services = services;
            }

            public object GetService(Type serviceType) => services.GetService(serviceType);

            public object GetKeyedService(Type serviceType, object serviceKey) =>
                serviceKey is string key && Phone.Dialogs.Services.TryGetValue(key, out var dialog) ? dialog
                    : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

            public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
                GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");
        }
    }
}
