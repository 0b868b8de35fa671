namespace VGamepad.Ui;

/// <summary>
/// A panel laid over the page (settings, stick gallery). CloseView asks its owner to hide it.
/// </summary>
public class PanelView : ContentView
{
    public event EventHandler Closed;

    public void CloseView()
    {
        Closed?.Invoke(this, EventArgs.Empty);
    }
}
