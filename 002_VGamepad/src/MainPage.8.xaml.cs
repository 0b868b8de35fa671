/*
 * Handles the page's edit mode, in which the user picks one control at a time and its size and
 * position are saved to Preferences under keys that begin with the current controller theme. Each
 * selection handler saves the control that was selected before, clears every highlight, then marks
 * the new control with half opacity and the selection colour. SaveCustomCoordinates reads
 * whichever selection field is set and stores it; with saveExit it also leaves edit mode. Reset
 * deletes those keys and rebuilds the default layout. The ad, subscription and stick-purchase code
 * shares the lastShowedAd and showAds fields to limit how often ads appear, and other helpers show
 * or hide overlays on the UI thread.
 */
using Plugin.MauiMTAdmob;
using Plugin.MauiMTAdmob.Extra;


using System.Net.Sockets;
using System.Xml.Serialization;
using VGamepad.Model;
using Microsoft.Maui.Graphics.Converters;
using VGamepad.CustomControls;
using Microsoft.Maui.ApplicationModel.Communication;

namespace VGamepad;

public partial class MainPage : ContentPage
{
    #region Button Click Methods
    /// <summary>
    /// Ends the repeating timer that started when the movement control was pressed.
    /// </summary>
    private void MoveButtonReleased(object sender, EventArgs e)
    {
        StopLoopTimer();
    }
    /// <summary>
    /// Only acts in rearrange mode. The previous selection is saved before the Unselect calls,
    /// because those calls set the selection fields to null and the save reads them.
    /// </summary>
    private void SelectButton(object sender, EventArgs e)
    {
        if (reArrange)
        {
            SaveCustomCoordinates();
            UnselectButtons();
            UnselectCanvases();
            UnselectJoysticks();
            UnselectTouchButton();
            // If sender is not a Button, the cast throws and the catch handles it as an
            // ImageButton instead. The matching field is then set for SaveCustomCoordinates to
            // read.
            try
            {
                selectedButton = (Button)sender;
                selectedButton.Opacity = .5;
                selectedButton.BackgroundColor = color;
            }
            catch
            {
                selectedImageButton = (ImageButton)sender;
                selectedImageButton.Opacity = .5;
                selectedImageButton.BackgroundColor = color;
            }
        }
    }
    /// <summary>
    /// Event version of canvas selection: the tapped PressureControl becomes the selection.
    /// </summary>
    private void CanvasSelected(object sender, EventArgs e)
    {
        if (reArrange)
        {
            SaveCustomCoordinates();
            UnselectCanvases();
            UnselectTouchButton();
            UnselectJoysticks();
            UnselectButtons();
            selectedCanvas = (PressureControl)sender;
            selectedCanvas.Opacity = .5;
            selectedCanvas.BackgroundColor = color;
        }
    }
    private void CanvasSelected()
    {
        if (reArrange)
        {
            SaveCustomCoordinates();
            // UnselectCanvases clears the selection that is marked again below.
            var chosenCanvas = selectedCanvas;
            UnselectCanvases();
            UnselectTouchButton();
            UnselectJoysticks();
            UnselectButtons();
            selectedCanvas = chosenCanvas;
            selectedCanvas.Opacity = .5;
            selectedCanvas.BackgroundColor = color;
        }
    }
    /// <summary>
    /// Picks PressureControl when v is 1. Any other value, such as 2, picks PressureControl2.
    /// </summary>
    private void PressControleSelected(int v)
    {
        if (reArrange)
        {
            if (v == 1)
            {
                SaveCustomCoordinates();
                UnselectCanvases();
                UnselectTouchButton();
                UnselectJoysticks();
                UnselectButtons();
                selectedCanvas = PressureControl;
                selectedCanvas.Opacity = .5;
                selectedCanvas.BackgroundColor = color;
            }
            else
            {
                SaveCustomCoordinates();
                UnselectCanvases();
                UnselectTouchButton();
                UnselectJoysticks();
                UnselectButtons();
                selectedCanvas = PressureControl2;
                selectedCanvas.Opacity = .5;
                selectedCanvas.BackgroundColor = color;
            }
        }
    }
    /// <summary>
    /// Clears the other kinds of selection but not the touch button, since it is assigned again
    /// straight after.
    /// </summary>
    private void TouchButtonSelected()
    {
        if (reArrange)
        {
            SaveCustomCoordinates();
            UnselectButtons();
            UnselectJoysticks();
            UnselectCanvases();

            selectedTouchButton = NavigationButton;
            selectedTouchButton.Opacity = .5;
            selectedTouchButton.BackgroundColor = color;
        }
    }
    /// <summary>
    /// There is no rearrange check here. The guard only skips the work when the same joystick is
    /// already selected: v = 1 compares ClassId with "JoystickControl", and v = 2 compares it with
    /// "JoystickControl2".
    /// </summary>
    private void JoystickSelected(int v)
    {
        if (selectedJoystick == null || selectedJoystick.ClassId != "JoystickControl" + (v > 1 ? v.ToString() : ""))
        {
            SaveCustomCoordinates();
            UnselectJoysticks();
            UnselectCanvases();
            UnselectButtons();
            UnselectTouchButton();

            if (v == 1)
            {
                selectedJoystick = JoystickControl;
                selectedJoystick.Opacity = .5;
                selectedJoystick.BackgroundColor = color;
            }
            else
            {
                selectedJoystick = JoystickControl2;
                selectedJoystick.Opacity = .5;
                selectedJoystick.BackgroundColor = color;
            }
        }

    }
    #endregion

