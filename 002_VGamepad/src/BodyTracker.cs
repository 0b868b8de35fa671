namespace VGamepad;

/// <summary>
/// The iOS body tracker (camera pose detection); there is no Android implementation.
/// </summary>
public interface IBodyTracker
{
    event EventHandler<BodyEventArgs> bodyChanged;

    /// <summary>
    /// Starts tracking; the page calls it as ("", 0, 0, 0, 0).
    /// </summary>
    void TrackBody(string option, int value1, int value2, int value3, int value4);

    void Stop();
}

public class BodyEventArgs : EventArgs
{
    /// <summary>
    /// "error…", "status…" (":bad" at the end when tracking is poor) or a body movement to send.
    /// </summary>
    public string value { get; set; }
}
