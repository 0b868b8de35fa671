// Stand-in for Microsoft.Maui.Controls.Compatibility (Xamarin.Forms-style renderers on Android): a ViewRenderer works as
// the element's MAUI handler, measured at the element's requested size; the activity lays its native control out.
using System.ComponentModel;
using Android.Content;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Compatibility
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
        }
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Hosting
{
    public static class MauiHandlersCollectionExtensions
    {
        public static IMauiHandlersCollection AddCompatibilityRenderer(this IMauiHandlersCollection handlersCollection, Type controlType, Type rendererType)
        {
            handlersCollection.AddHandler(controlType, rendererType);
            // MAUI finds the element's handler type by the registration above; the one after it, which passes the Android
            // context that renderers take, is the one that makes it.
            handlersCollection.Add(ServiceDescriptor.Transient(controlType, _ => Activator.CreateInstance(rendererType, Android.App.Application.Context)));
            return handlersCollection;
        }
    }
}

namespace Microsoft.Maui.Controls.Handlers.Compatibility
{
    public abstract class ViewRenderer<TElement, TNativeView> : ViewHandler<TElement, TNativeView>
        where TElement : View
        where TNativeView : Android.Views.View
    {
        protected ViewRenderer(Context context) : base(ViewMapper)
        {
            Context = context;
        }

        public Context Context { get; }

        public TElement Element => VirtualView;

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override TNativeView CreatePlatformView()
        {
            OnElementChanged(new ElementChangedEventArgs<TElement>(null, VirtualView));
            VirtualView.PropertyChanged += OnElementPropertyChanged;
            return Control;
        }

        public override Size GetDesiredSize(double widthConstraint, double heightConstraint) =>
            new Size(Math.Max(VirtualView.WidthRequest, 0), Math.Max(VirtualView.HeightRequest, 0));
    }
}
