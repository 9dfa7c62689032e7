using System;
using System.ComponentModel;

namespace Multimedia
{
    /// <summary>
    /// A millisecond timer, periodic or one-shot. Tick is raised on a thread-pool thread, or on the
    /// SynchronizingObject's thread when one is set. It runs on a managed timer, so Resolution is
    /// only kept: the period is as exact as the system's timer allows.
    /// </summary>
    public class Timer
    {
        private readonly object mLock = new object();
        private System.Threading.Timer mTimer;
        // Counts the starts, so that a tick queued before a Stop or a restart is dropped.
        private int mGeneration;
        private int mPeriod = 1;

        public event EventHandler Tick;

        public TimerMode Mode { get; set; }

        /// <summary>
        /// Milliseconds between ticks, or before the one tick in OneShot mode. A change takes
        /// effect at once on a running timer.
        /// </summary>
        public int Period
        {
            get { return mPeriod; }
            set
            {
                lock (mLock)
                {
                    mPeriod = value;
                    if (IsRunning)
                    {
                        Start();
                    }
                }
            }
        }

        public int Resolution { get; set; } = 1;

        public ISynchronizeInvoke SynchronizingObject { get; set; }

        public bool IsRunning { get; private set; }

        public void Start()
        {
            lock (mLock)
            {
                mTimer?.Dispose();
                int generation = ++mGeneration;
                IsRunning = true;
                mTimer = new System.Threading.Timer(_ => OnTimer(generation), null, mPeriod,
                    (Mode == TimerMode.Periodic) ? mPeriod : System.Threading.Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (mLock)
            {
                mGeneration++;
                IsRunning = false;
                mTimer?.Dispose();
                mTimer = null;
            }
        }

        private void OnTimer(int generation)
        {
            lock (mLock)
            {
                if (generation != mGeneration)
                {
                    return;
                }
                if (Mode == TimerMode.OneShot)
                {
                    IsRunning = false;
                }
            }
            ISynchronizeInvoke synchronizingObject = SynchronizingObject;
            if ((synchronizingObject != null) && synchronizingObject.InvokeRequired)
            {
                synchronizingObject.BeginInvoke((Action)(() => RaiseTick(generation)), null);
            }
            else
            {
                RaiseTick(generation);
            }
        }

        private void RaiseTick(int generation)
        {
            // A Stop between the timer's callback and this call on the owner's thread wins.
            if (generation == mGeneration)
            {
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
