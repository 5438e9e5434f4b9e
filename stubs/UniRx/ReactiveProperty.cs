// Replacement for UniRx over System.Reactive: ReactiveProperty<T> (UniRx 5.x semantics) and ToReactiveProperty.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace UniRx
{
    // Replays its current value on subscribe; built from a source, it has nothing to replay until the source's first
    // value, and that first value is always sent. Later equal values (EqualityComparer<T>.Default) are not sent again.
    // Not [Serializable] on purpose: the game keeps these as public fields of MonoBehaviours, whose field-initialized
    // instances a serializer would replace.
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        static readonly IEqualityComparer<T> comparer = EqualityComparer<T>.Default;

        T value;
        bool canPublishValueOnSubscribe;
        bool isDisposed;
        Subject<T> publisher;
        IDisposable sourceConnection;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
            canPublishValueOnSubscribe = true;
        }

        public ReactiveProperty(IObservable<T> source)
        {
            sourceConnection = source.Subscribe(new SourceObserver(this));
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (!canPublishValueOnSubscribe)
                {
                    canPublishValueOnSubscribe = true;
                    this.value = value;
                    if (!isDisposed) publisher?.OnNext(value);
                    return;
                }
                if (comparer.Equals(this.value, value)) return;
                this.value = value;
                if (!isDisposed) publisher?.OnNext(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            if (!isDisposed) publisher?.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (isDisposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            if (publisher == null) publisher = new Subject<T>();
            var subscription = publisher.Subscribe(observer);
            if (canPublishValueOnSubscribe) observer.OnNext(value);
            return subscription;
        }

        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            sourceConnection?.Dispose();
            sourceConnection = null;
            var p = publisher;
            publisher = null;
            p?.OnCompleted();
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();

        sealed class SourceObserver : IObserver<T>
        {
            readonly ReactiveProperty<T> parent;
            public SourceObserver(ReactiveProperty<T> parent) { this.parent = parent; }
            public void OnNext(T value) { parent.Value = value; }
            public void OnError(Exception error) { parent.publisher?.OnError(error); }
            public void OnCompleted() { parent.publisher?.OnCompleted(); }
        }
    }

    public static class ReactivePropertyExtensions
    {
        // Subscribes to source at once and stays connected.
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source) => new ReactiveProperty<T>(source);
    }
}
