// Replacement for UniRx over System.Reactive: the Observable factories and operators the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        static IScheduler MainThread => FrameScheduler.Instance;

        // System.Reactive wraps the final observer of a chain so that an exception thrown by it disposes the
        // subscription. UniRx lets the exception go up to whoever sent the value and keeps the subscription;
        // subscribing through SubscribeSafe (no safeguard) does the same.
        sealed class Unsafe<T> : IObservable<T>
        {
            readonly IObservable<T> inner;
            public Unsafe(IObservable<T> inner) { this.inner = inner; }
            public IDisposable Subscribe(IObserver<T> observer) => inner.SubscribeSafe(observer);
        }

        static IObservable<T> U<T>(IObservable<T> source) => new Unsafe<T>(source);

        // ---- factories

        public static IObservable<T> Return<T>(T value) => U(Rx.Return(value));
        public static IObservable<T> Never<T>() => Rx.Never<T>();
        public static IObservable<T> Empty<T>() => U(Rx.Empty<T>());

        public static IObservable<long> Interval(TimeSpan period) => U(Rx.Interval(period, MainThread));
        public static IObservable<long> Timer(TimeSpan dueTime) => U(Rx.Timer(dueTime, MainThread));

        // A counter from 0, once a frame from the next frame on (not stopped by Time.timeScale = 0).
        public static IObservable<long> EveryUpdate()
            => Create<long>(o => { long n = 0; return FrameScheduler.Instance.EveryFrame(() => o.OnNext(n++)); });

        public static IObservable<Unit> NextFrame()
            => Create<Unit>(o => FrameScheduler.Instance.Enqueue(TimeSpan.Zero, () => { o.OnNext(Unit.Default); o.OnCompleted(); }));

        // A counter from 0, every intervalFrameCount frames.
        public static IObservable<long> IntervalFrame(int intervalFrameCount)
            => Create<long>(o =>
            {
                long frame = 0, n = 0;
                return FrameScheduler.Instance.EveryFrame(() => { if (++frame % Math.Max(1, intervalFrameCount) == 0) o.OnNext(n++); });
            });

        public static IObservable<bool> EveryApplicationPause()
            => Create<bool>(o =>
            {
                Action<bool> h = paused => EngineHost.Guard(() => o.OnNext(paused));
                EngineHost.Pausing += h;
                return Disposable.Create(() => EngineHost.Pausing -= h);
            });

        // As UniRx: the observer handed to subscribe passes values straight on (an exception from downstream goes back
        // to the caller and the subscription stays), and stops after OnError/OnCompleted.
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new CreateObservable<T>(subscribe);

        sealed class CreateObservable<T> : IObservable<T>
        {
            readonly Func<IObserver<T>, IDisposable> subscribe;
            public CreateObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                var d = new SingleAssignmentDisposable();
                d.Disposable = subscribe(new CreateObserver<T>(observer, d)) ?? Disposable.Empty;
                return d;
            }
        }

        sealed class CreateObserver<T> : IObserver<T>
        {
            readonly IObserver<T> observer;
            readonly IDisposable subscription;
            bool stopped;
            public CreateObserver(IObserver<T> observer, IDisposable subscription) { this.observer = observer; this.subscription = subscription; }
            public void OnNext(T value) { if (!stopped) observer.OnNext(value); }
            public void OnError(Exception error)
            {
                if (stopped) return;
                stopped = true;
                try { observer.OnError(error); } finally { subscription.Dispose(); }
            }
            public void OnCompleted()
            {
                if (stopped) return;
                stopped = true;
                try { observer.OnCompleted(); } finally { subscription.Dispose(); }
            }
        }

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => U(Rx.Merge(sources));
        public static IObservable<T> Merge<T>(IEnumerable<IObservable<T>> sources) => U(Rx.Merge(sources));
        public static IObservable<T> Concat<T>(params IObservable<T>[] sources) => U(Rx.Concat(sources));

        // Fresh list of the latest values once every source has one; with no source it never emits (UniRx).
        public static IObservable<IList<T>> CombineLatest<T>(params IObservable<T>[] sources)
            => sources.Length == 0 ? Never<IList<T>>() : U(Rx.CombineLatest(sources));
        public static IObservable<IList<T>> CombineLatest<T>(this IEnumerable<IObservable<T>> sources) => CombineLatest(sources.ToArray());

        // ---- operators

        // UniRx's Subscribe(onNext) / Subscribe(onNext, onError), for files that do not import System. In files that
        // do, System.Reactive's Subscribe overloads are preferred (this one applies only in its params form): no ambiguity.
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, params Action<Exception>[] onError)
            => source.Subscribe(new Subscriber<T>(onNext, onError.Length > 0 ? onError[0] : null));

        sealed class Subscriber<T> : IObserver<T>
        {
            readonly Action<T> onNext;
            readonly Action<Exception> onError;
            bool stopped;
            public Subscriber(Action<T> onNext, Action<Exception> onError) { this.onNext = onNext; this.onError = onError; }
            public void OnNext(T value) { if (!stopped) onNext(value); }
            public void OnError(Exception error)
            {
                if (stopped) return;
                stopped = true;
                if (onError != null) onError(error); else ExceptionDispatchInfo.Capture(error).Throw();
            }
            public void OnCompleted() { stopped = true; }
        }

        public static IObservable<TResult> Select<TSource, TResult>(this IObservable<TSource> source, Func<TSource, TResult> selector)
            => U(Rx.Select(source, selector));
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => U(Rx.Where(source, predicate));
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => U(Rx.DistinctUntilChanged(source));
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => U(Rx.Skip(source, count));
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => U(Rx.Take(source, count));
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => U(Rx.TakeUntil(source, other));
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => U(Rx.TakeWhile(source, predicate));
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => U(Rx.Switch(sources));
        public static IObservable<T> Merge<T>(this IObservable<T> first, IObservable<T> second) => U(Rx.Merge(first, second));
        public static IObservable<T> Concat<T>(this IObservable<T> first, IObservable<T> second) => U(Rx.Concat(first, second));
        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) => U(Rx.StartWith(source, value));
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => U(Rx.Do(source, onNext));
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => U(Rx.AsObservable(source));

        public static IObservable<TResult> SelectMany<TSource, TResult>(this IObservable<TSource> source, Func<TSource, IObservable<TResult>> selector)
            => U(Rx.SelectMany(source, selector));
        public static IObservable<TResult> SelectMany<TSource, TResult>(this IObservable<TSource> source, Func<TSource, IEnumerable<TResult>> selector)
            => U(Rx.SelectMany(source, selector));
        public static IObservable<TOther> SelectMany<TSource, TOther>(this IObservable<TSource> source, IObservable<TOther> other)
            => U(Rx.SelectMany(source, other));

        // Not blocking: the first value, then completion (an empty source gives InvalidOperationException).
        public static IObservable<T> First<T>(this IObservable<T> source) => U(Rx.FirstAsync(source));

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception
            => U(Rx.Catch(source, errorHandler));

        public static IObservable<TResult> CombineLatest<TLeft, TRight, TResult>(this IObservable<TLeft> left, IObservable<TRight> right, Func<TLeft, TRight, TResult> selector)
            => U(Rx.CombineLatest(left, right, selector));

        // Once every source has completed: the array of their last values (an empty input gives an empty array).
        public static IObservable<T[]> WhenAll<T>(this IEnumerable<IObservable<T>> sources)
        {
            var all = sources.ToArray();
            if (all.Length == 0) return Return(new T[0]);
            return U(Rx.Select(Rx.Zip(all.Select(s => Rx.LastAsync(s))), list => list.ToArray()));
        }

        // Time-based ones run on the frame-pumped scheduler (scaled time; a zero delay arrives on the next frame).
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => U(Rx.Delay(source, dueTime, MainThread));
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => U(Rx.Timeout(source, dueTime, MainThread));
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan) => U(Rx.Buffer(source, timeSpan, MainThread));

        // Runs the coroutine on the hidden persistent host: with publishEveryYield a value at every yield (the first one
        // as soon as it starts), then a value and completion at its end; an exception goes to OnError.
        public static IObservable<Unit> ToObservable(this IEnumerator coroutine, bool publishEveryYield = false)
            => Create<Unit>(o =>
            {
                var cancel = new BooleanDisposable();
                CoroutineHost.Instance.StartCoroutine(Run(coroutine, o, cancel, publishEveryYield));
                return cancel;
            });

        static IEnumerator Run(IEnumerator coroutine, IObserver<Unit> observer, BooleanDisposable cancel, bool publishEveryYield)
        {
            while (true)
            {
                bool hasNext;
                try { hasNext = coroutine.MoveNext(); }
                catch (Exception e)
                {
                    if (!cancel.IsDisposed) observer.OnError(e);
                    yield break;
                }
                if (cancel.IsDisposed) yield break;
                if (!hasNext) break;
                if (publishEveryYield) observer.OnNext(Unit.Default);
                yield return coroutine.Current;
                if (cancel.IsDisposed) yield break;
            }
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }
    }

    // The persistent object UniRx runs its coroutines on (UniRx's MainThreadDispatcher).
    internal sealed class CoroutineHost : MonoBehaviour
    {
        static CoroutineHost instance;

        internal static CoroutineHost Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<CoroutineHost>();
                }
                return instance;
            }
        }
    }
}
