namespace VGamepad.CustomControls;

/// <summary>
/// Overlay on the Y, B, A and X buttons that lets a finger slide between them. GiveCoordinates
/// hands the platform view the four buttons' bounds and the overlay's size; the platform view
/// reports (state, id) through TriggerXYBAButton.
/// </summary>
public class XYBAButton : View
{
    public static readonly BindableProperty GiveCoordinatesProperty = BindableProperty.Create(nameof(GiveCoordinates), typeof(List<Rect>), typeof(XYBAButton));

    /// <summary>
    /// Set by MainPage to its own handler.
    /// </summary>
    public static Action<string, string> TriggerXYBAButton;

    public List<Rect> GiveCoordinates
    {
        get => (List<Rect>)GetValue(GiveCoordinatesProperty);
        set => SetValue(GiveCoordinatesProperty, value);
    }
}
