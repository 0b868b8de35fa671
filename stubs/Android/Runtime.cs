// Stand-in for the Android device's API (Mono.Android): Android.Runtime.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }
}
