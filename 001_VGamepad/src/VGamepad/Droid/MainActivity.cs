/*
 * Android launcher activity: after MAUI starts, it hides the status and navigation bars each time
 * a "FullScreen" message arrives from the Application.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace VGamepad
{
    [Activity(MainLauncher = true)]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // IAudio.FullScreen sends "FullScreen" after each dialog: hide the system bars again.
            MessagingCenter.Subscribe<Microsoft.Maui.Controls.Application>(this, "FullScreen", sender =>
            {
                // WindowInsets.Type.SystemBars() covers the status and navigation bars together,
                // so both are hidden in one call.
                Window.InsetsController.Hide(WindowInsets.Type.SystemBars());
            });
        }
    }
}