    #region Unselect Methods
    /// <summary>
    /// Restores each listed control's highlight colour and opacity. Each overload also sets its own
    /// selection field to null.
    /// </summary>
    private void UnselectButtons()
    {
        UnselectButton(X);
        UnselectButton(Y);
        UnselectButton(A);
        UnselectButton(B);
        UnselectButton(Menu);
        UnselectButton(View);
        UnselectButton(RT);
        UnselectButton(RB);
        UnselectButton(LT);
        UnselectButton(LB);
        UnselectButton(Rec);
        UnselectButton(Talk);
        UnselectButton(Touchpad);
    }
    private void UnselectButton(Button button)
    {
        button.BackgroundColor = highlightedColor;
        button.Opacity = highlightedOpacity;
        selectedButton = null;
    }
    private void UnselectButton(ImageButton button)
    {
        button.BackgroundColor = highlightedColor;
        button.Opacity = highlightedOpacity;
        selectedImageButton = null;
    }
    private void UnselectTouchButton()
    {
        NavigationButton.Opacity = highlightedOpacity;
        NavigationButton.BackgroundColor = highlightedColor;
        selectedTouchButton = null;
    }
    /// <summary>
    /// Restores both pressure controls, then clears the single canvas selection.
    /// </summary>
    private void UnselectCanvases()
    {
        foreach (PressureControl canvas in new PressureControl[] { PressureControl, PressureControl2 })
        {
            UnselectCanvas(canvas);
        }
        selectedCanvas = null;
    }
    private void UnselectCanvas(PressureControl canvas)
    {
        canvas.Opacity = highlightedOpacity;
        canvas.BackgroundColor = highlightedColor;
    }
    /// <summary>
    /// Restores both joysticks, then clears the joystick selection.
    /// </summary>
    private void UnselectJoysticks()
    {
        foreach (JoystickControl joystickControl in new JoystickControl[] { JoystickControl, JoystickControl2 })
        {
            UnselectJoystick(joystickControl);
        }
        selectedJoystick = null;
    }
    private void UnselectJoystick(JoystickControl joystickControl)
    {
        joystickControl.Opacity = highlightedOpacity;
        joystickControl.BackgroundColor = highlightedColor;
    }
    #endregion

