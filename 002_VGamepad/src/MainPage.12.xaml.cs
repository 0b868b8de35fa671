/*
 * Handles part of the main page's control flow: stopping body tracking and releasing all inputs,
 * sending neutral JoyCon readings, checking an earlier subscription purchase, and drawing two
 * radial gauges. VerifyPreviousPurchase connects to in-app billing and picks the App Store or
 * Google Play verifier by platform. It maps the returned text to a boolean and always disconnects
 * afterwards. Both gauge methods draw onto the surface held in the shared args field, so they only
 * work while args refers to a live paint surface.
 */
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Plugin.InAppBilling;
using SkiaSharp;
using SkiaSharp.Views.Maui;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Releases all inputs first, then tears down the tracker if one exists. The flag and
        /// switch are cleared even when no tracker was running, and any exception is swallowed.
        /// </summary>
        private async void StopBodyTracker()
        {
            try
            {
                StartCommunicating("released:allall");
                if (_bodyTracker != null)
                {
                    this.ChangeBackgroundColor(null);
                    // Unsubscribing before Stop means events raised while stopping no longer reach
                    // OnBodyChange.
                    _bodyTracker.bodyChanged -= OnBodyChange;
                    _bodyTracker.Stop();
                    _bodyTracker = null;
                }
                bodyTracker = false;
                BodyTrackerSwitch.IsToggled = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Produces the two messages "JoyCon,0,0,0" and "JoyConGyro,0,0,0".
        /// </summary>
        private async void SendJoyConNeutral()
        {
            // Sent once, as DisableJoyCon sends its zeroed readings.
            StartCommunicating("JoyCon," + 0 + "," + 0 + "," + 0);
            StartCommunicating("JoyConGyro," + 0 + "," + 0 + "," + 0);
        }

        /// <summary>
        /// Returns true for "success" or "success-" and false otherwise. removeSubSettings is set
        /// only when a verifier answers with some other text. A failed connection or an exception
        /// therefore returns false but keeps the subscription settings. fromOnLoad only hides the
        /// failure alert.
        /// </summary>
        async Task<bool> VerifyPreviousPurchase(Plugin.InAppBilling.InAppBillingPurchase recentSub, bool fromOnLoad)
        {
            bool removeSubSettings = false;
            try
            {
                var billing = CrossInAppBilling.Current;
                await billing.ConnectAsync();
                if (!billing.IsConnected)
                {
                    await DisplayAlert("Error", "Not able to connect to the subscription service!", "Ok");
                    return false;
                }
                string strResult;
                // Every other platform takes the Google Play branch below.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    strResult = await AppStoreService.VerifySubscription(recentSub.TransactionIdentifier, false);
                    // Results are compared after ToLower, so "Success" also counts.
                    if (strResult.ToLower() == "success")
                        return true;

                    // The production check runs first. Only if it fails and player reports a
                    // sandbox is the transaction checked again with true, replacing strResult
                    // before the checks below.
                    if (player.IsSandBox())
                    {
                        strResult = await AppStoreService.VerifySubscription(recentSub.TransactionIdentifier, true);
                        await DisplayAlert("Info", "Sandbox detected.", "Ok");
                    }

                    // "success-" still grants access but warns that the subscription is ending.
                    if (strResult.ToLower() == "success")
                        return true;
                    else if (strResult.ToLower() == "success-")
                    {
                        await DisplayAlert("Warning", "Your subscription will end soon, please resubscribe!", "OK");
                        return true;
                    }
                    else
                    {
                        if (!fromOnLoad)
                            await DisplayAlert("Oops!", strResult, "OK");
                        removeSubSettings = true;
                        return false;
                    }
                }
                else
                {
                    // The receipt is built from the purchase's own identifiers.
                    strResult = await GooglePlayService.Verify(new GoogleReceipt()
                    {
                        BundleId = "com.GarvaRix.VGamepadFree",
                        Id = recentSub.ProductId,
                        TransactionId = recentSub.TransactionIdentifier,
                        PurchaseToken = recentSub.PurchaseToken,
                        DeveloperPayload = recentSub.Payload
                    });
                    if (strResult.ToLower() == "success")
                        return true;
                    else if (strResult.ToLower() == "success-")
                    {
                        await DisplayAlert("Warning", "Your subscription will end soon, please resubscribe!", "OK");
                        return true;
                    }
                    else
                    {
                        if (!fromOnLoad)
                            await DisplayAlert("Oops!", strResult, "OK");
                        removeSubSettings = true;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Something else broke.
                await DisplayAlert("Verification Error", ex.Message, "Ok");
                return false;
            }
            finally
            {
                // This runs on every exit, including the early return after a failed connection.
                // Billing is disconnected and IsBusy reset before RemoveSubSettings runs.
                await CrossInAppBilling.Current.DisconnectAsync();
                this.IsBusy = false;
                if (removeSubSettings)
                    RemoveSubSettings();
            }
        }

        /// <summary>
        /// Draws gauge 2 by clearing the canvas, then stroking a background arc and a red value arc
        /// in the same rectangle. The rectangle is centred horizontally, with its top at the
        /// padding and its bottom at twice the radius plus the padding. For example, width 400,
        /// radius 100 and padding 20 give left 100, top 20, right 300, bottom 220.
        /// </summary>
        private async Task DrawRadialGauge2Async()
        {
            try
            {
                SKImageInfo info = args.Info;
                SKCanvas canvas = args.Surface.Canvas;
                // Sets progressUtils' device size to seven times the surface size before the
                // factored sizes below are read.
                progressUtils.setDevice(info.Height * 7, info.Width * 7);
                canvas.Clear();

                float upperPadding = progressUtils.getFactoredHeight(uPadding);
                int centerX = info.Width / 2;
                float radius = progressUtils.getFactoredHeight(side);
                int left = (int)(centerX - radius);
                int top = (int)(radius - radius + upperPadding);
                int right = (int)(centerX + radius);
                int bottom = (int)(radius + radius + upperPadding);

                using SKPaint backPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Colors.Transparent.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                using SKPaint valuePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Colors.Red.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };

                SKRect arcRect = new SKRect(left, top, right, bottom);
                using SKPath backPath = new SKPath();
                // Skia measures these angles in degrees, clockwise from the positive x-axis.
                backPath.AddArc(arcRect, startAngle, sweepAngle);
                canvas.DrawPath(backPath, backPaint);

                using SKPath valuePath = new SKPath();
                // The value arc starts at the same angle and sweeps the slider's value in degrees,
                // so a slider value of 90 draws a quarter circle.
                valuePath.AddArc(arcRect, startAngle, (float)sweepAngleSlider2.Value);
                canvas.DrawPath(valuePath, valuePaint);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same drawing as DrawRadialGauge2Async but driven by sweepAngleSlider1. Geometry changes
        /// must be made in both methods to keep the gauges aligned.
        /// </summary>
        private async Task DrawRadialGauge1Async()
        {
            try
            {
                SKImageInfo info = args.Info;
                SKCanvas canvas = args.Surface.Canvas;
                progressUtils.setDevice(info.Height * 7, info.Width * 7);
                canvas.Clear();

                float upperPadding = progressUtils.getFactoredHeight(uPadding);
                int centerX = info.Width / 2;
                float radius = progressUtils.getFactoredHeight(side);
                int left = (int)(centerX - radius);
                int top = (int)(radius - radius + upperPadding);
                int right = (int)(centerX + radius);
                int bottom = (int)(radius + radius + upperPadding);

                using SKPaint backPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Colors.Transparent.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                using SKPaint valuePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Colors.Red.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };

                SKRect arcRect = new SKRect(left, top, right, bottom);
                using SKPath backPath = new SKPath();
                backPath.AddArc(arcRect, startAngle, sweepAngle);
                canvas.DrawPath(backPath, backPaint);

                using SKPath valuePath = new SKPath();
                // Only the slider differs from gauge 2, so a slider value of 0 leaves only the
                // transparent background arc.
                valuePath.AddArc(arcRect, startAngle, (float)sweepAngleSlider1.Value);
                canvas.DrawPath(valuePath, valuePaint);
            }
            catch
            {
            }
        }
    }
}
