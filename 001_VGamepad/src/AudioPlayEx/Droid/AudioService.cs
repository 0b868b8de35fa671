/*
 * Android implementation of IAudio that plays a key-click sound, gives haptic or vibration
 * feedback, opens the instruction document in a browser, reads a device identifier and reports the
 * system light or dark theme. The SoundPool and the click's sound id are created on the first
 * PlayAudioFile call and reused by every later call. Full-screen and touch-listener requests are
 * passed on to MessagingCenter and TouchButtonHandler. Several members return fixed values or have
 * empty bodies.
 */
using Android.Media;
using Android.Media.Audiofx;
using Android.Net.Wifi;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using VGamepad.Droid.CustomRenderers;
using System.Threading.Tasks;
using Android.Provider;
using Android.Content.Res;
using System;
using System.Text;

namespace AudioPlayEx.Droid
{
    public class AudioService : IAudio
    {
        /// <summary>
        /// Built with one stream, so at most one click plays at a time.
        /// </summary>
        SoundPool soundPool;
        /// <summary>
        /// Id returned by Load, reused for every later Play.
        /// </summary>
        int keyClickSoundId;
        WifiManager wifi;
        WifiManager.MulticastLock _multicastLock;

        /// <summary>
        /// Falls back to vibration when no haptic generator exists or the haptic call throws; v is
        /// scaled by ten into milliseconds, so v = 5 vibrates for 50 ms.
        /// </summary>
        public void GiveHaptic(int v)
        {
            try
            {
                if (HapticGenerator.IsAvailable)
                {
                    HapticFeedback.Perform(HapticFeedbackType.Click);
                }
                else
                {
                    Vibration.Vibrate(v * 10);
                }
            }
            catch
            {
                Vibration.Vibrate(v * 10);
            }
        }

        public void PlayAudioFile(string fileName)
        {
            // Any failure is swallowed, so a click that cannot play never reaches the caller.
            try
            {
                if (soundPool == null)  //nur beim 1.mal Anlaufen definieren!
                {
                    soundPool = new SoundPool.Builder().SetMaxStreams(1).Build();
                    keyClickSoundId = soundPool.Load(global::Android.App.Application.Context, _Microsoft.Android.Resource.Designer.Resource.Raw.click, 1);
                    soundPool?.Play(keyClickSoundId, 1f, 1f, 1, 0, 1f);
                }
                else
                {
                    // Arguments are left and right volume 1, priority 1, loop 0 (play once) and
                    // rate 1 (normal speed).
                    soundPool?.Play(keyClickSoundId, 1f, 1f, 1, 0, 1f);
                }
            }
            catch
            {

            }
        }

        public void Vibrate(int v)
        {

        }

        public bool ForceEnabled()
        {

            return false;

        }

        public void FullScreen()
        {
            // This method does no work itself; only subscribers to the "FullScreen" message with
            // the current Application as sender react to it.
            Microsoft.Maui.Controls.MessagingCenter.Send(Microsoft.Maui.Controls.Application.Current, "FullScreen");

        }

        public void GuideUser()
        {
            String url = "https://vgamepad.example/VGamepad-Instruction.pdf";
            Android.Content.Intent i = new Android.Content.Intent(Android.Content.Intent.ActionView,
                Android.Net.Uri.Parse(url));
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            i.SetFlags(Android.Content.ActivityFlags.NewTask);

            // Chrome is tried first, then each listed browser in turn, with each failed start
            // falling through to the next package.
            i.SetPackage("com.android.chrome");
            try
            {
                global::Android.App.Application.Context.StartActivity(i);
            }
            catch
            {
                i.SetPackage("com.sec.android.app.sbrowser");
                try
                {
                    global::Android.App.Application.Context.StartActivity(i);
                }
                catch
                {
                    i.SetPackage("com.huawei.browser");
                    try
                    {
                        global::Android.App.Application.Context.StartActivity(i);
                    }
                    catch 
                    {
                        // None of the listed browsers is there, so any browser opens it; with none
                        // at all the caller has to handle the exception.
                        i.SetPackage(null);
                        global::Android.App.Application.Context.StartActivity(i);

                    }
                }
            }
        }

        public string GetDeviceID()
        {
            try { 
            // Uses the current activity's ContentResolver when there is one, otherwise the
            // application's; if the lookup throws, the device name is returned instead.
            return Settings.Secure.GetString((Microsoft.Maui.ApplicationModel.Platform.CurrentActivity ?? global::Android.App.Application.Context).ContentResolver, Settings.Secure.AndroidId);
            } catch (Exception)
            {
                return Microsoft.Maui.Devices.DeviceInfo.Name;
            }
        }

        public bool IsSandBox()
        {
            return true;
        }

        public Task VibrateAsync(int v)
        {
            return Task.FromResult(0);
        }

        public double GetSafeAreaLeft()
        {
            // All safe-area insets are reported as zero on this platform.
            return 0;
        }

        public double GetSafeAreaRight()
        {
            return 0;
        }

        public double GetSafeAreaBottom()
        {
            return 0;
        }


        public void AddRemoveTouchListener(bool v)
        {
            TouchButtonHandler.AddRemoveTouchListener(v);
        }

        public AppTheme GetCurrentTheme()
        {
            // Determine dark mode setting in Android
            UiMode currentMode = Android.App.Application.Context.Resources.Configuration.UiMode & UiMode.NightMask;
            switch (currentMode)
            {
                case UiMode.NightYes:
                    return AppTheme.Dark;

                case UiMode.NightNo:
                // Undefined or any other night value is treated as light.
                default:
                    return AppTheme.Light;
            }
        }

        public void EnableMultiCast()
        {
        }



    }
}
