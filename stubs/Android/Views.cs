// Stand-in for the Android device's API (Mono.Android): Android.Views. Views with real geometry,
// a layout pass and touch dispatch, much simplified from Android's.
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4
    }

    public sealed class MotionEvent
    {
        float x, y;

        public MotionEventActions Action { get; set; }
        // Screen pixels; they stay as they are while the event travels down the view tree.
        public float RawX { get; private set; }
        public float RawY { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            // Android's event keeps downTime, eventTime and metaState; this stub drops all three
            // and records only the action and position.
            return new MotionEvent { Action = action, x = x, y = y, RawX = x, RawY = y };
        }

        // Pixels in the frame of the view that receives the event.
        public float GetX() => x;
        public float GetY() => y;

        public void OffsetLocation(float deltaX, float deltaY)
        {
            x += deltaX;
            y += deltaY;
        }

        public void SetLocation(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class View
    {
        ViewStates visibility;
        IOnTouchListener touchListener;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewGroup Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value)
                {
                    return;
                }
                visibility = value;
                // Android lays the parent out again on the next frame; here it happens at once.
                Parent?.RequestLayout();
            }
        }

        public float GetX() => Left;
        public float GetY() => Top;

        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public void RequestLayout()
        {
            // Android measures and then lays out on a later frame; here the view is laid out again
            // at once in its current bounds, and not at all while it has no width and no height.
            if (Width > 0 || Height > 0)
            {
                Layout(Left, Top, Right, Bottom);
            }
        }

        public void GetLocationOnScreen(int[] location)
        {
            location[0] = 0;
            location[1] = 0;
            // Android also adds scroll offsets, translations and the window's place on the screen;
            // here only Left and Top up the parent chain count.
            for (View v = this; v != null; v = v.Parent)
            {
                location[0] += v.Left;
                location[1] += v.Top;
            }
        }

        public void SetMinimumWidth(int minWidth)
        {
        }

        public void SetMinimumHeight(int minHeight)
        {
        }

        public void SetOnTouchListener(IOnTouchListener l)
        {
            touchListener = l;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        /// <summary>
        /// The event is in this view's pixels. A view without a parent sits on the screen at
        /// Left/Top, so it takes the event's screen position as its own.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Parent == null)
            {
                e.SetLocation(e.RawX - Left, e.RawY - Top);
            }
            // Android falls back to the view's own OnTouchEvent when no listener takes the event,
            // and skips the listener on a disabled view; this stub does neither.
            return touchListener != null && touchListener.OnTouch(this, e);
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        View touchTarget;

        public class LayoutParams
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        protected ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        internal override View FindViewTraversal(int id)
        {
            return base.FindViewTraversal(id) ?? children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
        }

        /// <summary>
        /// Down goes to the topmost visible child under the finger that takes it, else to this
        /// view's own listener; the child that took Down gets the rest of the gesture.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (Parent == null)
            {
                e.SetLocation(e.RawX - Left, e.RawY - Top);
            }
            // There is no intercept step and only one pointer is followed, unlike Android, where a
            // parent may take over the gesture and fingers are split among children.
            if (e.Action == MotionEventActions.Down)
            {
                touchTarget = null;
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    var child = children[i];
                    if (child.Visibility == ViewStates.Visible
                        && e.GetX() >= child.Left && e.GetX() < child.Right && e.GetY() >= child.Top && e.GetY() < child.Bottom
                        && DispatchToChild(child, e))
                    {
                        touchTarget = child;
                        return true;
                    }
                }
                return base.DispatchTouchEvent(e);
            }
            if (touchTarget == null)
            {
                return base.DispatchTouchEvent(e);
            }
            var target = touchTarget;
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                touchTarget = null;
            }
            return DispatchToChild(target, e);
        }

        static bool DispatchToChild(View child, MotionEvent e)
        {
            int left = child.Left, top = child.Top;
            e.OffsetLocation(-left, -top);
            var handled = child.DispatchTouchEvent(e);
            e.OffsetLocation(left, top);
            return handled;
        }
    }
}

namespace Android.Views
{
    /// <summary>
    /// Builds views from the layout XML files that the build copies to Resources/layout beside
    /// the app. Only LinearLayout elements are read: id, layout_width/height (match_parent or
    /// dp), gravity center and visibility.
    /// </summary>
    public class LayoutInflater
    {
        static readonly System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var name = ResourceName("Layout", resource);
            var xml = System.Xml.Linq.XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml"));
            // Android returns the inflated view unattached when root is null; this stub needs a
            // root and returns it.
            root.AddView(Create(xml.Root));
            return root;
        }

        View Create(System.Xml.Linq.XElement element)
        {
            var view = new LinearLayout(context);
            var id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.Id = ResourceValue("Id", id.Substring(id.IndexOf('/') + 1));
            }
            view.LayoutParameters = new ViewGroup.LayoutParams(Size((string)element.Attribute(android + "layout_width")), Size((string)element.Attribute(android + "layout_height")));
            if ((string)element.Attribute(android + "gravity") == "center")
            {
                view.SetGravity(GravityFlags.Center);
            }
            if ((string)element.Attribute(android + "visibility") == "gone")
            {
                view.Visibility = ViewStates.Gone;
            }
            foreach (var child in element.Elements())
            {
                view.AddView(Create(child));
            }
            return view;
        }

        int Size(string value)
        {
            if (value == "match_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }
            // Sizes other than match_parent and dp, such as wrap_content, throw here, where
            // Android accepts them.
            return (int)(float.Parse(value.Replace("dp", ""), System.Globalization.CultureInfo.InvariantCulture) * context.Resources.DisplayMetrics.Density + 0.5f);
        }

        // The app's generated _Microsoft.Android.Resource.Designer.Resource class holds the ids.
        static IEnumerable<System.Reflection.FieldInfo> ResourceFields(string kind)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("_Microsoft.Android.Resource.Designer.Resource+" + kind))
                .Where(t => t != null)
                .SelectMany(t => t.GetFields());
        }

        static string ResourceName(string kind, int value)
        {
            return ResourceFields(kind).First(f => (int)f.GetRawConstantValue() == value).Name;
        }

        static int ResourceValue(string kind, string name)
        {
            return (int)ResourceFields(kind).First(f => f.Name == name).GetRawConstantValue();
        }
    }

    public class Window
    {
        public IWindowInsetsController InsetsController { get; } = new WindowInsetsController();

        class WindowInsetsController : IWindowInsetsController
        {
            public void Hide(int types)
            {
                if ((types & WindowInsets.Type.SystemBars()) != 0)
                {
                    Console.WriteLine("fullscreen");
                }
            }
        }
    }

    public interface IWindowInsetsController
    {
        void Hide(int types);
    }

    public sealed class WindowInsets
    {
        public static class Type
        {
            public static int SystemBars() => 7;
        }
    }
}
