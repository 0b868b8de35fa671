namespace VGamepad;

public partial class App : Application
{
    /// <summary>
    /// Seconds without input after which ads are allowed again (from Global.GetIdleTime()).
    /// </summary>
    public static int IdleTime { get; set; }

    /// <summary>
    /// True when the app cannot be used for free past its trial (from Global.IsAppPaid()).
    /// </summary>
    public static bool IsPaid { get; set; }

    /// <summary>
    /// Width of the page in device-independent units, set before the page is built.
    /// </summary>
    public static double Width { get; set; }

    public static string APIip { get; set; }

    MainPage page;

    protected override Window CreateWindow(IActivationState activationState)
    {
        // The app runs in landscape, so the display's width is the page's width.
        Width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        page = new MainPage();
        return new Window(page);
    }

    protected override void OnSleep()
    {
        page.Sleep();
    }

    protected override void OnResume()
    {
        page.WakeUp();
    }
}
