namespace VGamepad.CustomControls;

/// <summary>
/// The touch D-pad. Its platform view shows TouchButtonTrigger ("all", "yellowGlow", "redGlow" or
/// a direction "NU" ... "NUL") and reports touches through TriggerButton(state, direction).
/// </summary>
public class TouchButton : View
{
    public static readonly BindableProperty TouchButtonTriggerProperty = BindableProperty.Create(nameof(TouchButtonTrigger), typeof(string), typeof(TouchButton), "");
    public static readonly BindableProperty TriggerButtonProperty = BindableProperty.Create(nameof(TriggerButton), typeof(Action<string, string>), typeof(TouchButton));

    public string TouchButtonTrigger
    {
        get => (string)GetValue(TouchButtonTriggerProperty);
        set => SetValue(TouchButtonTriggerProperty, value);
    }

    public Action<string, string> TriggerButton
    {
        get => (Action<string, string>)GetValue(TriggerButtonProperty);
        set => SetValue(TriggerButtonProperty, value);
    }
}
