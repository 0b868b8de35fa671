namespace AudioPlayEx;

/// <summary>
/// The platform services MainPage uses (sound, haptics, device id, screen), implemented by each
/// head (AudioPlayEx.Droid.AudioService on Android).
/// </summary>
public interface IAudio
{
    void FullScreen();
    string GetDeviceID();
    void PlayAudioFile(string fileName);
    void GiveHaptic(int v);
    Task VibrateAsync(int v);
    bool ForceEnabled();
    void AddRemoveTouchListener(bool v);
    void EnableMultiCast();
    AppTheme GetCurrentTheme();
    double GetSafeAreaLeft();
    double GetSafeAreaRight();
    double GetSafeAreaBottom();
    bool IsSandBox();
    void GuideUser();

    /// <summary>
    /// True for a display wider than 16:9 (for example a 20:9 phone).
    /// </summary>
    bool widescreen()
    {
        var display = DeviceDisplay.MainDisplayInfo;
        return Math.Max(display.Width, display.Height) * 9 > Math.Min(display.Width, display.Height) * 16;
    }
}
