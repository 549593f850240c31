// Stand-in for Silverlight's UI thread: System.Windows.Threading.Dispatcher, DispatcherTimer and
// System.Windows.Deployment. One UI thread that the host (or a test) pumps: work items queued by
// BeginInvoke (from any thread) and timers run only inside Dispatcher.Run / Wait / RunUntil, on the
// pumping thread, which is the UI thread. Timers run on real time.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        private static readonly Queue<Action> _work = new Queue<Action>();
        internal static readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
        private static Thread _uiThread = Thread.CurrentThread;

        public bool CheckAccess() { return Thread.CurrentThread == _uiThread; }

        public void BeginInvoke(Action a) { Post(a); }

        public void BeginInvoke(Delegate d, params object[] args) { Post(() => d.DynamicInvoke(args)); }

        internal static void Post(Action a)
        {
            lock (_work) { _work.Enqueue(a); Monitor.PulseAll(_work); }
        }

        /// <summary>The host's pump: runs the queued work and the timers that are due, until none is left.
        /// Returns how many items ran. The calling thread becomes the UI thread.</summary>
        public static int Run()
        {
            return Pump(DateTime.UtcNow);
        }

        /// <summary>Lets the given real time pass on the UI thread, running work and timer ticks as they fall due.</summary>
        public static void Wait(TimeSpan time)
        {
            RunUntil(() => false, time);
        }

        /// <summary>Pumps until the condition holds or the time is over; true if the condition held.</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                Pump(DateTime.UtcNow);
                if (condition()) return true;
                var now = DateTime.UtcNow;
                if (now >= end) return false;
                var next = end;
                lock (_timers) foreach (var t in _timers) if (t.Due < next) next = t.Due;
                var sleep = next - now;
                lock (_work) if (_work.Count == 0 && sleep > TimeSpan.Zero) Monitor.Wait(_work, sleep < TimeSpan.FromMilliseconds(50) ? sleep : TimeSpan.FromMilliseconds(50));
            }
        }

        private static int Pump(DateTime now)
        {
            _uiThread = Thread.CurrentThread;
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UiContext.Instance);
            int ran = 0;
            try
            {
                while (true)
                {
                    Action a = null;
                    lock (_work) if (_work.Count > 0) a = _work.Dequeue();
                    if (a == null)
                    {
                        DispatcherTimer due = null;
                        lock (_timers) foreach (var t in _timers) if (t.Due <= now && (due == null || t.Due < due.Due)) due = t;
                        if (due == null) return ran;
                        due.Due += due.Interval > TimeSpan.Zero ? due.Interval : TimeSpan.FromMilliseconds(1);
                        a = due.RaiseTick;
                    }
                    ran++;
                    try { a(); }
                    catch (Exception e) { if (!Application.RaiseUnhandled(e)) throw; }
                }
            }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        private sealed class UiContext : SynchronizationContext
        {
            internal static readonly UiContext Instance = new UiContext();
            public override void Post(SendOrPostCallback d, object state) { Dispatcher.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) { d(state); }
            public override SynchronizationContext CreateCopy() { return this; }
        }
    }

    public class DispatcherTimer
    {
        private TimeSpan _interval;
        internal DateTime Due;

        public TimeSpan Interval
        {
            get { return _interval; }
            set { _interval = value; Due = DateTime.UtcNow + value; }
        }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + _interval;
            lock (Dispatcher._timers) if (!IsEnabled) Dispatcher._timers.Add(this);
            IsEnabled = true;
        }

        public void Stop()
        {
            lock (Dispatcher._timers) Dispatcher._timers.Remove(this);
            IsEnabled = false;
        }

        internal void RaiseTick()
        {
            if (IsEnabled && Tick != null) Tick(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows
{
    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }
}
