namespace VGamepad;

/// <summary>
/// The subscription state, kept in Preferences so it survives restarts.
/// </summary>
public static class Settings
{
    public static bool CheckSubStatus
    {
        get => Preferences.Default.Get(nameof(CheckSubStatus), false);
        set => Preferences.Default.Set(nameof(CheckSubStatus), value);
    }

    public static bool HasPurchasedSub
    {
        get => Preferences.Default.Get(nameof(HasPurchasedSub), false);
        set => Preferences.Default.Set(nameof(HasPurchasedSub), value);
    }

    /// <summary>
    /// The subscribe offer has been made (it is made once).
    /// </summary>
    public static bool OfferedSub
    {
        get => Preferences.Default.Get(nameof(OfferedSub), false);
        set => Preferences.Default.Set(nameof(OfferedSub), value);
    }

    public static bool HasTippedSub
    {
        get => Preferences.Default.Get(nameof(HasTippedSub), false);
        set => Preferences.Default.Set(nameof(HasTippedSub), value);
    }

    /// <summary>
    /// UTC end of the subscription; DateTime.MinValue when cleared.
    /// </summary>
    public static DateTime SubExpirationDate
    {
        get => Preferences.Default.Get(nameof(SubExpirationDate), DateTime.MinValue);
        set => Preferences.Default.Set(nameof(SubExpirationDate), value);
    }

    public static bool IsSubValid => DateTime.UtcNow < SubExpirationDate;
}
