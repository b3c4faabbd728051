// Stands in for Android's main (UI) thread and its Looper, and for MAUI's Android dispatcher
// (IDispatcherProvider, IDispatcher, IDispatcherTimer): one thread with a SynchronizationContext that
// runs what is posted to it, in order.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Android
{
    internal sealed class UiLoop
    {
        readonly BlockingCollection<Action> _queue = new();
        readonly Thread _thread;

        public UiLoop()
        {
            Dispatcher = new UiDispatcher(this);
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public UiDispatcher Dispatcher { get; }
        public bool IsCurrent => Thread.CurrentThread == _thread;
        public bool IsRunning => !_queue.IsAddingCompleted;

        public bool Post(Action action)
        {
            try { _queue.Add(action); return true; }
            catch (InvalidOperationException) { return false; }
        }

        /// <summary>Stops taking work; what is running finishes, what is queued is dropped.</summary>
        public void Stop() => _queue.CompleteAdding();

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                if (!IsRunning) break;
                try { action(); }
                catch (Exception e) { Phone.CrashApp(e); }
            }
        }
    }

    internal sealed class UiSynchronizationContext : SynchronizationContext
    {
        readonly UiLoop _loop;
        public UiSynchronizationContext(UiLoop loop) { _loop = loop; }
        public override void Post(SendOrPostCallback d, object state) => _loop.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (_loop.IsCurrent) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            if (!_loop.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }))
                throw new InvalidOperationException("Die App läuft nicht mehr.");
            done.Wait();
            if (error != null) throw error;
        }
        public override SynchronizationContext CreateCopy() => this;
    }

    internal sealed class UiDispatcherProvider : IDispatcherProvider
    {
        readonly UiLoop _loop;
        public UiDispatcherProvider(UiLoop loop) { _loop = loop; }
        public IDispatcher GetForCurrentThread() => _loop.IsCurrent ? _loop.Dispatcher : null;
    }

    internal sealed class UiDispatcher : IDispatcher
    {
        readonly UiLoop _loop;
        public UiDispatcher(UiLoop loop) { _loop = loop; }
        public bool IsDispatchRequired => !_loop.IsCurrent;
        public bool Dispatch(Action action) => _loop.Post(action);

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            if (!_loop.IsRunning) return false;
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); _loop.Post(action); }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(delay, Timeout.InfiniteTimeSpan);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new UiDispatcherTimer(_loop);
    }

    /// <summary>Ticks on the UI thread every Interval while started.</summary>
    internal sealed class UiDispatcherTimer : IDispatcherTimer
    {
        readonly UiLoop _loop;
        readonly Timer _timer;
        int _generation;

        public UiDispatcherTimer(UiLoop loop)
        {
            _loop = loop;
            _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            IsRunning = true;
            Interlocked.Increment(ref _generation);
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            _timer.Change(Interval, period);
        }

        public void Stop()
        {
            IsRunning = false;
            Interlocked.Increment(ref _generation);
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        void OnTimer(object _)
        {
            var gen = Volatile.Read(ref _generation);
            if (!_loop.Post(() =>
            {
                if (!IsRunning || gen != _generation) return;
                if (!IsRepeating) IsRunning = false;
                Tick?.Invoke(this, EventArgs.Empty);
            }))
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
