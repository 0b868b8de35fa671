// Stand-in for the Android device's API (Mono.Android): Android.Widget.LinearLayout, laying its
// children out in a row (Android's default orientation), centred when its gravity is center.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        GravityFlags gravity;

        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context)
        {
        }

        public void SetGravity(GravityFlags gravity)
        {
            this.gravity = gravity;
        }

        /// <summary>
        /// Android measures children first and honours orientation, padding, margins and weights;
        /// here each child simply gets its layout-param size, with match_parent taking this view's
        /// full width or height.
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            var sizes = new List<(View child, int width, int height)>();
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility != ViewStates.Gone)
                {
                    var lp = child.LayoutParameters;
                    sizes.Add((child, lp.Width == LayoutParams.MatchParent ? Width : lp.Width, lp.Height == LayoutParams.MatchParent ? Height : lp.Height));
                }
            }
            bool center = gravity == GravityFlags.Center;
            int x = center ? (Width - sizes.Sum(s => s.width)) / 2 : 0;
            foreach (var (child, width, height) in sizes)
            {
                int y = center ? (Height - height) / 2 : 0;
                child.Layout(x, y, x + width, y + height);
                x += width;
            }
        }
    }
}
