/*
 * Connects the D-pad control to its Android view. The mapper pushes each TouchButtonTrigger change
 * into the platform view. ConnectHandler stores the handler in a static field and forwards every
 * (state, key) touch to the control's TriggerButton. AddRemoveTouchListener lets other code detach
 * or re-attach that listener on the stored handler.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using VGamepad.CustomControls;

namespace VGamepad.Droid.CustomRenderers
{
    /// <summary>
    /// MAUI handler that shows a TouchButton as a TouchMainLayout and passes its (state, key)
    /// touches to the element's TriggerButton.
    /// </summary>
    class TouchButtonHandler : ViewHandler<TouchButton, TouchMainLayout>
    {
        /// <summary>
        /// The mapper is built on ViewMapper, so the base view properties still map; only
        /// TouchButtonTrigger is added.
        /// </summary>
        public static PropertyMapper<TouchButton, TouchButtonHandler> Mapper = new PropertyMapper<TouchButton, TouchButtonHandler>(ViewMapper)
        {
            [nameof(TouchButton.TouchButtonTrigger)] = (handler, view) => handler.PlatformView.ChangeTouchButton(view.TouchButtonTrigger)
        };

        // The live pad, for AddRemoveTouchListener.
        static TouchButtonHandler current;

        public TouchButtonHandler() : base(Mapper)
        {
        }

        protected override TouchMainLayout CreatePlatformView()
        {
            return new TouchMainLayout(Android.App.Application.Context);
        }

        protected override void ConnectHandler(TouchMainLayout platformView)
        {
            base.ConnectHandler(platformView);
            // Only the most recently connected handler is kept, so an earlier handler can no
            // longer be reached through AddRemoveTouchListener.
            current = this;
            AddTouchListener();
        }

        void AddTouchListener()
        {
            // The lambda reads VirtualView.TriggerButton on every touch, so an action bound after
            // connection is still used, and a null action does nothing.
            PlatformView.AddTouchListener((state, key) => VirtualView.TriggerButton?.Invoke(state, key));
        }

        public static void AddRemoveTouchListener(bool add)
        {
            if (add)
            {
                // If no handler has connected yet, current is null and the call does nothing.
                current?.AddTouchListener();
            }
            else
            {
                current?.PlatformView.RemoveTouchListener();
            }
        }

        public override Size GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            // The constraints are ignored. An unset request (-1) is clamped to 0, so WidthRequest
            // -1 and HeightRequest 80 give Size(0, 80).
            return new Size(Math.Max(VirtualView.WidthRequest, 0), Math.Max(VirtualView.HeightRequest, 0));
        }
    }
}
