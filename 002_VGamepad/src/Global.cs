namespace VGamepad;

/// <summary>
/// The app's fixed configuration.
/// </summary>
public static class Global
{
    public static Task<string> GetAdType()
    {
        return Task.FromResult("interstitial");
    }

    /// <summary>
    /// TCP port of the PC-side server; discovery offers only servers on this port.
    /// </summary>
    public static int GetCurrentPort()
    {
        return 8989;
    }

    /// <summary>
    /// Seconds without input before ads are shown again.
    /// </summary>
    public static int GetIdleTime()
    {
        return 300;
    }

    /// <summary>
    /// Address of the app's web API: a setting ("APIip" in Preferences), empty when not set.
    /// </summary>
    public static string GetAPIip()
    {
        return Preferences.Default.Get("APIip", "");
    }

    public static bool GetPromptForAd()
    {
        return false;
    }

    /// <summary>
    /// Paid mode: after the trial (GetHoursToLock) the app asks for a subscription instead of
    /// showing ads.
    /// </summary>
    public static bool IsAppPaid()
    {
        return true;
    }

    /// <summary>
    /// Length of the trial, counted from the first successful use. The caller compares it with
    /// minutes, so it is given in minutes: 72 hours.
    /// </summary>
    public static int GetHoursToLock()
    {
        return 72 * 60;
    }

    /// <summary>
    /// Monthly subscription price in dollars.
    /// </summary>
    public static decimal GetPrice()
    {
        return 1.99m;
    }

    public static string[] GetProducts(bool isIos)
    {
        return isIos ? new[] { "vgamepad.monthly" } : new[] { "vgamepad_monthly" };
    }

    /// <summary>
    /// Adds one subscription period (a month).
    /// </summary>
    public static DateTime AddSubTime(DateTime date)
    {
        return date.AddMonths(1);
    }
}
