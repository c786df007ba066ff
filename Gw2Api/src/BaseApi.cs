using System;
using System.Collections.Generic;
using System.Threading;

namespace Gw2Api
{
    /// <summary>
    /// One change that a poll found.
    /// </summary>
    public abstract class BaseDiff
    {
    }

    /// <summary>
    /// A poll every few seconds while auto update is on, raising Update after each poll with the
    /// changes that poll found, even when it found none.
    /// </summary>
    public abstract class BaseApi
    {
        public delegate void UpdateHandler(List<BaseDiff> diffs);
        public event UpdateHandler Update;

        private static readonly TimeSpan PollInterval = new TimeSpan(0, 0, 5);
        private readonly object _timerLock = new object();
        private Timer _timer;
        private int _polling;

        /// <summary>
        /// Every window's map control turns this on, so a second call with true keeps the one
        /// timer that is already running.
        /// </summary>
        public void SetAutoUpdate(bool autoUpdate)
        {
            lock (_timerLock)
            {
                if (autoUpdate && null == _timer)
                {
                    _timer = new Timer(TimerTick, null, TimeSpan.Zero, PollInterval);
                }
                else if (!autoUpdate && null != _timer)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        protected abstract List<BaseDiff> Poll();

        private void TimerTick(object state)
        {
            // A tick that comes while the last poll is still running is skipped.
            if (Interlocked.Exchange(ref _polling, 1) == 1) return;
            try
            {
                List<BaseDiff> diffs = Poll();
                if (null != Update)
                {
                    Update(diffs);
                }
            }
            finally
            {
                _polling = 0;
            }
        }
    }
}
