/*
 * Nudges or resizes whichever control is selected while the layout is being arranged. The ClassId
 * of moveButton picks the command: a one-step move up, down, left or right, or an enlarge or
 * shrink, each by changeUnit. A move builds shifted pixel bounds plus a proportional position,
 * which is the offset divided by the free screen span. It hands both to RelocateItem, whose bool
 * result decides what follows. The selectedButton check stands alone, while selectedImageButton,
 * selectedCanvas, selectedTouchButton and selectedJoystick form an else-if chain, so at most one
 * of those four is handled per call. Canvas commands drag a paired button and a second canvas
 * along, and joystick moves call MoveJoyCenterButtons; when noBackground is set, SetImageOnButton
 * repaints the affected controls.
 */
using Microsoft.Maui.Controls;

namespace VGamepad
{
    public partial class MainPage
    {
        /// <summary>
        /// Reads the command from moveButton's ClassId and applies it to the selection fields.
        /// Matching is exact and case-sensitive, so the arrange controls must carry exactly "UP",
        /// "Down", "Left", "Right", "Enlarge" or "Shrink". Any other ClassId falls through every
        /// switch, and only the ArrangeInfo hiding and the noBackground refresh take effect. With
        /// no selection field set, nothing changes at all.
        /// </summary>
        private void HandleMove()
        {
            // The whole body is a lambda handed to RunOnUiThread, so each return below leaves the
            // entire lambda. An early return from a Touchpad check therefore also skips every
            // later branch and the trailing SetImageOnButton refresh for that call.
            RunOnUiThread(() =>
                {
                    // moveButton is cast to Button only to read its ClassId; the cast throws
                    // InvalidCastException if moveButton holds an object that is not a Button.
                    var checkMovebutton = (Button)moveButton;
                    // This is a plain if, not part of the else-if chain below. When selectedButton
                    // and one of the other selections are both set, both receive the same command
                    // in a single call.
                    if (selectedButton != null)
                    {
                        // Any command on a selected item hides both ArrangeInfo elements; each
                        // branch below repeats this before acting.
                        ArrangeInfo.IsVisible = false;
                        ArrangeInfo2.IsVisible = false;

                        // Each move case copies the current Bounds, shifts one coordinate by
                        // changeUnit and keeps the width and height unchanged.
                        switch (checkMovebutton.ClassId)
                        {
                            // Moving up subtracts changeUnit from Y because screen Y grows
                            // downward.
                            case "UP":
                                var boundsOrg = selectedButton.Bounds;
                                // These are the target pixel bounds. RelocateItem receives them
                                // alongside the ratio rect built on the next line.
                                var bounds = new Microsoft.Maui.Graphics.Rect(boundsOrg.X, boundsOrg.Y - changeUnit, boundsOrg.Width, boundsOrg.Height);
                                // Each coordinate is divided by the span left free on its axis, so
                                // a ratio of 0 puts the element flush with the left or top edge
                                // and 1 flush with the right or bottom. Example: screenHeight 600,
                                // height 100, old Y 300 and changeUnit 10 give Y 290 and 290 / 500
                                // = 0.58. With screenWidth 1000, width 200 and X 400 the ratio is
                                // 400 / 800 = 0.5. Width and height in this rect are -1, so only
                                // its two ratios carry data.
                                var scaledPosition = new Microsoft.Maui.Graphics.Rect(bounds.X / (screenWidth - bounds.Width), bounds.Y / (screenHeight - bounds.Height), -1, -1);
                                // RelocateItem gets both the ratio rect and the pixel rect and
                                // returns a bool. That result gates the image refresh inside this
                                // case.
                                var fitable = RelocateItem(selectedButton, scaledPosition, bounds);

                                // The image is reapplied here only when RelocateItem returned true
                                // and noBackground is set. The check after the switch calls
                                // SetImageOnButton again whenever noBackground is set, whether or
                                // not the move was accepted.
                                if (fitable && noBackground)
                                    SetImageOnButton(selectedButton);
                                break;
                            // Same steps as UP, but changeUnit is added to Y, moving the button
                            // one step down.
                            case "Down":
                                var boundsOrg1 = selectedButton.Bounds;
                                var bounds1 = new Microsoft.Maui.Graphics.Rect(boundsOrg1.X, boundsOrg1.Y + changeUnit, boundsOrg1.Width, boundsOrg1.Height);
                                var scaledPosition1 = new Microsoft.Maui.Graphics.Rect(bounds1.X / (screenWidth - bounds1.Width), bounds1.Y / (screenHeight - bounds1.Height), -1, -1);
                                var fitable1 = RelocateItem(selectedButton, scaledPosition1, bounds1);
                                if (fitable1 && noBackground)
                                    SetImageOnButton(selectedButton);
                                break;
                            // Left and Right shift X instead of Y and leave Y and the size alone;
                            // the ratio and RelocateItem steps match the UP case.
                            case "Left":
                                var boundsOrg2 = selectedButton.Bounds;
                                var bounds2 = new Microsoft.Maui.Graphics.Rect(boundsOrg2.X - changeUnit, boundsOrg2.Y, boundsOrg2.Width, boundsOrg2.Height);
                                var scaledPosition2 = new Microsoft.Maui.Graphics.Rect(bounds2.X / (screenWidth - bounds2.Width), bounds2.Y / (screenHeight - bounds2.Height), -1, -1);
                                var fitable2 = RelocateItem(selectedButton, scaledPosition2, bounds2);
                                if (fitable2 && noBackground)
                                    SetImageOnButton(selectedButton);
                                break;
                            // Adds changeUnit to X, the mirror of the Left case.
                            case "Right":
                                var boundsOrg3 = selectedButton.Bounds;
                                var bounds3 = new Microsoft.Maui.Graphics.Rect(boundsOrg3.X + changeUnit, boundsOrg3.Y, boundsOrg3.Width, boundsOrg3.Height);
                                var scaledPosition3 = new Microsoft.Maui.Graphics.Rect(bounds3.X / (screenWidth - bounds3.Width), bounds3.Y / (screenHeight - bounds3.Height), -1, -1);
                                var fitable3 = RelocateItem(selectedButton, scaledPosition3, bounds3);
                                if (fitable3 && noBackground)
                                    SetImageOnButton(selectedButton);
                                break;
                            // Both sides grow by the same changeUnit, so a square button stays
                            // square. There is no RelocateItem call and no fit check for a resize.
                            case "Enlarge":
                                // A button whose Text is "Touchpad" is never resized. The return
                                // ends the whole lambda, so no later branch and no trailing
                                // refresh run for this call.
                                if (selectedButton.Text == "Touchpad")
                                    return;
                                // Works from WidthRequest and HeightRequest, the requested sizes.
                                // The image button branch below enlarges from the rendered Width
                                // and Height instead.
                                selectedButton.WidthRequest = selectedButton.WidthRequest + changeUnit;
                                selectedButton.HeightRequest = selectedButton.HeightRequest + changeUnit;
                                // The radius is reset to half the new width, which keeps a square
                                // button fully round. The cast binds to WidthRequest before the
                                // division, so it truncates first and then divides as integers:
                                // width 91.6 becomes 91, and 91 / 2 gives a radius of 45.
                                selectedButton.CornerRadius = (int)selectedButton.WidthRequest / 2;
                                if (noBackground)
                                    SetImageOnButton(selectedButton);
                                break;
                            // Shrink mirrors Enlarge with subtraction and has the same Touchpad
                            // guard. No lower bound is checked, so repeated shrinking keeps
                            // subtracting changeUnit from the requested size.
                            case "Shrink":
                                if (selectedButton.Text == "Touchpad")
                                    return;
                                selectedButton.WidthRequest = selectedButton.WidthRequest - changeUnit;
                                selectedButton.HeightRequest = selectedButton.HeightRequest - changeUnit;

                                // The radius again follows half the new width, so the round shape
                                // tracks the smaller size. For example, width 80 shrunk by 10
                                // gives 70 and a radius of 35.
                                selectedButton.CornerRadius = (int)selectedButton.WidthRequest / 2;
                                if (noBackground)
                                    SetImageOnButton(selectedButton);
                                break;
                        }

                        // This runs after every command for this selection, including a move that
                        // RelocateItem rejected or a ClassId that matched no case. As a result,
                        // the button image is refreshed whenever noBackground is set.
                        if (noBackground)
                            SetImageOnButton(selectedButton);

                    }

                    // The else-if chain starts here. Only the first non-null selection among image
                    // button, canvas, touch button and joystick is handled, in that order.
                    if (selectedImageButton != null)
                    {
                        ArrangeInfo.IsVisible = false;
                        ArrangeInfo2.IsVisible = false;

                        // The four move cases mirror those of the plain button, applied to
                        // selectedImageButton's Bounds.
                        switch (checkMovebutton.ClassId)
                        {
                            // Same shift, ratio and fit check as the plain button's UP case. Here
                            // the refresh targets selectedImageButton.
                            case "UP":
                                var boundsOrg = selectedImageButton.Bounds;
                                var bounds = new Microsoft.Maui.Graphics.Rect(boundsOrg.X, boundsOrg.Y - changeUnit, boundsOrg.Width, boundsOrg.Height);
                                var scaledPosition = new Microsoft.Maui.Graphics.Rect(bounds.X / (screenWidth - bounds.Width), bounds.Y / (screenHeight - bounds.Height), -1, -1);
                                var fitable = RelocateItem(selectedImageButton, scaledPosition, bounds);

                                if (fitable && noBackground)
                                    SetImageOnButton(selectedImageButton);
                                break;
                            case "Down":
                                var boundsOrg1 = selectedImageButton.Bounds;
                                var bounds1 = new Microsoft.Maui.Graphics.Rect(boundsOrg1.X, boundsOrg1.Y + changeUnit, boundsOrg1.Width, boundsOrg1.Height);
                                var scaledPosition1 = new Microsoft.Maui.Graphics.Rect(bounds1.X / (screenWidth - bounds1.Width), bounds1.Y / (screenHeight - bounds1.Height), -1, -1);
                                var fitable1 = RelocateItem(selectedImageButton, scaledPosition1, bounds1);
                                if (fitable1 && noBackground)
                                    SetImageOnButton(selectedImageButton);
                                break;
                            case "Left":
                                var boundsOrg2 = selectedImageButton.Bounds;
                                var bounds2 = new Microsoft.Maui.Graphics.Rect(boundsOrg2.X - changeUnit, boundsOrg2.Y, boundsOrg2.Width, boundsOrg2.Height);
                                var scaledPosition2 = new Microsoft.Maui.Graphics.Rect(bounds2.X / (screenWidth - bounds2.Width), bounds2.Y / (screenHeight - bounds2.Height), -1, -1);
                                var fitable2 = RelocateItem(selectedImageButton, scaledPosition2, bounds2);
                                if (fitable2 && noBackground)
                                    SetImageOnButton(selectedImageButton);
                                break;
                            case "Right":
                                var boundsOrg3 = selectedImageButton.Bounds;
                                var bounds3 = new Microsoft.Maui.Graphics.Rect(boundsOrg3.X + changeUnit, boundsOrg3.Y, boundsOrg3.Width, boundsOrg3.Height);
                                var scaledPosition3 = new Microsoft.Maui.Graphics.Rect(bounds3.X / (screenWidth - bounds3.Width), bounds3.Y / (screenHeight - bounds3.Height), -1, -1);
                                var fitable3 = RelocateItem(selectedImageButton, scaledPosition3, bounds3);
                                if (fitable3 && noBackground)
                                    SetImageOnButton(selectedImageButton);
                                break;
                            // The resize rules for image buttons differ from the plain button in
                            // both the size source and the radius rule.
                            case "Enlarge":
                                // This Touchpad guard checks ClassId, whereas the plain button
                                // branch checks Text. A match returns out of the whole lambda.
                                if (selectedImageButton.ClassId == "Touchpad")
                                    return;
                                // Enlarge starts from the rendered Width and Height, so an image
                                // button grows from its current on-screen size. For example, Width
                                // 120 with changeUnit 10 requests 130.
                                selectedImageButton.WidthRequest = selectedImageButton.Width + changeUnit;
                                selectedImageButton.HeightRequest = selectedImageButton.Height + changeUnit;
                                // The radius grows by the step itself rather than being reset to
                                // half the width. A radius of 60 with changeUnit 10 becomes 70,
                                // and the (int) cast drops any fraction of changeUnit.
                                selectedImageButton.CornerRadius = selectedImageButton.CornerRadius + (int)changeUnit;
                                if (noBackground)
                                    SetImageOnButton(selectedImageButton);
                                break;
                            // Shrink has the same Touchpad guard, returning out of the whole
                            // lambda on a match.
                            case "Shrink":
                                if (selectedImageButton.ClassId == "Touchpad")
                                    return;
                                // Shrink subtracts from WidthRequest and HeightRequest, the
                                // requested values, while Enlarge above adds to the rendered Width
                                // and Height.
                                selectedImageButton.WidthRequest = selectedImageButton.WidthRequest - changeUnit;
                                selectedImageButton.HeightRequest = selectedImageButton.HeightRequest - changeUnit;
                                // The radius drops by the truncated step, mirroring the Enlarge
                                // case. No lower bound is checked.
                                selectedImageButton.CornerRadius = selectedImageButton.CornerRadius - (int)changeUnit;
                                if (noBackground)
                                    SetImageOnButton(selectedImageButton);
                                break;
                        }

                        // After any command, the image is reapplied when noBackground is set, and
                        // the return then ends the lambda.
                        if (noBackground)
                        {
                            SetImageOnButton(selectedImageButton);
                            return;
                        }


                    }
                    else if (selectedCanvas != null)
                    {
                        // A canvas is handled only when no image button is selected.
                        ArrangeInfo.IsVisible = false;
                        ArrangeInfo2.IsVisible = false;
                        // For a canvas, each move tries up to three elements in a fixed order: the
                        // selected canvas, then its paired button, then a second canvas. A ClassId
                        // containing "2" selects LT with canvas2; any other ClassId selects RT
                        // with canvas. Each later element is attempted only when the previous
                        // RelocateItem call returned true.
                        switch (checkMovebutton.ClassId)
                        {
                            // UP folds the fit check into the group test. The else-if below still
                            // requires fitable, so the behaviour matches the nested form used by
                            // Down, Left and Right.
                            case "UP":
                                var boundsOrg = selectedCanvas.Bounds;
                                var bounds = new Microsoft.Maui.Graphics.Rect(boundsOrg.X, boundsOrg.Y - changeUnit, boundsOrg.Width, boundsOrg.Height);
                                var scaledPosition = new Microsoft.Maui.Graphics.Rect(bounds.X / (screenWidth - bounds.Width), bounds.Y / (screenHeight - bounds.Height), -1, -1);
                                var fitable = RelocateItem(selectedCanvas, scaledPosition, bounds);
                                // Reads ClassId through an Element cast and picks the group: "2"
                                // anywhere in the ClassId selects LT and canvas2. Any other
                                // ClassId, including one without digits, selects RT and canvas.
                                if (fitable && ((Microsoft.Maui.Controls.Element)selectedCanvas).ClassId.Contains("2"))
                                {
                                    // LT is shifted by the same changeUnit in the same direction
                                    // as the canvas, with a ratio computed from its own size. This
                                    // keeps the pixel offset between canvas and LT unchanged.
                                    var LTboundsOrg = LT.Bounds;
                                    var LTbounds = new Microsoft.Maui.Graphics.Rect(LTboundsOrg.X, LTboundsOrg.Y - changeUnit, LTboundsOrg.Width, LTboundsOrg.Height);
                                    var LTscaledPosition = new Microsoft.Maui.Graphics.Rect(LTbounds.X / (screenWidth - LTbounds.Width), LTbounds.Y / (screenHeight - LTbounds.Height), -1, -1);
                                    var LTfitable = RelocateItem(LT, LTscaledPosition, LTbounds);

                                    // canvas2 is moved only after LT's new bounds were accepted.
                                    if (LTfitable)
                                    {
                                        // canvas2 gets the same one-step shift, with a ratio based
                                        // on its own width and height.
                                        var canvas2BoundsOrg = canvas2.Bounds;
                                        var canvas2Bounds = new Microsoft.Maui.Graphics.Rect(canvas2BoundsOrg.X, canvas2BoundsOrg.Y - changeUnit, canvas2BoundsOrg.Width, canvas2BoundsOrg.Height);
                                        var canvas2scaledPosition = new Microsoft.Maui.Graphics.Rect(canvas2Bounds.X / (screenWidth - canvas2Bounds.Width), canvas2Bounds.Y / (screenHeight - canvas2Bounds.Height), -1, -1);
                                        var canvas2fitable = RelocateItem(canvas2, canvas2scaledPosition, canvas2Bounds);

                                        // Inside the chain, only the paired button gets its image
                                        // reapplied, and only when all three moves were accepted.
                                        // The selected canvas is refreshed after the switch.
                                        if (canvas2fitable && noBackground)
                                            SetImageOnButton(LT);
                                    }
                                }
                                else if (fitable)
                                {
                                    // For any other canvas the same chain runs with RT first, then
                                    // canvas.
                                    var RTboundsOrg = RT.Bounds;
                                    var RTbounds = new Microsoft.Maui.Graphics.Rect(RTboundsOrg.X, RTboundsOrg.Y - changeUnit, RTboundsOrg.Width, RTboundsOrg.Height);
                                    var RTscaledPosition = new Microsoft.Maui.Graphics.Rect(RTbounds.X / (screenWidth - RTbounds.Width), RTbounds.Y / (screenHeight - RTbounds.Height), -1, -1);
                                    var RTfitable = RelocateItem(RT, RTscaledPosition, RTbounds);

                                    // canvas is moved only after RT's new bounds were accepted.
                                    if (RTfitable)
                                    {
                                        var canvasBoundsOrg = canvas.Bounds;
                                        var canvasBounds = new Microsoft.Maui.Graphics.Rect(canvasBoundsOrg.X, canvasBoundsOrg.Y - changeUnit, canvasBoundsOrg.Width, canvasBoundsOrg.Height);
                                        var canvasScaledPosition = new Microsoft.Maui.Graphics.Rect(canvasBounds.X / (screenWidth - canvasBounds.Width), canvasBounds.Y / (screenHeight - canvasBounds.Height), -1, -1);
                                        var canvasFitable = RelocateItem(canvas, canvasScaledPosition, canvasBounds);

                                        // RT's image is reapplied only when all three moves
                                        // succeeded and noBackground is set.
                                        if (canvasFitable && noBackground)
                                            SetImageOnButton(RT);
                                    }
                                }
                                break;
                            // Down, Left and Right nest the same three-step chain inside one
                            // fitable check. They differ from UP only in which coordinate changes
                            // and its sign.
                            case "Down":
                                var boundsOrg1 = selectedCanvas.Bounds;
                                var bounds1 = new Microsoft.Maui.Graphics.Rect(boundsOrg1.X, boundsOrg1.Y + changeUnit, boundsOrg1.Width, boundsOrg1.Height);
                                var scaledPosition1 = new Microsoft.Maui.Graphics.Rect(bounds1.X / (screenWidth - bounds1.Width), bounds1.Y / (screenHeight - bounds1.Height), -1, -1);
                                var fitable1 = RelocateItem(selectedCanvas, scaledPosition1, bounds1);
                                // If the selected canvas itself does not fit at its new bounds,
                                // neither the paired button nor the second canvas is tried.
                                if (fitable1)
                                {
                                    // Same "2" group test as in UP, choosing between the
                                    // LT/canvas2 and RT/canvas pairs.
                                    if (((Microsoft.Maui.Controls.Element)selectedCanvas).ClassId.Contains("2"))
                                    {
                                        var LTboundsOrg = LT.Bounds;
                                        var LTbounds = new Microsoft.Maui.Graphics.Rect(LTboundsOrg.X, LTboundsOrg.Y + changeUnit, LTboundsOrg.Width, LTboundsOrg.Height);
                                        var LTscaledPosition = new Microsoft.Maui.Graphics.Rect(LTbounds.X / (screenWidth - LTbounds.Width), LTbounds.Y / (screenHeight - LTbounds.Height), -1, -1);
                                        var LTfitable = RelocateItem(LT, LTscaledPosition, LTbounds);

                                        if (LTfitable)
                                        {
                                            var canvas2BoundsOrg = canvas2.Bounds;
                                            var canvas2Bounds = new Microsoft.Maui.Graphics.Rect(canvas2BoundsOrg.X, canvas2BoundsOrg.Y + changeUnit, canvas2BoundsOrg.Width, canvas2BoundsOrg.Height);
                                            var canvas2scaledPosition = new Microsoft.Maui.Graphics.Rect(canvas2Bounds.X / (screenWidth - canvas2Bounds.Width), canvas2Bounds.Y / (screenHeight - canvas2Bounds.Height), -1, -1);
                                            var canvas2fitable = RelocateItem(canvas2, canvas2scaledPosition, canvas2Bounds);

                                            if (canvas2fitable && noBackground)
                                                SetImageOnButton(LT);
                                        }
                                    }
                                    else
                                    {
                                        var RTboundsOrg = RT.Bounds;
                                        var RTbounds = new Microsoft.Maui.Graphics.Rect(RTboundsOrg.X, RTboundsOrg.Y + changeUnit, RTboundsOrg.Width, RTboundsOrg.Height);
                                        var RTscaledPosition = new Microsoft.Maui.Graphics.Rect(RTbounds.X / (screenWidth - RTbounds.Width), RTbounds.Y / (screenHeight - RTbounds.Height), -1, -1);
                                        var RTfitable = RelocateItem(RT, RTscaledPosition, RTbounds);

                                        if (RTfitable)
                                        {
                                            var canvasBoundsOrg = canvas.Bounds;
                                            var canvasBounds = new Microsoft.Maui.Graphics.Rect(canvasBoundsOrg.X, canvasBoundsOrg.Y + changeUnit, canvasBoundsOrg.Width, canvasBoundsOrg.Height);
                                            var canvasScaledPosition = new Microsoft.Maui.Graphics.Rect(canvasBounds.X / (screenWidth - canvasBounds.Width), canvasBounds.Y / (screenHeight - canvasBounds.Height), -1, -1);
                                            var canvasFitable = RelocateItem(canvas, canvasScaledPosition, canvasBounds);

                                            if (canvasFitable && noBackground)
                                                SetImageOnButton(RT);
                                        }
                                    }
                                }
                                break;
                            // Left shifts X by minus changeUnit for the canvas, then its paired
                            // button, then the second canvas, each gated by the previous result.
                            case "Left":
                                var boundsOrg2 = selectedCanvas.Bounds;
                                var bounds2 = new Microsoft.Maui.Graphics.Rect(boundsOrg2.X - changeUnit, boundsOrg2.Y, boundsOrg2.Width, boundsOrg2.Height);
                                var scaledPosition2 = new Microsoft.Maui.Graphics.Rect(bounds2.X / (screenWidth - bounds2.Width), bounds2.Y / (screenHeight - bounds2.Height), -1, -1);
                                var fitable2 = RelocateItem(selectedCanvas, scaledPosition2, bounds2);
                                if (fitable2)
                                {
                                    if (((Microsoft.Maui.Controls.Element)selectedCanvas).ClassId.Contains("2"))
                                    {
                                        var LTboundsOrg = LT.Bounds;
                                        var LTbounds = new Microsoft.Maui.Graphics.Rect(LTboundsOrg.X - changeUnit, LTboundsOrg.Y, LTboundsOrg.Width, LTboundsOrg.Height);
                                        var LTscaledPosition = new Microsoft.Maui.Graphics.Rect(LTbounds.X / (screenWidth - LTbounds.Width), LTbounds.Y / (screenHeight - LTbounds.Height), -1, -1);
                                        var LTfitable = RelocateItem(LT, LTscaledPosition, LTbounds);

                                        if (LTfitable)
                                        {
                                            var canvas2BoundsOrg = canvas2.Bounds;
                                            var canvas2Bounds = new Microsoft.Maui.Graphics.Rect(canvas2BoundsOrg.X - changeUnit, canvas2BoundsOrg.Y, canvas2BoundsOrg.Width, canvas2BoundsOrg.Height);
                                            var canvas2scaledPosition = new Microsoft.Maui.Graphics.Rect(canvas2Bounds.X / (screenWidth - canvas2Bounds.Width), canvas2Bounds.Y / (screenHeight - canvas2Bounds.Height), -1, -1);
                                            var canvas2fitable = RelocateItem(canvas2, canvas2scaledPosition, canvas2Bounds);

                                            if (canvas2fitable && noBackground)
                                                SetImageOnButton(LT);
                                        }
                                    }
                                    else
                                    {
                                        var RTboundsOrg = RT.Bounds;
                                        var RTbounds = new Microsoft.Maui.Graphics.Rect(RTboundsOrg.X - changeUnit, RTboundsOrg.Y, RTboundsOrg.Width, RTboundsOrg.Height);
                                        var RTscaledPosition = new Microsoft.Maui.Graphics.Rect(RTbounds.X / (screenWidth - RTbounds.Width), RTbounds.Y / (screenHeight - RTbounds.Height), -1, -1);
                                        var RTfitable = RelocateItem(RT, RTscaledPosition, RTbounds);

                                        if (RTfitable)
                                        {
                                            var canvasBoundsOrg = canvas.Bounds;
                                            var canvasBounds = new Microsoft.Maui.Graphics.Rect(canvasBoundsOrg.X - changeUnit, canvasBoundsOrg.Y, canvasBoundsOrg.Width, canvasBoundsOrg.Height);
                                            var canvasScaledPosition = new Microsoft.Maui.Graphics.Rect(canvasBounds.X / (screenWidth - canvasBounds.Width), canvasBounds.Y / (screenHeight - canvasBounds.Height), -1, -1);
                                            var canvasFitable = RelocateItem(canvas, canvasScaledPosition, canvasBounds);

                                            if (canvasFitable && noBackground)
                                                SetImageOnButton(RT);
                                        }
                                    }
                                }
                                break;
                            // Right shifts X by plus changeUnit through the same three-step chain.
                            case "Right":
                                var boundsOrg3 = selectedCanvas.Bounds;
                                var bounds3 = new Microsoft.Maui.Graphics.Rect(boundsOrg3.X + changeUnit, boundsOrg3.Y, boundsOrg3.Width, boundsOrg3.Height);
                                var scaledPosition3 = new Microsoft.Maui.Graphics.Rect(bounds3.X / (screenWidth - bounds3.Width), bounds3.Y / (screenHeight - bounds3.Height), -1, -1);
                                var fitable3 = RelocateItem(selectedCanvas, scaledPosition3, bounds3);

                                if (fitable3)
                                {
                                    if (((Microsoft.Maui.Controls.Element)selectedCanvas).ClassId.Contains("2"))
                                    {
                                        var LTboundsOrg = LT.Bounds;
                                        var LTbounds = new Microsoft.Maui.Graphics.Rect(LTboundsOrg.X + changeUnit, LTboundsOrg.Y, LTboundsOrg.Width, LTboundsOrg.Height);
                                        var LTscaledPosition = new Microsoft.Maui.Graphics.Rect(LTbounds.X / (screenWidth - LTbounds.Width), LTbounds.Y / (screenHeight - LTbounds.Height), -1, -1);
                                        var LTfitable = RelocateItem(LT, LTscaledPosition, LTbounds);

                                        if (LTfitable)
                                        {
                                            var canvas2BoundsOrg = canvas2.Bounds;
                                            var canvas2Bounds = new Microsoft.Maui.Graphics.Rect(canvas2BoundsOrg.X + changeUnit, canvas2BoundsOrg.Y, canvas2BoundsOrg.Width, canvas2BoundsOrg.Height);
                                            var canvas2scaledPosition = new Microsoft.Maui.Graphics.Rect(canvas2Bounds.X / (screenWidth - canvas2Bounds.Width), canvas2Bounds.Y / (screenHeight - canvas2Bounds.Height), -1, -1);
                                            var canvas2fitable = RelocateItem(canvas2, canvas2scaledPosition, canvas2Bounds);

                                            if (canvas2fitable && noBackground)
                                                SetImageOnButton(LT);
                                        }
                                    }
                                    else
                                    {
                                        var RTboundsOrg = RT.Bounds;
                                        var RTbounds = new Microsoft.Maui.Graphics.Rect(RTboundsOrg.X + changeUnit, RTboundsOrg.Y, RTboundsOrg.Width, RTboundsOrg.Height);
                                        var RTscaledPosition = new Microsoft.Maui.Graphics.Rect(RTbounds.X / (screenWidth - RTbounds.Width), RTbounds.Y / (screenHeight - RTbounds.Height), -1, -1);
                                        var RTfitable = RelocateItem(RT, RTscaledPosition, RTbounds);

                                        if (RTfitable)
                                        {
                                            var canvasBoundsOrg = canvas.Bounds;
                                            var canvasBounds = new Microsoft.Maui.Graphics.Rect(canvasBoundsOrg.X + changeUnit, canvasBoundsOrg.Y, canvasBoundsOrg.Width, canvasBoundsOrg.Height);
                                            var canvasScaledPosition = new Microsoft.Maui.Graphics.Rect(canvasBounds.X / (screenWidth - canvasBounds.Width), canvasBounds.Y / (screenHeight - canvasBounds.Height), -1, -1);
                                            var canvasFitable = RelocateItem(canvas, canvasScaledPosition, canvasBounds);

                                            if (canvasFitable && noBackground)
                                                SetImageOnButton(RT);
                                        }
                                    }
                                }
                                break;
                            // Canvas resizing has no Touchpad guard and no fit check. Each element
                            // grows from its current rendered Width and Height.
                            case "Enlarge":
                                // The selected canvas grows first. The group test below then
                                // enlarges its paired button and second canvas by the same step.
                                selectedCanvas.WidthRequest = selectedCanvas.Width + changeUnit;
                                selectedCanvas.HeightRequest = selectedCanvas.Height + changeUnit;

                                //--joystick grp2 change

                                if (((Microsoft.Maui.Controls.Element)selectedCanvas).ClassId.Contains("2"))
                                {
                                    ((Microsoft.Maui.Controls.VisualElement)canvas2).WidthRequest = ((Microsoft.Maui.Controls.VisualElement)canvas2).Width + changeUnit;
                                    ((Microsoft.Maui.Controls.VisualElement)canvas2).HeightRequest = ((Microsoft.Maui.Controls.VisualElement)canvas2).Height + changeUnit;

                                    ((Microsoft.Maui.Controls.VisualElement)LT).WidthRequest = ((Microsoft.Maui.Controls.VisualElement)LT).Width + changeUnit;
                                    ((Microsoft.Maui.Controls.VisualElement)LT).HeightRequest = ((Microsoft.Maui.Controls.VisualElement)LT).Height + changeUnit;

                                    // The paired button's radius grows by the truncated step, so
                                    // with changeUnit 10 a radius of 40 becomes 50.
                                    LT.CornerRadius = LT.CornerRadius + (int)changeUnit;

                                    if (noBackground)
                                        SetImageOnButton(LT);
                                } else
                                {
                                    ((Microsoft.Maui.Controls.VisualElement)RT).WidthRequest = ((Microsoft.Maui.Controls.VisualElement)RT).Width + changeUnit;
                                    ((Microsoft.Maui.Controls.VisualElement)RT).HeightRequest = ((Microsoft.Maui.Controls.VisualElement)RT).Height + changeUnit;

                                    ((Microsoft.Maui.Controls.VisualElement)canvas).WidthRequest = ((Microsoft.Maui.Controls.VisualElement)canvas).Width + changeUnit;
                                    ((Microsoft.Maui.Controls.VisualElement)canvas).HeightRequest = ((Microsoft.Maui.Controls.VisualElement)canvas).Height + changeUnit;

                                    // RT gets the same radius increase as LT in the other group.
                                    RT.CornerRadius = RT.CornerRadius + (int)changeUnit;

                                    if (noBackground)
                                        SetImageOnButton(RT);
                                }
                                break;
                            // Shrink mirrors Enlarge for the canvas group, subtracting changeUnit
                            // from the rendered sizes. No lower bound is checked.
                            case "Shrink":
                                // The selected canvas shrinks first. Unlike Enlarge, the group
                                // test below reads ClassId through a VisualElement cast.
                                selectedCanvas.WidthRequest = selectedCanvas.Width - changeUnit;
                                selectedCanvas.HeightRequest = selectedCanvas.Height - changeUnit;

                                //--joystick grp2 change

                                if (((Microsoft.Maui.Controls.VisualElement)selectedCanvas).ClassId.Contains("2"))
                                {
                                    ((Microsoft.Maui.Controls.VisualElement)canvas2).WidthRequest = ((Microsoft.Maui.Controls.VisualElement)canvas2).Width - changeUnit;
                                    ((Microsoft.Maui.Controls.VisualElement)canvas2).HeightRequest = ((Microsoft.Maui.Controls.VisualElement)canvas2).Height - changeUnit;

                                    ((Microsoft.Maui.Controls.VisualElement)LT).WidthRequest = ((Microsoft.Maui.Controls.VisualElement)LT).Width - changeUnit;
                                    ((Microsoft.Maui.Controls.VisualElement)LT).HeightRequest = ((Microsoft.Maui.Controls.VisualElement)LT).Height - changeUnit;

                                    // LT's radius falls by the truncated step. For example, 50
                                    // with changeUnit 10 becomes 40.
                                    LT.CornerRadius = LT.CornerRadius - (int)changeUnit;

                                    if (noBackground)
                                        SetImageOnButton(LT);
                                } else
                                {
                                    ((Microsoft.Maui.Controls.VisualElement)RT).WidthRequest = ((Microsoft.Maui.Controls.VisualElement)RT).Width - changeUnit;
                                    ((Microsoft.Maui.Controls.VisualElement)RT).HeightRequest = ((Microsoft.Maui.Controls.VisualElement)RT).Height - changeUnit;

                                    ((Microsoft.Maui.Controls.VisualElement)canvas).WidthRequest = ((Microsoft.Maui.Controls.VisualElement)canvas).Width - changeUnit;
                                    ((Microsoft.Maui.Controls.VisualElement)canvas).HeightRequest = ((Microsoft.Maui.Controls.VisualElement)canvas).Height - changeUnit;

                                    // RT's radius falls by the same truncated step.
                                    RT.CornerRadius = RT.CornerRadius - (int)changeUnit;

                                    if (noBackground)
                                        SetImageOnButton(RT);
                                }
                                break;
                        }

                        // The selected canvas itself is refreshed after any command when
                        // noBackground is set, including a move that stopped partway through the
                        // chain.
                        if (noBackground)
                            SetImageOnButton(selectedCanvas);
                    }
                    else if (selectedTouchButton != null)
                    {
                        // A touch button is handled only when neither an image button nor a canvas
                        // is selected.
                        ArrangeInfo.IsVisible = false;
                        ArrangeInfo2.IsVisible = false;

                        // Only the four move commands apply to a touch button. Enlarge or Shrink
                        // match no case, leaving only the ArrangeInfo hiding and the refresh.
                        switch (checkMovebutton.ClassId)
                        {
                            case "UP":
                                var boundsOrg = selectedTouchButton.Bounds;
                                var bounds = new Microsoft.Maui.Graphics.Rect(boundsOrg.X, boundsOrg.Y - changeUnit, boundsOrg.Width, boundsOrg.Height);
                                var scaledPosition = new Microsoft.Maui.Graphics.Rect(bounds.X / (screenWidth - bounds.Width), bounds.Y / (screenHeight - bounds.Height), -1, -1);
                                // The bool from RelocateItem is not used here. The refresh below
                                // does not depend on whether the move was accepted.
                                RelocateItem(selectedTouchButton, scaledPosition, bounds);
                                break;
                            case "Down":
                                var boundsOrg1 = selectedTouchButton.Bounds;
                                var bounds1 = new Microsoft.Maui.Graphics.Rect(boundsOrg1.X, boundsOrg1.Y + changeUnit, boundsOrg1.Width, boundsOrg1.Height);
                                var scaledPosition1 = new Microsoft.Maui.Graphics.Rect(bounds1.X / (screenWidth - bounds1.Width), bounds1.Y / (screenHeight - bounds1.Height), -1, -1);
                                RelocateItem(selectedTouchButton, scaledPosition1, bounds1);
                                break;
                            case "Left":
                                var boundsOrg2 = selectedTouchButton.Bounds;
                                var bounds2 = new Microsoft.Maui.Graphics.Rect(boundsOrg2.X - changeUnit, boundsOrg2.Y, boundsOrg2.Width, boundsOrg2.Height);
                                var scaledPosition2 = new Microsoft.Maui.Graphics.Rect(bounds2.X / (screenWidth - bounds2.Width), bounds2.Y / (screenHeight - bounds2.Height), -1, -1);
                                RelocateItem(selectedTouchButton, scaledPosition2, bounds2);
                                break;
                            case "Right":
                                var boundsOrg3 = selectedTouchButton.Bounds;
                                var bounds3 = new Microsoft.Maui.Graphics.Rect(boundsOrg3.X + changeUnit, boundsOrg3.Y, boundsOrg3.Width, boundsOrg3.Height);
                                var scaledPosition3 = new Microsoft.Maui.Graphics.Rect(bounds3.X / (screenWidth - bounds3.Width), bounds3.Y / (screenHeight - bounds3.Height), -1, -1);
                                RelocateItem(selectedTouchButton, scaledPosition3, bounds3);
                                break;
                        }

                        // The touch button image is refreshed after every command when
                        // noBackground is set.
                        if (noBackground)
                            SetImageOnButton(selectedTouchButton);
                    }
                    else if (selectedJoystick != null)
                    {
                        // A joystick is handled only when no other selection in the chain is set.
                        ArrangeInfo.IsVisible = false;
                        ArrangeInfo2.IsVisible = false;
                        // Joystick handling has only the four move cases. Enlarge and Shrink
                        // change nothing here apart from the ArrangeInfo hiding and the refresh.
                        switch (checkMovebutton.ClassId)
                        {
                            case "UP":
                                var boundsOrg = selectedJoystick.Bounds;
                                var bounds = new Microsoft.Maui.Graphics.Rect(boundsOrg.X, boundsOrg.Y - changeUnit, boundsOrg.Width, boundsOrg.Height);
                                var scaledPosition = new Microsoft.Maui.Graphics.Rect(bounds.X / (screenWidth - bounds.Width), bounds.Y / (screenHeight - bounds.Height), -1, -1);
                                // Same shift, ratio and fit check as the other move cases, applied
                                // to selectedJoystick.
                                var fitable = RelocateItem(selectedJoystick, scaledPosition, bounds);
                                if (fitable)
                                {
                                    // MoveJoyCenterButtons is called with both flags true, and
                                    // only when RelocateItem accepted the joystick's new bounds. A
                                    // rejected move leaves it uncalled.
                                    MoveJoyCenterButtons(true, true);
                                }
                                break;
                            case "Down":
                                var boundsOrg1 = selectedJoystick.Bounds;
                                var bounds1 = new Microsoft.Maui.Graphics.Rect(boundsOrg1.X, boundsOrg1.Y + changeUnit, boundsOrg1.Width, boundsOrg1.Height);
                                var scaledPosition1 = new Microsoft.Maui.Graphics.Rect(bounds1.X / (screenWidth - bounds1.Width), bounds1.Y / (screenHeight - bounds1.Height), -1, -1);
                                var fitable1 = RelocateItem(selectedJoystick, scaledPosition1, bounds1);
                                if (fitable1)
                                {
                                    MoveJoyCenterButtons(true, true);
                                }
                                break;
                            case "Left":
                                var boundsOrg2 = selectedJoystick.Bounds;
                                var bounds2 = new Microsoft.Maui.Graphics.Rect(boundsOrg2.X - changeUnit, boundsOrg2.Y, boundsOrg2.Width, boundsOrg2.Height);
                                var scaledPosition2 = new Microsoft.Maui.Graphics.Rect(bounds2.X / (screenWidth - bounds2.Width), bounds2.Y / (screenHeight - bounds2.Height), -1, -1);
                                var fitable2 = RelocateItem(selectedJoystick, scaledPosition2, bounds2);
                                if (fitable2)
                                {
                                    MoveJoyCenterButtons(true, true);
                                }
                                break;
                            case "Right":
                                var boundsOrg3 = selectedJoystick.Bounds;
                                var bounds3 = new Microsoft.Maui.Graphics.Rect(boundsOrg3.X + changeUnit, boundsOrg3.Y, boundsOrg3.Width, boundsOrg3.Height);
                                var scaledPosition3 = new Microsoft.Maui.Graphics.Rect(bounds3.X / (screenWidth - bounds3.Width), bounds3.Y / (screenHeight - bounds3.Height), -1, -1);
                                var fitable3 = RelocateItem(selectedJoystick, scaledPosition3, bounds3);
                                if (fitable3)
                                {
                                    MoveJoyCenterButtons(true, true);
                                }
                                break;
                        }

                        // The joystick gets the same noBackground refresh after every command,
                        // whether or not it moved.
                        if (noBackground)
                            SetImageOnButton(selectedJoystick);
                    }
                });
        }
    }
}
