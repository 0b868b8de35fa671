/*
 * Positions MainPage's on-screen gamepad controls inside an AbsoluteLayout for an Xbox-style or
 * PlayStation-style layout, and lays overlay images on top of them. SetupXbox and SetupPS work out
 * the screen's width-to-height ratio and store it in ratio. They then pick fixed positions by
 * platform (iOS or not) and by whether that ratio exceeds 2, and the noBackground flag also
 * shrinks the Menu and View buttons and centres them. FixBannerAd acts only when noBackground is
 * set: it moves controls that sit near the top edge and corners, and its LB choice reads the ratio
 * those setup methods assign. SetImagesOnButtons hides the current overlays and then calls
 * SetImageOnButton for each control, which reads the control's Bounds on a later dispatcher turn.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System;
using System.Linq;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// Moves the triggers and bumpers to fixed spots, and shifts the left joystick and the face
        /// buttons by set offsets from where GetAbsBounds reports them, each guarded by a region
        /// test. When noBackground is false the queued work returns at once and nothing moves.
        /// </summary>
        private void FixBannerAd()
        {
            // All layout changes are queued through RunOnUiThread, because MAUI visual elements
            // and their attached layout properties must be changed on the UI thread.
            RunOnUiThread(() =>
            {
                if (noBackground == false)
                {
                    return;
                }

                Rect absRec = GetAbsBounds(LT);
                // LT goes to the top left at (0.01, 0.03), and its pressure control and canvas sit
                // at the left edge slightly higher, at (0.001, 0.01), so the three stay grouped.
                SetLayoutBounds(LT, new Rect(0.01, 0.03, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                SetLayoutBounds(PressureControl2, new Rect(0.001, 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                SetLayoutBounds(canvas2, new Rect(0.001, 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                // A change notice named after the control is raised, then SetImageOnButton
                // re-places LT's overlay, whose rectangle is read only after the layout request
                // above has had a pass.
                OnPropertyChanged(nameof(LT));
                SetImageOnButton(LT);

                // RT, its pressure control and its canvas mirror the left group against the right
                // edge.
                SetLayoutBounds(RT, new Rect(0.98, 0.03, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                SetLayoutBounds(PressureControl, new Rect(0.989, 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                SetLayoutBounds(canvas, new Rect(0.989, 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                OnPropertyChanged(nameof(RT));
                SetImageOnButton(RT);

                // ratio is the width-to-height value stored by SetupXbox or SetupPS. Here exactly
                // 2 takes the wide branch, while those methods test ratio > 2, so a ratio of
                // exactly 2 is narrow there but wide here.
                if (ratio >= 2)
                {
                    // On a wide iOS screen LB moves further in from the left (0.038 instead of
                    // 0.01). On every platform iOS puts it lower (0.29 instead of 0.2).
                    SetLayoutBounds(LB, new Rect(DeviceInfo.Platform == DevicePlatform.iOS ? 0.038 : 0.01, DeviceInfo.Platform == DevicePlatform.iOS ? 0.29 : 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    OnPropertyChanged(nameof(LB));
                    SetImageOnButton(LB);
                }
                else
                {
                    // A narrow screen keeps LB flush at 0.01 on every platform; only its height
                    // depends on the platform.
                    SetLayoutBounds(LB, new Rect(0.01, DeviceInfo.Platform == DevicePlatform.iOS ? 0.29 : 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    OnPropertyChanged(nameof(LB));
                    SetImageOnButton(LB);
                }
                // RB sits at the right edge at the same platform-dependent height as LB, whatever
                // the ratio.
                SetLayoutBounds(RB, new Rect(0.98, DeviceInfo.Platform == DevicePlatform.iOS ? 0.29 : 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                OnPropertyChanged(nameof(RB));
                SetImageOnButton(RB);

                // The joystick counts as being in the top-left region when both coordinates are
                // below 0.3. In that case it moves 0.13 right and 0.1 down: if GetAbsBounds
                // reports (0.035, 0.22), as SetupXbox places it, it ends at (0.165, 0.32).
                absRec = GetAbsBounds(JoystickControl);
                if (absRec.Y < 0.3 && absRec.X < 0.3)
                {
                    SetLayoutBounds(JoystickControl, new Rect(absRec.X + 0.13, absRec.Y + 0.1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    // MoveJoyCenterButtons follows the joystick move with the same (true, true)
                    // arguments that every joystick placement in this file uses.
                    MoveJoyCenterButtons(true, true);
                    OnPropertyChanged(nameof(JoystickControl));
                    SetImageOnButton(JoystickControl);
                }

                // B's position decides whether the whole face-button group moves. If B is in the
                // top band (Y below 0.3) and at the far right (X above 0.95), all four buttons
                // shift 0.09 left and 0.01 down; for example, B at (0.975, 0.27) becomes (0.885,
                // 0.28).
                absRec = GetAbsBounds(B);

                if (absRec.Y < 0.3 && absRec.X > 0.95)
                {
                    // Each button's own bounds are read just before it moves, so the four keep
                    // their spacing. B is re-read later because at that point absRec holds A's
                    // bounds.
                    absRec = GetAbsBounds(A);

                    SetLayoutBounds(A, new Rect(absRec.X - 0.09, absRec.Y + 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    OnPropertyChanged(nameof(A));
                    SetImageOnButton(A);
                    absRec = GetAbsBounds(B);
                    SetLayoutBounds(B, new Rect(absRec.X - 0.09, absRec.Y + 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    OnPropertyChanged(nameof(B));
                    SetImageOnButton(B);
                    absRec = GetAbsBounds(X);
                    SetLayoutBounds(X, new Rect(absRec.X - 0.09, absRec.Y + 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    OnPropertyChanged(nameof(X));
                    SetImageOnButton(X);
                    absRec = GetAbsBounds(Y);
                    SetLayoutBounds(Y, new Rect(absRec.X - 0.09, absRec.Y + 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    OnPropertyChanged(nameof(Y));
                    SetImageOnButton(Y);
                }
                // AdjustXYBAButton runs last, after the face buttons have either been shifted or
                // left in place.
                AdjustXYBAButton();
            });
        }
        /// <summary>
        /// Places every control for the Xbox-style layout. The triggers, pressure controls and
        /// canvases get the same positions on every device. Everything else depends on platform and
        /// ratio, and none of it is placed when ratio is 0 or less.
        /// </summary>
        private void SetupXbox()
        {
            SetLayoutBounds(RT, new Rect(0.99, 0.015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            SetLayoutBounds(LT, new Rect(0.009, 0.015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            SetLayoutBounds(PressureControl, new Rect(0.99, 0.015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            SetLayoutBounds(PressureControl2, new Rect(0.009, 0.015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // The two canvases sit almost at the side edges (0.9999 and 0) and a little higher
            // than the triggers and pressure controls (0.004 against 0.015).
            SetLayoutBounds(canvas, new Rect(0.9999, 0.004, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            SetLayoutBounds(canvas2, new Rect(0.0000, 0.004, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // ratio is kept in a field so FixBannerAd can read it later. A 1920 by 1080 screen
            // gives less than 2 and takes the narrow branches below.
            ratio = screenWidth / screenHeight;

            // A ratio of 0 or less, for example when screenWidth is 0, skips all remaining
            // placement and leaves those controls where they were.
            if (ratio > 0)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // The wide iOS branch (ratio above 2) and the narrow one place
                    // JoystickControl, Y and X the same way. They differ by at most 0.01 in
                    // JoystickControl2, View, Menu, B, A, RB, LB and NavigationButton.
                    if (ratio > 2)
                    {
                        SetLayoutBounds(JoystickControl, new Rect(0.035, 0.22, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl2, new Rect(0.7, 0.87, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                        SetLayoutBounds(View, new Rect(0.865, 0.978, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.987, 0.978, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(B, new Rect(0.975, 0.270, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(A, new Rect(0.868, 0.486, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Y, new Rect(0.870, 0.04, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(X, new Rect(0.765, 0.258, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(RB, new Rect(0.585, 0.275, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(LB, new Rect(0.34, 0.275, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(NavigationButton, new Rect(0.239, 0.907, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        SetLayoutBounds(JoystickControl, new Rect(0.035, 0.22, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl2, new Rect(0.71, 0.867, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                        SetLayoutBounds(View, new Rect(0.863, 0.978, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.986, 0.978, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(B, new Rect(0.975, 0.265, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(A, new Rect(0.868, 0.485, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Y, new Rect(0.870, 0.04, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(X, new Rect(0.765, 0.258, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(RB, new Rect(0.585, 0.274, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(LB, new Rect(0.34, 0.274, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(NavigationButton, new Rect(0.234, 0.907, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }

                    // noBackground overrides the View and Menu positions just set: both shrink to
                    // 35 with corner radius 16 and sit side by side in the middle at 0.425 and
                    // 0.525. Otherwise both are 60 with radius 30, half their size.
                    if (noBackground)
                    {
                        Menu.WidthRequest = 35;
                        Menu.HeightRequest = 35;
                        View.WidthRequest = 35;
                        View.HeightRequest = 35;
                        Menu.CornerRadius = 16;
                        View.CornerRadius = 16;
                        SetLayoutBounds(View, new Rect(0.425, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.525, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        Menu.WidthRequest = 60;
                        Menu.HeightRequest = 60;
                        View.WidthRequest = 60;
                        View.HeightRequest = 60;
                        Menu.CornerRadius = 30;
                        View.CornerRadius = 30;

                        // On a device that IsTablet reports as an iPad, only Menu grows, to 70
                        // with radius 40, and moves to the bottom-right corner. View stays at 60.
                        if (IsTablet())
                        {
                            Menu.WidthRequest = 70;
                            Menu.HeightRequest = 70;
                            Menu.CornerRadius = 40;
                            SetLayoutBounds(Menu, new Rect(0.999, 0.999, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        }
                    }
                }
                else
                {
                    // On non-iOS wide screens both sticks sit low (Y 0.858) and NavigationButton
                    // moves up the left side. Narrow screens keep the left stick high at (0.035,
                    // 0.22) and NavigationButton near the bottom.
                    if (ratio > 2)
                    {
                        SetLayoutBounds(B, new Rect(0.975, 0.402, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(A, new Rect(0.882, 0.6006, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Y, new Rect(0.884, 0.176, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(X, new Rect(0.785, 0.394, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(RB, new Rect(0.650, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(LB, new Rect(0.322, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(View, new Rect(0.9, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.968, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(NavigationButton, new Rect(0.051, 0.385, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(JoystickControl, new Rect(0.255, 0.858, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl2, new Rect(0.706, 0.858, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }
                    else
                    {
                        SetLayoutBounds(View, new Rect(0.866, 0.955, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.984, 0.955, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(B, new Rect(0.979, 0.270, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(A, new Rect(0.870, 0.485, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Y, new Rect(0.870, 0.05, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(X, new Rect(0.760, 0.265, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(RB, new Rect(0.580, 0.275, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(LB, new Rect(0.34, 0.275, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        // Only this narrow non-iOS branch sets NavigationButton's size, to 150 by
                        // 150; the other branches leave whatever size it already had.
                        NavigationButton.WidthRequest = 150;
                        NavigationButton.HeightRequest = 150;
                        SetLayoutBounds(NavigationButton, new Rect(0.25, 0.9, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl, new Rect(0.035, 0.22, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl2, new Rect(0.7, 0.875, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }

                    // Off iOS the pressure controls and both canvases are hidden at every ratio;
                    // the iOS branch leaves their visibility as it was.
                    PressureControl.IsVisible = false;
                    PressureControl2.IsVisible = false;
                    canvas.IsVisible = false;
                    canvas2.IsVisible = false;
                    // With noBackground set, Menu and View get the same centred 35-unit pair as on
                    // iOS but with radius 20. Otherwise they are 45 units with radius 25 and keep
                    // the branch positions set above.
                    if (noBackground)
                    {
                        Menu.WidthRequest = 35;
                        Menu.HeightRequest = 35;
                        View.WidthRequest = 35;
                        View.HeightRequest = 35;
                        Menu.CornerRadius = 20;
                        View.CornerRadius = 20;
                        SetLayoutBounds(View, new Rect(0.425, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.525, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        Menu.WidthRequest = 45;
                        Menu.HeightRequest = 45;
                        View.WidthRequest = 45;
                        View.HeightRequest = 45;
                        Menu.CornerRadius = 25;
                        View.CornerRadius = 25;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps AbsoluteLayout.SetLayoutBounds. It only records the rectangle; the element's
        /// Bounds reflect it after the layout's next pass.
        /// </summary>
        private void SetLayoutBounds(Element element, Rect rect)
        {
            AbsoluteLayout.SetLayoutBounds(element, rect);
        }

        /// <summary>
        /// Returns true when the device name from DeviceInfo contains "ipad" in any letter case.
        /// SetupXbox uses it in its iOS branch to enlarge Menu.
        /// </summary>
        bool IsTablet()
        {
            return DeviceInfo.Name.ToLower().Contains("ipad");
        }

        /// <summary>
        /// PlayStation-style counterpart of SetupXbox. It uses the same trigger, pressure-control
        /// and canvas placement and the same ratio tests, and also places the Touchpad; on narrow
        /// iOS screens it places SettingButton and Guide as well. A ratio of 0 or less again stops
        /// after the trigger group.
        /// </summary>
        private void SetupPS()
        {
            SetLayoutBounds(RT, new Rect(0.99, 0.015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            SetLayoutBounds(LT, new Rect(0.009, 0.015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            SetLayoutBounds(PressureControl, new Rect(0.99, 0.015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            SetLayoutBounds(PressureControl2, new Rect(0.009, 0.015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            SetLayoutBounds(canvas, new Rect(0.9999, 0.004, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            SetLayoutBounds(canvas2, new Rect(0.0000, 0.004, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            ratio = screenWidth / screenHeight;

            if (ratio > 0)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // Both iOS branches give the face buttons and bumpers the same positions. They
                    // differ in View, Menu, Touchpad, NavigationButton and JoystickControl2, and
                    // only the narrow branch places SettingButton and Guide.
                    if (ratio > 2)
                    {
                        SetLayoutBounds(B, new Rect(0.982, 0.3904, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(A, new Rect(0.889, 0.612, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Y, new Rect(0.886, 0.168, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(X, new Rect(0.792, 0.393, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(RB, new Rect(0.6502, 0.356, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(LB, new Rect(0.319, 0.356, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(View, new Rect(0.898, 0.984, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.969, 0.984, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Touchpad, new Rect(0.485, 0.145, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(NavigationButton, new Rect(0.0302, 0.351, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(JoystickControl, new Rect(0.246, 0.93, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl2, new Rect(0.714, 0.93, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }
                    else
                    {
                        SetLayoutBounds(B, new Rect(0.982, 0.3904, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(A, new Rect(0.889, 0.612, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Y, new Rect(0.886, 0.168, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(X, new Rect(0.792, 0.393, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(RB, new Rect(0.6502, 0.356, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(LB, new Rect(0.319, 0.356, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(View, new Rect(0.900, 0.984, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.975, 0.984, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(Touchpad, new Rect(0.490, 0.145, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        // SettingButton and Guide are stacked near the horizontal middle, with
                        // Guide above (0.83) and SettingButton below (0.94).
                        SetLayoutBounds(SettingButton, new Rect(0.48, 0.94, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Guide, new Rect(0.48, 0.830, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(NavigationButton, new Rect(0.015, 0.351, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl, new Rect(0.246, 0.93, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl2, new Rect(0.720, 0.930, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }

                    // With noBackground set, iOS uses the same centred 35-unit pair with radius 16
                    // as the Xbox layout. Otherwise Menu and View are 45 with radius 20, and
                    // unlike SetupXbox there is no iPad case.
                    if (noBackground)
                    {
                        Menu.WidthRequest = 35;
                        Menu.HeightRequest = 35;
                        View.WidthRequest = 35;
                        View.HeightRequest = 35;
                        Menu.CornerRadius = 16;
                        View.CornerRadius = 16;
                        SetLayoutBounds(View, new Rect(0.425, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.525, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        Menu.WidthRequest = 45;
                        Menu.HeightRequest = 45;
                        View.WidthRequest = 45;
                        View.HeightRequest = 45;
                        Menu.CornerRadius = 20;
                        View.CornerRadius = 20;
                    }
                }
                else
                {
                    // The non-iOS branches share the face-button, bumper, View and Menu positions.
                    // The narrow branch differs in Touchpad, NavigationButton and joystick
                    // placement, and it sizes NavigationButton to 150.
                    if (ratio > 2)
                    {
                        SetLayoutBounds(B, new Rect(0.975, 0.402, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(A, new Rect(0.882, 0.6006, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Y, new Rect(0.884, 0.176, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(X, new Rect(0.785, 0.394, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(RB, new Rect(0.650, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(LB, new Rect(0.322, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(View, new Rect(0.9, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.968, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(NavigationButton, new Rect(0.051, 0.385, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(Touchpad, new Rect(0.485, 0.145, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl, new Rect(0.255, 0.858, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl2, new Rect(0.706, 0.858, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }
                    else
                    {
                        SetLayoutBounds(B, new Rect(0.975, 0.402, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(A, new Rect(0.882, 0.6006, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Y, new Rect(0.884, 0.176, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(X, new Rect(0.785, 0.394, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(RB, new Rect(0.650, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(LB, new Rect(0.322, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        SetLayoutBounds(View, new Rect(0.9, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.968, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                        NavigationButton.WidthRequest = 150;
                        NavigationButton.HeightRequest = 150;
                        SetLayoutBounds(Touchpad, new Rect(0.475, 0.145, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(NavigationButton, new Rect(0.025, 0.355, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl, new Rect(0.235, 0.915, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(JoystickControl2, new Rect(0.730, 0.915, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }

                    // With noBackground set, Menu and View get the centred 35-unit pair with
                    // radius 16. Otherwise they are 40 with radius 20, half their size.
                    if (noBackground)
                    {
                        Menu.WidthRequest = 35;
                        Menu.HeightRequest = 35;
                        View.WidthRequest = 35;
                        View.HeightRequest = 35;
                        View.CornerRadius = 16;
                        Menu.CornerRadius = 16;
                        SetLayoutBounds(View, new Rect(0.425, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        SetLayoutBounds(Menu, new Rect(0.525, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                    }
                    else
                    {
                        Menu.WidthRequest = 40;
                        Menu.HeightRequest = 40;
                        View.WidthRequest = 40;
                        View.HeightRequest = 40;
                        View.CornerRadius = 20;
                        Menu.CornerRadius = 20;
                    }
                    // As in SetupXbox, the pressure controls and canvases are hidden only off iOS,
                    // here after the Menu and View sizing rather than before it.
                    PressureControl.IsVisible = false;
                    PressureControl2.IsVisible = false;
                    canvas.IsVisible = false;
                    canvas2.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Hides every direct child of MainLayout whose ClassId contains "_image" or "_PSimage",
        /// skipping children with a null or empty ClassId. Matching children that are Image are
        /// also removed from the logical tree; other matches are only hidden. "_PSimage" does not
        /// contain "_image", so both tests are needed.
        /// </summary>
        private void UnsetImagesButtons()
        {
            RunOnUiThread(() =>
            {
                // ToList copies the children before filtering, so the loop walks a snapshot and
                // removing logical children inside it does not disturb the enumeration.
                foreach (var item in MainLayout.Children.OfType<VisualElement>().ToList().Where(e => !string.IsNullOrEmpty(e.ClassId) && (e.ClassId.Contains("_image") || e.ClassId.Contains("_PSimage"))))
                {
                    item.IsVisible = false;
                    if (item is Image)
                    {
                        MainLayout.RemoveLogicalChild(item);

                    }
                }
            });
        }

        /// <summary>
        /// Hides one overlay image and removes it from MainLayout's logical tree, queued through
        /// RunOnUiThread like the bulk version.
        /// </summary>
        private void UnsetImagesButton(Image image)
        {
            RunOnUiThread(() =>
            {
                image.IsVisible = false;
                MainLayout.RemoveLogicalChild(image);
            });
        }

        /// <summary>
        /// Clears the current overlays, then lays a fresh one on each of 13 controls; Touchpad is
        /// not in the list. UnsetImagesButtons queues its work through RunOnUiThread, and each
        /// SetImageOnButton places its overlay from its own dispatched callback.
        /// </summary>
        private void SetImagesOnButtons()
        {
            UnsetImagesButtons();

            SetImageOnButton(A);
            SetImageOnButton(B);
            SetImageOnButton(Y);
            SetImageOnButton(X);
            SetImageOnButton(View);
            SetImageOnButton(Menu);
            SetImageOnButton(LB);
            SetImageOnButton(RB);
            SetImageOnButton(LT);
            SetImageOnButton(RT);
            SetImageOnButton(JoystickControl);
            SetImageOnButton(JoystickControl2);
            SetImageOnButton(NavigationButton);
        }

        /// <summary>
        /// Lays the button's overlay image over the element's Bounds. Bounds are only current after
        /// a layout pass, so they are read once the pass that a SetLayoutBounds just asked for has
        /// run, and calls made straight after SetLayoutBounds place the image at the new position.
        /// </summary>
        private void SetImageOnButton(View element)
        {
            // An element whose ClassId is exactly "Touchpad" gets no overlay. The comparison is
            // case-sensitive, and an element with a null ClassId passes through.
            if(element.ClassId == "Touchpad")
            {
                return;
            }

            // GetImage runs right away, before the dispatch, so the overlay is obtained
            // immediately even though its placement waits for the callback.
            var image = GetImage(element);
            Dispatcher.Dispatch(() =>
            {
                var rect = element.Bounds;
                // Two-thirds of each safe-area inset is taken off the left and right edges: a left
                // inset of 30 moves the left edge 20 units left. With both insets at 0 the
                // rectangle is exactly Bounds.
                rect.Left -= iosLeftSafeArea / 1.5;
                rect.Right -= iosRightSafeArea / 1.5;

                // The overlay copies the element's requested size, not its measured size, so an
                // element with no size request passes on MAUI's default of -1, meaning unset.
                image.WidthRequest = element.WidthRequest;
                image.HeightRequest = element.HeightRequest;
                // Flags are set to None so AbsoluteLayout reads the rectangle in
                // device-independent units, matching Bounds, rather than as proportions of the
                // layout.
                AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.None);
                SetLayoutBounds(image, rect);
                // A picture taken out of the logical tree asks for no layout pass of its own.
                InvalidateMeasure();
            });
        }
    }
}
