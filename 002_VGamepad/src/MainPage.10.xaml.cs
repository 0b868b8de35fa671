/*
 * Part of the MainPage code that handles the page background tint, switching motion modes off, the
 * body-tracker and sensitivity controls, and the JoyCon mode. JoyCon mode sends accelerometer and
 * gyroscope readings to StartCommunicating as comma-separated text, with separate handlers for
 * Android and iOS. The same code keeps movable views clear of the ad banner and runs the
 * subscription purchase, check and restore flows through CrossInAppBilling. Those flows switch
 * between ad-free and ad-showing UI with MakeAppLikePurchased and MakeAppLikeFree. The JoyCon
 * paths share the joyconON flag, and the purchase paths share productIds, Settings and an open
 * billing connection.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Graphics;
using Microsoft.Extensions.Logging;
using Plugin.InAppBilling;
using Plugin.MauiMTAdmob;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices.Sensors;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System.Net.NetworkInformation;
using Slider = Microsoft.Maui.Controls.Slider;
namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        #region BackgroundColor

        /// <summary>
        /// With no color, the background returns to the theme default at full opacity; with a
        /// color, it becomes a half-transparent tint. The work is marshalled to the UI thread, so
        /// callers on sensor or network threads can use it.
        /// </summary>
        private void ChangeBackgroundColor(Color? toColor = null)
        {
            RunOnUiThread(() =>
            {
                // The default is transparent in the dark theme and white otherwise, so the
                // background stays neutral in either theme.
                if (toColor == null)
                {
                    MyBackgroundImage.BackgroundColor = GetCurrentTheme() == AppTheme.Dark ? Colors.Transparent : Colors.White;
                    MyBackgroundImage.Opacity = 1f;
                }
                else
                {
                    MyBackgroundImage.BackgroundColor = toColor;
                    MyBackgroundImage.Opacity = .5f;
                }
                // Raises change notification for the background view, so bindings on it refresh
                // after both properties are set.
                OnPropertyChanged(nameof(MyBackgroundImage));
            });
        }

        #endregion

        //-----------------------------------------Settings---------------------------------

        #region BodyTracker

        private async void DisableBodyTracker()
        {

        }

        #endregion

        #region Motion

        /// <summary>
        /// Turns off the Navi, Joy1 and Joy2 motion modes, then tears down JoyCon. DisableJoyCon
        /// also switches the JoyCon toggle off and sends zeroed readings.
        /// </summary>
        private void DisableMotion()
        {
            //Joy Con
            TurnOffNaviMotion(true);
            TurnOffJoy1Motion(true);
            TurnOffJoy2Motion(true);
            DisableJoyCon();
        }

        #endregion

        #region Reusable Code

        //Body Track
        private async void BodyTrackerToggledEvent(object sender, ToggledEventArgs e)
        {
            try
            {
                // The switch state is read instead of e.Value. Each branch clears the stored key
                // and then writes the new flag, so the next launch sees the current choice.
                if (BodyTrackerSwitch.IsToggled)
                {
                    await EnableBodyTracker();
                    bodyTracker = true;
                    RemoveSetting("BodyTracker");
                    Preferences.Default.Set("BodyTracker", bodyTracker);
                }
                else
                {
                    StopBodyTracker();
                    bodyTracker = false;
                    RemoveSetting("BodyTracker");
                    Preferences.Default.Set("BodyTracker", bodyTracker);
                }
            }
            catch (Exception f)
            {
                // A failure in EnableBodyTracker or StopBodyTracker lands here. The user gets an
                // alert and the stored flag is forced to false.
                await DisplayAlert("Error", "Unable to start body tracker on this device!", "Ok");
                // Setting the switch off raises this handler again when it was on, and that call
                // takes the stop branch.
                BodyTrackerSwitch.IsToggled = false;
                RemoveSetting("BodyTracker");
                Preferences.Default.Set("BodyTracker", false);
            }
        }

        private async void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Both the field and MinSense get the raw slider value. It is saved in Preferences
            // under MinSensitivity and so persists across launches.
            var slider = (Slider)sender;
            minSens = slider.Value;
            MinSense(minSens);
            RemoveSetting("MinSensitivity");
            Preferences.Default.Set("MinSensitivity", minSens);
        }


        #endregion

        #region JoyCon

        /// <summary>
        /// The joyconON guard makes repeated calls no-ops while JoyCon is on, so handlers are not
        /// attached twice. The other motion modes are switched off first, so only JoyCon readings
        /// reach StartCommunicating.
        /// </summary>
        private async void EnableJoyCon()
        {
            if (!joyconON)
            {
                joyconON = true;
                TurnOffJoy1Motion(true);
                TurnOffJoy2Motion(true);
                TurnOffNaviMotion(true);

                // On Android the accelerometer handler depends on the gyroscope: a phone without
                // one uses JoyConNoGyro, and any other phone uses JoyConAndroid.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    if (Accelerometer.Default.IsSupported && !Gyroscope.Default.IsSupported)
                    {
                        if (!Accelerometer.Default.IsMonitoring)
                        {
                            StartAccelerometer(ReadSpeed);
                        }
                        Accelerometer.ReadingChanged += JoyConNoGyro;
                    }
                    else if (Accelerometer.Default.IsSupported)
                    {
                        if (!Accelerometer.Default.IsMonitoring)
                        {
                            StartAccelerometer(ReadSpeed);
                        }
                        Accelerometer.ReadingChanged += JoyConAndroid;
                    }
                    // The gyroscope is started only if something else has not already started it.
                    // A start failure is swallowed, but the Android gyro handler is attached
                    // either way.
                    if (Gyroscope.Default.IsSupported)
                    {
                        if (!Gyroscope.Default.IsMonitoring)
                        {
                            try
                            {
                                Gyroscope.Default.Start(ReadSpeed);
                            }
                            catch
                            {

                            }
                        }
                        Gyroscope.ReadingChanged += JoyConGyroAndroid;
                    }
                    else
                    {
                        // Without a gyroscope the user is warned, but JoyCon stays on with the
                        // accelerometer-only stream.
                        await ShowAlertAsync("No Gyroscope sensor detected on this phone, you wont be able to play games!", "OOPS");
                    }
                    // Detaches the Navi and Joy1 accelerometer handlers, so their messages do not
                    // interleave with JoyCon messages.
                    Accelerometer.ReadingChanged -= NaviAndroid;
                    Accelerometer.ReadingChanged -= Joy1Android;
                }
                else
                {
                    // On any platform other than Android, the accelerometer feeds JoyConIOS, which
                    // keeps the raw axis signs.
                    if (Accelerometer.Default.IsSupported)
                    {
                        if (!Accelerometer.Default.IsMonitoring)
                        {
                            StartAccelerometer(ReadSpeed);
                        }
                        Accelerometer.ReadingChanged += JoyConIOS;
                    }

                    // The iOS gyro handler is attached inside the same try as Start. It is
                    // therefore wired only when this call starts the gyroscope successfully.
                    if (!Gyroscope.Default.IsMonitoring)
                    {
                        try
                        {
                            Gyroscope.Default.Start(ReadSpeed);
                            Gyroscope.ReadingChanged += JoyConGyroIOS;
                        }
                        catch
                        {

                        }
                    }
                    // The missing-gyroscope warning comes after the start attempt. Unlike Android,
                    // it names racing games as the affected case.
                    if (!Gyroscope.Default.IsSupported)
                    {
                        await ShowAlertAsync("No Gyroscope detected, you wont be able to play racing games properly!", "ATTENTION");
                    }
                    Accelerometer.ReadingChanged -= NaviIOS;
                    Accelerometer.ReadingChanged -= Joy1IOS;
                }
            }
        }

        /// <summary>
        /// Clears joyconON first, so a later EnableJoyCon runs its setup again. Only the handlers
        /// are detached from the accelerometer; the gyroscope is stopped.
        /// </summary>
        private void DisableJoyCon()
        {
            joyconON = false;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                // Both Android accelerometer handlers are removed, because EnableJoyCon attached
                // exactly one of them depending on gyroscope support.
                if (Accelerometer.Default.IsSupported)
                {
                    Accelerometer.ReadingChanged -= JoyConAndroid;
                    Accelerometer.ReadingChanged -= JoyConNoGyro;
                }
                if (Gyroscope.Default.IsSupported)
                {
                    Gyroscope.ReadingChanged -= JoyConGyroAndroid;
                    Gyroscope.Default.Stop();
                }
            }
            else
            {
                if (Accelerometer.Default.IsSupported)
                {
                    Accelerometer.ReadingChanged -= JoyConIOS;
                }
                // The iOS gyro handler is removed unconditionally. Removing a handler that was
                // never added has no effect, and Stop failures are swallowed.
                Gyroscope.ReadingChanged -= JoyConGyroIOS;
                try
                {
                    Gyroscope.Default.Stop();
                }
                catch
                {

                }
            }
            // Switching the toggle off re-raises JoyConToggledEvent if it was on, which calls
            // DisableJoyCon a second time.
            JoyConSwitch.IsToggled = false;
            // Zero readings go out on all three channels, so the receiver is not left holding the
            // last tilt or rotation. The format is "JoyCon,0,0,0", with no platform suffix.
            StartCommunicating("JoyCon," + (0f).ToString() + "," + (0f).ToString() + "," + (0f).ToString());
            StartCommunicating("JoyConGyro," + (0f).ToString() + "," + (0f).ToString() + "," + (0f).ToString());
            StartCommunicating("JoyConNoGyro," + (0f).ToString() + "," + (0f).ToString() + "," + (0f).ToString());
        }

        private async void TestJoyCon()
        {

        }

        /// <summary>
        /// Sends the accelerometer reading with its signs unchanged, suffixed ",IOS". Invariant
        /// culture keeps the decimal point a period, so the commas separate fields even on locales
        /// that use a decimal comma.
        /// </summary>
        private void JoyConIOS(object? sender, AccelerometerChangedEventArgs e)
        {
            try
            {
                StartCommunicating("JoyCon," + (e.Reading.Acceleration.X).ToString(CultureInfo.InvariantCulture) + "," + (e.Reading.Acceleration.Y).ToString(CultureInfo.InvariantCulture) + "," + (e.Reading.Acceleration.Z).ToString(CultureInfo.InvariantCulture) + ",IOS");
            }
            catch
            {

            }
        }
        private void JoyConGyroIOS(object? sender, GyroscopeChangedEventArgs g)
        {
            try
            {
                // Each axis is negated and scaled by (joyConSensi + 1) * 20. With joyConSensi 0.5
                // the factor is 30, so an X rate of 2 is sent as -60. The factor is 20 when
                // joyConSensi is 0.
                StartCommunicating("JoyConGyro," + (-g.Reading.AngularVelocity.X * ((joyConSensi + 1f) * 20f)).ToString(CultureInfo.InvariantCulture) + "," + (-g.Reading.AngularVelocity.Y * ((joyConSensi + 1f) * 20f)).ToString(CultureInfo.InvariantCulture) + "," + (-g.Reading.AngularVelocity.Z * ((joyConSensi + 1f) * 20f)).ToString(CultureInfo.InvariantCulture) + ",IOS");
            }
            catch
            {

            }
        }
        private void JoyConAndroid(object? sender, AccelerometerChangedEventArgs a)
        {
            try
            {
                // Android acceleration is negated on every axis, unlike the iOS handler, and the
                // message is suffixed ",android".
                StartCommunicating("JoyCon," + (-a.Reading.Acceleration.X).ToString(CultureInfo.InvariantCulture) + "," + (-a.Reading.Acceleration.Y).ToString(CultureInfo.InvariantCulture) + "," + (-a.Reading.Acceleration.Z).ToString(CultureInfo.InvariantCulture) + ",android");
            }
            catch
            {

            }
        }
        private void JoyConGyroAndroid(object? sender, GyroscopeChangedEventArgs g)
        {
            try
            {
                StartCommunicating("JoyConGyro," + (-g.Reading.AngularVelocity.X * ((joyConSensi + 1f) * 20f)).ToString(CultureInfo.InvariantCulture) + "," + (-g.Reading.AngularVelocity.Y * ((joyConSensi + 1f) * 20f)).ToString(CultureInfo.InvariantCulture) + "," + (-g.Reading.AngularVelocity.Z * ((joyConSensi + 1f) * 20f)).ToString(CultureInfo.InvariantCulture) + ",android");
            }
            catch
            {

            }
        }
        /// <summary>
        /// Used on Android phones without a gyroscope. It carries negated acceleration on its own
        /// JoyConNoGyro channel, with no platform suffix.
        /// </summary>
        private void JoyConNoGyro(object? sender, AccelerometerChangedEventArgs a)
        {
            try
            {
                StartCommunicating("JoyConNoGyro," + (-a.Reading.Acceleration.X).ToString(CultureInfo.InvariantCulture) + "," + (-a.Reading.Acceleration.Y).ToString(CultureInfo.InvariantCulture) + "," + (-a.Reading.Acceleration.Z).ToString(CultureInfo.InvariantCulture));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Follows the switch's new state. EnableJoyCon is async void, so this returns before its
        /// alerts finish.
        /// </summary>
        private void JoyConToggledEvent(object sender, ToggledEventArgs e)
        {
            if (JoyConSwitch.IsToggled)
            {
                EnableJoyCon();
            }
            else
            {
                DisableJoyCon();
            }
        }

        /// <summary>
        /// The value is kept in joyConSensi for the gyro handlers straight away. It is stored in
        /// SecureStorage as a current-culture string, unlike the Preferences used for
        /// MinSensitivity.
        /// </summary>
        private async void OnJoyConSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Slider)sender;
            joyConSensi = (float)slider.Value;
            await SecureStorage.SetAsync("JoyConSensitivity", joyConSensi.ToString());
        }

        #endregion


        #region MyLayout

        /// <summary>
        /// If newBound overlaps the ad banner, the item is pinned back to where it currently is and
        /// false is returned. Otherwise location is applied as given and true is returned.
        /// </summary>
        public bool RelocateItem(BindableObject item, Rect location, Rect newBound)
        {
            Rect bound = ((View)item).Bounds;
            if (!ValidLocation(newBound))
            {
                // Converts the current absolute position into a 0–1 proportion of the free travel.
                // For example, X 100 with a 200-wide item on an 800-wide screen gives 100 / 600 ≈
                // 0.17. The -1 width and height request auto-size.
                Rect relativeLocation = new(bound.X / (screenWidth - bound.Width), bound.Y / (screenHeight - bound.Height), -1f, -1f);
                AbsoluteLayout.SetLayoutBounds(item, relativeLocation);
                return false;
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(item, location);
                return true;
            }
        }

        /// <summary>
        /// Rejects any rectangle that intersects bannerAbsoluteBound, so movable items cannot cover
        /// the ad.
        /// </summary>
        private bool ValidLocation(Rect location)
        {
            if (bannerAbsoluteBound.IntersectsWith(location))
            {
                return false;
            }
            return true;
        }

        #endregion


        #region Myscreen

        private void test(object? sender, EventArgs e)
        {

        }
        #endregion

        #region Purchasing
        /// <summary>
        /// Called after a rewarded ad. It stamps lastShowedAd with the current time and clears
        /// showAds and persisting. The thank-you alert appears only on Android, and any error is
        /// swallowed.
        /// </summary>
        public async void HandleRewarded()
        {
            try
            {
                lastShowedAd = DateTime.Now;
                showAds = false;
                persisting = false;
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    await ShowAlertAsync("You have been rewarded, enjoy!", "Ads");
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The activity indicator is shown and the button disabled before Subscribe runs, which
        /// prevents double taps during the purchase flow.
        /// </summary>
        private async void RemoveAds_Clicked(object sender, EventArgs e)
        {

            Activity.IsRunning = true;
            Activity.IsVisible = true;
            RemoveAdsButton.IsEnabled = false;
            await Subscribe();
        }

        /// <summary>
        /// Returns false when billing is unsupported, no matching product exists, or a purchase
        /// exception occurs. Every other path returns true, including general exceptions and
        /// declining the sheet. The finally block always disconnects and restores the button and
        /// indicator.
        /// </summary>
        public async Task<bool> MakePurchase(decimal price)
        {
            if (!CrossInAppBilling.IsSupported)
            {
                await DisplayAlert("Error", "Purchase not supported", "Ok");
                return false;
            }
            try
            {
                makePurchaseClicked = true;
                // A failed connect only shows an alert; the flow continues to the action sheet
                // anyway.
                if (!await CrossInAppBilling.Current.ConnectAsync())
                {
                    await DisplayAlert("Error", "Doesn't connect to the service!", "Ok");
                }

                // The price is formatted with two decimals, so 2.5 shows as "2.50". The first
                // extra option's text depends on App.IsPaid.
                string action = await DisplayActionSheet("Subscribe to VGamepad for $" + price.ToString("0.00") + " per month (until you cancel) and remove ads?", "Yes", "Maybe Later", new string[] { !App.IsPaid ? "You can still use VGamepad without a subscription" : "VGamepad cannot be used for free!", "Show Terms Of Use" });
                // Choosing the informational option or the terms re-shows the sheet by calling
                // MakePurchase recursively. The sheet therefore repeats until the user picks Yes
                // or dismisses it.
                if (action == "You can still use VGamepad without a subscription")
                {
                    await MakePurchase(price);
                }
                else if (action == "Show Terms Of Use")
                {
                    ShowTerms();
                    await MakePurchase(price);
                }
                else if (action == "Manage Subscription")
                {
                    ManageSubscription();
                    await MakePurchase(price);
                }
                else if (action == "Yes")
                {
                    // The product list is fetched with platform-specific ids. Only the first entry
                    // of productIds is matched, case-insensitively, against the returned products.
                    IEnumerable<InAppBillingProduct> ourProds = await GetProducts();
                    if (!ourProds.Any())
                    {
                        await DisplayAlert("Error", "No products returned.", "Ok");
                    }
                    InAppBillingProduct prod = ourProds.FirstOrDefault(i => i.ProductId.ToLower() == productIds.FirstOrDefault().ToLower());

                    if (prod == null)
                    {
                        await DisplayAlert("Error", "Such product does not exist.", "Ok");
                        return false;
                    }

                    // Buys the matched product as a subscription. The resulting transaction id is
                    // then finalized so the store records the purchase.
                    InAppBillingPurchase purchase = await CrossInAppBilling.Current.PurchaseAsync(prod.ProductId, ItemType.Subscription);

                    if (purchase == null) // Cancelled or Failed
                    {
                        await DisplayAlert("Purchase Failed", "Your purchase was not successful!", "Ok");
                    }

                    // Will finalize purchase.
                    var finalized = await CrossInAppBilling.Current.FinalizePurchaseAsync(new[] { purchase.TransactionIdentifier });
                    // The first finalize result's Item2 is passed to Paid as its success flag;
                    // only when true does the app go ad-free.
                    if (finalized != null && finalized.Any())
                    {
                        await Paid(price, purchase.PurchaseToken, purchase.ProductId,
                                purchase.TransactionDateUtc, purchase.AutoRenewing, finalized.FirstOrDefault().Item2,
                                purchase.OriginalTransactionIdentifier, purchase.TransactionIdentifier, purchase.Id);
                    }
                }

                RemoveAdsButton.IsEnabled = true;
                Activity.IsRunning = false;
                Activity.IsVisible = false;
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                var message = string.Empty;
                // Maps the known store errors to friendly text. Any other error falls back to the
                // exception's own message.
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        message = "Currently the app store seems to be unavailable. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        message = "Billing seems to be unavailable, please try again later.";
                        break;

                    case PurchaseError.PaymentInvalid:
                        message = "Payment seems to be invalid, please try again.";
                        break;

                    case PurchaseError.PaymentNotAllowed:
                        message = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                }
                await DisplayAlert("Error", string.IsNullOrEmpty(message) ? purchaseEx.Message : message, "Ok");
                // After an error, existing purchases are restored, so a user who is already
                // subscribed is not left in the free state.
                await RestorePurchases();
                return false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
                await RestorePurchases();
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
                RemoveAdsButton.IsEnabled = true;
                Activity.IsRunning = false;
                Activity.IsVisible = false;
            }

            // These lines repeat the finally-block reset and run only when no exception path has
            // returned.
            RemoveAdsButton.IsEnabled = true;
            Activity.IsRunning = false;
            Activity.IsVisible = false;

            return true;
        }

        /// <summary>
        /// Opens the store's subscription management page: the App Store on iOS, and Google Play on
        /// every other platform.
        /// </summary>
        private void ManageSubscription()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Launcher.OpenAsync(new Uri("https://apps.apple.com/account/subscriptions"));
            }
            else
            {
                Launcher.OpenAsync(new Uri("https://play.google.com/store/account/subscriptions"));
            }
        }

        /// <summary>
        /// Calls SetProducts first, so productIds matches the current platform before the store is
        /// queried for subscription info.
        /// </summary>
        private async Task<IEnumerable<InAppBillingProduct>> GetProducts()
        {
            SetProducts();
            return await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.Subscription, productIds);
        }

        private void SetProducts()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                productIds = Global.GetProducts(true);
            }
            else
            {
                productIds = Global.GetProducts(false);
            }
        }

        /// <summary>
        /// Checks the subscription with the store and sets the ad state to match. The connection is
        /// closed at the end only when disconnect is true, so callers can keep it open. Any
        /// exception ends the check silently.
        /// </summary>
        private async Task CheckSubscription(bool disconnect = true)
        {
            if (!CrossInAppBilling.IsSupported)
            {
                await DisplayAlert("Check Subscription Error", "Purchase not supported", "Ok");
            }
            try
            {
                // Cached settings can mark the app purchased before any network call, so a valid
                // subscriber does not see ads while the check runs.
                if (Settings.CheckSubStatus && Settings.HasPurchasedSub && Settings.IsSubValid)
                {
                    MakeAppLikePurchased();
                }
                // Users who never bought a subscription skip the store query and keep their
                // current ad state.
                if (!Settings.HasPurchasedSub)
                {
                    return;
                }

                if (!await CrossInAppBilling.Current.ConnectAsync())
                {

                    await DisplayAlert("Error", "Not able to connect to the subscription service!", "OK");
                    return;
                }

                IEnumerable<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();
                // Only purchases whose ProductId is in productIds count. The newest by
                // TransactionDateUtc is treated as the current subscription.
                purchases = await TryGetSubs(purchases, false);
                if (purchases != null && purchases.Any(p => productIds.Contains(p.ProductId)))
                {
                    var recentSub = purchases.Where(p => productIds.Contains(p.ProductId)).OrderByDescending(i => i.TransactionDateUtc).ToList()[0];
                    if (recentSub != null)
                    {
                        MakeAppLikePurchased();
                        // The app is set purchased before VerifySub and then to whichever state
                        // VerifySub returns.
                        if (await VerifySub(recentSub, disconnect))
                        {
                            MakeAppLikePurchased();
                            return;
                        }
                        else
                        {
                            MakeAppLikeFree();
                            return;
                        }
                    }
                }
                // Reached when no matching subscription is found, so ads are turned on.
                MakeAppLikeFree();
                // When cached settings say the subscription lapsed, the user is offered a refresh
                // once. CheckSubStatus is cleared so the prompt does not repeat, and it is set
                // again if there is no internet, allowing another try.
                if (Settings.CheckSubStatus && Settings.HasPurchasedSub && !Settings.IsSubValid)
                {
                    Settings.CheckSubStatus = false;
                    bool yes = await DisplayAlert("Subscription Status Refresh", "Looks like it is time to update your subscription status. If you cancelled and resumed, you can always refresh your status on the settings page by restoring purchases.", "Refresh status", "Maybe Later");
                    if (yes)
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            Settings.CheckSubStatus = true;
                            await DisplayAlert("No internet", "Please check internet connection and try restore purchases again in settings.", "OK");
                            return;
                        }
                        await RestorePurchases();
                    }
                }
            }
            catch (Exception e)
            {
                return;
            }
            finally
            {
                if (disconnect)
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }
        }

        /// <summary>
        /// Sets donotDisplayAdd, hides the ad view and unloads the banner.
        /// </summary>
        private void MakeAppLikePurchased()
        {
            donotDisplayAdd = true;
            AdMobViewer.IsVisible = false;
            UnloadBanner();
        }

        /// <summary>
        /// Re-enables ads and reloads the banner. It then preloads either an interstitial or a
        /// rewarded ad with adId, depending on adType.
        /// </summary>
        private void MakeAppLikeFree()
        {
            donotDisplayAdd = false;
            AdMobViewer.IsVisible = true;
            LoadBanner();
            if (adType == "interstitial")
            {
                CrossMauiMTAdmob.Current.LoadInterstitial(adId);
            }
            else
            {
                CrossMauiMTAdmob.Current.LoadRewarded(adId);
            }
        }

        /// <summary>
        /// On success the expiry is computed from the current UTC time with Global.AddSubTime. The
        /// purchased flags are set so CheckSubscription trusts the cache, and the purchase view is
        /// closed.
        /// </summary>
        private async Task Paid(decimal price, string purchaseToken, string productId, DateTime transactionDateUtc, bool autoRenewing, bool success, string originalTransactionIdentifier, string transactionIdentifier, string id)
        {
            if (success)
            {
                await DisplayAlert("Success", "Thank you for purchasing our service. If you are still seeing ads, please restart the app once.", "Ok");
                Settings.SubExpirationDate = Global.AddSubTime(DateTime.UtcNow);
                Settings.HasPurchasedSub = true;
                Settings.CheckSubStatus = true;
                MakeAppLikePurchased();
                MyLayout.CloseView();
            }
            else
            {
                MakeAppLikeFree();
            }
        }

        /// <summary>
        /// The IsBusy guard drops overlapping restores. The finally block always disconnects,
        /// clears IsBusy and hides the second activity indicator.
        /// </summary>
        private async Task RestorePurchases()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                if (!await CrossInAppBilling.Current.ConnectAsync())
                {
                    await DisplayAlert("Error", "Not able to connect to the subscription service!", "OK");
                    return;
                }
                bool foundStuff = false;
                IEnumerable<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();
                // Uses the same filtering as CheckSubscription: matching product ids, newest
                // transaction first.
                purchases = await TryGetSubs(purchases, false);
                if (purchases != null && purchases.Any(p => productIds.Contains(p.ProductId)))
                {
                    var list = purchases.Where(p => productIds.Contains(p.ProductId)).OrderByDescending(i => i.TransactionDateUtc).ToList();
                    var recentSub = list[0];
                    if (recentSub != null)
                    {
                        if (await VerifySub(recentSub, disconnect: false))
                        {
                            // On Android the expiry is rebuilt by rolling the transaction date
                            // forward a month at a time until it is in the future, then adding 5
                            // days. A purchase on day 10 checked on day 20 two months later rolls
                            // three months to day 10, then becomes day 15.
                            if (DeviceInfo.Platform == DevicePlatform.Android)
                            {
                                foundStuff = true;
                                Settings.HasTippedSub = true;
                                Settings.CheckSubStatus = true;
                                Settings.HasPurchasedSub = true;
                                DateTime expire = recentSub.TransactionDateUtc;
                                while (expire < DateTime.UtcNow)
                                {
                                    expire = expire.AddMonths(1);
                                }
                                Settings.SubExpirationDate = expire.AddDays(5);
                                MakeAppLikePurchased();
                            }
                            else if (Global.AddSubTime(recentSub.TransactionDateUtc) > DateTime.UtcNow)
                            {
                                foundStuff = true;
                                Settings.HasTippedSub = true;
                                Settings.CheckSubStatus = true;
                                // On other platforms, restore succeeds only if Global.AddSubTime
                                // applied to the transaction date is still in the future. That
                                // value becomes the expiry.
                                Settings.SubExpirationDate = Global.AddSubTime(recentSub.TransactionDateUtc);
                                Settings.HasPurchasedSub = true;
                                MakeAppLikePurchased();
                            }
                            // Android purchases that are not yet acknowledged are finalized here,
                            // reconnecting first if needed. Errors are shown without undoing the
                            // restored state.
                            if (DeviceInfo.Platform == DevicePlatform.Android && (recentSub.IsAcknowledged != null))
                            {
                                if (!recentSub.IsAcknowledged.Value)
                                {
                                    try
                                    {
                                        if (!CrossInAppBilling.Current.IsConnected)
                                        {
                                            await CrossInAppBilling.Current.ConnectAsync();
                                        }
                                        var finalized = await CrossInAppBilling.Current.FinalizePurchaseAsync(new[] { recentSub.TransactionIdentifier });
                                        // Only the first finalize result's Item2 is checked before
                                        // thanking the user.
                                        if (finalized != null && finalized.FirstOrDefault().Item2)
                                        {
                                            await DisplayAlert("Thank you", "Purchase Finalized Successfully.", "OK");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        await DisplayAlert("Error Finalizing Purchase", e.Message, "OK");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert("Nothing returned", "Looks like we couldn't find any subscription.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Nothing returned", "Looks like we couldn't find any subscription.", "OK");
                }
                // The success alert appears only when a verified subscription actually changed the
                // settings.
                if (foundStuff)
                {
                    await DisplayAlert("Status Refreshed!", "All is good.", "OK");
                }
            }
            catch (Exception w)
            {
                // The exception message is appended as the code, so the user can report it.
                await DisplayAlert("Oops!", "Looks like something has gone wrong, please check connection and restore in the settings.  Code: " + w.Message, "OK");
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
                IsBusy = false;
                Activity2.IsRunning = false;
                Activity2.IsVisible = false;
            }
        }
        #endregion
    }
}
