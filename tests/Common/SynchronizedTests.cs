/*
 * Checks that list change events and multimedia timer ticks run on the thread of the
 * ISynchronizeInvoke they are given, and that timers stop as told. OwnerThread plays the part of a
 * form: one thread runs queued work in order. BeginInvoke queues without waiting, Invoke waits for
 * the result, and Dispose closes the queue so the thread's loop ends.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Common;
using Xunit;

namespace Tests.Common
{
    public class SynchronizedTests
    {
        // Runs what it is handed on its own thread, as a form does on the UI thread.
        private class OwnerThread : ISynchronizeInvoke, IDisposable
        {
            private readonly System.Collections.Concurrent.BlockingCollection<Action> mWork = new System.Collections.Concurrent.BlockingCollection<Action>();
            private readonly Thread mThread;

            public OwnerThread()
            {
                // GetConsumingEnumerable blocks while the queue is empty and finishes once
                // CompleteAdding is called, so the thread lives until Dispose.
                mThread = new Thread(() => { foreach (var work in mWork.GetConsumingEnumerable()) work(); });
                mThread.Start();
            }

            public int ThreadId => mThread.ManagedThreadId;
            /// <summary>
            /// True on every thread but the owner's, which is how callers tell that they must
            /// marshal.
            /// </summary>
            public bool InvokeRequired => Thread.CurrentThread != mThread;

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                mWork.Add(() => method.DynamicInvoke(args));
                return null;
            }

            public object Invoke(Delegate method, object[] args)
            {
                var done = new ManualResetEventSlim();
                object result = null;
                mWork.Add(() => { result = method.DynamicInvoke(args); done.Set(); });
                done.Wait();
                return result;
            }

            public object EndInvoke(IAsyncResult result) => null;

            public void Dispose() => mWork.CompleteAdding();
        }

        [Fact]
        public void ListChangesOfAnyThreadReachTheOwnersThread()
        {
            using (var owner = new OwnerThread())
            {
                // Built with the owner, so ListChanged is expected on the owner's thread whichever
                // thread changes an item.
                var list = new SyncList<AutoResponseStaticVariable>(owner);
                list.Add(new AutoResponseStaticVariable() { Name = "A" });
                int raisedOn = 0;
                list.ListChanged += (s, e) => raisedOn = Thread.CurrentThread.ManagedThreadId;

                // Changing a property of an item, not the list itself, raises ListChanged here,
                // starting from the test thread.
                list[0].Value = "1";

                Assert.Equal(owner.ThreadId, raisedOn);
            }
        }

        [Fact]
        public void PeriodicTimerTicksUntilStoppedOnTheOwnersThread()
        {
            using (var owner = new OwnerThread())
            {
                var timer = new Multimedia.Timer() { Mode = Multimedia.TimerMode.Periodic, Period = 10, SynchronizingObject = owner };
                int ticks = 0;
                bool offThread = false;
                var threeTicks = new ManualResetEventSlim();
                timer.Tick += (s, e) =>
                {
                    // Interlocked, because ticks run on the owner's thread while the test thread
                    // reads the count.
                    offThread |= Thread.CurrentThread.ManagedThreadId != owner.ThreadId;
                    if (Interlocked.Increment(ref ticks) == 3) threeTicks.Set();
                };

                timer.Start();
                Assert.True(threeTicks.Wait(5000));
                timer.Stop();
                int ticksAtStop = ticks;
                Thread.Sleep(200);

                Assert.False(offThread);
                Assert.False(timer.IsRunning);
                // One tick already queued on the owner's thread before Stop may still run, so one
                // extra is allowed.
                Assert.InRange(ticks, ticksAtStop, ticksAtStop + 1);
            }
        }

        [Fact]
        public void OneShotTimerTicksOnce()
        {
            // Mode is left at its default, which this test expects to be one-shot. Without a
            // SynchronizingObject the tick runs off the test thread, hence Interlocked.
            var timer = new Multimedia.Timer() { Period = 10 };
            int ticks = 0;
            var ticked = new ManualResetEventSlim();
            timer.Tick += (s, e) => { Interlocked.Increment(ref ticks); ticked.Set(); };

            timer.Start();
            Assert.True(ticked.Wait(5000));
            Thread.Sleep(200);

            Assert.Equal(1, ticks);
            Assert.False(timer.IsRunning);
        }
    }
}