    #region Save Methods
    /// <summary>
    /// Save button handler: stores the current selection and leaves rearrange mode.
    /// </summary>
    private void SaveCoordinates(object sender, EventArgs e)
    {
        SaveCustomCoordinates(true);
    }
    /// <summary>
    /// Only the first selection field that is not null gets saved, in this order: Button,
    /// ImageButton, canvas, joystick, touch button. Values are written as comma-separated
    /// invariant-culture numbers, so the decimal separator is always a dot. The order is width,
    /// height, X minus iosLeftSafeArea, Y, plus the corner radius for buttons.
    /// </summary>
    private async void SaveCustomCoordinates(bool saveExit = false)
    {

        if (selectedButton != null)
        {
            // Example: a 60x60 button at X 120, Y 300 with a safe area of 44 and radius 30 is
            // stored as "60,60,76,300,30" under "<theme>_A".
            string saveString =
                FormattableString.Invariant($"{selectedButton.Width},{selectedButton.Height},{selectedButton.Bounds.X - iosLeftSafeArea},{selectedButton.Bounds.Y},{selectedButton.CornerRadius}");
            RemoveSetting(controllerTheme + "_" + selectedButton.Text);
            Preferences.Default.Set(controllerTheme + "_" + selectedButton.Text, saveString);
            // Moving one face button makes the A/B/X/Y group be realigned.
            if (selectedButton.Text == "A" || selectedButton.Text == "B" || selectedButton.Text == "X" || selectedButton.Text == "Y")
            {
                AdjustXYBAButton();
            }
        }
        else if (selectedImageButton != null)
        {
            string saveString =
                FormattableString.Invariant($"{selectedImageButton.Width},{selectedImageButton.Height},{selectedImageButton.Bounds.X - iosLeftSafeArea},{selectedImageButton.Bounds.Y},{selectedImageButton.CornerRadius}");
            // Image buttons are keyed by ClassId, because the Text key used for plain buttons
            // isn't used for them.
            RemoveSetting(controllerTheme + "_" + selectedImageButton.ClassId);
            Preferences.Default.Set(controllerTheme + "_" + selectedImageButton.ClassId, saveString);
            if (selectedImageButton.ClassId == "A" || selectedImageButton.ClassId == "B"
                || selectedImageButton.ClassId == "X" || selectedImageButton.ClassId == "Y")
            {
                AdjustXYBAButton();
            }
        }
        else if (selectedCanvas != null)
        {
            string canvasString = FormattableString.Invariant($"{selectedCanvas.Width},{selectedCanvas.Height},{selectedCanvas.Bounds.X - iosLeftSafeArea},{selectedCanvas.Bounds.Y}");
            RemoveSetting(controllerTheme + "_" + selectedCanvas.ClassId);
            Preferences.Default.Set(controllerTheme + "_" + selectedCanvas.ClassId, canvasString);

            // A ClassId containing "2" marks the second pressure control. Its LT button and
            // canvas2 are saved with it. Otherwise RT and canvas are saved with the first control.
            if (selectedCanvas.ClassId.Contains("2"))
            {
                string RTSaveString_2 =
                   FormattableString.Invariant($"{LT.Width},{LT.Height},{LT.Bounds.X - iosLeftSafeArea},{LT.Bounds.Y},{LT.CornerRadius}");
                RemoveSetting(controllerTheme + "_" + LT.Text);
                Preferences.Default.Set(controllerTheme + "_" + LT.Text, RTSaveString_2);
                string buttonString = FormattableString.Invariant($"{canvas2.Width},{canvas2.Height},{canvas2.Bounds.X - iosLeftSafeArea},{canvas2.Bounds.Y}");
                RemoveSetting(controllerTheme + "_" + canvas2.ClassId);
                Preferences.Default.Set(controllerTheme + "_" + canvas2.ClassId, buttonString);
            }
            else
            {
                string RTSaveString =
                   FormattableString.Invariant($"{RT.Width},{RT.Height},{RT.Bounds.X - iosLeftSafeArea},{RT.Bounds.Y},{RT.CornerRadius}");
                RemoveSetting(controllerTheme + "_" + RT.Text);
                Preferences.Default.Set(controllerTheme + "_" + RT.Text, RTSaveString);
                string buttonString = FormattableString.Invariant($"{canvas.Width},{canvas.Height},{canvas.Bounds.X - iosLeftSafeArea},{canvas.Bounds.Y}");
                RemoveSetting(controllerTheme + "_" + canvas.ClassId);
                Preferences.Default.Set(controllerTheme + "_" + canvas.ClassId, buttonString);
            }

        }
        else if (selectedJoystick != null)
        {
            // Joystick entries have no corner radius, so they hold four numbers.
            string canvasString = FormattableString.Invariant($"{selectedJoystick.Width},") +
            FormattableString.Invariant($"{selectedJoystick.Height},{selectedJoystick.Bounds.X - iosLeftSafeArea},{selectedJoystick.Bounds.Y}");
            RemoveSetting(controllerTheme + "_" + selectedJoystick.ClassId);
            Preferences.Default.Set(controllerTheme + "_" + selectedJoystick.ClassId, canvasString);
        }
        else if (selectedTouchButton != null)
        {
            string canvasString = FormattableString.Invariant($"{selectedTouchButton.Width},{selectedTouchButton.Height},{selectedTouchButton.Bounds.X - iosLeftSafeArea},{selectedTouchButton.Bounds.Y}");
            RemoveSetting(controllerTheme + "_" + selectedTouchButton.ClassId);
            Preferences.Default.Set(controllerTheme + "_" + selectedTouchButton.ClassId, canvasString);
        }
        // Leaving edit mode: the continuous-touch setting is read back and converted only if its
        // string form is non-empty. Otherwise the current value stays. Highlights are then cleared
        // and the normal background, touch mode and face-button alignment are restored.
        if (saveExit)
        {
            reArrange = false;
            continuousTouchObject = TryGetSetting("ContinuousTouch", continuousTouch);
            if (!string.IsNullOrEmpty(continuousTouchObject?.ToString()))
            {
                continuousTouch = Convert.ToBoolean(continuousTouchObject);
            }
            HideShowRearrangeButtons(false);
            RearrangeSwitch.IsToggled = false;
            UnselectButtons();
            UnselectCanvases();
            UnselectJoysticks();
            UnselectTouchButton();
            SetBackgroundColor(false);
            SwitchContinuousTouch(continuousTouch);
            AdjustXYBAButton();
        }
    }
    /// <summary>
    /// Deletes every saved layout key for the current theme so the defaults apply again. Rec and
    /// Talk get fixed proportional positions near the bottom edge. The layout for the PS or Xbox
    /// style is then rebuilt.
    /// </summary>
    private async void ResetButtons(object sender, EventArgs e)
    {
        RemoveSetting(controllerTheme + "_" + A.Text);
        RemoveSetting(controllerTheme + "_" + B.Text);
        RemoveSetting(controllerTheme + "_" + Y.Text);
        RemoveSetting(controllerTheme + "_" + X.Text);
        RemoveSetting(controllerTheme + "_" + LB.Text);
        RemoveSetting(controllerTheme + "_" + RB.Text);
        RemoveSetting(controllerTheme + "_" + LT.Text);
        RemoveSetting(controllerTheme + "_" + RT.Text);
        RemoveSetting(controllerTheme + "_" + View.Text);
        RemoveSetting(controllerTheme + "_" + Menu.Text);
        RemoveSetting(controllerTheme + "_" + Rec.ClassId);
        RemoveSetting(controllerTheme + "_" + JoystickControl.ClassId);
        RemoveSetting(controllerTheme + "_" + JoystickControl2.ClassId);
        RemoveSetting(controllerTheme + "_" + PressureControl.ClassId);
        RemoveSetting(controllerTheme + "_" + PressureControl2.ClassId);
        RemoveSetting(controllerTheme + "_" + canvas.ClassId);
        RemoveSetting(controllerTheme + "_" + canvas2.ClassId);
        RemoveSetting(controllerTheme + "_" + NavigationButton.ClassId);
        RemoveSetting(controllerTheme + "_" + Touchpad.ClassId);
        RemoveSetting(controllerTheme + "_" + Talk.ClassId);

        SetLayoutBounds(Rec, new Microsoft.Maui.Graphics.Rect(0.091, 0.992, -1, -1));
        SetLayoutBounds(Talk, new Microsoft.Maui.Graphics.Rect(0.035, 0.992, -1, -1));
        FixLayout(true);

        if (ps)
        {
            SetupPS();
        }
        else
        {
            SetupXbox();
        }

        // The background is applied again before and after the alert, with 200 ms pauses, and then
        // the joystick centre buttons are repositioned.
        ChangeBackground(controllerTheme.ToString());
        await Task.Delay(200);
        await ShowAlertAsync("Buttons moved back to the default locations for the current controller, please restart the app if things are funky!", "Info");
        ChangeBackground(controllerTheme.ToString());
        await Task.Delay(200);
        ChangeBackground(controllerTheme.ToString());
        MoveJoyCenterButtons(true, true);
    }
    /// <summary>
    /// Keeps the in-memory hasHaptic flag and the stored "HasHaptic" preference the same as the
    /// switch.
    /// </summary>
    private async void OnHapticToggledEvent(object sender, ToggledEventArgs e)
    {
        if (HapticSwitch.IsToggled)
        {
            hasHaptic = true;
            RemoveSetting("HasHaptic");
            Preferences.Default.Set("HasHaptic", true);
        }
        else
        {
            hasHaptic = false;
            RemoveSetting("HasHaptic");
            Preferences.Default.Set("HasHaptic", false);
        }
    }

