/*
 * Restores the saved size, position and corner radius of each on-screen control for the current
 * controller theme, and handles the theme, IP and layout helper actions of the main page.
 * ReadApplyLocations reads one comma-separated preference string per control. The key is the theme
 * name joined to the control's Text or ClassId, and the stored pixel offsets become proportional
 * AbsoluteLayout positions measured against screenWidth and screenHeight. The theme handlers
 * change controllerTheme and the stored ControllerTheme preference, so they also change which
 * saved layout keys ReadApplyLocations finds on its next run. GetCurrentTheme and
 * GetSafeAreaBottom pass the request to player when it is not null, and otherwise return a fixed
 * default.
 */
using AudioPlayEx;
using System.Globalization;
using Microsoft.Maui.Storage;
using Plugin.StoreReview;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using VGamepad.CustomControls;
using VGamepad.Data;
using VGamepad.Model;
using VGamepad.NetWork;
using Timer = System.Timers.Timer;
using Microsoft.Maui.Layouts;

namespace VGamepad;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Each saved entry holds width, height, left, top and corner radius, in that order, as
    /// invariant-culture numbers. Controls whose entry is missing or empty keep their current
    /// layout. Left and top are stored in pixels and turned into the proportional value the layout
    /// expects: the offset divided by the room left once the control's own size is taken off. For
    /// example, screenWidth 1000, width 100 and left 450 give X = 450 / 900 = 0.5. A width and
    /// height of -1 in the rect means auto size, so the control's size comes from its WidthRequest
    /// and HeightRequest.
    /// </summary>
    private void ReadApplyLocations()
    {
		//L buttone
        {
            
            location = null;
            // The key is the theme name, an underscore and the button's Text. When controllerTheme
            // is null, the ?. yields null, which concatenates as empty, so the key then starts
            // with the underscore.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + LB.Text, "");
            // The pattern test accepts only a non-empty string, so the empty default passed to
            // TryGetSetting, or a stored non-string, skips the whole block.
            if (location != null && location is String value && !String.IsNullOrEmpty(value))
            {
                // Split returns the fields in saved order. Fewer than five fields makes the read
                // of index 4 below throw IndexOutOfRangeException, and a non-numeric field makes
                // Convert throw FormatException. Neither is caught in this method, so the controls
                // after the failing one are not restored.
                var splited = value.Split(',');

                LB.WidthRequest = Convert.ToDouble(splited[0], CultureInfo.InvariantCulture);
                LB.HeightRequest = Convert.ToDouble(splited[1], CultureInfo.InvariantCulture);
                // Corner radius is parsed by Convert.ToInt32 with the current culture, unlike the
                // double fields, so the fifth field must be a plain integer such as 12.
                LB.CornerRadius = Convert.ToInt32(splited[4]);
                // The divisor is the screen size minus the saved control size. If the saved width
                // equals screenWidth, the divisor is zero, and double division then gives infinity
                // or NaN rather than throwing.
                Rect rect = new Rect((Convert.ToDouble(splited[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(LB, rect);
            }
        }

        //R Button
		{
			
            location = null;
            // Same format and conversion as the LB block, keyed by RB.Text.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + RB.Text, "");
            if (location != null && location is String value2 && !String.IsNullOrEmpty(value2))
            {
                var splited2 = value2.Split(',');

                RB.WidthRequest = Convert.ToDouble(splited2[0], CultureInfo.InvariantCulture);
                RB.HeightRequest = Convert.ToDouble(splited2[1], CultureInfo.InvariantCulture);
                RB.CornerRadius = Convert.ToInt32(splited2[4]);
                Rect rect2 = new Rect((Convert.ToDouble(splited2[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited2[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited2[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited2[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(RB, rect2);
            }
		}

        //LT button
        {
            
            location = null;
            // LT uses the same format, but its position is also applied to the PressureControl2
            // and canvas2 controls that belong to it.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + LT.Text, "");
            if (location != null && location is String value3 && !String.IsNullOrEmpty(value3))
            {
                var splited3 = value3.Split(',');

                LT.WidthRequest = Convert.ToDouble(splited3[0], CultureInfo.InvariantCulture);
                LT.HeightRequest = Convert.ToDouble(splited3[1], CultureInfo.InvariantCulture);
                LT.CornerRadius = Convert.ToInt32(splited3[4]);
                Rect rect3 = new Rect((Convert.ToDouble(splited3[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited3[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited3[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited3[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(LT, rect3);

                // PressureControl2 is made 5 units larger than LT in each direction, so a 60 by 40
                // trigger gets a 65 by 45 pressure control.
                PressureControl2.WidthRequest = LT.WidthRequest + 5.0;
                PressureControl2.HeightRequest = LT.HeightRequest + 5.0;

                // The canvas keeps its own current WidthRequest and HeightRequest as an absolute
                // size and takes only LT's proportional position.
                var canvasRect = new Rect((Convert.ToDouble(splited3[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited3[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited3[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited3[1], CultureInfo.InvariantCulture)), canvas2.WidthRequest, canvas2.HeightRequest);
                AbsoluteLayout.SetLayoutFlags(canvas2, AbsoluteLayoutFlags.None);
                // The flags end as PositionProportional, so only X and Y of the rect are read as
                // proportions, while its width and height are read as device-independent units.
                AbsoluteLayout.SetLayoutFlags(canvas2, AbsoluteLayoutFlags.PositionProportional);


                // The bounds are applied from a one-shot timer: returning false stops it after its
                // first tick, two seconds later. The call therefore runs after the rest of this
                // method, including the canvas2 entry read further down, and gives canvas2 the
                // last bounds this method sets for it.
                Dispatcher.StartTimer(TimeSpan.FromSeconds(2), () =>
				{

					SetLayoutBounds(canvas2, canvasRect);
					return false;
                });

                // Built after PressureControl2 was enlarged, so the rect carries LT's position
                // together with the larger size.
                Rect pressureRect = new Rect((Convert.ToDouble(splited3[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited3[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited3[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited3[1], CultureInfo.InvariantCulture)), PressureControl2.WidthRequest, PressureControl2.HeightRequest);
                AbsoluteLayout.SetLayoutFlags(PressureControl2, AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutFlags(PressureControl2, AbsoluteLayoutFlags.PositionProportional);

				// The PressureControl2 block further down sets bounds at once. When both that
				// entry and LT's exist, this delayed call replaces those bounds two seconds later.
				Dispatcher.StartTimer(TimeSpan.FromSeconds(2), () =>
				{

					SetLayoutBounds(PressureControl2, pressureRect);
					return false;
				});

            }
        }

        //RT button
        {
			
            location = null;
            // RT mirrors the LT block, pairing RT with PressureControl and canvas instead of
            // PressureControl2 and canvas2.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + RT.Text, "");
            if (location != null && location is String value4 && !String.IsNullOrEmpty(value4))
            {
                var splited4 = value4.Split(',');

                RT.WidthRequest = Convert.ToDouble(splited4[0], CultureInfo.InvariantCulture);
                RT.HeightRequest = Convert.ToDouble(splited4[1], CultureInfo.InvariantCulture);
                RT.CornerRadius = Convert.ToInt32(splited4[4]);
                Rect rect4 = new Rect((Convert.ToDouble(splited4[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited4[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited4[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited4[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(RT, rect4);



                // Same 5-unit enlargement as for LT: a 60 by 40 RT gives PressureControl 65 by 45.
                PressureControl.WidthRequest = RT.WidthRequest + 5.0;
				PressureControl.HeightRequest = RT.HeightRequest+5.0;

				// The canvas keeps its current size requests and takes RT's proportional position.
				var canvasRect = new Rect((Convert.ToDouble(splited4[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited4[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited4[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited4[1], CultureInfo.InvariantCulture)), canvas.WidthRequest, canvas.HeightRequest);
				AbsoluteLayout.SetLayoutFlags(canvas, AbsoluteLayoutFlags.None);
				AbsoluteLayout.SetLayoutFlags(canvas, AbsoluteLayoutFlags.PositionProportional);


				// A one-shot two-second timer again, so this rect outlasts the canvas entry
				// applied at once further down.
				Dispatcher.StartTimer(TimeSpan.FromSeconds(2), () =>
				{

					SetLayoutBounds(canvas, canvasRect);
					return false;
				});

				// Uses the just-enlarged PressureControl size together with RT's position.
				Rect pressureRect = new Rect((Convert.ToDouble(splited4[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited4[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited4[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited4[1], CultureInfo.InvariantCulture)), PressureControl.WidthRequest, PressureControl.HeightRequest);
				AbsoluteLayout.SetLayoutFlags(PressureControl, AbsoluteLayoutFlags.None);
				AbsoluteLayout.SetLayoutFlags(PressureControl, AbsoluteLayoutFlags.PositionProportional);

				// Fires after the PressureControl block below, so RT's derived rect is the final
				// one whenever RT has a saved entry.
				Dispatcher.StartTimer(TimeSpan.FromSeconds(2), () =>
				{

					SetLayoutBounds(PressureControl, pressureRect);
					return false;
				});

			}
        }


        {
            location = null;
            // The X, Y, A and B blocks follow the LB format exactly, each keyed by the button's
            // Text.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + X.Text, "");
            if (location != null && location is String value5 && !String.IsNullOrEmpty(value5))
            {
                var splited5 = value5.Split(',');

                X.WidthRequest = Convert.ToDouble(splited5[0], CultureInfo.InvariantCulture);
                X.HeightRequest = Convert.ToDouble(splited5[1], CultureInfo.InvariantCulture);
                X.CornerRadius = Convert.ToInt32(splited5[4]);
                Rect rect5 = new Rect((Convert.ToDouble(splited5[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited5[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited5[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited5[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(X, rect5);
            }
        }

        {
            location = null;
            // Same five-field format, keyed by Y.Text.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + Y.Text, "");
            if (location != null && location is String value6 && !String.IsNullOrEmpty(value6))
            {
                var splited6 = value6.Split(',');

                Y.WidthRequest = Convert.ToDouble(splited6[0], CultureInfo.InvariantCulture);
                Y.HeightRequest = Convert.ToDouble(splited6[1], CultureInfo.InvariantCulture);
                Y.CornerRadius = Convert.ToInt32(splited6[4]);
                Rect rect6 = new Rect((Convert.ToDouble(splited6[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited6[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited6[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited6[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(Y, rect6);
            }
        }

        {
            location = null;
            // Same five-field format, keyed by A.Text.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + A.Text, "");
            if (location != null && location is String value7 && !String.IsNullOrEmpty(value7))
            {
                var splited7 = value7.Split(',');

                A.WidthRequest = Convert.ToDouble(splited7[0], CultureInfo.InvariantCulture);
                A.HeightRequest = Convert.ToDouble(splited7[1], CultureInfo.InvariantCulture);
                A.CornerRadius = Convert.ToInt32(splited7[4]);
                Rect rect7 = new Rect((Convert.ToDouble(splited7[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited7[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited7[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited7[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(A, rect7);
            }
        }


        {
            location = null;
            // Same five-field format, keyed by B.Text.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + B.Text, "");
            if (location != null && location is String value8 && !String.IsNullOrEmpty(value8))
            {
                var splited8 = value8.Split(',');

                B.WidthRequest = Convert.ToDouble(splited8[0], CultureInfo.InvariantCulture);
                B.HeightRequest = Convert.ToDouble(splited8[1], CultureInfo.InvariantCulture);
                B.CornerRadius = Convert.ToInt32(splited8[4]);
                Rect rect8 = new Rect((Convert.ToDouble(splited8[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited8[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited8[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited8[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(B, rect8);
            }
        }


        {
            location = null;
            // Menu and View also use Text in their keys and read all five fields.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + Menu.Text, "");
            if (location != null && location is String value9 && !String.IsNullOrEmpty(value9))
            {
                var splited9 = value9.Split(',');
                Menu.WidthRequest = Convert.ToDouble(splited9[0], CultureInfo.InvariantCulture);
                Menu.HeightRequest = Convert.ToDouble(splited9[1], CultureInfo.InvariantCulture);
                Menu.CornerRadius = Convert.ToInt32(splited9[4]);
                Rect rect9 = new Rect((Convert.ToDouble(splited9[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited9[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited9[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited9[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(Menu, rect9);
            }
        }

        {
            location = null;
            location = TryGetSetting(controllerTheme?.ToString() + "_" + View.Text, "");
            if (location != null && location is String value10 && !String.IsNullOrEmpty(value10))
            {
                var splited10 = value10.Split(',');
                View.WidthRequest = Convert.ToDouble(splited10[0], CultureInfo.InvariantCulture);
                View.HeightRequest = Convert.ToDouble(splited10[1], CultureInfo.InvariantCulture);
                View.CornerRadius = Convert.ToInt32(splited10[4]);
                Rect rect10 = new Rect((Convert.ToDouble(splited10[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited10[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited10[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited10[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(View, rect10);
            }
        }

        {
            location = null;
            // From here on, keys use ClassId rather than Text, so the stored key does not follow
            // the label the control shows.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + Guide.ClassId, "");
            if (location != null && location is String value11 && !String.IsNullOrEmpty(value11))
            {
                var splited11 = value11.Split(',');
                Guide.WidthRequest = Convert.ToDouble(splited11[0], CultureInfo.InvariantCulture);
                Guide.HeightRequest = Convert.ToDouble(splited11[1], CultureInfo.InvariantCulture);
                Guide.CornerRadius = Convert.ToInt32(splited11[4]);
                Rect rect11 = new Rect((Convert.ToDouble(splited11[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited11[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited11[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited11[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(Guide, rect11);
            }
        }

        {
            location = null;
            // Touchpad gets no corner radius, so its entry needs only the first four fields, and a
            // fifth field is not read.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + Touchpad.ClassId, "");
            if (location != null && location is String value12 && !String.IsNullOrEmpty(value12))
            {
                var splited12 = value12.Split(',');
                Touchpad.WidthRequest = Convert.ToDouble(splited12[0], CultureInfo.InvariantCulture);
                Touchpad.HeightRequest = Convert.ToDouble(splited12[1], CultureInfo.InvariantCulture);
                Rect rect12 = new Rect((Convert.ToDouble(splited12[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited12[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited12[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited12[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(Touchpad, rect12);
            }
        }

        {
            location = null;
            // Rec reads all five fields, including corner radius.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + Rec.ClassId, "");
            if (location != null && location is String value13 && !String.IsNullOrEmpty(value13))
            {
                var splited13 = value13.Split(',');
                Rec.WidthRequest = Convert.ToDouble(splited13[0], CultureInfo.InvariantCulture);
                Rec.HeightRequest = Convert.ToDouble(splited13[1], CultureInfo.InvariantCulture);
                Rec.CornerRadius = Convert.ToInt32(splited13[4]);
                Rect rect13 = new Rect((Convert.ToDouble(splited13[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited13[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited13[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited13[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(Rec, rect13);
            }
        }

        // Here location is assigned without first being set to null. The assignment replaces the
        // earlier control's value either way, so the test below sees only Talk's entry.
        location = TryGetSetting(controllerTheme?.ToString() + "_" + Talk.ClassId, "");
		{
            if (location != null && location is String value14 && !String.IsNullOrEmpty(value14))
            {
                var splited14 = value14.Split(',');
                Talk.WidthRequest = Convert.ToDouble(splited14[0], CultureInfo.InvariantCulture);
                Talk.HeightRequest = Convert.ToDouble(splited14[1], CultureInfo.InvariantCulture);
                Talk.CornerRadius = Convert.ToInt32(splited14[4]);
                Rect rect14 = new Rect((Convert.ToDouble(splited14[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited14[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited14[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited14[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(Talk, rect14);
            }
        }


        {
            location = null;
            // The joysticks, pressure controls, canvases and navigation button read only four
            // fields and set no corner radius.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + JoystickControl.ClassId, "");
            if (location != null && location is String value15 && !String.IsNullOrEmpty(value15))
            {
                var splited15 = value15.Split(',');
                JoystickControl.WidthRequest = Convert.ToDouble(splited15[0], CultureInfo.InvariantCulture);
                JoystickControl.HeightRequest = Convert.ToDouble(splited15[1], CultureInfo.InvariantCulture);
                Rect rect15 = new Rect((Convert.ToDouble(splited15[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited15[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited15[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited15[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(JoystickControl, rect15);
                // Called only after the new bounds are set, with true, false here and false, true
                // for JoystickControl2 below.
                MoveJoyCenterButtons(true, false);

            }
        }

        {
            location = null;
            location = TryGetSetting(controllerTheme?.ToString() + "_" + JoystickControl2.ClassId, "");
            if (location != null && location is String value16 && !String.IsNullOrEmpty(value16))
            {
                var splited16 = value16.Split(',');
                JoystickControl2.WidthRequest = Convert.ToDouble(splited16[0], CultureInfo.InvariantCulture);
                JoystickControl2.HeightRequest = Convert.ToDouble(splited16[1], CultureInfo.InvariantCulture);
                Rect rect16 = new Rect((Convert.ToDouble(splited16[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited16[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited16[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited16[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(JoystickControl2, rect16);
                MoveJoyCenterButtons(false, true);

            }
        }

        {
            location = null;
            // Runs after the RT block, so a saved PressureControl entry replaces the enlarged size
            // set there. The delayed timer from the RT block still fires afterwards with the rect
            // it captured earlier.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + PressureControl.ClassId, "");
			if (location != null && location is String value17 && !String.IsNullOrEmpty(value17))
			{
				var splited17 = value17.Split(',');
				
				PressureControl.WidthRequest = Convert.ToDouble(splited17[0], CultureInfo.InvariantCulture);
				PressureControl.HeightRequest = Convert.ToDouble(splited17[1], CultureInfo.InvariantCulture);
				
				Rect rect17 = new Rect((Convert.ToDouble(splited17[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited17[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited17[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited17[1], CultureInfo.InvariantCulture)), -1, -1);
				SetLayoutBounds(PressureControl, rect17);
			
			}
        }

        {
            location = null;
            // The same order applies to PressureControl2 and the LT block's delayed call.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + PressureControl2.ClassId, "");
            if (location != null && location is String value18 && !String.IsNullOrEmpty(value18))
            {
                var splited18 = value18.Split(',');
                PressureControl2.WidthRequest = Convert.ToDouble(splited18[0], CultureInfo.InvariantCulture);
                PressureControl2.HeightRequest = Convert.ToDouble(splited18[1], CultureInfo.InvariantCulture);
                Rect rect18 = new Rect((Convert.ToDouble(splited18[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited18[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited18[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited18[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(PressureControl2, rect18);
            }
        }

        {
            location = null;
            location = TryGetSetting(controllerTheme?.ToString() + "_" + canvas.ClassId, "");
            if (location != null && location is String value19 && !String.IsNullOrEmpty(value19))
            {
                var splited19 = value19.Split(',');
                // The rect is built before the size requests change, but it uses only the split
                // fields, so that order has no effect on the result.
                Rect rect19 = new Rect((Convert.ToDouble(splited19[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited19[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited19[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited19[1], CultureInfo.InvariantCulture)), -1, -1);
                canvas.WidthRequest = Convert.ToDouble(splited19[0], CultureInfo.InvariantCulture);
                canvas.HeightRequest = Convert.ToDouble(splited19[1], CultureInfo.InvariantCulture);
                SetLayoutBounds(canvas, rect19);
            }
        }

        {
            location = null;
            // canvas2's own entry is applied at once and is followed two seconds later by the
            // LT-derived rect when LT has an entry.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + canvas2.ClassId, "");
            if (location != null && location is String value20 && !String.IsNullOrEmpty(value20))
            {
                var splited20 = value20.Split(',');
                Rect rect20 = new Rect((Convert.ToDouble(splited20[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited20[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited20[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited20[1], CultureInfo.InvariantCulture)), -1, -1);
				canvas2.WidthRequest = Convert.ToDouble(splited20[0], CultureInfo.InvariantCulture);
                canvas2.HeightRequest = Convert.ToDouble(splited20[1], CultureInfo.InvariantCulture);
                SetLayoutBounds(canvas2, rect20);
            }
        }

        {
            location = null;
            // Four fields are read, with no corner radius, like the other ClassId-keyed controls.
            location = TryGetSetting(controllerTheme?.ToString() + "_" + NavigationButton.ClassId, "");
            if (location != null && location is String value21 && !String.IsNullOrEmpty(value21))
            {
                var splited21 = value21.Split(',');
                NavigationButton.WidthRequest = Convert.ToDouble(splited21[0], CultureInfo.InvariantCulture);
                NavigationButton.HeightRequest = Convert.ToDouble(splited21[1], CultureInfo.InvariantCulture);
                Rect rect21 = new Rect((Convert.ToDouble(splited21[2], CultureInfo.InvariantCulture)) / (screenWidth - Convert.ToDouble(splited21[0], CultureInfo.InvariantCulture)), ((Convert.ToDouble(splited21[3], CultureInfo.InvariantCulture))) / (screenHeight - Convert.ToDouble(splited21[1], CultureInfo.InvariantCulture)), -1, -1);
                SetLayoutBounds(NavigationButton, rect21);
            }
        }
    }

    void ChangeIP_Clicked(object sender, EventArgs e)
	{

        // The work runs on a thread-pool thread through Task.Run, so the click handler returns at
        // once. getIPInUse and serverIPaddress are cleared before GetIPfromUser(false) runs.
        Task.Run(() =>
        {
            getIPInUse = false;
            serverIPaddress = "";
            GetIPfromUser(false);
        });

    }



    async void ChangeToBlack(object sender, EventArgs e)
    {
       // Removing the stored key first means no theme is stored when the call below runs.
       RemoveSetting("ControllerTheme");
        // The theme a start takes when none is stored: the plain background.
        SetFirstControllerTheme();
    }

    async void ChangeToGreen(object sender, EventArgs e)
    {
        // The background is changed first, and then controllerTheme is set. That value is also the
        // key prefix ReadApplyLocations uses, so saved layouts from another theme are not read
        // after the switch.
        ChangeBackground("XboxOneSGreen.png");
        controllerTheme = "XboxOneSGreen.png";
        // The old value is removed, and the new file name is stored under ControllerTheme through
        // MAUI Preferences, which keeps it across launches.
        RemoveSetting("ControllerTheme");
         Microsoft.Maui.Storage.Preferences.Default.Set("ControllerTheme", $"{controllerTheme}");
    }

    async void ChangeToWhite(object sender, EventArgs e)
    {
        // Same order as ChangeToGreen: background, then field, then the stored ControllerTheme
        // value, which also switches the layout key prefix.
        ChangeBackground("XboxOneSWhite.png");
        controllerTheme = "XboxOneSWhite.png";
        RemoveSetting("ControllerTheme");
        Microsoft.Maui.Storage.Preferences.Default.Set("ControllerTheme", $"{controllerTheme}");
    }

    void ChangeBackground(string image)
    {
        // The page property is set inside RunOnUiThread rather than directly on the calling
        // thread. The image is loaded by file name through ImageSource.FromFile.
        RunOnUiThread(() =>
        {
            BackgroundImageSource = ImageSource.FromFile(image);
        });
    }

    private AppTheme GetCurrentTheme()
    {
        // With no player, the theme falls back to Light.
        if (player is not null)
        {
        return player.GetCurrentTheme();
        }

        return AppTheme.Light;
    }


    void FixScrollView()
    {
        // On iOS only, the value is set to FillAndExpand and then to StartAndExpand. The first
        // assignment ensures the second one is a change to the bindable property even when
        // StartAndExpand was already set.
        if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.iOS)
        {
            ScrollView.HorizontalOptions = LayoutOptions.FillAndExpand;
            ScrollView.HorizontalOptions = LayoutOptions.StartAndExpand;
        }
    }

    double GetSafeAreaBottom()
    {
        // With no player, the bottom inset is 0, so callers add no extra space.
        if (player is not null)
        {
            return player.GetSafeAreaBottom();
        }
       return 0;
    }
}
