// Stands in for the phone: its one main thread. Work posted from any thread (awaits that resume,
// BeginInvokeOnMainThread, timers, animation ticks) runs here, in order, on the thread that made
// the loop.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Phone
{
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Work, object State, bool Tick)> queue = new BlockingCollection<(SendOrPostCallback, object, bool)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        TimeSpan lastWork, lastTick;
        int operations;

        public MainLoop()
        {
            Thread = Thread.CurrentThread;
            Current = this;
            SetSynchronizationContext(this);
        }

        /// <summary>The loop that the animation ticker and the devices post to.</summary>
        public static new MainLoop Current { get; private set; }

        public Thread Thread { get; }

        /// <summary>An exception that escaped the app's code.</summary>
        public event Action<Exception> Crashed;

        public override void Post(SendOrPostCallback work, object state) => queue.Add((work, state, false));

        /// <summary>An animation tick: work, but not the kind that keeps the phone from being idle.</summary>
        public void PostTick(Action tick) => queue.Add((_ => tick(), null, true));

        public override SynchronizationContext CreateCopy() => this;

        // An async void method (each of the app's handlers) counts as pending until it ends.
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public void RunUntil(Func<bool> done, TimeSpan max)
        {
            var start = clock.Elapsed;
            while (!done() && clock.Elapsed - start < max)
            {
                if (queue.TryTake(out var item, 10))
                {
                    try
                    {
                        item.Work(item.State);
                    }
                    catch (Exception ex)
                    {
                        Crashed?.Invoke(ex);
                    }
                    if (item.Tick)
                        lastTick = clock.Elapsed;
                    else
                        lastWork = clock.Elapsed;
                }
            }
        }

        /// <summary>
        /// Idle: no handler pending and nothing but animation ticks for a moment, or nothing but
        /// ticks for three seconds (an endless animation, as while recording, keeps its handler pending).
        /// </summary>
        public void RunUntilIdle(TimeSpan max)
        {
            lastWork = clock.Elapsed;
            RunUntil(() =>
            {
                var quiet = clock.Elapsed - lastWork;
                return operations == 0 && quiet > TimeSpan.FromMilliseconds(150)
                    || quiet > TimeSpan.FromSeconds(3) && clock.Elapsed - lastTick < TimeSpan.FromMilliseconds(100);
            }, max);
        }

        public void RunFor(TimeSpan time)
        {
            var end = clock.Elapsed + time;
            RunUntil(() => clock.Elapsed >= end, time);
        }
    }
}
