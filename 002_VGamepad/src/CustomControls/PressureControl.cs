namespace VGamepad.CustomControls;

/// <summary>
/// Pressure ring around a trigger (iOS pressure touch): shows Pressure (0 to 1) as an arc,
/// invokes PressureData when it changes, and raises Selected when a finger touches it.
/// </summary>
public class PressureControl : GraphicsView, IDrawable
{
    public static readonly BindableProperty PressureProperty = BindableProperty.Create(nameof(Pressure), typeof(double), typeof(PressureControl), 0.0, propertyChanged: OnPressureChanged);
    public static readonly BindableProperty PressureDataProperty = BindableProperty.Create(nameof(PressureData), typeof(Action), typeof(PressureControl));

    public event EventHandler Selected;

    public PressureControl()
    {
        Drawable = this;
        StartInteraction += (sender, e) => Selected?.Invoke(this, EventArgs.Empty);
    }

    public double Pressure
    {
        get => (double)GetValue(PressureProperty);
        set => SetValue(PressureProperty, value);
    }

    public Action PressureData
    {
        get => (Action)GetValue(PressureDataProperty);
        set => SetValue(PressureDataProperty, value);
    }

    static void OnPressureChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (PressureControl)bindable;
        control.PressureData?.Invoke();
        control.Invalidate();
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        canvas.StrokeColor = Colors.Orange;
        canvas.StrokeSize = 4;
        canvas.DrawArc(dirtyRect.Inflate(-2, -2), 90, 90 - (float)(Pressure * 360), true, false);
    }
}