    /// <summary>
    /// Any exception thrown while removing a key is ignored, so callers can remove keys that may
    /// not exist.
    /// </summary>
    private void RemoveSetting(string setting)
    {
        try
        {
            Preferences.Default.Remove(setting);

        }
        catch { }
    }
    #endregion
    /// <summary>
    /// Opens the help page in the system browser. The returned task is not awaited.
    /// </summary>
    private void Help_Clicked(object sender, EventArgs e)
    {
        Launcher.OpenAsync(new Uri("https://vgamepad.example/help"));

    }



    #region Ads
    /// <summary>
    /// An ad is shown only when a device is connected, ads are allowed, and neither edit mode nor a
    /// game is active. It also needs more than adIntervalTime seconds since the last finished ad,
    /// or no ad shown yet.
    /// </summary>
    public async void ShowAd(bool interstitial = false, Button button = null)
    {
        try
        {
            if (deviceConnected && !donotDisplayAdd && !reArrange && !gameInProgress && showAds)

            {
                if (!lastShowedAd.HasValue || (lastShowedAd.HasValue && DateTime.Now.Subtract(lastShowedAd.Value).TotalSeconds > adIntervalTime))
                {
                    // On the paid build, once more than minutesToLock minutes have passed since
                    // the first successful use, the subscription prompt replaces the ad. Subscribe
                    // runs after the alert whichever button is tapped.
                    if (App.IsPaid && FirstSuccessUse.HasValue && DateTime.Now.Subtract(FirstSuccessUse.Value).TotalMinutes > minutesToLock)
                    {
                        string message = "If you are enjoying VGamepad and like to support us, please subscribe to continue using VGamepad.";
                        await DisplayAlert("Support Us Please", message, "Ok","Cancel");
                        await Subscribe();
                    }
                    else
                    {
                        // The ad type decides which unit id is used for each platform.
                        // interstitial = false means a rewarded ad.
                        adType = interstitial ? "interstitial" : "reward";
                        if (adType == "interstitial")
                        {
                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                adId = "IOS_INTERSTITIAL_AD_UNIT_ID";
                            }
                            else
                            {
                                adId = "ANDROID_INTERSTITIAL_AD_UNIT_ID";
                            }
                        }
                        else
                        {
                            adType = "reward";
                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                adId = "IOS_REWARDED_AD_UNIT_ID";
                            }
                            else
                            {
                                adId = "ANDROID_REWARDED_AD_UNIT_ID";
                            }
                        }
                        // With promptForAd set, the user may decline. Returning here skips the ad,
                        // the timer stop and the button release. IdleTime is divided by 60 for the
                        // message, so 300 is shown as 5 minutes.
                        if (promptForAd)
                        {
                            string message = $"Watch the ad to earn your reward, then keep playing until the controller stays idle for {App.IdleTime / 60} minutes.";
                            if (!await DisplayAlert("Ads", message, "Ok", "Cancel"))
                            {
                                return;
                            }
                        }
                        // An ad that is already loaded is shown. Otherwise a load is only
                        // requested, and nothing is shown during this call.
                        if (adType == "interstitial")
                        {
                            if (CrossMauiMTAdmob.Current.IsInterstitialLoaded())
                            {
                                CrossMauiMTAdmob.Current.ShowInterstitial();
                            }
                            else
                            {
                                CrossMauiMTAdmob.Current.LoadInterstitial(adId);
                            }
                        }
                        else
                        {
                            if (CrossMauiMTAdmob.Current.IsRewardedLoaded())
                            {
                                CrossMauiMTAdmob.Current.ShowRewarded();
                            }
                            else
                            {
                                CrossMauiMTAdmob.Current.LoadRewarded(adId);
                            }
                        }

                        // The first use is recorded once and persisted. DateTime.MaxValue is
                        // treated the same as unset, so the stored time can be cleared with it.
                        if (!FirstSuccessUse.HasValue || (FirstSuccessUse.HasValue && FirstSuccessUse.Value == DateTime.MaxValue))
                        {
                            FirstSuccessUse = DateTime.Now;
                            Preferences.Default.Set("FirstSuccessUse", FirstSuccessUse.Value);
                        }
                    }
                    // The press that triggered the ad is released on the device side and
                    // un-highlighted, so it does not stay held during the ad.
                    StopLoopTimer();
                    if (button != null)
                    {
                        StartCommunicating("released:" + button.Text);
                        UnHighlightButton(button);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // On any failure the throttle is cleared and ads are allowed again, so the next call
            // can try again.
            lastShowedAd = null;
            showAds = true;
        }
    }
    /// <summary>
    /// Runs after an ad ends. Storing the time starts the adIntervalTime wait, and showAds is set
    /// to false until ShowAds or ForceShowAds turns it on again.
    /// </summary>
    public async void HandleFinishedAd()
    {
        try
        {

            lastShowedAd = DateTime.Now;
            showAds = false;
            persisting = false;
           
            // Uses the button field, not a parameter, to release the control that was held when
            // the ad began.
            if (button != null)
            {
                
                StartCommunicating("released:" + button.Text);
                UnHighlightButton(button);
            }
            // The subscription offer appears at most once, after more than two successes.
            // OfferedSub is set first, so a failed alert does not bring the offer back.
            if (!Settings.OfferedSub && numberOfSuccess > 2)
            {
                try
                {
                    Settings.OfferedSub = true;
                }
                catch { }
                await Task.Delay(1000);

                if (await DisplayAlert("Subscribe!", "Please subscribe to remove ads and play games without interruptions.", "Subscribe", "Maybe Later"))
                {
                    await Subscribe();
                }
            }
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// A purchase is started only when the price is above zero. A zero or negative price does
    /// nothing.
    /// </summary>
    private async Task Subscribe()
    {

        decimal price = Global.GetPrice();
        if (price > 0)
        {
            await MakePurchase(price);
        }
    }


    /// <summary>
    /// Turns ads back on and removes the time limit, so the next ShowAd call is not held back by
    /// the interval.
    /// </summary>
    public void ShowAds()
    {
        try
        {
            lastShowedAd = null;
            showAds = true;
            persisting = false;
        }
        catch { }
    }
    #endregion Ads



    #region Buy Control
    /// <summary>
    /// sender is an Image whose ClassId names the stick. That name goes to both joysticks, the
    /// overlays are closed and the choice is persisted. If anything throws, ads are turned on
    /// again.
    /// </summary>
    private void BuyStick(object sender, EventArgs e)
    {
        try
        {

            var imageButton = (Image)sender;
            ForceShowAds();
            JoystickControl.StickName = imageButton.ClassId;
            JoystickControl2.StickName = imageButton.ClassId;
            StickGallery.CloseView();
            MyLayout.CloseView();
            SaveStick(imageButton.ClassId);
        }
        catch { showAds = true; }
    }
    /// <summary>
    /// Clears the interval limit and asks the UI thread for an interstitial ad.
    /// </summary>
    private void ForceShowAds()
    {
        lastShowedAd = null;
        showAds = true;
        RunOnUiThread(new Action(() =>

        {
            ShowAd(true);
        }));
    }

    private void TryStick(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Stores the stick name per theme under "&lt;theme&gt;_Stick", so each controller theme keeps
    /// its own stick.
    /// </summary>
    public async void SaveStick(string stickName)
    {
        RemoveSetting(controllerTheme + "_Stick");
        Preferences.Default.Set(controllerTheme + "_Stick", stickName);
    }
    /// <summary>
    /// A stored name is applied to both joysticks. When nothing is stored, the condition is true
    /// for any name other than "stick2", so both joysticks end up with "stick2".
    /// </summary>
    public void ReadApplyStick()
    {

        object saveObj = null;
        saveObj = TryGetSetting(controllerTheme + "_Stick", "");

        if (!string.IsNullOrEmpty(saveObj?.ToString()))
        {
            var readString = saveObj?.ToString();
            JoystickControl.StickName = readString;
            JoystickControl2.StickName = readString;
        }
        else if (string.IsNullOrEmpty(JoystickControl.StickName) || JoystickControl.StickName != "stick2")
        {
            JoystickControl.StickName = "stick2";
            JoystickControl2.StickName = "stick2"; ;
        }
    }

    #endregion Buy Control




    /// <summary>
    /// Runs on the UI thread: the main buttons are disabled so taps do not reach them while the
    /// overlay is open, then MyLayout is shown and its scroll view adjusted.
    /// </summary>
    internal void ShowMylaout()
    {
        RunOnUiThread(new Action(() => {
            DisableButtons();
            MyLayout.IsVisible = true;
            FixScrollView();
            OnPropertyChanged("MyLayout");
        }));
    }

    /// <summary>
    /// Only the face, trigger, bumper, Menu and View buttons are disabled here.
    /// </summary>
    private void DisableButtons()
    {
        A.IsEnabled = false;
        B.IsEnabled = false;
        X.IsEnabled = false;
        Y.IsEnabled = false;
        LT.IsEnabled = false;
        RT.IsEnabled = false;
        LB.IsEnabled = false;
        RB.IsEnabled = false;
        Menu.IsEnabled = false;
        View.IsEnabled = false;
    }
    /// <summary>
    /// A/B/X/Y are enabled only when continuous touch is off. The other buttons are always enabled.
    /// </summary>
    private void EnableButtons()
    {
        A.IsEnabled = !continuousTouch;
        B.IsEnabled = !continuousTouch;
        X.IsEnabled = !continuousTouch;
        Y.IsEnabled = !continuousTouch;
        LT.IsEnabled = true;
        RT.IsEnabled = true;
        LB.IsEnabled = true;
        RB.IsEnabled = true;
        Menu.IsEnabled = true;
        View.IsEnabled = true;
    }

    /// <summary>
    /// Runs on the UI thread: the buttons are enabled again and MyLayout is hidden.
    /// </summary>
    internal void HideMylaout()
    {
        RunOnUiThread(new Action(() => {
            EnableButtons();
            MyLayout.IsVisible = false;
            OnPropertyChanged("MyLayout");
        }));
    }

    /// <summary>
    /// Shows the stick overlay on the UI thread and raises a property change for it.
    /// </summary>
    internal void ShowSticklaout()
    {
        RunOnUiThread(new Action(() => {
            StickLayout.IsVisible = true;
            OnPropertyChanged("StickLayout");
        }));
    }

    /// <summary>
    /// Hides the stick overlay on the UI thread and raises a property change for it.
    /// </summary>
    internal void HideSticklaout()
    {
        RunOnUiThread(new Action(() => {
            StickLayout.IsVisible = false;
            OnPropertyChanged("StickLayout");
        }));
    }

    /// <summary>
    /// Does nothing on devices without an accelerometer. Android gets the NaviAndroid handler and
    /// other platforms get NaviIOS, and sampling then starts at ReadSpeed. Each call adds the
    /// handler again.
    /// </summary>
    internal void EnableNaviAssist()
    {
        if (Accelerometer.IsSupported)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {

                Accelerometer.ReadingChanged += NaviAndroid;
            }
            else
            {
                Accelerometer.ReadingChanged += NaviIOS;
            }
            StartAccelerometer(ReadSpeed);
        }
    }
}
