// Stand-in for the Android device's API (Mono.Android): Android.Content and Android.Content.Res.
// StartActivity prints "open <uri>"; of the browsers only Chrome is installed.
using Android.Content.Res;
using Android.Views;

namespace Android.Content
{
    public class Context
    {
        static readonly Resources resources = new Resources();
        static readonly string[] installedPackages = { "com.android.chrome" };

        public Resources Resources => resources;
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public object GetSystemService(string name)
        {
            // Any name but the layout inflater gives null here, where Android returns the named
            // system service, such as the vibrator.
            return name == "layout_inflater" ? new LayoutInflater(this) : null;
        }

        public void StartActivity(Intent intent)
        {
            if (intent.Package != null && !installedPackages.Contains(intent.Package))
            {
                throw new ActivityNotFoundException();
            }
            Console.WriteLine("open " + intent.Data);
        }
    }

    public class ContentResolver
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Data = uri;
        }

        public Android.Net.Uri Data { get; }
        public string Package { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            // The flags are dropped here, while Android stores them on the intent.
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }
    }

    public class ActivityNotFoundException : Exception
    {
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode
    {
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public class Configuration
    {
        public UiMode UiMode { get; } = UiMode.NightNo;
    }
}
