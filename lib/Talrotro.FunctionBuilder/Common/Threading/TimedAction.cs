using System;
using System.Windows.Threading;

namespace Talrotro.FunctionBuilder.Common.Threading
{
    /// <summary>
    /// Runs <see cref="Action"/> on <see cref="ActionDispatcher"/> once <see cref="Delay"/> has passed
    /// since the last <see cref="DoTimedAction"/>, so a burst of calls gives one run. The data of each
    /// call replaces the held data, or, when <see cref="CoalesceDataFunc"/> is set, is merged with it as
    /// CoalesceDataFunc(heldData, newData); the held data is default(T) before the first call and is
    /// kept after a run.
    /// </summary>
    public class TimedAction<T> : IDisposable
    {
        private readonly object _sync = new object();
        private DispatcherTimer _timer;
        private T _data;

        public Action<T> Action { get; set; }

        public Func<T, T, T> CoalesceDataFunc { get; set; }

        /// <summary>Where the action runs; the dispatcher of the thread that made this object unless set.</summary>
        public Dispatcher ActionDispatcher { get; set; } = Dispatcher.CurrentDispatcher;

        public TimeSpan Delay { get; set; }

        /// <summary>True from a DoTimedAction until the action has started or Stop was called.</summary>
        public bool IsRunning
        {
            get
            {
                lock (_sync)
                {
                    return _timer != null && _timer.IsEnabled;
                }
            }
        }

        public void DoTimedAction(T data)
        {
            lock (_sync)
            {
                _data = CoalesceDataFunc != null ? CoalesceDataFunc(_data, data) : data;
                if (_timer == null)
                {
                    _timer = new DispatcherTimer(DispatcherPriority.Normal, ActionDispatcher);
                    _timer.Tick += OnTick;
                }
                _timer.Stop();
                _timer.Interval = Delay;
                _timer.Start();
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _timer?.Stop();
            }
        }

        /// <summary>Stops the timer and lets it go; nothing runs afterwards unless DoTimedAction is called again.</summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Tick -= OnTick;
                    _timer = null;
                }
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            T data;
            lock (_sync)
            {
                if (_timer == null || !_timer.IsEnabled)
                {
                    return;
                }
                _timer.Stop();
                data = _data;
            }
            Action?.Invoke(data);
        }
    }
}
