/*
 * One part of MainPage: the constructor's wiring, the page's state grouped by concern, and small
 * helpers. The helpers read stored settings of unknown type, switch theme pictures, show or hide
 * the banner, run the user guide, advertise continuous touch and forward trigger pressure. The
 * controllerTheme setter links them: every assignment refreshes the Xbox or PS guide, but it
 * refreshes the pictures only once screenWidth is non-zero. Pressure values reach the server
 * through StartCommunicating only while clientSocket reports Connected.
 */
using System.Globalization;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Zeroconf;
using Microsoft.Maui.Devices.Sensors;
using SkiaSharp.Views.Maui;
using Plugin.InAppBilling;
using VGamepad.CustomControls;
using VGamepad.ViewModels;
using AudioPlayEx;
using VGamepad.Infra;

namespace VGamepad;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
        // The platform overlay reports through a static field, so the page built last receives all
        // slide events from the Y, B, A and X overlay.
        XYBAButton.TriggerXYBAButton = TriggerXYBAButton;
        PurchasesList.ItemTemplate = CreatePurchaseTemplate();
        // Each panel's close button only calls CloseView; the hide logic runs from the Closed
        // event, so it also runs however else the panel gets closed.
        SettingButton.Clicked += (s, e) => ShowMylaout();
        CloseSettingsButton.Clicked += (s, e) => MyLayout.CloseView();
        MyLayout.Closed += (s, e) => HideMylaout();
        StickGalleryButton.Clicked += (s, e) => ShowSticklaout();
        CloseStickGalleryButton.Clicked += (s, e) => StickGallery.CloseView();
        StickGallery.Closed += (s, e) => HideSticklaout();
    }

    #region Connection
    Socket clientSocket;
    readonly object connectLock = new object();
    object serverIPaddress = "";
    object serverPass = "";
    int currentPort;
    int attempt = 0;
    string deviceName = "";
    int bufferSize = 8192;
    /// <summary>
    /// Matches every character that is not an ASCII letter or digit.
    /// </summary>
    Regex regex = new Regex("[^A-Za-z0-9]");
    bool wrongPass = true;
    bool correctPassReceived, registered, deviceConnected, handlingReconnect, gameInProgress, sleep;
    bool getIPInUse, getPassInUse, reEnterIPInUse, otherSheetVisible, alertConfigShown, confirmConfigShown;
    string[] sections;
    string motor, value, red, green, blue;
    IReadOnlyList<IZeroconfHost> responses;
    int waitTime = 3;
    string mouseReport = "MouseOff";
    /// <summary>
    /// Starts at construction time, so the idle clock runs from the moment the page is built.
    /// </summary>
    DateTime lastInteracted = DateTime.Now;
    int idleTime = 60;
    string joyOnMotion = "";
    IAudio player;
    IBodyTracker _bodyTracker;
    #endregion

    #region Settings
    object hasSoundObject, hasHapticObject, motionControlObject, Joy1MotionSwitchObject, Joy2MotionSwitchObject, reverseObject, xAxisOnlyObject, minSensObject, shockObject,
        AdvertizeContiousTouchObject, continuousTouchObject, guidedObject, bodyTrackerFirstTimeUseObject, MouseControlSwitchObject, numberOfSuccessObject, reviewedObject, location;
    object _controllerTheme;
    // Applying a theme also applies its look: the Xbox or PS guide (which re-registers the device when
    // the look flips) and the pictures on the controls of the "none" themes' plain background. Before the
    // first layout FixLayout puts the pictures up.
    object controllerTheme
    {
        get => _controllerTheme;
        set
        {
            _controllerTheme = value;
            // Matching is case-insensitive because the name is lower-cased first. A null theme
            // counts as containing "xbox" because of the ?? true.
            ShowHideGuide(value?.ToString().ToLower().Contains("xbox") ?? true);
            if (screenWidth > 0)
            {
                SetThemeImages();
            }
        }
    }
    /// <summary>
    /// A null theme gives false, so it shows no pictures. A theme named "None_Dark" gives true.
    /// </summary>
    bool noBackground => controllerTheme?.ToString().ToLower().Contains("none") == true;
    string joyConSensObject, mouseSensObject;
    bool motionControl, joy1Motion, joy2Motion, reverse, xAxisOnly, continuousTouch, advertizeContiousTouch, mouseControl, fromLoad, bodyTracker;
    /// <summary>
    /// Sound, haptics and shock start on (true) until other values are assigned.
    /// </summary>
    bool hasSound = true;
    bool hasHaptic = true;
    bool shock = true;
    bool bodyTrackerFirstTimeUse = true;
    bool notStored = true;
    double minSens = 0;
    short mouseSensitivity = 0;
    float joyConSensi = 0;
    int numberOfSuccess = 0;
    /// <summary>
    /// Null means no first successful use is known yet; the trial length in Global is counted from
    /// that use.
    /// </summary>
    DateTime? FirstSuccessUse = null;
    #endregion

    #region Motion
    SensorSpeed ReadSpeed = SensorSpeed.Game;
    double angle = 180;
    int pitch, roll, xZdifference;
    int sensitivity, even, tilt, minZTilt, maxZTilt, maxAngle, joySensitivity, joyXSensitivity, center, androidCenter;
    int magicNumber = 2;
    string up = "D";
    string down = "U";
    JoystickControl currentJoyMotion;
    bool joyconON;
    int cancelBodyInterval = 300;
    DateTime leftlastSent, rightlastSent, leftFootlastSent, rightFootlastSent;
    #endregion

    #region Rearrange and geometry
    bool reArrange, isLoopTimerRunning, turnNaviMotionBackOn, recording, glowing;
    Button selectedButton;
    ImageButton selectedImageButton;
    JoystickControl selectedJoystick;
    TouchButton selectedTouchButton;
    dynamic selectedCanvas;
    object moveButton;
    int moveSpeed = 50;
    int loopTimerRuns;
    double changeUnit = 2;
    Color color = Colors.LightBlue;
    Color highlightedColor = Colors.Transparent;
    double highlightedOpacity = 1;
    double screenWidth, screenHeight, ratio;
    double whMultiplier = 1, scalexMultiplier = 1, scaleyMultiplier = 1;
    int radiusMultiplier = 0;
    double delta = 2800, delta2 = 405;
    /// <summary>
    /// The safe-area insets are fetched again on every read rather than cached.
    /// </summary>
    double iosLeftSafeArea => GetSafeAreaLeft();
    double iosRightSafeArea => GetSafeAreaRight();
    double maxAllowedDeltaX = 100, maxAllowedDeltaY = 100;
    Rect auxH = new Rect(10, 10, 100, 50);
    Rect auxH1 = new Rect(10, 60, 100, 50);
    float widescreenGauge = 190;
    bool tablet, largeTablet;
    bool ps = false;
    bool firstLoad = true;
    bool timersStarted;
    List<View> visibleItems = new List<View>();
    Label labelStep, labelStep2, labelBar, labelBar2;
    SKPaintSurfaceEventArgs args;
    ProgressUtils progressUtils = new ProgressUtils();
    int uPadding = 10, side = 100, radialGaugeWidth = 20;
    float startAngle = 135, sweepAngle = 270;
    Rect bannerAbsoluteBound;
    double tempx, tempy, orgX, orgY, targetX, targetY;
    double? lastX, lastY;
    Rect newBounds, newAbsoluteBound;
    #endregion

    #region Ads and subscription
    string adType;
    string adId = "ANDROID_INTERSTITIAL_AD_UNIT_ID";
    int adIntervalTime = 60;
    bool showAds, donotDisplayAdd, promptForAd, persisting, makePurchaseClicked;
    DateTime? lastShowedAd;
    string nextAd;
    int minutesToLock;
    string[] productIds;
    MainPageViewModel model;
    #endregion

    #region UI helpers
    Button button, button2, button3, button4, button5, buttonControl;
    ImageButton imageButton, imageButton2, imageButton3, imageButton4;
    VisualElement pressedButton;
    string lastPressedButton = "", lastReleasedButton = "", lastUnHighlightedButton = "";
    #endregion

    /// <summary>
    /// Null when the key is absent; otherwise the stored value, whatever type it was stored as.
    /// </summary>
    object TryGetSetting(string key, object defaultValue)
    {
        // An absent key gives null rather than defaultValue, so a caller can tell a setting that
        // was never saved from one saved with a default-looking value.
        if (!Preferences.Default.ContainsKey(key))
        {
            return null;
        }
        // The value-type reads box their result, so they are never null. The first read that does
        // not throw therefore decides the result, and the order matters: string, bool, int, long,
        // double, float, then DateTime. A string read that returns null falls through to the next
        // read.
        foreach (var get in new Func<object>[] { () => Preferences.Default.Get<string>(key, null), () => Preferences.Default.Get(key, false), () => Preferences.Default.Get(key, 0),
            () => Preferences.Default.Get(key, 0L), () => Preferences.Default.Get(key, 0d), () => Preferences.Default.Get(key, 0f), () => Preferences.Default.Get(key, DateTime.MinValue) })
        {
            // A read of the wrong type that throws is skipped, and the next type is tried.
            try
            {
                var stored = get();
                if (stored != null)
                {
                    return stored;
                }
            }
            catch
            {
            }
        }
        // Reached only when every typed read threw or returned null.
        return null;
    }

    /// <summary>
    /// A theme without a background shows a picture on each control; a theme with one shows none.
    /// </summary>
    void SetThemeImages()
    {
        // Only themes whose name contains "none" show pictures; every other theme, and a null
        // theme, removes them.
        if (noBackground)
        {
            // Each picture takes its control's place once the page is laid out (SetImageOnButton).
            SetImagesOnButtons();
        }
        else
        {
            UnsetImagesButtons();
        }
    }

    void LoadBanner()
    {
        // The banner unit id is chosen by platform: iOS gets its own id and every other platform
        // gets the Android one.
        AdMobViewer.AdsId = DeviceInfo.Platform == DevicePlatform.iOS ? "IOS_BANNER_AD_UNIT_ID" : "ANDROID_BANNER_AD_UNIT_ID";
        // The banner is hidden whenever donotDisplayAdd is set.
        AdMobViewer.IsVisible = !donotDisplayAdd;
    }

    void UnloadBanner()
    {
        AdMobViewer.IsVisible = false;
    }

    /// <summary>
    /// Forwards both arguments unchanged to VerifyPreviousPurchase.
    /// </summary>
    Task<bool> VerifySub(InAppBillingPurchase sub, bool disconnect) => VerifyPreviousPurchase(sub, disconnect);

    void GuideUser()
    {
        // Platform errors are ignored so that the "Guided" flag is still saved afterwards.
        try
        {
            player.GuideUser();
        }
        catch
        {
        }
        Preferences.Default.Set("Guided", true);
    }

    async void AdvertizeContiousTouch()
    {
        // The flag is saved before the alert is awaited, so it is stored no matter how the alert
        // ends.
        advertizeContiousTouch = true;
        Preferences.Default.Set("AdvertizeContiousTouch", advertizeContiousTouch);
        // The button names follow the layout: PlayStation face names when ps is set, letters
        // otherwise.
        await ShowAlertAsync("Turn on Continuous Touch in Settings to slide your finger across " + (ps ? "'Triangle Cross Square Circle'" : "'A B X Y'") + " without lifting it.", "Continuous Touch");
    }

    /// <summary>
    /// Sends "&lt;control&gt;,&lt;pressure&gt;" while connected. In rearrange mode the same touch
    /// also selects the pressure control.
    /// </summary>
    private void ExtractPressureData(string controlName)
    {
        try
        {
            // Nothing is sent when there is no socket or it is not connected, but the rearrange
            // selection below still runs.
            if (clientSocket != null && clientSocket.Connected)
            {
                // Any name other than "PressureControl" reads PressureControl2. Invariant culture
                // keeps a "." decimal separator, giving for example "PressureControl2,0.35".
                StartCommunicating(controlName + "," + (controlName == "PressureControl" ? PressureControl.Pressure : PressureControl2.Pressure).ToString(CultureInfo.InvariantCulture));
            }
            if (reArrange)
            {
                // The first control maps to 1 and every other name to 2, matching the choice of
                // control above.
                PressControleSelected(controlName == "PressureControl" ? 1 : 2);
            }
        }
        catch
        {
        }
    }
}
