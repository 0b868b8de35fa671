// Stand-in for the Android device's API (Mono.Android): Android.OS (types only).
namespace Android.OS
{
    public sealed class Bundle
    {
    }

    public abstract class Vibrator
    {
    }

    public abstract class VibrationEffect
    {
    }
}
