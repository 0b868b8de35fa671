using Google.Apis.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using System.Timers;
using Microsoft.Maui.Storage;
using static System.Threading.Thread;
using Microsoft.Maui.Controls;
using SkiaSharp.Views.Maui;
using SkiaSharp;
using System.Buffers;
using System.Buffers.Binary;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json;
using Zeroconf;
using Timer = System.Timers.Timer;
using Plugin.StoreReview;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Plugin.MauiMtAdmob;
using Microsoft.Maui.Devices;
using Google.Apis.AndroidPublisher.v3;
using Plugin.InAppBilling;

#if IOS
using Foundation;
#endif

namespace VGamepad;
public partial class MainPage : ContentPage
{
    //MOTION CONTROL NAVI

    void NaviIOS(object sender, AccelerometerChangedEventArgs a)
    {
        RunOnUiThread(() =>
        {
            if (currentJoyMotion != null || reArrange) return;

            try
            {
                // pitch (up-down)
                pitch = -Convert.ToInt32((Math.Atan2(a.Reading.Acceleration.Y, a.Reading.Acceleration.Z) * angle) / Math.PI);
                // roll (left-right)
                roll = Convert.ToInt32(Math.Atan2(-a.Reading.Acceleration.X, Math.Sqrt(a.Reading.Acceleration.Y * a.Reading.Acceleration.Y + a.Reading.Acceleration.Z * a.Reading.Acceleration.Z)) * angle / Math.PI);

                xZdifference = Math.Abs((90 - Math.Abs(roll)) / sensitivity);
                if (pitch < 0) pitch = pitch - xZdifference;
                else pitch = pitch + xZdifference;

                if (pitch < even && pitch > -even && roll < maxZTilt && roll > minZTilt)
                {
                    //"all";
                    lastInteracted = DateTime.Now;
                    if (NavigationButton.TouchButtonTrigger != "all")
                    {
                        NavigationButton.TouchButtonTrigger = "all";
                        StartCommunicating("released:all");
                    }


                }
                else if (!xAxisOnly && pitch < even && pitch > -even && roll > maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + up;
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }

                }
                else if (!xAxisOnly && pitch < even && pitch > -even && roll < minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + down;
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (pitch < -tilt && roll < maxZTilt && roll > minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "NL";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (pitch > tilt && roll < maxZTilt && roll > minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "NR";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch > tilt && roll > maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + up + "R";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch > tilt && roll < minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + down + "R";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch < -tilt && roll > maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + up + "L";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch < -tilt && roll < minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + down + "L";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
            }
            catch
            {

            }
        });
    }

    void NaviAndroid(object sender, AccelerometerChangedEventArgs a)
    {
        if (currentJoyMotion == null && !reArrange)
        {
            try
            {
                pitch = Convert.ToInt32((Math.Atan2(a.Reading.Acceleration.Y, a.Reading.Acceleration.Z) * angle) / Math.PI);
                roll = Convert.ToInt32(Math.Atan2(-a.Reading.Acceleration.X, Math.Sqrt(a.Reading.Acceleration.Y * a.Reading.Acceleration.Y + a.Reading.Acceleration.Z * a.Reading.Acceleration.Z)) * angle / Math.PI);

                xZdifference = Math.Abs((90 - Math.Abs(roll)) / sensitivity);
                if (pitch < 0) pitch = pitch - xZdifference;
                else pitch = pitch + xZdifference;

                if (pitch < even && pitch > -even && roll < -minZTilt && roll > -maxZTilt)
                {
                    lastInteracted = DateTime.Now;
                    if (NavigationButton.TouchButtonTrigger != "all")
                    {
                        NavigationButton.TouchButtonTrigger = "all";
                        //"all";
                        StartCommunicating("released:all");
                    }
                }
                else if (!xAxisOnly && pitch < even && pitch > -even && roll < -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + up;
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch < even && pitch > -even && roll > -minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + down;
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (pitch < -tilt && roll < -minZTilt && roll > -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "NL";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (pitch > tilt && roll < -minZTilt && roll > -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "NR";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch > tilt && roll < -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + up + "R";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch > tilt && roll > -minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + down + "R";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch < -tilt && roll < -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + up + "L";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
                else if (!xAxisOnly && pitch < -tilt && roll > -minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                {
                    var dir = "N" + down + "L";
                    if (NavigationButton.TouchButtonTrigger != dir)
                    {
                        NavigationButton.TouchButtonTrigger = dir;
                        StartCommunicating("pressed:" + dir);
                    }
                }
            }

            catch
            {

            }
        }
    }

    private void OnMotionToggledEvent(object sender, EventArgs e)
    {

        if (MotionControlSwitch.IsToggled)
        {
            TurnOnNaviMotion();
        }
        else
        {
            TurnOffNaviMotion();
        }
    }

    void TurnOffNaviMotionTemp()
    {
        StopAccelerometer();
        motionControl = false;
    }

    private async void TurnOffNaviMotion(bool save = true)
    {
        MotionControlSwitch.IsToggled = false;
        NavigationButton.TouchButtonTrigger = "yellowGlow";
        StopAccelerometer();
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Accelerometer.ReadingChanged -= NaviAndroid;
            }
            else
            {
                Accelerometer.ReadingChanged -= NaviIOS;
            }
        motionControl = false;

        if (save)
        {
            RemoveSetting("MotionControl");
            Preferences.Default.Set("MotionControl", motionControl);
        }
    }

    void TurnOnNaviMotionTemp()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            StartAccelerometer(ReadSpeed);
        }
        else
        {
            StartAccelerometer(ReadSpeed);
        }
        motionControl = true;
    }

    private async void TurnOnNaviMotion()
    {
        StopBodyTracker();
        DisableJoyCon();
        MotionControlSwitch.IsToggled = true;
        TurnOffJoy1Motion();
        TurnOffJoy2Motion();
        NavigationButton.TouchButtonTrigger = "redGlow";
        EnableNaviAssist();
        motionControl = true;
        RemoveSetting("MotionControl");
        Preferences.Default.Set("MotionControl", motionControl);

    }

    void SuggestMotionControl()
    {
        RunOnUiThread(
            () => AskMotionControl());
    }

    private async void AskMotionControl()
    {
        if (confirmConfigShown || getIPInUse || reEnterIPInUse || getPassInUse)
        {
            await WaitForConnection(3000);
            AskMotionControl();
            return;
        }
        {
            confirmConfigShown = true;
            var permission = await DisplayAlert("Motion Control",
                "Do you want to enable Motion Control?", "Yes", "No");
            if (permission)
            {
                if (!Joy1MotionSwitch.IsToggled)
                {
                    RunOnUiThread(() =>
                    {
                        Joy1MotionSwitch.IsToggled = true;
                    });

                }
            }
            confirmConfigShown = false;
            player.FullScreen();

        }
    }

    private async void ReverseToggledEvent(object sender, EventArgs e)
    {
        if (ReverseSwitch.IsToggled)
        {
            up = "U";
            down = "D";
            reverse = true;
            if (xAxisOnly)
                magicNumber = 0;
            else
                magicNumber = -2;
            RemoveSetting("Reverse");
            Preferences.Default.Set("Reverse", reverse);

        }
        else
        {
            up = "D";
            down = "U";
            reverse = false;
            if (xAxisOnly)
                magicNumber = 0;
            else
                magicNumber = 2;
            RemoveSetting("Reverse");
            Preferences.Default.Set("Reverse", reverse);
        }
    }
    private async void XaxisToggledEvent(object sender, EventArgs e)
    {
        if (XaxisSwitch.IsToggled)
        {
            xAxisOnly = true;
            magicNumber = 0;
            XAxisOnly(true);
            RemoveSetting("xAxisOnly");
            Preferences.Default.Set("xAxisOnly", xAxisOnly);
        }
        else
        {
            xAxisOnly = false;
            if (reverse)
                magicNumber = -2;
            else
                magicNumber = 2;
            XAxisOnly(false);
            RemoveSetting("xAxisOnly");
            Preferences.Default.Set("xAxisOnly", xAxisOnly);
        }
    }
    void MinSense(double v)
    {
        SensitivitySlider.Value = v;
        sensitivity = 5;

        even = (int)(20 + v);
        tilt = (int)(35 + v);

        minZTilt = (int)(27 - v);
        maxZTilt = (int)(57 + v);

        maxAngle = 160;
        joySensitivity = DeviceInfo.Platform == DevicePlatform.Android ? (int)(260 - v * 8) : (int)(480 - (v * 34));
        joyXSensitivity = DeviceInfo.Platform == DevicePlatform.Android ? (int)(340 - v * 8) : (int)(540 - (v * 26));
        center = (int)(120 - v * 9);
        androidCenter = (int)(65 - v * 2);


        if (xAxisOnly)
            XAxisOnly(true);
        else
            XAxisOnly(false);
    }

    void XAxisOnly(bool v)
    {
    }
    //JOYCON MOTION
    private void Joy1MotionToggledEvent(object sender, EventArgs e)
    {
        if (Joy1MotionSwitch.IsToggled)
        {
            TurnOffNaviMotion();
            TurnOffJoy2Motion();
            TurnOnJoy1Motion();
        }
        else
        {
            TurnOffJoy1Motion();
        }
    }

    void TurnOffJoy1MotionTemp()
    {
        StopAccelerometer();
        JoystickControl.StickPosition = "center";
        joy1Motion = false;
    }

    private async void TurnOffJoy1Motion(bool save = true)
    {
        StopAccelerometer();
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            Accelerometer.ReadingChanged -= Joy1Android;
        }
        else
        {
            Accelerometer.ReadingChanged -= Joy1IOS;
        }
        JoystickControl.StickPosition = "center";
        currentJoyMotion = null;
        Joy1MotionSwitch.IsToggled = false;
        joy1Motion = false;
        if (save)
        {
            RemoveSetting("Joy1MotionSwitch");
            Preferences.Default.Set("Joy1MotionSwitch", joy1Motion);
        }
    }

    void StopAccelerometer()
    {
        try
        {
            Accelerometer.Stop();
        }
        catch (Exception ex)
        {
            DisplayAlert("Error", ex.Message, "Ok");
        }
    }

    void TurnOnJoy1MotionTemp()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            StartAccelerometer(ReadSpeed);
        }
        else
        {
            StartAccelerometer(ReadSpeed);
        }
        joy1Motion = true;
    }

