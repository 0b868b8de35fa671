/*
 * Builds and places the on-screen gamepad's images, switches between the Xbox and PS layouts, and
 * runs the rearrange mode in which controls can be moved. GetImage and GetAbsBounds supply images
 * and proportional positions for controls. RearrangeButtons turns the mode on or off and drives
 * the helpers that add gesture recognizers, highlight controls and show the move buttons. While an
 * arrow button is held, MoveButton starts a dispatcher timer that calls HandleMove on the UI
 * thread each tick, and StopLoopTimer ends it. The shared flags ps, reArrange, joyOnMotion and
 * turnNaviMotionBackOn carry state between these calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Returns the image layer for a control, reusing one already in MainLayout when possible.
        /// A Button is keyed by its Text and any other view by its ClassId. For example, a Button
        /// "A" with ps false looks for ClassId "A_image"; if none exists it creates one from
        /// "A.png", or from "PSA.png" with ClassId "A_PSimage" when ps is true.
        /// </summary>
        private Image GetImage(View element)
        {
            View image = null;
            string elementType = string.Empty;
            if (element.GetType() == typeof(Button))
            {
                var button = (Button)element;
                elementType = button.Text;
            }
            else
            {
                elementType = element.ClassId;
            }

            // Only direct children of MainLayout are searched, and the suffix depends on ps, so
            // Xbox and PS images for the same control are separate children.
            image = (Image)MainLayout.Children.OfType<VisualElement>().ToList().FirstOrDefault(e => e.ClassId == elementType + (!ps ? "_image" : "_PSimage"));

            // A reused image is made visible again, because it may have been hidden earlier.
            if ((Image)image != null)
            {
                image.IsVisible = true;
                return (Image)image;
            }

            // Populate image items
            string imageToPopulate = elementType.Contains("LB") || elementType.Contains("RB") || elementType.Contains("LT") || elementType.Contains("RT") ? !ps ? "Blank" : "PSBlank" : elementType.Contains("JoystickControl") ? "JoystickControl" : !ps ? elementType : "PS" + elementType;

            // Shoulder and trigger controls (LB, RB, LT, RT) share a blank image. Any key
            // containing "JoystickControl", including "JoystickControl2", uses
            // JoystickControl.png; every other key uses its own name, prefixed with "PS" in PS
            // mode.
            image = new Image
            {
                Source = imageToPopulate + ".png",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = element.WidthRequest,
                HeightRequest = element.HeightRequest,
                ClassId = elementType + (!ps ? "_image" : "_PSimage"),
                IsVisible = true,
                InputTransparent = false // allow it to be tapped
            };
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.None);
            // Inserting at index 0 puts the image first in child order, so it draws beneath later
            // children unless a ZIndex says otherwise.
            MainLayout.Children.Insert(0, image);
            return (Image)image;
        }

        /// <summary>
        /// Inverts the AbsoluteLayout proportional-position formula (x = (parentWidth − childWidth)
        /// × proportion) to turn a control's current absolute position into a proportional one. For
        /// example, X = 100 with screenWidth 800 and Width 200 gives 100 / 600 ≈ 0.167. The −1 size
        /// asks the layout to autosize the control.
        /// </summary>
        private Rect GetAbsBounds(View element)
        {

            // If the control is as wide as the screen, the divisor is zero and the double division
            // gives Infinity or NaN rather than throwing.
            double newLeft = Convert.ToDouble(element.Bounds.X) / (screenWidth - Convert.ToDouble(element.Width));
            double newTop = Convert.ToDouble(element.Bounds.Y) / (screenHeight - Convert.ToDouble(element.Height));
            return new Rect(newLeft, newTop, -1, -1);
        }
        /// <summary>
        /// Does the same conversion as the View overload, but for a rectangle that has not yet been
        /// applied to a control.
        /// </summary>
        private Rect GetAbsBounds(Rect bounds)
        {
            double newLeft = Convert.ToDouble(bounds.X) / (screenWidth - Convert.ToDouble(bounds.Width));
            double newTop = Convert.ToDouble(bounds.Y) / (screenHeight - Convert.ToDouble(bounds.Height));
            return new Rect(newLeft, newTop, -1, -1);
        }

        /// <summary>
        /// Runs the action immediately when already on the main thread, so the caller sees its
        /// effects synchronously. Otherwise the action is queued and runs later.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            if (MainThread.IsMainThread) action();
            else MainThread.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// A visible value of true selects the Xbox guide and false the PS guide, and ps is set to
        /// the opposite of visible.
        /// </summary>
        private void ShowHideGuide(bool visible)
        {
            if (registered)
            {
                // The condition is true only when the mode is actually changing (Xbox to PS, or PS
                // to Xbox), and then only for a registered device. RegisterDevice runs before ps
                // is updated, so it still sees the previous mode.
                if (!ps && !visible || ps && visible)
                {
                    RegisterDevice();
                }
            }

            ps = !visible;

            RunOnUiThread(() =>
            {
                // UI changes are skipped when the page has no Content yet, but ps and firstLoad
                // are still updated.
                if (Content != null)
                {
                    if (visible)
                    {
                        Guide.Source = "xbox.png";
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            SetLayoutBounds(Guide, new Rect(.48, .13, -1, -1));
                        }
                        else
                        {
                            SetLayoutBounds(Guide, new Rect(.48, .13, -1, -1));
                        }
                        Touchpad.IsVisible = false;
                    }
                    else
                    {
                        Guide.Source = "PS.png";
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            SetLayoutBounds(Guide, new Rect(.49, .87, -1, -1));
                        }
                        else
                        {
                            SetLayoutBounds(Guide, new Rect(.475, .87, -1, -1));
                        }
                        // The touchpad is shown only with the PS guide.
                        Touchpad.IsVisible = true;
                    }
                    OnPropertyChanged("Guide");
                    OnPropertyChanged("Touchpad");
                }
            });
            // firstLoad is cleared right after the UI work is queued, which may be before that
            // work has run.
            firstLoad = false;
        }

        private void ChangeLEDColor(Color toColor)
        {
            Guide.BackgroundColor = toColor;
        }

        private void MakeGlowLED()
        {
            // Lights the guide with GhostWhite only when it is currently transparent and a device
            // is connected, so an existing LED colour is never overwritten here.
            if (Guide.BackgroundColor == Colors.Transparent && deviceConnected) Guide.BackgroundColor = Colors.GhostWhite;
            if (!glowing) glowing = true;
        }

        private void ChangePass_Clicked(object sender, EventArgs e)
        {
            // Runs on a worker thread, so GetPassFromUser must marshal any UI work itself.
            // getPassInUse is cleared before the prompt.
            Task.Run(() =>
            {
                getPassInUse = false;
                GetPassFromUser();
            });
        }

        /// <summary>
        /// Keeps the in-memory hasSound flag and the stored "HasSound" preference in step with the
        /// switch.
        /// </summary>
        private async void OnToggledEvent(object sender, ToggledEventArgs e)
        {
            if (SoundSwitch.IsToggled)
            {
                hasSound = true;
                RemoveSetting("HasSound");
                Microsoft.Maui.Storage.Preferences.Default.Set("HasSound", true);
            }
            else
            {
                hasSound = false;
                RemoveSetting("HasSound");
                Microsoft.Maui.Storage.Preferences.Default.Set("HasSound", false);
            }
        }

        /// <summary>
        /// When the switch turns on, motion features are paused and movement gestures are attached.
        /// When it turns off, the new positions are saved and the normal state is restored.
        /// </summary>
        private void RearrangeButtons(object sender, ToggledEventArgs e)
        {
            if (RearrangeSwitch.IsToggled)
            {
                reArrange = true;
                // Records which joystick had motion on ("1", "2" or empty) so
                // HideShowRearrangeButtons can restore it. Joystick 1 is checked first.
                joyOnMotion = joy1Motion ? "1" : joy2Motion ? "2" : "";
                // Failures while pausing motion are ignored, so rearrange mode is still entered.
                try
                {
                    SwitchContinuousTouch(false);
                    TurnOffJoy1MotionTemp();
                    TurnOffJoy2MotionTemp();
                    if (motionControl)
                    {
                        TurnOffNaviMotionTemp();
                        turnNaviMotionBackOn = true;
                    }
                }
                catch { }
                WaitForConnection(600);
                UnselectJoysticks();
                HideShowRearrangeButtons(true);
                AddMoveEventToElements();
                MyLayout.CloseView();
            }
            else
            {
                // Coordinates are saved before the move gestures are removed and reArrange is
                // cleared.
                SaveCustomCoordinates(false);
                RemoveMoveEventFromElements();
                reArrange = false;
                HideShowRearrangeButtons(false);
                UnselectButtons();
                UnselectCanvases();
                UnselectJoysticks();
                UnselectTouchButton();
                AdjustXYBAButton();
            }
        }

        /// <summary>
        /// A single pan recognizer and a single tap recognizer are shared by every movable control.
        /// Adding and removing them must stay paired, or a control could end up holding the
        /// recognizer twice.
        /// </summary>
        PanGestureRecognizer panGesture;
        TapGestureRecognizer tapGesture;
        private void RemoveMoveEventFromElements()
        {
            RunOnUiThread(() =>
            {
                // Gesture-based moving is set up on iOS only. On Android, HideShowRearrangeButtons
                // shows the arrow buttons instead.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    A.GestureRecognizers.Remove(panGesture);
                    B.GestureRecognizers.Remove(panGesture);
                    X.GestureRecognizers.Remove(panGesture);
                    Y.GestureRecognizers.Remove(panGesture);
                    LB.GestureRecognizers.Remove(panGesture);
                    RB.GestureRecognizers.Remove(panGesture);
                    LT.GestureRecognizers.Remove(panGesture);
                    RT.GestureRecognizers.Remove(panGesture);
                    JoystickControl.GestureRecognizers.Remove(panGesture);
                    JoystickControl2.GestureRecognizers.Remove(panGesture);
                    NavigationButton.GestureRecognizers.Remove(panGesture);
                    // player.AddRemoveTouchListener is passed true when gestures are removed and
                    // false when they are added.
                    player.AddRemoveTouchListener(true);
                    Menu.GestureRecognizers.Remove(panGesture);
                    View.GestureRecognizers.Remove(panGesture);
                    Talk.GestureRecognizers.Remove(panGesture);
                    Rec.GestureRecognizers.Remove(panGesture);
                    PressureControl.GestureRecognizers.Remove(panGesture);
                    PressureControl2.GestureRecognizers.Remove(panGesture);
                    A.GestureRecognizers.Remove(tapGesture);
                    B.GestureRecognizers.Remove(tapGesture);
                    X.GestureRecognizers.Remove(tapGesture);
                    Y.GestureRecognizers.Remove(tapGesture);
                    LB.GestureRecognizers.Remove(tapGesture);
                    RB.GestureRecognizers.Remove(tapGesture);
                    LT.GestureRecognizers.Remove(tapGesture);
                    RT.GestureRecognizers.Remove(tapGesture);
                    JoystickControl.GestureRecognizers.Remove(tapGesture);
                    JoystickControl2.GestureRecognizers.Remove(tapGesture);
                    NavigationButton.GestureRecognizers.Remove(tapGesture);
                    Menu.GestureRecognizers.Remove(tapGesture);
                    View.GestureRecognizers.Remove(tapGesture);
                    Talk.GestureRecognizers.Remove(tapGesture);
                    Rec.GestureRecognizers.Remove(tapGesture);
                    PressureControl.GestureRecognizers.Remove(tapGesture);
                    PressureControl2.GestureRecognizers.Remove(tapGesture);
                }
            });
        }

        private void AddMoveEventToElements()
        {
            RunOnUiThread(() =>
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    A.GestureRecognizers.Add(panGesture);
                    B.GestureRecognizers.Add(panGesture);
                    X.GestureRecognizers.Add(panGesture);
                    Y.GestureRecognizers.Add(panGesture);
                    LB.GestureRecognizers.Add(panGesture);
                    RB.GestureRecognizers.Add(panGesture);
                    LT.GestureRecognizers.Add(panGesture);
                    RT.GestureRecognizers.Add(panGesture);
                    JoystickControl.GestureRecognizers.Add(panGesture);
                    JoystickControl2.GestureRecognizers.Add(panGesture);
                    player.AddRemoveTouchListener(false);
                    NavigationButton.GestureRecognizers.Add(panGesture);
                    Menu.GestureRecognizers.Add(panGesture);
                    View.GestureRecognizers.Add(panGesture);
                    Talk.GestureRecognizers.Add(panGesture);
                    Rec.GestureRecognizers.Add(panGesture);
                    PressureControl.GestureRecognizers.Add(panGesture);
                    PressureControl2.GestureRecognizers.Add(panGesture);
                    A.GestureRecognizers.Add(tapGesture);
                    B.GestureRecognizers.Add(tapGesture);
                    X.GestureRecognizers.Add(tapGesture);
                    Y.GestureRecognizers.Add(tapGesture);
                    LB.GestureRecognizers.Add(tapGesture);
                    RB.GestureRecognizers.Add(tapGesture);
                    LT.GestureRecognizers.Add(tapGesture);
                    RT.GestureRecognizers.Add(tapGesture);
                    JoystickControl.GestureRecognizers.Add(tapGesture);
                    JoystickControl2.GestureRecognizers.Add(tapGesture);
                    NavigationButton.GestureRecognizers.Add(tapGesture);
                    Menu.GestureRecognizers.Add(tapGesture);
                    View.GestureRecognizers.Add(tapGesture);
                    Talk.GestureRecognizers.Add(tapGesture);
                    Rec.GestureRecognizers.Add(tapGesture);
                    PressureControl.GestureRecognizers.Add(tapGesture);
                    PressureControl2.GestureRecognizers.Add(tapGesture);
                }
            });
        }

        /// <summary>
        /// Shows or hides the rearrange controls and highlights. On leaving the mode, it restores
        /// motion that RearrangeButtons paused.
        /// </summary>
        private void HideShowRearrangeButtons(bool visible)
        {
            // Android uses the UP/Down/Left/Right arrows to move the selected control. Other
            // platforms only reposition the Save button.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                UP.IsVisible = visible;
                Down.IsVisible = visible;
                Left.IsVisible = visible;
                Right.IsVisible = visible;
                ArrangeInfo.Text = "Select A Control And Use The Navigation Buttons To Move It";
            }
            else SetLayoutBounds(Save, new Rect(.48, .978, -1, -1));

            ArrangeInfo.IsVisible = visible;
            ArrangeInfo2.IsVisible = visible;
            Save.IsVisible = visible;
            Enlarge.IsVisible = visible;
            Shrink.IsVisible = visible;
            SetBackgroundColor(visible);
            SettingButton.IsVisible = !visible;
            // In PS mode the guide is hidden while rearranging and shown again afterwards. In Xbox
            // mode the guide is left as it is.
            if (ps) Guide.IsVisible = !visible;
            if (!visible)
            {
                // A recorded joystick takes precedence. turnNaviMotionBackOn is used and cleared
                // only when no joystick was recorded, so otherwise it stays set for a later exit.
                if (!String.IsNullOrEmpty(joyOnMotion))
                {
                    if (joyOnMotion == "1") TurnOnJoy1Motion();
                    else if (joyOnMotion == "2") TurnOnJoy2Motion();
                    joyOnMotion = "";
                }
                else if (turnNaviMotionBackOn)
                {
                    TurnOnNaviMotion();
                    turnNaviMotionBackOn = false;
                }
            }
        }

        /// <summary>
        /// Highlights every movable control while rearranging. Restoring makes them transparent
        /// again with full opacity, except Rec (0.3) and Talk (0.4), which keep their dimmed look.
        /// </summary>
        private void SetBackgroundColor(bool visible)
        {
            if (visible)
            {
                LB.BackgroundColor = highlightedColor;
                LB.Opacity = highlightedOpacity;
                LT.BackgroundColor = highlightedColor;
                LT.Opacity = highlightedOpacity;
                RT.BackgroundColor = highlightedColor;
                RT.Opacity = highlightedOpacity;
                RB.BackgroundColor = highlightedColor;
                RB.Opacity = highlightedOpacity;
                X.BackgroundColor = highlightedColor;
                X.Opacity = highlightedOpacity;
                Y.BackgroundColor = highlightedColor;
                Y.Opacity = highlightedOpacity;
                A.BackgroundColor = highlightedColor;
                A.Opacity = highlightedOpacity;
                B.BackgroundColor = highlightedColor;
                B.Opacity = highlightedOpacity;
                Menu.BackgroundColor = highlightedColor;
                Menu.Opacity = highlightedOpacity;
                View.BackgroundColor = highlightedColor;
                View.Opacity = highlightedOpacity;
                JoystickControl.BackgroundColor = highlightedColor;
                JoystickControl.Opacity = highlightedOpacity;
                JoystickControl2.BackgroundColor = highlightedColor;
                JoystickControl2.Opacity = highlightedOpacity;
                PressureControl.BackgroundColor = highlightedColor;
                PressureControl.Opacity = highlightedOpacity;
                PressureControl2.BackgroundColor = highlightedColor;
                PressureControl2.Opacity = highlightedOpacity;
                NavigationButton.BackgroundColor = highlightedColor;
                NavigationButton.Opacity = highlightedOpacity;
                Rec.BackgroundColor = highlightedColor;
                Rec.Opacity = highlightedOpacity;
                Touchpad.BackgroundColor = highlightedColor;
                Touchpad.Opacity = highlightedOpacity;
                Talk.BackgroundColor = highlightedColor;
                Talk.Opacity = highlightedOpacity;
            }
            else
            {
                LB.BackgroundColor = Colors.Transparent;
                LB.Opacity = 1;
                LT.BackgroundColor = Colors.Transparent;
                LT.Opacity = 1;
                RT.BackgroundColor = Colors.Transparent;
                RT.Opacity = 1;
                RB.BackgroundColor = Colors.Transparent;
                RB.Opacity = 1;
                X.BackgroundColor = Colors.Transparent;
                X.Opacity = 1;
                Y.BackgroundColor = Colors.Transparent;
                Y.Opacity = 1;
                A.BackgroundColor = Colors.Transparent;
                A.Opacity = 1;
                B.BackgroundColor = Colors.Transparent;
                B.Opacity = 1;
                Menu.BackgroundColor = Colors.Transparent;
                Menu.Opacity = 1;
                View.BackgroundColor = Colors.Transparent;
                View.Opacity = 1;
                JoystickControl.BackgroundColor = Colors.Transparent;
                JoystickControl.Opacity = 1;
                JoystickControl2.BackgroundColor = Colors.Transparent;
                JoystickControl2.Opacity = 1;
                PressureControl.BackgroundColor = Colors.Transparent;
                PressureControl.Opacity = 1;
                PressureControl2.BackgroundColor = Colors.Transparent;
                PressureControl2.Opacity = 1;
                NavigationButton.BackgroundColor = Colors.Transparent;
                NavigationButton.Opacity = 1;
                Rec.Opacity = 0.3;
                Rec.BackgroundColor = Colors.Transparent;
                Touchpad.BackgroundColor = Colors.Transparent;
                Touchpad.Opacity = 1;
                Talk.Opacity = 0.4;
                Talk.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Shows ads, switches to the PSGold background and persists "PSGold.png" as the
        /// ControllerTheme preference.
        /// </summary>
        private async void ChangeToPSBlack(object sender, EventArgs e)
        {
            ForceShowAds();

            ChangeBackground("PSGold.png");
            controllerTheme = "PSGold.png";
            RemoveSetting("ControllerTheme");
            Microsoft.Maui.Storage.Preferences.Default.Set("ControllerTheme", controllerTheme.ToString());
        }

        /// <summary>
        /// The stored theme is "PSnone.png", while ChangeBackground is given "psnone". The
        /// background is applied three times: before the setting is saved, after it is saved, and
        /// again after a 200 ms await that lets the UI thread process other work. ForceLayout then
        /// asks the page to lay out again.
        /// </summary>
        private async void ChangeToPSNone(object sender, EventArgs e)
        {
            ForceShowAds();

            ChangeBackground("psnone");
            controllerTheme = "PSnone.png";
            RemoveSetting("ControllerTheme");
            Microsoft.Maui.Storage.Preferences.Default.Set("ControllerTheme", controllerTheme.ToString());
            ChangeBackground("psnone");
            await Task.Delay(200);
            ChangeBackground("psnone");
            ForceLayout();
        }

        private async void ChangeToXboxNone(object sender, EventArgs e)
        {
            ForceShowAds();

            // Only this handler clears visibleItems before switching to the Xbox background
            // without a controller image.
            visibleItems.Clear();
            ChangeBackground("xboxnone");
            controllerTheme = "XBOXnone.png";
            RemoveSetting("ControllerTheme");
            Microsoft.Maui.Storage.Preferences.Default.Set("ControllerTheme", controllerTheme.ToString());
            ChangeBackground("xboxnone");
            await Task.Delay(200);
            ChangeBackground("xboxnone");
            ForceLayout();
        }

        /// <summary>
        /// Applies and persists the same Xbox theme as the handler, but without ads, without
        /// clearing visibleItems, and without the repeated apply or forced layout.
        /// </summary>
        private async void ChangeToXboxNone()
        {
            ChangeBackground("xboxnone");
            controllerTheme = "XBOXnone.png";
            RemoveSetting("ControllerTheme");
            Microsoft.Maui.Storage.Preferences.Default.Set("ControllerTheme", controllerTheme.ToString());
        }

        /// <summary>
        /// Runs HandleMove on the UI thread, because the dispatcher timer's tick thread is not
        /// assumed here.
        /// </summary>
        private void LoopTimerEvent()
        {
            RunOnUiThread(() =>
            {
                HandleMove();
            });
        }

        private async void MoveButton(object sender, EventArgs e)
        {
            // Moving needs at least one selected button, image button, canvas, joystick or touch
            // button; otherwise a warning is shown and no timer starts.
            if (selectedButton == null && selectedImageButton == null && selectedCanvas == null && selectedJoystick == null && selectedTouchButton == null)
                await ShowAlertAsync("Select a button to move", "Warning");
            else
            {
                // The pressed arrow is stored in moveButton so each tick knows which direction to
                // move.
                moveButton = sender;
                StartLoopTimer();
            }
        }

        private void StartLoopTimer()
        {
            // The guard keeps repeated presses from starting a second timer while one is running.
            if (isLoopTimerRunning)
                return;

            isLoopTimerRunning = true;
            // Each start takes a new run number. A timer from an earlier run sees a mismatch on
            // its next tick and ends without calling LoopTimerEvent.
            var run = ++loopTimerRuns;
            // Ticks every moveSpeed milliseconds. Returning false from the callback ends the
            // timer, and a timer that a release and a new press have replaced ends unticked.
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds((double)moveSpeed), () =>
            {
                if (run != loopTimerRuns)
                    return false;
                LoopTimerEvent();
                // After StopLoopTimer, a timer with the current run number still calls
                // LoopTimerEvent once more on its next tick, then returns false and stops.
                return isLoopTimerRunning;
            });
        }

        private void StopLoopTimer()
        {
            // Only clears the flag. The timer itself stops on its next tick, as described for the
            // tick callback.
            isLoopTimerRunning = false;
        }

    }
}
