// Stand-in for the Android device's API (Mono.Android): Android.Util. The display density is the
// stand-in phone's (2.625) and may be set.
namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        public float Density { get; set; } = 2.625f;
    }
}
