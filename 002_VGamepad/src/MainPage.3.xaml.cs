/*
 * Sizes and places the on-screen gamepad controls once the page has a measured size, and positions
 * the two round markers that sit over the stick centres. FixLayout reads the page width and height
 * into shared fields and picks one of four fixed layouts from the platform and the width-to-height
 * ratio. Unless it is called for a reset, it also scales the buttons, then hands off to the
 * background, theme, location and stick routines. MoveJoyCenterButtons reads the sticks' current
 * bounds along with screenWidth, screenHeight, ratio, delta and delta2, which FixLayout sets. Both
 * methods pass their bodies to RunOnUiThread as lambdas.
 */
namespace VGamepad;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.ApplicationModel;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Lays out the page for its current size. With fromReset false, every button's width, height
    /// and scale are multiplied and its corner radius increased, so repeated non-reset calls
    /// compound: a 100-wide button with a multiplier of 1.2 becomes 120, then 144. With true, only
    /// the positions and the follow-up routines run.
    /// </summary>
    private void FixLayout(bool fromReset = false)
    {
        RunOnUiThread(()
                        =>
                        {
                            // Before a page is measured MAUI reports a Width of -1, so the check
                            // for more than 10 treats an absent or unmeasured page as not ready
                            // and falls through to the timed retry below.
                            if (Application.Current.MainPage != null && Application.Current.MainPage.Width > 10)
                            {
                                screenWidth = Application.Current.MainPage.Width;
                                screenHeight = Application.Current.MainPage.Height;
                                // ratio drives every branch below and the marker divisors at the
                                // end: an 844 by 390 page gives about 2.16, a 667 by 375 page
                                // about 1.78. screenWidth and screenHeight are also read by
                                // MoveJoyCenterButtons, which divides by them less a stick's size.
                                ratio = screenWidth / screenHeight;
                                bannerAbsoluteBound = AdMobViewer.Bounds;
                                // Four layouts are chosen from here: iOS with ratio above 2, iOS
                                // with ratio above 1.6 up to 2, and, for any other platform or an
                                // iOS ratio of 1.6 or less, ratio above 2 or not. An Android page
                                // at any ratio takes the outer else.
                                if (ratio > 1.6 && DeviceInfo.Platform == DevicePlatform.iOS)
                                {
                                    if (!fromReset)
                                    {
                                        // Modif taille boutons ratio > 1.6 (iphone only)
                                        LB.WidthRequest *= whMultiplier;
                                        LB.HeightRequest *= whMultiplier;
                                        // The corner radius is increased by a fixed amount rather
                                        // than scaled, and it too grows again on every non-reset
                                        // call.
                                        LB.CornerRadius += radiusMultiplier;
                                        LB.ScaleX *= scalexMultiplier;
                                        LB.ScaleY *= scaleyMultiplier;

                                        LT.WidthRequest *= whMultiplier;
                                        LT.HeightRequest *= whMultiplier;
                                        LT.CornerRadius += radiusMultiplier;
                                        LT.ScaleX *= scalexMultiplier;
                                        LT.ScaleY *= scaleyMultiplier;

                                        RT.WidthRequest *= whMultiplier;
                                        RT.HeightRequest *= whMultiplier;
                                        RT.CornerRadius += radiusMultiplier;
                                        RT.ScaleX *= scalexMultiplier;
                                        RT.ScaleY *= scaleyMultiplier;

                                        RB.WidthRequest *= whMultiplier;
                                        RB.HeightRequest *= whMultiplier;
                                        RB.CornerRadius += radiusMultiplier;
                                        RB.ScaleX *= scalexMultiplier;
                                        RB.ScaleY *= scaleyMultiplier;

                                        X.WidthRequest *= whMultiplier;
                                        X.HeightRequest *= whMultiplier;
                                        X.CornerRadius += radiusMultiplier;
                                        X.ScaleX *= scalexMultiplier;
                                        X.ScaleY *= scaleyMultiplier;

                                        Y.WidthRequest *= whMultiplier;
                                        Y.HeightRequest *= whMultiplier;
                                        Y.CornerRadius += radiusMultiplier;
                                        Y.ScaleX *= scalexMultiplier;
                                        Y.ScaleY *= scaleyMultiplier;

                                        A.WidthRequest *= whMultiplier;
                                        A.HeightRequest *= whMultiplier;
                                        A.CornerRadius += radiusMultiplier;
                                        A.ScaleX *= scalexMultiplier;
                                        A.ScaleY *= scaleyMultiplier;

                                        B.WidthRequest *= whMultiplier;
                                        B.HeightRequest *= whMultiplier;
                                        B.CornerRadius += radiusMultiplier;
                                        B.ScaleX *= scalexMultiplier;
                                        B.ScaleY *= scaleyMultiplier;

                                        Menu.WidthRequest *= whMultiplier;
                                        Menu.HeightRequest *= whMultiplier;
                                        Menu.CornerRadius += radiusMultiplier;
                                        Menu.ScaleX *= scalexMultiplier;
                                        Menu.ScaleY *= scaleyMultiplier;

                                        View.WidthRequest *= whMultiplier;
                                        View.HeightRequest *= whMultiplier;
                                        View.CornerRadius += radiusMultiplier;
                                        View.ScaleX *= scalexMultiplier;
                                        View.ScaleY *= scaleyMultiplier;

                                        // Sticks and the navigation button get a fixed 150 instead
                                        // of a multiplier, so their size stays the same however
                                        // many times this block runs.
                                        JoystickControl.WidthRequest = 150;
                                        JoystickControl.HeightRequest = 150;

                                        JoystickControl2.WidthRequest = 150;
                                        JoystickControl2.HeightRequest = 150;

                                        // This call reads the sticks' Bounds as they stand now,
                                        // before the ratio branch below moves them; that branch
                                        // calls it again after placing the sticks.
                                        MoveJoyCenterButtons();

                                        // Canvas and pressure sizes are read from RT and LT after
                                        // those have been scaled, so they come out 5 larger than
                                        // the scaled triggers: an RT of 100 with a multiplier of
                                        // 1.2 becomes 120 and canvas 125. Moving these lines above
                                        // the scaling would size them from the old values.
                                        canvas.WidthRequest = RT.WidthRequest + 5;
                                        canvas.HeightRequest = RT.HeightRequest + 5;

                                        canvas2.WidthRequest = LT.WidthRequest + 5;
                                        canvas2.HeightRequest = LT.HeightRequest + 5;

                                        PressureControl.WidthRequest = RT.WidthRequest + 5;
                                        PressureControl.HeightRequest = RT.HeightRequest + 5;

                                        PressureControl2.WidthRequest = LT.WidthRequest + 5;
                                        PressureControl2.HeightRequest = LT.HeightRequest + 5;

                                        NavigationButton.WidthRequest = 150;
                                        NavigationButton.HeightRequest = 150;
                                    }

                                    // On the widest iOS screens the triggers, bumpers, face
                                    // buttons, Menu, View and navigation get explicit positions.
                                    // The narrower iOS case leaves those buttons in place and
                                    // moves only the sticks, pressure areas, canvases, navigation,
                                    // LEDs and settings button.
                                    if (ratio > 2)
                                    {
                                        // The reset button gets a smaller font and padding only on
                                        // this path.
                                        ResetButton.FontSize = 14;
                                        ResetButton.Padding = 5;

                                        // Each Rect here holds X and Y as fractions between 0 and
                                        // 1, with -1, the AbsoluteLayout auto-size value, for
                                        // width and height, so the control keeps its own requested
                                        // size.
                                        SetLayoutBounds(PressureControl, new Rect(0.59, 0.015, -1, -1));

                                        SetLayoutBounds(PressureControl2, new Rect(0.33, 0.015, -1, -1));

                                        // canvas and canvas2 sit slightly right of and below the
                                        // pressure controls (0.592 against 0.59, 0.017 against
                                        // 0.015).
                                        SetLayoutBounds(canvas, new Rect(0.592, 0.017, -1, -1));

                                        SetLayoutBounds(canvas2, new Rect(0.34, 0.017, -1, -1));

                                        // Déplace joycon (ratio > 2)
                                        SetLayoutBounds(JoystickControl, new Rect(0.03, 0.15, -1, -1));

                                        SetLayoutBounds(JoystickControl2, new Rect(0.7, 0.89, -1, -1));

                                        // Called after both sticks have been given their new
                                        // positions, so the markers are computed from them.
                                        MoveJoyCenterButtons();

                                        // Déplace ActionButtons
                                        SetLayoutBounds(View, new Rect(0.87, 0.983, -1, -1));

                                        SetLayoutBounds(Menu, new Rect(0.95, 0.981, -1, -1));

                                        SetLayoutBounds(B, new Rect(0.975, 0.26, -1, -1));

                                        SetLayoutBounds(A, new Rect(0.868, 0.48, -1, -1));

                                        SetLayoutBounds(Y, new Rect(0.87, 0.04, -1, -1));

                                        SetLayoutBounds(X, new Rect(0.765, 0.258, -1, -1));

                                        SetLayoutBounds(RB, new Rect(0.585, 0.27, -1, -1));

                                        SetLayoutBounds(RT, new Rect(0.585, 0.015, -1, -1));

                                        SetLayoutBounds(LT, new Rect(0.34, 0.015, -1, -1));

                                        SetLayoutBounds(LB, new Rect(0.34, 0.27, -1, -1));

                                        SetLayoutBounds(NavigationButton, new Rect(0.239, 0.907, -1, -1));

                                        // The settings grid margin differs per branch: -15 on the
                                        // left here and -10 in the narrower iOS case. It is not
                                        // set on the other platform path, which sets SettingLayout
                                        // padding instead.
                                        SettingsGrid.Margin = new Thickness(-15, 30, 0, 50);
                                    }
                                    else
                                    {
                                        SetLayoutBounds(JoystickControl, new Rect(0.02, 0.15, -1, -1));

                                        SetLayoutBounds(JoystickControl2, new Rect(0.71, 0.89, -1, -1));

                                        MoveJoyCenterButtons();

                                        SetLayoutBounds(PressureControl, new Rect(0.59, 0.015, -1, -1));

                                        SetLayoutBounds(PressureControl2, new Rect(0.33, 0.015, -1, -1));

                                        SetLayoutBounds(canvas, new Rect(0.59, 0.017, -1, -1));

                                        SetLayoutBounds(canvas2, new Rect(0.33, 0.017, -1, -1));

                                        SetLayoutBounds(NavigationButton, new Rect(0.237, 0.9, -1, -1));

                                        // Both LEDs get the same spot, 0.475 by 0.98, so they
                                        // overlap at one place.
                                        SetLayoutBounds(GreenLED, new Rect(0.475, 0.98, -1, -1));

                                        SetLayoutBounds(RedLED, new Rect(0.475, 0.98, -1, -1));

                                        SetLayoutBounds(SettingButton, new Rect(0.48, 0.93, -1, -1));

                                        SettingsGrid.Margin = new Thickness(-10, 30, 0, 50);
                                    }
                                }
                                else
                                {

                                    // Same scaling block as the iOS branch, except that
                                    // MoveJoyCenterButtons is not called between the stick and
                                    // canvas sizing.
                                    if (!fromReset)
                                    {
                                        // Modif taille boutons
                                        LB.WidthRequest *= whMultiplier;
                                        LB.HeightRequest *= whMultiplier;
                                        LB.CornerRadius += radiusMultiplier;
                                        LB.ScaleX *= scalexMultiplier;
                                        LB.ScaleY *= scaleyMultiplier;

                                        LT.WidthRequest *= whMultiplier;
                                        LT.HeightRequest *= whMultiplier;
                                        LT.CornerRadius += radiusMultiplier;
                                        LT.ScaleX *= scalexMultiplier;
                                        LT.ScaleY *= scaleyMultiplier;

                                        RT.WidthRequest *= whMultiplier;
                                        RT.HeightRequest *= whMultiplier;
                                        RT.CornerRadius += radiusMultiplier;
                                        RT.ScaleX *= scalexMultiplier;
                                        RT.ScaleY *= scaleyMultiplier;

                                        RB.WidthRequest *= whMultiplier;
                                        RB.HeightRequest *= whMultiplier;
                                        RB.CornerRadius += radiusMultiplier;
                                        RB.ScaleX *= scalexMultiplier;
                                        RB.ScaleY *= scaleyMultiplier;

                                        X.WidthRequest *= whMultiplier;
                                        X.HeightRequest *= whMultiplier;
                                        X.CornerRadius += radiusMultiplier;
                                        X.ScaleX *= scalexMultiplier;
                                        X.ScaleY *= scaleyMultiplier;

                                        Y.WidthRequest *= whMultiplier;
                                        Y.HeightRequest *= whMultiplier;
                                        Y.CornerRadius += radiusMultiplier;
                                        Y.ScaleX *= scalexMultiplier;
                                        Y.ScaleY *= scaleyMultiplier;

                                        A.WidthRequest *= whMultiplier;
                                        A.HeightRequest *= whMultiplier;
                                        A.CornerRadius += radiusMultiplier;
                                        A.ScaleX *= scalexMultiplier;
                                        A.ScaleY *= scaleyMultiplier;

                                        B.WidthRequest *= whMultiplier;
                                        B.HeightRequest *= whMultiplier;
                                        B.CornerRadius += radiusMultiplier;
                                        B.ScaleX *= scalexMultiplier;
                                        B.ScaleY *= scaleyMultiplier;

                                        Menu.WidthRequest *= whMultiplier;
                                        Menu.HeightRequest *= whMultiplier;
                                        Menu.CornerRadius += radiusMultiplier;
                                        Menu.ScaleX *= scalexMultiplier;
                                        Menu.ScaleY *= scaleyMultiplier;

                                        View.WidthRequest *= whMultiplier;
                                        View.HeightRequest *= whMultiplier;
                                        View.CornerRadius += radiusMultiplier;
                                        View.ScaleX *= scalexMultiplier;
                                        View.ScaleY *= scaleyMultiplier;

                                        JoystickControl.WidthRequest = 150;
                                        JoystickControl.HeightRequest = 150;

                                        JoystickControl2.WidthRequest = 150;
                                        JoystickControl2.HeightRequest = 150;

                                        canvas.WidthRequest = RT.WidthRequest + 5;
                                        canvas.HeightRequest = RT.HeightRequest + 5;

                                        canvas2.WidthRequest = LT.WidthRequest + 5;
                                        canvas2.HeightRequest = LT.HeightRequest + 5;

                                        PressureControl.WidthRequest = RT.WidthRequest + 5;
                                        PressureControl.HeightRequest = RT.HeightRequest + 5;

                                        PressureControl2.WidthRequest = LT.WidthRequest + 5;
                                        PressureControl2.HeightRequest = LT.HeightRequest + 5;

                                        NavigationButton.WidthRequest = 150;
                                        NavigationButton.HeightRequest = 150;
                                    }


                                    // Positions here match the wide iOS case; this path sets the
                                    // settings padding and leaves the SettingsGrid margin
                                    // unchanged.
                                    if (ratio > 2)
                                    {

                                        // padding paramètres
                                        SettingLayout.Padding = new Thickness(3, 7, 0, 3.0);
                                        SetLayoutBounds(PressureControl, new Rect(0.59, 0.015, -1, -1));

                                        SetLayoutBounds(PressureControl2, new Rect(0.33, 0.015, -1, -1));

                                        SetLayoutBounds(canvas, new Rect(0.592, 0.017, -1, -1));

                                        SetLayoutBounds(canvas2, new Rect(0.34, 0.017, -1, -1));

                                        // Déplace joycon (ratio > 2)
                                        SetLayoutBounds(JoystickControl, new Rect(0.03, 0.15, -1, -1));

                                        SetLayoutBounds(JoystickControl2, new Rect(0.7, 0.89, -1, -1));

                                        MoveJoyCenterButtons();

                                        // Déplace ActionButtons
                                        SetLayoutBounds(View, new Rect(0.87, 0.983, -1, -1));

                                        SetLayoutBounds(Menu, new Rect(0.95, 0.981, -1, -1));

                                        SetLayoutBounds(B, new Rect(0.975, 0.26, -1, -1));

                                        SetLayoutBounds(A, new Rect(0.868, 0.48, -1, -1));

                                        SetLayoutBounds(Y, new Rect(0.87, 0.04, -1, -1));

                                        SetLayoutBounds(X, new Rect(0.765, 0.258, -1, -1));

                                        SetLayoutBounds(RB, new Rect(0.585, 0.27, -1, -1));

                                        SetLayoutBounds(RT, new Rect(0.585, 0.015, -1, -1));

                                        SetLayoutBounds(LT, new Rect(0.34, 0.015, -1, -1));

                                        SetLayoutBounds(LB, new Rect(0.34, 0.27, -1, -1));

                                        SetLayoutBounds(NavigationButton, new Rect(0.239, 0.907, -1, -1));
                                    }
                                    else
                                    {
                                        // On narrower screens on this path, only the sticks,
                                        // pressure areas, canvases and navigation button move; the
                                        // LEDs and settings button keep their positions, unlike
                                        // the narrower iOS case.
                                        SettingLayout.Padding = new Thickness(3, 7, 0, 3.0);

                                        SetLayoutBounds(JoystickControl, new Rect(0.02, 0.15, -1, -1));

                                        SetLayoutBounds(JoystickControl2, new Rect(0.71, 0.89, -1, -1));

                                        MoveJoyCenterButtons();

                                        SetLayoutBounds(PressureControl, new Rect(0.59, 0.015, -1, -1));

                                        SetLayoutBounds(PressureControl2, new Rect(0.33, 0.015, -1, -1));

                                        SetLayoutBounds(canvas, new Rect(0.59, 0.017, -1, -1));

                                        SetLayoutBounds(canvas2, new Rect(0.33, 0.017, -1, -1));

                                        SetLayoutBounds(NavigationButton, new Rect(0.237, 0.9, -1, -1));

                                        SetLayoutBounds(NavigationButton, new Rect(0.237, 0.9, -1, -1));
                                    }
                                }

                                // These follow-ups run on every ready pass, reset or not, and only
                                // after all positions above have been set.
                                ChangeBackground(controllerTheme.ToString());
                                // The layout just set up is moved clear of the banner once,
                                // here and not when a theme is chosen.
                                FixBannerAd();
                                SetThemeImages();
                                ReadApplyLocations();
                                ReadApplyStick();
                                AdjustXYBAButton();

                                // When ForceEnabled returns false, the pressure areas and canvases
                                // are hidden, the stick-centre markers are shown and the divisors
                                // are set. When it returns true, this method changes none of these
                                // visibilities and leaves delta and delta2 as they were.
                                if (!player.ForceEnabled())
                                {
                                    canvas.IsVisible = false;
                                    PressureControl.IsVisible = false;

                                    canvas2.IsVisible = false;
                                    PressureControl2.IsVisible = false;

                                    LeftCenter.IsVisible = true;
                                    RightCenter.IsVisible = true;

                                    // The divisor grows with the aspect ratio. At a ratio of
                                    // 2.16, delta is 2.16 × 2800 = 6048, so a 150-wide stick
                                    // shifts its marker by 150 / 6048 ≈ 0.025 of the free width.
                                    // It is taken from 2800 on each pass, so a reset or retry
                                    // gives the same value.
                                    delta = ratio * 2800;

                                    // delta2 is the smaller divisor, used for the vertical offset
                                    // of both markers and the horizontal offset of the right one.
                                    // At ratio 2.16 it is 874.8, so a 150-tall stick shifts its
                                    // marker by 150 / 874.8 ≈ 0.171 in proportional units.
                                    delta2 = ratio * 405;
                                }
                            }
                            else
                            {
                                // Relance si pas fixé après 0.15 secondes
                                Dispatcher.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                                {
                                    // Returning false from the callback stops the timer after one
                                    // tick, so each failed check queues a single new attempt, and
                                    // attempts go on every 0.15 seconds until the page is ready.
                                    FixLayout(false);
                                    return false;
                                });
                            }
                        });
    }
    /// <summary>
    /// Places LeftCenter over JoystickControl and RightCenter over JoystickControl2; left and right
    /// let a caller move only one of them. It uses the sticks' Bounds and, on the proportional
    /// path, screenWidth, screenHeight, delta and delta2 from FixLayout.
    /// </summary>
    private void MoveJoyCenterButtons(bool left = true, bool right = true)
    {
        RunOnUiThread(()
                        =>
                        {
                            // Any exception thrown while computing or applying the bounds is
                            // discarded, and the markers stay where they were.
                            try
                            {
                                // Markers are placed only when ForceEnabled is false, the same
                                // case in which FixLayout makes them visible.
                                if (!player.ForceEnabled())
                                {
                                    // Bouge stick mort
                                    if (ratio > 2 || DeviceInfo.Platform == DevicePlatform.Android)
                                    {
                                        // This proportional path runs when ratio is above 2 or on
                                        // Android; every other case uses the absolute path below.
                                        if (left)
                                        {
                                            // Converts the stick's pixel X into a proportional
                                            // position by dividing it by the free width (page
                                            // width minus stick width), then adds width / delta
                                            // and subtracts height / delta2. On an 864 by 400 page
                                            // (ratio 2.16), a 150 square stick at 20, 60 gives X =
                                            // 20 / 714 + 150 / 6048 ≈ 0.028 + 0.025 = 0.053 and Y
                                            // = 60 / 250 - 150 / 874.8 ≈ 0.24 - 0.171 = 0.069.
                                            Rect leftCenterBound = new Rect((JoystickControl.Bounds.X / (screenWidth - Convert.ToDouble(JoystickControl.Bounds.Width)) + JoystickControl.Bounds.Width / delta),
                                                (Convert.ToDouble(JoystickControl.Bounds.Y) / (screenHeight - Convert.ToDouble(JoystickControl.Bounds.Height)) - JoystickControl.Bounds.Height / delta2), -1, -1);

                                            // The flag is set to PositionProportional before the
                                            // fractional bounds are applied, because the absolute
                                            // path below switches the same marker to None.
                                            // Otherwise a value such as 0.053 would be read as
                                            // pixels.
                                            AbsoluteLayout.SetLayoutFlags(LeftCenter, AbsoluteLayoutFlags.PositionProportional);

                                            SetLayoutBounds(LeftCenter, leftCenterBound);
                                        }

                                        if (right)
                                        {
                                            // Same conversion for the right stick, except that the
                                            // horizontal offset is subtracted and divided by
                                            // delta2: a stick at X 700 on the same page gives 700
                                            // / 714 - 150 / 874.8 ≈ 0.980 - 0.171 = 0.809.
                                            Rect rightCenterBound = new Rect((JoystickControl2.Bounds.X / (screenWidth - Convert.ToDouble(JoystickControl2.Bounds.Width))
                                                - (JoystickControl2.Bounds.Width / delta2)), (Convert.ToDouble(JoystickControl2.Bounds.Y) / (screenHeight - Convert.ToDouble(JoystickControl2.Bounds.Height))
                                                - JoystickControl2.Bounds.Height / delta2), -1, -1);

                                            AbsoluteLayout.SetLayoutFlags(RightCenter, AbsoluteLayoutFlags.PositionProportional);

                                            SetLayoutBounds(RightCenter, rightCenterBound);
                                        }
                                    }
                                    else
                                    {

                                        // Absolute path for iOS screens with a ratio of 2 or less.
                                        // Coordinates are pixels, and each marker keeps its
                                        // current rendered Width and Height.
                                        if (left)
                                        {
                                            // Flags are cleared to None so that the pixel values
                                            // below are not read as fractions after the
                                            // proportional path has run.
                                            AbsoluteLayout.SetLayoutFlags(LeftCenter, AbsoluteLayoutFlags.None);

                                            // The left marker's X is the stick's horizontal
                                            // centre, and its Y sits above the stick's top by
                                            // height / 2.75. A 150 square stick at 20, 60 puts the
                                            // marker at 95 and 60 - 54.5 ≈ 5.5.
                                            AbsoluteLayout.SetLayoutBounds(LeftCenter, new Rect(JoystickControl.Bounds.X + (JoystickControl.Bounds.Width / 2),
                                                (JoystickControl.Bounds.Y - JoystickControl.Bounds.Height / 2.75), LeftCenter.Width, LeftCenter.Height));
                                        }

                                        if (right)
                                        {
                                            AbsoluteLayout.SetLayoutFlags(RightCenter, AbsoluteLayoutFlags.None);

                                            // The right marker is instead moved left of the
                                            // stick's X by width / 2.75, so a 150 square stick at
                                            // 700, 60 puts it at about 645.5, 5.5.
                                            AbsoluteLayout.SetLayoutBounds(RightCenter, new Rect(JoystickControl2.Bounds.X - (JoystickControl2.Bounds.Width / 2.75),
                                                (JoystickControl2.Bounds.Y - JoystickControl2.Bounds.Height / 2.75), RightCenter.Width, RightCenter.Height));
                                        }
                                    }

                                    // The 130 size is requested after the bounds are set on both
                                    // paths.
                                    LeftCenter.WidthRequest = 130;
                                    LeftCenter.HeightRequest = 130;
                                    // Half the width as the corner radius makes the marker a
                                    // circle: 130 gives 65. The cast truncates the request to an
                                    // int before the division, so a width of 131 would also give
                                    // 65.
                                    LeftCenter.CornerRadius = (int)LeftCenter.WidthRequest / 2;

                                    RightCenter.WidthRequest = 130;
                                    RightCenter.HeightRequest = 130;
                                    RightCenter.CornerRadius = (int)RightCenter.WidthRequest / 2;
                                }
                            }
                            catch
                            {
                            }
                        });
    }
}
