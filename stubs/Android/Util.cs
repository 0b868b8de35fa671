// Stand-in for the Android device's API (Mono.Android): Android.Util. The display density is the
// stand-in phone's (2.625).
namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        public float Density { get; } = 2.625f;
    }
}
