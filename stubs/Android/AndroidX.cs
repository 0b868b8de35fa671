// Stand-in for the Android device's API (Mono.Android): AndroidX.AppCompat.App (the AndroidX library on the device).
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
