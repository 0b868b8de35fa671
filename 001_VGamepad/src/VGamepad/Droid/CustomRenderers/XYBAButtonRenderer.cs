/*
 * Android renderer for the XYBAButton element: it creates one XYBAMainLayout as the native
 * control, forwards that layout's touch callback to the static XYBAButton.TriggerXYBAButton, and
 * passes the element's GiveCoordinates list to the layout whenever that property changes.
 */
using Android.Content;
using Android.Widget;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using System.ComponentModel;
using VGamepad.CustomControls;
using VGamepad.Droid.JoystickAndroidCustomControl;
using VGamepad.Droid.CustomRenderers;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;

[assembly: Microsoft.Maui.Controls.Compatibility.ExportRenderer(typeof(XYBAButton), typeof(XYBAButtonRenderer))]
namespace VGamepad.Droid.CustomRenderers
{
    internal class XYBAButtonRenderer : ViewRenderer<XYBAButton, XYBAMainLayout>
    {
        XYBAMainLayout _XYBAMainLayout;
        public XYBAButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XYBAButton> e)
        {
            base.OnElementChanged(e);
            // The native control is created once per renderer and reused when the element is
            // replaced.
            if (Control == null)
            {
                _XYBAMainLayout = new XYBAMainLayout(Context);
                SetNativeControl(_XYBAMainLayout);
            }

            // The old element's listener is removed before the new element's callback is added
            // below.
            if (e.OldElement != null)
            {
                _XYBAMainLayout.RemoveTouchListener();
            }

            if (e.NewElement != null)
            {
                _XYBAMainLayout.AddTouchListener((state, id) =>
                {
                    // Arguments are forwarded as (state, id), in the order the layout supplies
                    // them.
                    XYBAButton.TriggerXYBAButton(state, id);
                });
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only GiveCoordinates changes reach the layout; other properties get only the base
            // handling.
            if (e.PropertyName == "GiveCoordinates")
            {
                ChangeTouchButton(Element.GiveCoordinates);
            }
        }

        public void ChangeTouchButton(List<Rect> coordinates)
        {
            _XYBAMainLayout.GiveCoordinates(coordinates);
        }
    }
}
