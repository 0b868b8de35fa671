/*
 * Handles the page's subscription screens, its external links, the mouse-mode switch and the
 * drag-to-rearrange editor for the on-screen controls. Subscription history opens a billing
 * connection, reads purchases and falls back to purchase history when needed, then shows this
 * app's products newest first on a modal page. Mouse mode is passed on only through the
 * mouseReport string. Rearranging shares the selected* fields and the drag origin fields across
 * gesture phases: Started records the origin, Running moves the control and its image, and
 * Completed saves the layout.
 */
using AudioPlayEx;
using Google.Apis.Auth.OAuth2;
using Google.Apis.AndroidPublisher.v3;
using Google.Apis.AndroidPublisher.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;
using AppState;
using SkiaSharp.Views.Maui;
using SkiaSharp;
using System.Net.Sockets;
using VGamepad.CustomControls;
using VGamepad.ViewModels;
using Microsoft.Maui.Layouts;
using Plugin.MauiMTAdmob;
using Microsoft.Maui.Graphics;
using Plugin.InAppBilling;
using Font = Microsoft.Maui.Graphics.Font;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Reads active subscriptions first. If that call throws, or returns nothing, it reads the
        /// purchase history instead. The incoming subs value is always replaced. Example: if the
        /// active call throws and history returns two items, the method returns those two and shows
        /// no alert.
        /// </summary>
        private async Task<IEnumerable<InAppBillingPurchase>> TryGetSubs(IEnumerable<InAppBillingPurchase> subs, bool showError = false)
        {
            string error = "";
            try
            {
                subs = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
            }
            catch(Exception ex)
            {
                // This fallback call is outside the try, so an exception here goes to the caller.
                // SubHistoryClicked catches it in its own handler.
                subs = await CrossInAppBilling.Current.GetPurchasesHistoryAsync(ItemType.Subscription);
                error = ex.Message;
            }

            if (!subs.Any())
            {
                subs = await CrossInAppBilling.Current.GetPurchasesHistoryAsync(ItemType.Subscription);
            }

            // The alert appears only when nothing was found, the caller asked for errors, and the
            // first call actually failed.
            if (subs.Any() || !showError || string.IsNullOrEmpty(error))
            {
                return subs;
            }

            await DisplayAlert("Error", error, "OK");

            return subs;
        }
        
        /// <summary>
        /// Resets every subscription setting this page uses to its "no subscription" value, with
        /// DateTime.MinValue as the empty expiry.
        /// </summary>
        private void RemoveSubSettings() 
        {
            Settings.SubExpirationDate = DateTime.MinValue;
            Settings.HasPurchasedSub = false;
            Settings.CheckSubStatus = false;
            Settings.HasTippedSub = false;
        }

        /// <summary>
        /// IsBusy stops a second tap from starting a parallel run. The finally block runs on every
        /// exit, including the early return after a failed connect, so it always disconnects and
        /// clears the busy flag and the spinner.
        /// </summary>
        private async void SubHistoryClicked(object sender, EventArgs e)
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
           

            if (!CrossInAppBilling.IsSupported)
            {
                await DisplayAlert("Error", "Purchase not supported", "Ok");
            }


            Activity2.IsRunning = true;
            Activity2.IsVisible = true;

            try
            {
                await CrossInAppBilling.Current.ConnectAsync();
                if (!CrossInAppBilling.Current.IsConnected)
                {
                    await DisplayAlert("Error", "Not able to connect to the subscription service!", "Ok");
                    return;
                }


                IEnumerable<InAppBillingPurchase> scrubs = new List<InAppBillingPurchase>();
                scrubs = await TryGetSubs(scrubs);                    
                 
                // Keeps only purchases whose product id is one of this app's productIds. Other
                // products returned by the store are dropped.
                var vgamepadPurchases = scrubs.Where(p => productIds.Contains(p.ProductId));
                if (!vgamepadPurchases.Any())
                {
                    await DisplayAlert("Nothing returned", "Looks like we couldn't find any subscription.", "OK");
                }
                else
                {
                    // The shared collection is emptied first so that opening the history again
                    // does not list the same purchases twice.
                    model.Purchases.Clear();

                    await Task.Delay(200);

                    var actualCounter = 0;

                    // Sorts by transaction time descending, so the newest purchase is listed
                    // first.
                    var pur = vgamepadPurchases.OrderByDescending(p => p.TransactionDateUtc);
                    foreach (var item in pur)
                    {
                        // Converts the purchase object's own timestamp in place. For example,
                        // 12:00 UTC shows as 14:00 on a device at UTC+2.
                        item.TransactionDateUtc = item.TransactionDateUtc.ToLocalTime();
                        model.Purchases.Add(item);
                        actualCounter++;
                    }
                    // ToList hands the history page a snapshot, so later clears of model.Purchases
                    // do not empty the page that is open.
                    await Navigation.PushModalAsync(new HistoryPage(model.Purchases.ToList()));

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
                this.IsBusy = false;
                Activity2.IsRunning=false;
                Activity2.IsVisible = false;                
            }
        }

        /// <summary>
        /// Shows the spinner around RestorePurchases and hides it again once that call returns.
        /// </summary>
        private async void RestoreSubClicked(object sender, EventArgs e)
        {
            Activity2.IsRunning = true;
            Activity2.IsVisible = true;
            await RestorePurchases();
            Activity2.IsRunning = false;
            Activity2.IsVisible = false;
        }

        private void TermsOfUseClicked(object sender, EventArgs e)
        {
            ShowTerms();
        }

        /// <summary>
        /// Picks the terms document by platform. iOS gets the standard end-user licence page; every
        /// other platform gets the app's own terms page.
        /// </summary>
        private void ShowTerms()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS) 
            {
                Launcher.OpenAsync(new Uri("https://www.apple.com/legal/internet-services/itunes/dev/stdeula/"));
                return;
            }
            else
                Launcher.OpenAsync(new Uri("https://app.termly.io/document/terms-of-use-for-website/538e4813-8796-44c1-8821-93a52ef5c2b7"));
        }

        /// <summary>
        /// Opens the privacy policy in the system browser through Launcher.
        /// </summary>
        private void PrivacyPolicyClicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://garvarix.com/vgamepadpp.html"));
        }

        /// <summary>
        /// Enabling mouse mode asks whether to open the instructions. It skips the question when
        /// fromLoad is set, that is, when the switch is being set from saved state rather than by
        /// the user.
        /// </summary>
        private async void MouseControlToggledEvent(object sender, ToggledEventArgs e)
        {
            if (MouseControlSwitch.IsToggled)
            {
                EnableMouseControl();
                if (!fromLoad)
                    if (await DisplayAlert("Mouse Keyboard", "Controller buttons do not work when Mouse Keyboard is enabled. Do you want to see the instructions?", "Yes", "No"))
                    {
                        await Launcher.OpenAsync(new Uri("https://github.com/GarvaRix/VGamepad/blob/master/MouseKeyboard-Instruction-Windows.pdf"));
                    }
            }
            else
            {
                DisableMouseControl();
            }
        }

        /// <summary>
        /// Saves the off state under the key nameof(MouseControlSwitch), which is the same string
        /// passed to RemoveSetting. Sets the report to "MouseOff" and clears fromLoad, so later
        /// manual enables will prompt.
        /// </summary>
        private async void DisableMouseControl()
        {
            RemoveSetting("MouseControlSwitch");
            Preferences.Set(nameof(MouseControlSwitch), false);
            mouseReport = "MouseOff";
            fromLoad = false;
        }

        async void EnableMouseControl()
        {
            RemoveSetting("MouseControlSwitch");
            Preferences.Set(nameof(MouseControlSwitch), true);
            // The report carries the current sensitivity. A sensitivity of 5 gives "MouseOn:5".
            mouseReport = "MouseOn:" + mouseSensitivity;
        }

        /// <summary>
        /// The slider value is truncated to a short, so 7.8 becomes 7, and it is saved under
        /// "MouseSens". The report is rebuilt only while mouse mode is on, so moving the slider
        /// while off leaves "MouseOff" unchanged.
        /// </summary>
        async void OnMouseSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Slider)sender;
            mouseSensitivity = (short)slider.Value;
            await SecureStorage.SetAsync("MouseSens", mouseSensitivity.ToString());

            if (mouseReport.Contains("MouseOn"))
            {
                mouseReport = "MouseOn:" + mouseSensitivity;
            }
        }

        private void ManageSubsClicked(object sender, EventArgs e)
        {
            ManageSubscription();
        }
        /// <summary>
        /// Both safe-area getters return the player's inset, or 0 when player is null.
        /// </summary>
        internal double GetSafeAreaLeft()
        {
            return player?.GetSafeAreaLeft() ?? 0;
        }

        internal double GetSafeAreaRight()
        {
            return player?.GetSafeAreaRight() ?? 0;
        }

        /// <summary>
        /// Acts only in rearrange mode, and only on controls that have a companion image from
        /// GetImage. Any exception is swallowed, so a failed move leaves the control where it was.
        /// </summary>
        async void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            try
            {
                if (!reArrange)
                {
                    return;
                }

                if (sender is not View view)
                {
                    return;
                }

                var image = GetImage(view);
                if (image == null)
                {
                    return;
                }

                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        tempx = view.TranslationX;
                        tempy = view.TranslationY;
                        // Records the control's laid-out position at drag start. The iOS left safe
                        // area is subtracted from X before the pan offset is added.
                        orgX = view.X - iosLeftSafeArea;
                        orgY = view.Y;
                        ArrangeInfo.IsVisible = false;
                        ArrangeInfo2.IsVisible = false;

                        view.Opacity = 0.5;
                        view.BackgroundColor = color;
                        
                        if (view is Button)
                        {
                            selectedButton = view as Button;
                        }
                        else if (view is ImageButton)
                        {
                            selectedImageButton = view as ImageButton;
                        }
                        else if (view is JoystickControl)
                        {
                            selectedJoystick = view as JoystickControl;
                        }
                        else if (view is PressureControl)
                        {
                            selectedCanvas = view as PressureControl;
                        }
                        else if (view is TouchButton)
                        {
                            selectedTouchButton = view as TouchButton;
                        }

                        break;

                    case GestureStatus.Running:
                        // Target offset is the pan distance plus the translation captured at
                        // Started.
                        targetX = (e.TotalX + tempx);
                        targetY = (e.TotalY + tempy);

                        // On Android, a single event that jumps more than the allowed delta from
                        // the previous position is dropped. lastX and lastY are not updated for
                        // it, so the next event is compared with the last accepted position.
                        // Example: lastX 40, TotalX 300, maxAllowedDeltaX 100 gives a delta of
                        // 260, which is skipped.
                        if (lastX.HasValue && lastY.HasValue && DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            var deltaX = Math.Abs(e.TotalX - lastX.Value);
                            var deltaY = Math.Abs(e.TotalY - lastY.Value);

                            if (deltaX > maxAllowedDeltaX || deltaY > maxAllowedDeltaY)
                            {                                
                                // Skip processing this movement as it's too large
                                return;
                            }
                        }

                        lastX = e.TotalX;
                        lastY = e.TotalY;

                        // Absolute position is the start position plus the target offset, keeping
                        // the control's size.
                        newBounds = new Rect(GetRelativeX(orgX,targetX), GetRelativeY(orgY, targetY), view.Width, view.Height);
                        // Converts to the proportional form AbsoluteLayout uses when position
                        // flags are proportional: 0 puts the left edge at 0, and 1 puts the right
                        // edge at the container edge. Example: screenWidth 800, width 100, x 350
                        // gives 350/700 = 0.5.
                        newAbsoluteBound = new Rect(newBounds.X / (screenWidth - newBounds.Width), newBounds.Y / (screenHeight - newBounds.Height), view.Width, view.Height);

                        AbsoluteLayout.SetLayoutBounds(view, newAbsoluteBound);
                        AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
                        AbsoluteLayout.SetLayoutBounds(image, newAbsoluteBound);

                        // Companion pieces move too. Joysticks move their centre marker. LT and
                        // RT, matched by ClassId, move their pressure canvas, with 2 for LT and 1
                        // for RT. Any other PressureControl moves its trigger button and image.
                        if (view is JoystickControl)
                        {
                            RelativeMoveJoyCenterButtons(image, orgX,orgY,targetX, targetY, orgX, orgY);                            
                        }
                        else if (view.ClassId == "LT")
                        {
                            HandlePressureControlMove(newAbsoluteBound,2);
                        }
                        else if (view.ClassId == "RT")
                        {
                            HandlePressureControlMove(newAbsoluteBound,1);
                        }
                        else if (view is PressureControl)
                        {
                            HandlePressureControlMove(newAbsoluteBound, view);
                        }

                        break;

                    case GestureStatus.Canceled:
                        // A cancelled drag leaves the jump filter fresh for the next one too.
                        lastX = null;
                        lastY = null;
                        break;

                    // Clears the drag origin and the jump filter, then saves the layout with
                    // SaveCustomCoordinates(false).
                    case GestureStatus.Completed:
                        tempx = view.TranslationX;
                        tempy = view.TranslationY;
                        orgX = 0;
                        orgY = 0;

                        lastX = null;
                        lastY = null;

                        SaveCustomCoordinates(false);
                        await Task.Delay(200);
                        break;
                }
            }
            catch
            { 
            }

        }

        /// <summary>
        /// A ClassId containing "2" means the left trigger pair (canvas2 and LT); anything else
        /// means canvas and RT. The canvas, the button and the button's image all get the same
        /// bounds, and the button becomes the selection.
        /// </summary>
        private void HandlePressureControlMove(Rect newAbsoluteBound, View pressureControl)
        {                       
            if (pressureControl.ClassId.Contains("2"))
            {
                AbsoluteLayout.SetLayoutBounds(canvas2, newAbsoluteBound);
                AbsoluteLayout.SetLayoutBounds(LT, newAbsoluteBound);
                selectedButton = LT;
                var image = GetImage(LT);
                AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(image, newAbsoluteBound);
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(canvas, newAbsoluteBound);
                AbsoluteLayout.SetLayoutBounds(RT, newAbsoluteBound);
                selectedButton = RT;
                var image = GetImage(RT);

                AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(image, newAbsoluteBound);
                
            }
        }
        /// <summary>
        /// Does nothing unless player.ForceEnabled(). When it is, 2 moves PressureControl2 with
        /// canvas2 and any other value moves PressureControl with canvas, selecting the moved
        /// pressure control.
        /// </summary>
        private void HandlePressureControlMove(Rect newAbsoluteBound, int v)
        {
            if (player.ForceEnabled())
            {
                if (v == 2)
                {
                    selectedCanvas = PressureControl2;
                    AbsoluteLayout.SetLayoutBounds(canvas2, newAbsoluteBound);
                    AbsoluteLayout.SetLayoutBounds(PressureControl2, newAbsoluteBound);
                }
                else
                {
                    selectedCanvas = PressureControl;
                    AbsoluteLayout.SetLayoutBounds(canvas, newAbsoluteBound);
                    AbsoluteLayout.SetLayoutBounds(PressureControl, newAbsoluteBound);
                }
            }
        }

        /// <summary>
        /// Both helpers just add origin and offset, with no scaling or clamping.
        /// </summary>
        private double GetRelativeY(double orgY, double targetY)
        {
            return orgY + targetY;
        }

        private double GetRelativeX(double orgX, double targetX)
        {
            return orgX + targetX;
        }

        /// <summary>
        /// Runs only when force is not enabled. The centre markers use device units (flags None),
        /// offset from the joystick by fractions of its size. Example: a left joystick 200 wide and
        /// 220 tall puts LeftCenter 100 to the right of and 80 above the moved origin. The right
        /// marker instead shifts left by width/2.75.
        /// </summary>
        private void RelativeMoveJoyCenterButtons(Image controlImage, double leftCenterX, double leftCenterY, double targetX, double targetY, double rightCenterX, double rightCenterY)
        {
            try
            {
                if (!player.ForceEnabled())
                {
                    if (controlImage.ClassId.Contains("JoystickControl_image"))
                    {
                        AbsoluteLayout.SetLayoutFlags(LeftCenter, AbsoluteLayoutFlags.None);
                        AbsoluteLayout.SetLayoutBounds(LeftCenter, new Rect(leftCenterX + targetX + JoystickControl.Bounds.Width / 2, leftCenterY + targetY - JoystickControl.Bounds.Height / 2.75, LeftCenter.Width, LeftCenter.Height));
                    }
                    else if (controlImage.ClassId.Contains("JoystickControl2_image"))
                    {
                        AbsoluteLayout.SetLayoutFlags(RightCenter, AbsoluteLayoutFlags.None);
                        AbsoluteLayout.SetLayoutBounds(RightCenter, new Rect(rightCenterX + targetX - JoystickControl2.Bounds.Width / 2.75, rightCenterY + targetY - JoystickControl2.Bounds.Height / 2.75, RightCenter.Width, RightCenter.Height));
                    }
                }
            }
            catch 
            { 
            }
        }

        /// <summary>
        /// Runs on the UI thread and only in rearrange mode. Every selection is cleared first, so
        /// exactly one control ends up dimmed to half opacity and tinted with the highlight colour.
        /// </summary>
        private void OnControlTapped(object sender, TappedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    if (!reArrange)
                    {
                        return;
                    }

                    UnselectButtons();
                    UnselectCanvases();
                    UnselectJoysticks();
                    UnselectTouchButton();

                    if (sender is Button)
                    {
                        selectedButton = sender as Button;
                        selectedButton.Opacity = 0.5;
                        selectedButton.BackgroundColor = color;
                    }
                    else if (sender is ImageButton)
                    {
                        selectedImageButton = sender as ImageButton;
                        selectedImageButton.Opacity = 0.5;
                        selectedImageButton.BackgroundColor = color;
                    }
                    else if (sender is JoystickControl)
                    {
                        selectedJoystick = sender as JoystickControl;
                        selectedJoystick.Opacity = 0.5;
                        selectedJoystick.BackgroundColor = color;
                    }
                    else if (sender is PressureControl)
                    {
                        selectedCanvas = sender as PressureControl;
                        selectedCanvas.Opacity = 0.5;
                        selectedCanvas.BackgroundColor = color;

                    }
                    else if (sender is TouchButton)
                    {
                        selectedTouchButton = sender as TouchButton;
                        selectedTouchButton.Opacity = 0.5;
                        selectedTouchButton.BackgroundColor = color;
                    }
                }
                catch {
                }
            });
        }

        /// <summary>
        /// Shows the ad consent form once per install. ContainsKey checks only that the key exists,
        /// not its value. The flag is written after the form call, so if that call throws, the form
        /// is tried again on the next load.
        /// </summary>
        private void LoadConsentForm()
        {
            try
            {
                if (!Microsoft.Maui.Storage.Preferences.Default.ContainsKey("ConsentShowed"))
                {
                    CrossMauiMTAdmob.Current.InitialiseAndShowConsentForm();
                    Microsoft.Maui.Storage.Preferences.Default.Set("ConsentShowed", true);
                }
            }            
            catch { }

        }
    }
}
