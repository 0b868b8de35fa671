// Stand-in for the Android device's API (Mono.Android): Android.App. Application.Context is the
// running application (a plain context before one exists); an activity's window hides its bars
// through Window.InsetsController. Instrumentation lets a host drive an activity's lifecycle.
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; private set; } = new Context();

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            Context = this;
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// In Android, an override of these callbacks that skips the base call ends in a
        /// SuperNotCalledException; here the override runs with no such check.
        /// </summary>
        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
    }

    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public void CallActivityOnStop(Activity activity) => activity.PerformStop();
    }
}
