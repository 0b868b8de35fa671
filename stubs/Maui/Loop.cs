// Stand-in for Android's main Looper behind MAUI's dispatcher: one loop thread runs all UI work; timers tick on it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Phone
{
    /// <summary>
    /// Dispatch only enqueues an action. The thread that Start launches runs the queue in order and
    /// installs a SynchronizationContext, so awaits on that thread resume there. Timers post their
    /// ticks to the same queue.
    /// </summary>
    public sealed class Loop : IDispatcherProvider, IDispatcher
    {
        public static readonly Loop Main = new Loop();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        Loop()
        {
            thread = new Thread(Run) { IsBackground = true };
        }

        public static void Start()
        {
            DispatcherProvider.SetCurrent(Main);
            Main.thread.Start();
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        // Runs the action on the loop thread and waits for it; its exception is thrown here.
        public void Invoke(Action action)
        {
            var done = new TaskCompletionSource();
            Dispatch(() =>
            {
                try { action(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        public bool IsDispatchRequired => Thread.CurrentThread != thread;

        public bool Dispatch(Action action)
        {
            queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new LoopTimer();

        public IDispatcher GetForCurrentThread() => this;

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Main.Dispatch(() => d(state));
        }

        class LoopTimer : IDispatcherTimer
        {
            Timer timer;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning { get; private set; }
            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                IsRunning = true;
                timer = new Timer(_ => Main.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                IsRunning = false;
                timer?.Dispose();
            }

            void OnTick()
            {
                if (!IsRunning)
                {
                    return;
                }
                if (!IsRepeating)
                {
                    Stop();
                }
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
