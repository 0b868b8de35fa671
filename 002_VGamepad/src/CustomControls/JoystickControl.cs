using System.Globalization;
using Microsoft.Maui.Graphics.Platform;
using IImage = Microsoft.Maui.Graphics.IImage;

namespace VGamepad.CustomControls;

/// <summary>
/// On-screen analog stick: a base circle with a knob that a finger drags within it, or that
/// StickPosition moves from code. Each move sets the read-outs, then invokes JoystickData; lifting
/// the finger recentres the knob and reports zeros. The knob shows the skin StickName names.
/// Read-outs (invariant culture): Xposition and Yposition from -1 to 1 (right and up positive),
/// Distance from 0 to 1, Angle in whole degrees counter-clockwise from the right (0 when centred),
/// Force the asked deflection before the knob is held to the rim (above 1 past the rim).
/// The knob travels up to 0.6 x half the smaller side from the centre; touch points are in the
/// control's own units.
/// </summary>
public class JoystickControl : GraphicsView, IDrawable
{
    const float travelShare = 0.6f;

    public static readonly BindableProperty StickNameProperty = BindableProperty.Create(nameof(StickName), typeof(string), typeof(JoystickControl), "stick2", propertyChanged: OnStickNameChanged);
    public static readonly BindableProperty StickPositionProperty = BindableProperty.Create(nameof(StickPosition), typeof(string), typeof(JoystickControl), "center", propertyChanged: OnStickPositionChanged);
    public static readonly BindableProperty XpositionProperty = BindableProperty.Create(nameof(Xposition), typeof(string), typeof(JoystickControl), "0");
    public static readonly BindableProperty YpositionProperty = BindableProperty.Create(nameof(Yposition), typeof(string), typeof(JoystickControl), "0");
    public static readonly BindableProperty DistanceProperty = BindableProperty.Create(nameof(Distance), typeof(string), typeof(JoystickControl), "0");
    public static readonly BindableProperty AngleProperty = BindableProperty.Create(nameof(Angle), typeof(string), typeof(JoystickControl), "0");
    public static readonly BindableProperty ForceProperty = BindableProperty.Create(nameof(Force), typeof(string), typeof(JoystickControl), "0");
    public static readonly BindableProperty JoystickDataProperty = BindableProperty.Create(nameof(JoystickData), typeof(Action), typeof(JoystickControl));

    double knobX;
    double knobY;
    IImage knob = Skin((string)StickNameProperty.DefaultValue);

    public JoystickControl()
    {
        Drawable = this;
        StartInteraction += (sender, e) => MoveToTouch(e.Touches[0]);
        DragInteraction += (sender, e) => MoveToTouch(e.Touches[0]);
        EndInteraction += (sender, e) => Move(0, 0);
        CancelInteraction += (sender, e) => Move(0, 0);
    }

    /// <summary>
    /// Name of the knob skin (image file "&lt;StickName&gt;.png").
    /// </summary>
    public string StickName
    {
        get => (string)GetValue(StickNameProperty);
        set => SetValue(StickNameProperty, value);
    }

    /// <summary>
    /// "center" recentres the knob; "&lt;pitch&gt;,&lt;roll&gt;" (whole numbers, 100 = the rim) moves it
    /// to x = pitch / 100, y = roll / 100, as the tilt of the phone asks.
    /// </summary>
    public string StickPosition
    {
        get => (string)GetValue(StickPositionProperty);
        set => SetValue(StickPositionProperty, value);
    }

    public string Xposition
    {
        get => (string)GetValue(XpositionProperty);
        set => SetValue(XpositionProperty, value);
    }

    public string Yposition
    {
        get => (string)GetValue(YpositionProperty);
        set => SetValue(YpositionProperty, value);
    }

    public string Distance
    {
        get => (string)GetValue(DistanceProperty);
        set => SetValue(DistanceProperty, value);
    }

    public string Angle
    {
        get => (string)GetValue(AngleProperty);
        set => SetValue(AngleProperty, value);
    }

    public string Force
    {
        get => (string)GetValue(ForceProperty);
        set => SetValue(ForceProperty, value);
    }

    /// <summary>
    /// Invoked after every move, once the read-outs hold the new values.
    /// </summary>
    public Action JoystickData
    {
        get => (Action)GetValue(JoystickDataProperty);
        set => SetValue(JoystickDataProperty, value);
    }

    /// <summary>
    /// The app's image "&lt;name&gt;.png" (embedded in the app, as a drawing takes it); null when there is none.
    /// </summary>
    static IImage Skin(string name)
    {
        using var stream = typeof(JoystickControl).Assembly.GetManifestResourceStream(name + ".png");
        return stream == null ? null : PlatformImage.FromStream(stream);
    }

    static void OnStickNameChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var stick = (JoystickControl)bindable;
        stick.knob = Skin((string)newValue);
        stick.Invalidate();
    }

    static void OnStickPositionChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var stick = (JoystickControl)bindable;
        if ((string)newValue == "center")
        {
            stick.Move(0, 0);
        }
        else
        {
            var pitchRoll = ((string)newValue).Split(',');
            stick.Move(int.Parse(pitchRoll[0]) / 100.0, int.Parse(pitchRoll[1]) / 100.0);
        }
    }

    void MoveToTouch(PointF touch)
    {
        double travel = Math.Min(Width, Height) / 2 * travelShare;
        Move((touch.X - Width / 2) / travel, (Height / 2 - touch.Y) / travel);
    }

    /// <summary>
    /// Moves the knob to (x, y), in travels from the centre, held within the rim.
    /// </summary>
    void Move(double x, double y)
    {
        double force = Math.Sqrt(x * x + y * y);
        if (force > 1)
        {
            x /= force;
            y /= force;
        }
        knobX = x;
        knobY = y;
        double angle = Math.Atan2(y, x) * 180 / Math.PI;
        Xposition = Format(x, 2);
        Yposition = Format(y, 2);
        Distance = Format(Math.Min(force, 1), 2);
        Angle = Format((Math.Round(angle) + 360) % 360, 0);
        Force = Format(force, 2);
        JoystickData?.Invoke();
        Invalidate();
    }

    static string Format(double value, int decimals)
    {
        // Adding 0.0 turns a rounded -0 into 0, so no "-0" is written.
        return (Math.Round(value, decimals) + 0.0).ToString(CultureInfo.InvariantCulture);
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        float radius = Math.Min(dirtyRect.Width, dirtyRect.Height) / 2;
        float travel = radius * travelShare;
        canvas.FillColor = Colors.Black.WithAlpha(0.3f);
        canvas.FillCircle(dirtyRect.Center, radius);
        float x = dirtyRect.Center.X + (float)knobX * travel, y = dirtyRect.Center.Y - (float)knobY * travel, knobRadius = radius - travel;
        canvas.FillColor = Colors.White.WithAlpha(0.8f);
        canvas.FillCircle(x, y, knobRadius);
        if (knob != null)
        {
            canvas.DrawImage(knob, x - knobRadius, y - knobRadius, 2 * knobRadius, 2 * knobRadius);
        }
    }
}
