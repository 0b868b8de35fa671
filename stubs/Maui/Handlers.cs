// Stand-in for MAUI's Android view and window handlers: there are no native views, but pages and layouts measure and
// arrange their children cross-platform and leaves measure at their requested size, so every view gets real bounds.
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Primitives;

namespace Microsoft.Maui.Platform
{
    class StandInViewHandler : ViewHandler<IView, object>
    {
        static readonly PropertyMapper<IView, StandInViewHandler> Mapper = new PropertyMapper<IView, StandInViewHandler>(ViewMapper)
        {
            [nameof(IContentView.Content)] = (handler, view) => (view as IContentView)?.PresentedContent?.ToHandler(handler.MauiContext),
        };

        static readonly CommandMapper<IView, StandInViewHandler> Commands = new CommandMapper<IView, StandInViewHandler>(ViewCommandMapper)
        {
            ["Add"] = (handler, view, arg) => ((LayoutHandlerUpdate)arg).View.ToHandler(handler.MauiContext),
            ["Insert"] = (handler, view, arg) => ((LayoutHandlerUpdate)arg).View.ToHandler(handler.MauiContext),
            // As Android's requestLayout: a view whose measure is invalid has the screen laid out again.
            [nameof(IView.InvalidateMeasure)] = (handler, view, arg) => LayoutRequested?.Invoke(),
        };

        internal static Action LayoutRequested;

        public StandInViewHandler() : base(Mapper, Commands)
        {
        }

        protected override object CreatePlatformView() => new object();

        protected override void ConnectHandler(object platformView)
        {
            if (VirtualView is ILayout layout)
            {
                foreach (var child in layout)
                {
                    child.ToHandler(MauiContext);
                }
            }
        }

        // An explicit size wins over the measured one (as Android's exact measure spec), e.g. an empty banner view.
        public override Size GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            var size = VirtualView is ICrossPlatformLayout layout ? layout.CrossPlatformMeasure(widthConstraint, heightConstraint) : Size.Zero;
            return new Size(Dimension.IsExplicitSet(VirtualView.Width) ? VirtualView.Width : size.Width, Dimension.IsExplicitSet(VirtualView.Height) ? VirtualView.Height : size.Height);
        }

        public override void PlatformArrange(Rect frame) =>
            (VirtualView as ICrossPlatformLayout)?.CrossPlatformArrange(new Rect(0, 0, frame.Width, frame.Height));

        // MAUI's own handlers (which have no platform view here) give way to this one; the app's own stay.
        internal static void ReplaceMauiHandlers(IMauiHandlersCollection handlers)
        {
            foreach (var handler in handlers.ToList())
            {
                var assembly = handler.ImplementationType?.Assembly;
                if (assembly == typeof(IView).Assembly || assembly == typeof(Controls.View).Assembly)
                {
                    handlers.AddHandler(handler.ServiceType, typeof(IWindow).IsAssignableFrom(handler.ServiceType) ? typeof(StandInWindowHandler) : typeof(StandInViewHandler));
                }
            }
            handlers.TryAddHandler<Controls.View, StandInViewHandler>();
        }
    }

    class StandInWindowHandler : WindowHandler
    {
        protected override object CreatePlatformElement() => new object();
    }
}
