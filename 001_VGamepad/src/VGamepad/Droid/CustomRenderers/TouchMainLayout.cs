/*
 * Turns a finger drag into one of eight direction keys and snaps a glow view onto a fixed
 * rectangle for that key. OnTouch converts each Down or Move event's raw screen position into a
 * proposed top-left inside the glow's parent. InRange maps the angle of that point around an
 * offset centre to a key, reports ("pressed", key) through the callback set by AddTouchListener,
 * and returns that key's rectangle. Up or Cancel lays the glow back at its saved home bounds and
 * reports ("released", "all"). SetContent builds the key-to-rectangle table and sizing constants,
 * with one set when DeviceInfo's major version is below 13 and another otherwise, while
 * ChangeTouchButton switches glow views or moves the glow from outside; the home bounds, the
 * selected glow and the last sector result are fields shared by all of these calls.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Util;
using View = Android.Views.View;
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VGamepad.Droid.CustomRenderers
{
    class TouchMainLayout : LinearLayout, View.IOnTouchListener
    {
        /// <summary>
        /// Callback stored by AddTouchListener and invoked as (state, key), the reverse of
        /// TriggerButton's parameter order; while it is null, touches still move the glow but
        /// report nothing.
        /// </summary>
        Action<string, string> _updateValues;
        /// <summary>
        /// Glow's X/Y inside its parent, captured on Down and reused by every following Move to
        /// turn raw screen coordinates into a proposed left/top.
        /// </summary>
        private float _xInView;
        private float _yInView;
        /// <summary>
        /// Reassigned from the glow's parent on each Down and Move before InRange runs, because
        /// InRange reads its Width and Height to find the centre.
        /// </summary>
        public View parent;
        /// <summary>
        /// Home bounds of the glow; all four zero means not captured yet. OnTouch and
        /// ChangeTouchButton fill them from the current glow, Up/Cancel lays the glow back out
        /// here, and switching glows zeroes them again.
        /// </summary>
        private int left, right, top, bottom;
        private LinearLayout yellowGlow;
        private LinearLayout redGlow;
        double xamarinWidth;
        /// <summary>
        /// Key to (left, top, right, bottom) in the parent's layout coordinates: the rectangle the
        /// glow snaps to for each of the eight directions, filled once in SetContent.
        /// </summary>
        private Dictionary<string, Tuple<int, int, int, int>> coordinates = new Dictionary<string, Tuple<int, int, int, int>>();
        private LinearLayout glow;
        private LinearLayout _myTouch;
        /// <summary>
        /// Empty or "yellowGlow" makes OnTouch use the yellow view; any other value selects the red
        /// one.
        /// </summary>
        public string touchButtonTrigger = "";
        Tuple<int, int, int, int> coordinate;
        /// <summary>
        /// Last sector chosen by InRange. Because it is a field, an angle that falls in no range
        /// reports the previous call's key and rectangle again; before any match it is the default
        /// pair with a null Key.
        /// </summary>
        KeyValuePair<string, Tuple<int, int, int, int>> result;
        /// <summary>
        /// Cleared by the first ChangeTouchButton call with a key or "all"; it only controls the
        /// -25 home-bounds shift there.
        /// </summary>
        bool firstUse = true;
        /// <summary>
        /// Defaults; SetContent overwrites scale and modifier from the display width, and sets the
        /// angle shifts to 5 and -5 on major version 13 and up.
        /// </summary>
        int scale = 30;
        int modifier = -50;
        double angleModifier = 25;
        double angleModifierR = -25;
        public int[] parentCoordinates;
        /// <summary>
        /// Added to the proposed left/top before InRange, only for Move events on major version 13
        /// and up.
        /// </summary>
        public int touchAdjusterX = -50;
        public int touchAdjusterY = -100;
        /// <summary>
        /// Time of the last Down; on major version 13 and up, Move events within 100 ms of it are
        /// ignored.
        /// </summary>
        DateTime whenTouchedDown;

        /// <summary>
        /// Every constructor calls SetContent, so the inflated children and the direction table
        /// exist whichever constructor is used.
        /// </summary>
        public TouchMainLayout(Context context) : base(context)
        {
            SetContent(context);
        }

        public TouchMainLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            SetContent(context);
        }

        public TouchMainLayout(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            SetContent(context);
        }

        public TouchMainLayout(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetContent(context);
        }

        void SetContent(Context context)
        {
            // Inflates touchMainLayout into this view; the glow views are looked up afterwards, so
            // this must come before the FindViewById calls.
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService("layout_inflater");
            inflater.Inflate(Resource.Layout.touchMainLayout, this);
            SetMinimumWidth(100);
            SetMinimumHeight(100);
            yellowGlow = FindViewById<LinearLayout>(Resource.Id.touchview);
            redGlow = FindViewById<LinearLayout>(Resource.Id.redGlow);
            // Screen width in device-independent units, pixels divided by density; for example
            // 1080 px at density 2.625 gives about 411.4.
            xamarinWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

            // Below major version 13 the rectangles are fixed numbers and the centre offset is
            // width-based: a width of 411 gives modifier -411/22 = -18, since integer division
            // truncates toward zero.
            if (DeviceInfo.Version.Major < 13)
            {
                modifier = -(int)xamarinWidth / 22;
                scale = -(int)xamarinWidth / 15;
                coordinates.Add("NU", new Tuple<int, int, int, int>(55, -65, 229, 116));
                coordinates.Add("NUR", new Tuple<int, int, int, int>(133, -35, 280, 125));
                coordinates.Add("NR", new Tuple<int, int, int, int>(155, 45, 325, 215));
                coordinates.Add("NDR", new Tuple<int, int, int, int>(133, 133, 280, 303));
                coordinates.Add("ND", new Tuple<int, int, int, int>(74, 181, 224, 331));
                coordinates.Add("NDL", new Tuple<int, int, int, int>(-5, 142, 144, 292));
                coordinates.Add("NL", new Tuple<int, int, int, int>(-25, 62, 125, 212));
                coordinates.Add("NUL", new Tuple<int, int, int, int>(-5, -20, 145, 130));
            }
            else
            {
                // From major version 13 every rectangle is shifted by scale. With a width of 411,
                // scale = 27 and modifier = -411/5 = -82, so NU becomes (92, -67, 237, 92).
                scale = (int)xamarinWidth / 15;
                modifier = -(int)xamarinWidth / 5;
                angleModifier = 5;
                angleModifierR = -5;
                coordinates.Add("NUR", new Tuple<int, int, int, int>(190 + scale, -30 - scale, 345 + scale, 105 + scale));
                coordinates.Add("NU", new Tuple<int, int, int, int>(65 + scale, -40 - scale, 210 + scale, 65 + scale));
                coordinates.Add("NL", new Tuple<int, int, int, int>(-25 - scale, 62 + scale, 100 + scale, 200 + scale));
                coordinates.Add("NUL", new Tuple<int, int, int, int>(-5 - scale, -20 - scale, 100 + scale, 80 + scale));
                coordinates.Add("NDR", new Tuple<int, int, int, int>(190 + scale, 200 + scale, 345 + scale, 345 + scale));
                coordinates.Add("NR", new Tuple<int, int, int, int>(180 + scale, 65 + scale, 345 + scale, 200 + scale));
                coordinates.Add("ND", new Tuple<int, int, int, int>(65 + scale, 185 + scale, 224 + scale, 360 + scale));
                coordinates.Add("NDL", new Tuple<int, int, int, int>(-5 - scale, 185 + scale, 100 + scale, 310 + scale));

            }
            SetGravity(GravityFlags.Center);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            try
            {
                // Chooses the glow view for this event from touchButtonTrigger.
                if (touchButtonTrigger == "" || touchButtonTrigger == "yellowGlow")
                {
                    glow = yellowGlow;
                }
                else
                {
                    glow = redGlow;
                }
                // Captures home bounds from the chosen glow on the first touch after they were
                // zeroed.
                if (left == 0 && right == 0 && top == 0 && bottom == 0)
                {
                    left = glow.Left;
                    right = glow.Right;
                    top = glow.Top;
                    bottom = glow.Bottom;
                }

                if (DeviceInfo.Version.Major < 13)
                {
                    switch (e.Action)
                    {
                        // Lifting, cancelling or touching outside sends the glow home and reports
                        // the key "all" as released.
                        case MotionEventActions.Cancel:
                        case MotionEventActions.Up:
                        case MotionEventActions.Outside:
                            glow.Layout(left, top, right, bottom);
                            TriggerButton("all", "released");
                            break;
                        case MotionEventActions.Down:
                            // 30 ms vibration as feedback when the finger lands.
                            Vibration.Vibrate(30);
                            _xInView = glow.GetX();
                            _yInView = glow.GetY();

                            parent = glow.Parent as View;

                            parentCoordinates = new int[2];
                            parent.GetLocationOnScreen(parentCoordinates);
                            // Proposed left in parent coordinates: raw screen X minus the glow's X
                            // in its parent minus the parent's screen X; RawX 500, glow X 120 and
                            // parent at screen X 40 give 340.
                            var newLeft = (int)(e.RawX - _xInView) - (parentCoordinates)[0];
                            var newRight = newLeft + glow.Width;
                            var newTop = (int)(e.RawY - _yInView) - (parentCoordinates)[1];
                            var newBottom = newTop + glow.Height;
                            // On this branch the left passed to InRange is shifted 90 to the
                            // right; only the left/top point decides the key.
                            var test = InRange("pressed", newLeft + 90, newTop, newRight, newBottom);
                            // Null means no sector has matched in any call yet, so the glow stays
                            // where it is.
                            if (test != null)
                            {
                                glow.Layout(test.Item1, test.Item2, test.Item3, test.Item4);
                            }
                            break;
                        // Same computation as Down without vibration; _xInView and _yInView keep
                        // the values captured at Down.
                        case MotionEventActions.Move:
                            parent = glow.Parent as View;

                            parentCoordinates = new int[2];
                            parent.GetLocationOnScreen(parentCoordinates);
                            newLeft = (int)(e.RawX - _xInView) - (parentCoordinates)[0];
                            newRight = newLeft + glow.Width;
                            newTop = (int)(e.RawY - _yInView) - (parentCoordinates)[1];
                            newBottom = newTop + glow.Height;
                            test = InRange("pressed", newLeft + 90, newTop, newRight, newBottom);
                            if (test != null)
                            {
                                glow.Layout(test.Item1, test.Item2, test.Item3, test.Item4);
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    switch (e.Action)
                    {
                        case MotionEventActions.Cancel:
                        case MotionEventActions.Up:
                            glow.Layout(left, top, right, bottom);
                            TriggerButton("all", "released");
                            break;
                        case MotionEventActions.Down:
                            Vibration.Vibrate(30);
                            // Start time for the 100 ms Move guard below.
                            whenTouchedDown = DateTime.Now;
                            _xInView = glow.GetX();
                            _yInView = glow.GetY();

                            parent = glow.Parent as View;

                            parentCoordinates = new int[2];
                            parent.GetLocationOnScreen(parentCoordinates);
                            var newLeft = (int)(e.RawX - _xInView) - (parentCoordinates)[0];
                            var newRight = newLeft + glow.Width;
                            // For positive RawY this matches the X-axis formula; for zero or
                            // negative RawY it switches to a formula built from xamarinWidth and
                            // the parent's screen Y.
                            var newY = e.RawY > 0 ? (int)(e.RawY - _yInView) - (parentCoordinates)[1] : (int)(e.RawY + (xamarinWidth - (parentCoordinates)[1]) + _yInView);
                            var newTop = newY;
                            var newBottom = newY + glow.Height;
                            // Down tests the unadjusted point; Move below adds touchAdjusterX/Y to
                            // the left and top.
                            var test = InRange("pressed", newLeft, newY, newRight, newBottom);
                            if (test != null)
                            {
                                glow.Layout(test.Item1,
                                            test.Item2,
                                            test.Item3,
                                            test.Item4);
                            }
                            break;
                        case MotionEventActions.Move:
                            // Moves within 100 ms of Down return false and leave the glow on the
                            // Down sector; a Move at 60 ms is dropped, one at 150 ms is handled.
                            if (DateTime.Now.Subtract(whenTouchedDown).TotalMilliseconds < 100)
                            {
                                return false;
                            }
                            parent = glow.Parent as View;

                            parentCoordinates = new int[2];
                            parent.GetLocationOnScreen(parentCoordinates);
                            newLeft = (int)(e.RawX - _xInView) - (parentCoordinates)[0];
                            newRight = newLeft + glow.Width;
                            newY = e.RawY > 0 ? (int)(e.RawY - _yInView) - (parentCoordinates)[1] : (int)(e.RawY + (xamarinWidth - (parentCoordinates)[1]) + _yInView);
                            newTop = newY;
                            newBottom = newY + glow.Height;
                            // With the default adjusters a proposed (340, 200) is tested as (290,
                            // 100).
                            test = InRange("pressed", newLeft + touchAdjusterX, newY + touchAdjusterY, newRight, newBottom);
                            if (test != null)
                            {
                                glow.Layout(test.Item1,
                                            test.Item2,
                                            test.Item3,
                                            test.Item4);
                            }
                            break;
                        default:
                            break;
                    }
                }


            }
            catch
            {
                // Any exception, such as from a null glow or parent, is swallowed and the event is
                // still reported as consumed.
                return true;
            }
            // Returning true consumes the event, so later Move and Up events of the same gesture
            // keep coming to this listener.
            return true;
        }

        /// <summary>
        /// Maps the proposed top-left to a key by its angle around a centre point, fires
        /// TriggerButton(key, state) and returns a copy of that key's rectangle; only newLeft and
        /// newTop are used, and parent must already be set.
        /// </summary>
        Tuple<int, int, int, int> InRange(string state, int newLeft, int newTop, int newRight, int newBottom)
        {
            coordinate = new Tuple<int, int, int, int>(newLeft, newTop, newRight, newBottom);
            // Centre is half the parent's size, using integer division, plus modifier; a parent
            // 600 wide with modifier -82 gives cx = 218.
            double cx = parent.Width / 2 + modifier;
            double cy = parent.Height / 2 + modifier;
            double dx = newLeft - cx;
            double dy = newTop - cy;
            // Screen Y grows downward, so after normalising to 0–360, 90 means straight down and
            // 270 straight up.
            double angle = Math.Atan2(dy, dx) * (180 / Math.PI); // angle in degrees
            if (angle < 0) angle += 360;

            if (DeviceInfo.Version.Major < 13)
            {
                // With shifts of -25 and 25: the first NR range is empty, NDR covers 0–42.5, ND
                // 42.5–87.5, nothing matches 87.5–137.5, NDL 137.5–182.5, NL 182.5–227.5, NUL
                // 227.5–272.5, NU 272.5–292.5, NUR 292.5–337.5 and NR from 337.5; each overlap
                // goes to the range tested first.
                if (angle >= 0 && angle < 22.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NR");
                }
                else if (angle >= 22.5 + angleModifierR && angle < 67.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NDR");
                }
                else if (angle >= 67.5 + angleModifierR && angle < 112.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "ND");
                }
                else if (angle >= 112.5 + angleModifier && angle < 157.5 + angleModifier)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NDL");
                }
                else if (angle >= 157.5 + angleModifier && angle < 202.5 + angleModifier)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NL");
                }
                else if (angle >= 202.5 + angleModifier && angle < 247.5 + angleModifier)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NUL");
                }
                else if (angle >= 247.5 + angleModifier && angle < 292.5)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NU");
                }
                else if (angle >= 292.5 + angleModifierR && angle < 337.5)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NUR");
                }
                else if (angle >= 337.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NR");
                }
            }
            else
            {
                // With shifts of -5 and 5: NR below 17.5 and from 332.5, NDR 17.5–62.5, ND
                // 62.5–107.5, nothing for 107.5–117.5, NDL to 162.5, NL to 207.5, NUL to 252.5, NU
                // to 292.5, NUR to 332.5; 287.5–292.5 goes to NU, tested first. For example dx =
                // 100, dy = 100 gives 45, which is NDR.
                if (angle >= 0 && angle < 22.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NR");
                }
                else if (angle >= 22.5 + angleModifierR && angle < 67.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NDR");
                }
                else if (angle >= 67.5 + angleModifierR && angle < 112.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "ND");
                }
                else if (angle >= 112.5 + angleModifier && angle < 157.5 + angleModifier)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NDL");
                }
                else if (angle >= 157.5 + angleModifier && angle < 202.5 + angleModifier)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NL");
                }
                else if (angle >= 202.5 + angleModifier && angle < 247.5 + angleModifier)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NUL");
                }
                else if (angle >= 247.5 + angleModifier && angle < 292.5)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NU");
                }
                else if (angle >= 292.5 + angleModifierR && angle < 337.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NUR");
                }
                else if (angle >= 337.5 + angleModifierR)
                {
                    result = coordinates.FirstOrDefault(c => c.Key == "NR");
                }
            }
            // Every key exists in the table, so Key is null only while result still holds its
            // default; then nothing is reported and null tells OnTouch not to move the glow.
            if (result.Key != null && result.Value != null)
            {
                TriggerButton(result.Key, state);
                var destination = new Tuple<int, int, int, int>(result.Value.Item1, result.Value.Item2, result.Value.Item3, result.Value.Item4);
                return destination;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Null-conditional, so this does nothing after RemoveTouchListener or before
        /// AddTouchListener.
        /// </summary>
        void TriggerButton(string key, string state)
        {
            _updateValues?.Invoke(state, key);
        }

        /// <summary>
        /// Makes this object the touch listener of the touchLayout child and stores the callback
        /// that receives (state, key).
        /// </summary>
        public void AddTouchListener(Action<string, string> updateValues)
        {
            _myTouch = FindViewById<LinearLayout>(Resource.Id.touchLayout);
            _myTouch.SetOnTouchListener(this);
            _updateValues = updateValues;
        }
        /// <summary>
        /// Detaches only touchLayout's listener and drops the callback; listeners set on the glow
        /// views by ChangeTouchButton stay attached.
        /// </summary>
        public void RemoveTouchListener()
        {
            _myTouch = FindViewById<LinearLayout>(Resource.Id.touchLayout);
            _myTouch.SetOnTouchListener(null);
            _updateValues = null;
        }

        /// <summary>
        /// "redGlow" or "yellowGlow" switches the visible glow, "all" sends the glow home, and a
        /// direction key snaps it to that key's rectangle without reporting anything.
        /// </summary>
        public void ChangeTouchButton(string touchButton)
        {
            try
            {
                if (touchButton == "redGlow")
                {
                    glow = redGlow;
                    touchButtonTrigger = "redGlow";
                    yellowGlow.Visibility = ViewStates.Gone;
                    redGlow.Visibility = ViewStates.Visible;
                    yellowGlow.SetOnTouchListener(this);
                    glow.SetOnTouchListener(this);
                    // Zeroed so the next touch recaptures home bounds from the newly visible glow.
                    left = 0;
                    right = 0;
                    top = 0;
                    bottom = 0;
                }
                else if (touchButton == "yellowGlow")
                {
                    glow = yellowGlow;
                    touchButtonTrigger = "yellowGlow";
                    redGlow.Visibility = ViewStates.Gone;
                    yellowGlow.Visibility = ViewStates.Visible;
                    redGlow.SetOnTouchListener(null);
                    glow.SetOnTouchListener(this);
                    left = 0;
                    right = 0;
                    top = 0;
                    bottom = 0;
                }
                else
                {
                    // Unset home bounds are taken from the yellow view; on first use, when its
                    // Left is over 99 or its Right over 250, all four are shifted by -25.
                    if (left == 0 && right == 0 && top == 0 && bottom == 0)
                    {
                        if (firstUse && (yellowGlow.Left > 99 || yellowGlow.Right > 250))
                        {
                            left = yellowGlow.Left - 25;
                            right = yellowGlow.Right - 25;
                            top = yellowGlow.Top - 25;
                            bottom = yellowGlow.Bottom - 25;
                        }
                        else
                        {
                            left = yellowGlow.Left;
                            right = yellowGlow.Right;
                            top = yellowGlow.Top;
                            bottom = yellowGlow.Bottom;
                        }

                    }
                    // glow is still null here if no switch and no touch has set it yet; the
                    // exception is then swallowed by the empty catch.
                    if (touchButton == "all")
                    {
                        glow.Layout(left, top, right, bottom);
                    }
                    else
                    {
                        // An unknown key yields a default pair with a null Value, so the glow
                        // stays put.
                        var heip = coordinates.FirstOrDefault(i => i.Key == touchButton).Value;
                        if (heip != null)
                        {
                            glow.Layout(heip.Item1, heip.Item2, heip.Item3, heip.Item4);
                        }
                    }
                    firstUse = false;
                }
            }
            catch
            {
            }
        }
    }
}
