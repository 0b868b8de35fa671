using Android.Content;
using Android.Views;
using Android.Widget;
using View = Android.Views.View;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VGamepad.Droid.JoystickAndroidCustomControl
{
    /// <summary>
    /// Overlay on the Y, B, A and X buttons for continuous touch: one finger slides across them.
    /// Entering a button reports ("pressed", id); moving on to another first reports ("released",
    /// the id left); a gap between buttons only reports ("unhighlight", id) and keeps the press;
    /// lifting the finger reports ("released", "all").
    /// </summary>
    class XYBAMainLayout : LinearLayout, View.IOnTouchListener
    {
        static readonly string[] ids = { "Y", "B", "A", "X" };
        Action<string, string> _updateValues;
        List<Rect> buttons = new List<Rect>();
        Point origin;
        string pressed = "";

        public XYBAMainLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Takes the Y, B, A and X bounds in page units, then Rect(-1, -1, w, h) of the overlay,
        /// which the page lays at X.Left - 3, Y.Top - 3 (AdjustXYBAButton).
        /// </summary>
        public void GiveCoordinates(List<Rect> coordinates)
        {
            buttons = coordinates.Take(4).ToList();
            origin = new Point(coordinates[3].Left - 3, coordinates[0].Top - 3);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                pressed = "";
                _updateValues?.Invoke("released", "all");
                return true;
            }
            // Touches come in pixels of this view; the rectangles are page units.
            var density = Context.Resources.DisplayMetrics.Density;
            var index = buttons.FindIndex(r => r.Contains(origin.X + e.GetX() / density, origin.Y + e.GetY() / density));
            if (index < 0)
            {
                if (pressed != "")
                {
                    _updateValues?.Invoke("unhighlight", pressed);
                }
            }
            else if (ids[index] != pressed)
            {
                if (pressed != "")
                {
                    _updateValues?.Invoke("released", pressed);
                }
                pressed = ids[index];
                _updateValues?.Invoke("pressed", pressed);
            }
            return true;
        }

        public void AddTouchListener(Action<string, string> updateValues)
        {
            _updateValues = updateValues;
            SetOnTouchListener(this);
        }

        public void RemoveTouchListener()
        {
            SetOnTouchListener(null);
            _updateValues = null;
        }
    }
}