    void StartAccelerometer(SensorSpeed readSpeed)
    {
        try
        {
            Accelerometer.Start(readSpeed);
        }
        catch (Exception ex)
        {
            DisplayAlert("Error", ex.Message, "Ok");
        }
    }

    void TurnOnJoy2MotionTemp()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            StartAccelerometer(ReadSpeed);
        }
        else
        {
            StartAccelerometer(ReadSpeed);
        }
        joy2Motion = true;
    }

    private async void TurnOnJoy1Motion()
    {
        StopBodyTracker();
        DisableJoyCon();
        Joy1MotionSwitch.IsToggled = true;
        currentJoyMotion = JoystickControl;
        EnableJoyMotion();
        joy1Motion = true;
        RemoveSetting("Joy1MotionSwitch");
        Preferences.Default.Set("Joy1MotionSwitch", joy1Motion);
    }

    private void Joy2MotionToggledEvent(object sender, EventArgs e)
    {
        if (Joy2MotionSwitch.IsToggled)
        {
            TurnOffNaviMotion();
            TurnOffJoy1Motion();
            TurnOnJoy2Motion();
        }
        else
        {
            TurnOffJoy2Motion();
        }
    }

    void TurnOffJoy2MotionTemp()
    {
        StopAccelerometer();
        JoystickControl2.StickPosition = "center";
        joy2Motion = false;
    }

    private async void TurnOffJoy2Motion(bool save = true)
    {

        StopAccelerometer();
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            Accelerometer.ReadingChanged -= Joy1Android;
        }
        else
        {
            Accelerometer.ReadingChanged -= Joy1IOS;
        }
        JoystickControl2.StickPosition = "center";
        currentJoyMotion = null;
        Joy2MotionSwitch.IsToggled = false;
        joy2Motion = false;
        if (save)
        {
            RemoveSetting("Joy2MotionSwitch");
            Preferences.Default.Set("Joy2MotionSwitch", joy2Motion);
        }
    }

    private async void TurnOnJoy2Motion()
    {
        StopBodyTracker();
        DisableJoyCon();
        Joy2MotionSwitch.IsToggled = true;
        currentJoyMotion = JoystickControl2;
        EnableJoyMotion();
        joy2Motion = true;
        RemoveSetting("Joy2MotionSwitch");
        Preferences.Default.Set("Joy2MotionSwitch", joy2Motion);
    }

    void EnableJoyMotion()
    {
        if (Accelerometer.IsSupported)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Accelerometer.ReadingChanged += Joy1Android;
                StartAccelerometer(ReadSpeed);
            }
            else
            {
                Accelerometer.ReadingChanged += Joy1IOS;
                StartAccelerometer(ReadSpeed);
            }
        }
    }

    void Joy1IOS(object sender, AccelerometerChangedEventArgs a)
    {
        RunOnUiThread(() =>
        {

            if (!motionControl && !reArrange)
            {
                try
                {
                    // pitch : up-down
                    pitch = Convert.ToInt32((-Math.Atan2(a.Reading.Acceleration.Y, Math.Sqrt(a.Reading.Acceleration.X * a.Reading.Acceleration.X + a.Reading.Acceleration.Z * a.Reading.Acceleration.Z)) * joyXSensitivity) / Math.PI);

                    // roll: left-right
                    roll = Convert.ToInt32((Math.Atan2(a.Reading.Acceleration.X, Math.Sqrt(a.Reading.Acceleration.Y * a.Reading.Acceleration.Y + a.Reading.Acceleration.Z * a.Reading.Acceleration.Z)) * joySensitivity) / Math.PI);
                    roll = (roll + center) * magicNumber;
                    currentJoyMotion.StickPosition = pitch.ToString() + "," + roll.ToString();
                }
                catch
                {

                }

            }
        });

    }

    void Joy1Android(object sender, AccelerometerChangedEventArgs a)
    {
        if (!motionControl && !reArrange)
        {
            try
            {
                // pitch : up-down
                pitch = Convert.ToInt32((Math.Atan2(a.Reading.Acceleration.Y, Math.Sqrt(a.Reading.Acceleration.X * a.Reading.Acceleration.X + a.Reading.Acceleration.Z * a.Reading.Acceleration.Z)) * joyXSensitivity) / Math.PI);

                // roll: left-right
                roll = Convert.ToInt32((Math.Atan2(-a.Reading.Acceleration.X, Math.Sqrt(a.Reading.Acceleration.Y * a.Reading.Acceleration.Y + a.Reading.Acceleration.Z * a.Reading.Acceleration.Z)) * joySensitivity) / Math.PI);
                roll = (roll + androidCenter) * magicNumber;

                currentJoyMotion.StickPosition = pitch.ToString() + "," + roll.ToString();
            }
            catch
            {

            }

        }
    }
    //Toggle Shock
    private async void OnShockToggledEvent(object sender, EventArgs e)
    {
        if (ShockSwitch.IsToggled)
        {
            shock = true;
            RemoveSetting("Shock");
            Preferences.Default.Set("Shock", shock);

        }
        else
        {
            shock = false;
            RemoveSetting("Shock");
            Preferences.Default.Set("Shock", shock);

        }
    }

    //XYBA Button
    public Action<string, string> TriggerXYBAButton
    {
        get
        {
            return ((string action, string button) =>
            {
                TriggerXYBAButtonById(action, button);
            });
        }
    }
    void TriggerXYBAButtonById(string action, string button)
    {
        if (action == "pressed")
        {
            lastInteracted = DateTime.Now;
            if (button != lastPressedButton)
            {
                lastPressedButton = button;
                StartCommunicating("pressed:" + button);

                PlayClickAsync();


                GiveFeedback(3);
                buttonControl = FindButtonByName(button);


                HighlightButton(buttonControl);

                //Highlighting XYB Touch
                button2 = null;
                PersistAds();

                if (reArrange == true)
                {
                    buttonControl.SendClicked();
                }

            }
        }
        else if (action == "released")
        {
            if (button == "all")
            {
                StartCommunicating("released:allXYBA");

                if (!reArrange)
                {
                    UnHighlightButton(FindButtonByName("A"));
                    UnHighlightButton(FindButtonByName("Y"));
                    UnHighlightButton(FindButtonByName("X"));
                    UnHighlightButton(FindButtonByName("B"));
                }

                lastPressedButton = "";
                lastReleasedButton = "";
                lastUnHighlightedButton = "";
            }
            else if (button != lastReleasedButton)
            {
                lastReleasedButton = button;
                StartCommunicating("released:" + button);
                if (!reArrange && button.Length > 0)
                {
                    foreach (char key in button.ToCharArray())
                    {
                        UnHighlightButton(FindButtonByName((key).ToString()));
                    }
                }

            }
        }
        else if (action == "unhighlight")
        {
            if (!reArrange)
                if (button != lastUnHighlightedButton)
                {
                    lastUnHighlightedButton = button;
                    UnHighlightButton(FindButtonByName(button));
                }
        }
    }

    Button FindButtonByName(string buttonName)
    {

        if (buttonName == "A")
            return A;
        if (buttonName == "B")
            return B;
        if (buttonName == "Y")
            return Y;
        if (buttonName == "X")
            return X;
        return null;

    }

    //XYBA Button Continuous Touch
    void AdjustXYBAButton()
    {
        int w = (int)Math.Abs(B.Bounds.Right - X.Bounds.Left) + 6;
        int h = (int)Math.Abs(Y.Bounds.Top - A.Bounds.Bottom) + 6;

        _XYBAButton.WidthRequest = w;
        _XYBAButton.HeightRequest = h;

        Rect bounds0 = new(X.Bounds.Left - iosLeftSafeArea - 3, Y.Bounds.Top - 3, w, h);

        AbsoluteLayout.SetLayoutBounds(_XYBAButton, GetAbsBounds(bounds0));

        _XYBAButton.GiveCoordinates = new List<Rect>
        {
             Y.Bounds, B.Bounds, A.Bounds, X.Bounds, new Rect(-1, -1, w, h)
        };
    }

    private async void XYBAToggledEvent(object sender, EventArgs e)
    {
        if (XYBASwitch.IsToggled)
        {
            if (!continuousTouch)
            {
                await ShowAlertAsync("You can now continuously touch " + (ps ? "'Triangle Cross Square Circle'" : "'A B X Y'") + " buttons in any direction and improve your gaming experience.", "Continuous Touch");
            }
            SwitchContinuousTouch(true);
            RemoveSetting("ContinuousTouch");
            Preferences.Default.Set("ContinuousTouch", continuousTouch);
        }
        else
        {
            SwitchContinuousTouch(false);
            RemoveSetting("ContinuousTouch");
            Preferences.Default.Set("ContinuousTouch", continuousTouch);
        }
    }

    void SwitchContinuousTouch(bool v)
    {
        RunOnUiThread(() =>
        {
            continuousTouch = v;
            if (v)
            {
                X.IsEnabled = false;
                Y.IsEnabled = false;
                A.IsEnabled = false;
                B.IsEnabled = false;

            }
            else
            {
                X.IsEnabled = true;
                Y.IsEnabled = true;
                A.IsEnabled = true;
                B.IsEnabled = true;
            }
            _XYBAButton.IsVisible = v;
            _XYBAButton.IsEnabled = v;
        });
    }

