// Stand-in for the Android device's API (Mono.Android): Android.Provider.Settings. The Android ID
// is 16 hex digits derived from the data folder (env VGAMEPAD_DATA) or the machine name, so it
// stays the same across restarts.
using Android.Content;

namespace Android.Provider
{
    public class Settings
    {
        public class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }
                var data = Environment.GetEnvironmentVariable("VGAMEPAD_DATA");
                var seed = string.IsNullOrEmpty(data) ? Environment.MachineName : Path.GetFullPath(data);
                return Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(seed))).Substring(0, 16);
            }
        }
    }
}
