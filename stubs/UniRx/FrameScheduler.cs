// Replacement for UniRx over System.Reactive: the main-thread scheduler, pumped once a frame by EngineHost.Updating on scaled Time.time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    // Like UniRx's Scheduler.MainThread (coroutines with WaitForSeconds): work runs on a later frame than the one
    // it was scheduled on, once scaled Time.time has reached its due time; a periodic action runs at most once a frame.
    internal sealed class FrameScheduler : IScheduler, ISchedulerPeriodic, IServiceProvider
    {
        internal static readonly FrameScheduler Instance = new FrameScheduler();
        static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        sealed class Work { public double Due; public long Frame; public Action Run; }

        readonly List<Work> queue = new List<Work>();
        long frames;
        bool pumping, hooked;

        public DateTimeOffset Now => Epoch + TimeSpan.FromSeconds(Time.time);

        // run goes once, on the first later frame at which Time.time >= now + delay; disposing cancels it.
        internal IDisposable Enqueue(TimeSpan delay, Action run)
        {
            if (!hooked) { hooked = true; EngineHost.Updating += Pump; }
            var w = new Work { Due = Time.time + delay.TotalSeconds, Frame = pumping ? frames : frames + 1, Run = run };
            queue.Add(w);
            return Disposable.Create(() => { w.Run = null; queue.Remove(w); });
        }

        void Pump()
        {
            frames++;
            pumping = true;
            try
            {
                double now = Time.time;
                var due = queue.Where(w => w.Frame < frames && w.Due <= now).OrderBy(w => w.Due).ToList();
                foreach (var w in due) queue.Remove(w);
                foreach (var w in due)
                {
                    var run = w.Run;
                    w.Run = null;
                    if (run != null) EngineHost.Guard(run);
                }
            }
            finally { pumping = false; }
        }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
            => Schedule(state, TimeSpan.Zero, action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
            => Schedule(state, dueTime - Now, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var inner = new SingleAssignmentDisposable();
            var work = Enqueue(dueTime, () => inner.Disposable = action(this, state));
            return StableCompositeDisposable.Create(work, inner);
        }

        // As UniRx's WaitForSeconds loop: the next run is due one period after the frame of the last one.
        // An exception from the action ends the periodic work (as it ends a Unity coroutine).
        public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
        {
            var next = new SerialDisposable();
            Action tick = null;
            tick = () => { state = action(state); next.Disposable = Enqueue(period, tick); };
            next.Disposable = Enqueue(period, tick);
            return next;
        }

        // Every frame from the next one on.
        internal IDisposable EveryFrame(Action action) => SchedulePeriodic(0, TimeSpan.Zero, s => { action(); return s; });

        public object GetService(Type serviceType) => serviceType == typeof(ISchedulerPeriodic) ? this : null;
    }
}