//BODY TRACKER TOGGLE HANDLING
    async Task EnableBodyTracker()
    {
        if (_bodyTracker == null) return;
        if (!noBackground)
        {
            if (ps)
            {
                ChangeBackground("psnone");
            }
            else
            {
                ChangeBackground("xboxnone");
            }
        }
        DisableMotion();
        _bodyTracker.bodyChanged += OnBodyChange;
        _bodyTracker.TrackBody("", 0, 0, 0, 0);

        bodyTracker = true;
        Dispatcher.StartTimer(TimeSpan.FromSeconds(2), () =>
        {
            RunOnUiThread(() =>
            {
                ShowAd(true);
            });
            return false;
        });
        if (bodyTrackerFirstTimeUse)
        {
            ShowBodyGuide();
        }
    }

    async void ShowBodyGuide()
    {
        try
        {
            try
            {
            bodyTrackerFirstTimeUse = false;
            Preferences.Default.Set("BodyTrackerFirstTimeUse", bodyTrackerFirstTimeUse.ToString());
            await Launcher.OpenAsync(new Uri("https://gamepad-docs.example/BodyTracker-Instruction.pdf"));
            }
            catch
            {
                return;
            }
        }
        catch
        {

        }

    }

    

    //BODY TRACKER RAW DATA PROCESSING

    async void OnBodyChange(object sender, BodyEventArgs e)
    {
            if (e.value.StartsWith("error"))
            {
                BodyTrackerSwitch.IsToggled = false;
                await ShowAlertAsync(e.value, "Warning");
            }
            else if (e.value.StartsWith("status"))
            {
                if (e.value.Split(':').LastOrDefault() == "bad")
                {
                    ChangeBackgroundColor(Colors.Red);
                }
                else
                {
                    ChangeBackgroundColor(Colors.Green);
                }
            }
            else
            {
                if (e.value.Contains("Down"))
                {
                    if (e.value.Contains("hand"))
                    {

                        if (e.value.Contains("left"))
                        {
                            if ((DateTime.Now.Subtract(leftlastSent)).TotalMilliseconds > cancelBodyInterval)
                            {
                                leftlastSent = DateTime.Now;
                                StartCommunicating("body:" + e.value);
                            }
                        }
                        else
                        {
                            if ((DateTime.Now.Subtract(rightlastSent)).TotalMilliseconds > cancelBodyInterval)
                            {
                                rightlastSent = DateTime.Now;
                                StartCommunicating("body:" + e.value);
                            }
                        }
                    }
                    else
                    {
                        if (e.value.Contains("left"))
                        {
                            if ((DateTime.Now.Subtract(leftFootlastSent)).TotalMilliseconds > cancelBodyInterval)
                            {
                                leftFootlastSent = DateTime.Now;
                                StartCommunicating("body:" + e.value);
                            }
                        }
                        else
                        {
                            if ((DateTime.Now.Subtract(rightFootlastSent)).TotalMilliseconds > cancelBodyInterval)
                            {
                                rightFootlastSent = DateTime.Now;
                                StartCommunicating("body:" + e.value);

                            }
                        }
                    }
                }
                else
                {
                    StartCommunicating("body:" + e.value);
                }


                if (MyBackgroundImage.BackgroundColor != Colors.Green)
                    ChangeBackgroundColor(Colors.Green);
            }

    }
}
