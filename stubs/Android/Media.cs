// Stand-in for the Android device's API (Mono.Android): Android.Media and Android.Media.Audiofx.
// Playing a loaded sound prints "sound"; the phone is an Android 13 one with a haptic generator.
using Android.Content;

namespace Android.Media
{
    public class SoundPool
    {
        int loaded;

        SoundPool()
        {
        }

        public class Builder
        {
            public Builder SetMaxStreams(int maxStreams) => this;

            public SoundPool Build() => new SoundPool();
        }

        public int Load(Context context, int resId, int priority)
        {
            return ++loaded;
        }

        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            if (soundID < 1 || soundID > loaded)
            {
                return 0;
            }
            Console.WriteLine("sound");
            return soundID;
        }
    }
}

namespace Android.Media.Audiofx
{
    public class HapticGenerator
    {
        public static bool IsAvailable => true;
    }
}
