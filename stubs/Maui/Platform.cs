// Stand-in for MAUI's Android Platform.CurrentActivity (Microsoft.Maui.ApplicationModel): the activity the app runs in.
namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformExtensions
    {
        internal static Android.App.Activity Activity;

        extension(Platform)
        {
            public static Android.App.Activity CurrentActivity => Activity;
        }
    }
}
