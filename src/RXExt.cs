/*
 * Rx helpers the game uses beside UniRx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public static class RXExt {
    public static IObservable<bool> Or(this IObservable<bool> a, IObservable<bool> b) {
        return a.CombineLatest(b, (l, r) => l || r);
    }

    public static IObservable<bool> And(this IObservable<bool> a, IObservable<bool> b) {
        return a.CombineLatest(b, (l, r) => l && r);
    }

    // The latest values of all sources, once each has one, passed through selector.
    public static IObservable<R> CombineLatest<T, R>(this IEnumerable<IObservable<T>> sources, Func<IList<T>, R> selector) {
        return sources.CombineLatest().Select(selector);
    }

    // Any error, whatever its type, continues with the observable that handler gives.
    public static IObservable<T> Catch<T>(this IObservable<T> source, Func<Exception, IObservable<T>> handler) {
        return source.Catch<T, Exception>(handler);
    }

    // An exception thrown by a subscriber's OnNext goes to its OnError instead of up the source.
    public static IObservable<T> CatchObserverErrors<T>(this IObservable<T> source) {
        return Observable.Create<T>(observer => source.Subscribe(
            value => {
                try {
                    observer.OnNext(value);
                } catch (Exception e) {
                    observer.OnError(e);
                }
            },
            observer.OnError,
            observer.OnCompleted));
    }

    public static IObservable<int> ObserveCountChanged<T>(this ReactiveCollection<T> collection, bool notifyInitialValue) {
        return collection.ObserveCountChanged(notifyInitialValue);
    }

    public static IDisposable SubscribeToText(this IObservable<string> source, TextMesh text) {
        return source.Subscribe(value => text.text = value);
    }

    // Destroys the object and at once ends what was tied to it with AddTo, even if it never ran.
    public static void DestroyAndNotify(this GameObject go) {
        var trigger = go.GetComponent<UniRx.Triggers.ObservableDestroyTrigger>();
        if (trigger != null) {
            trigger.ForceRaiseOnDestroy();
        }
        UnityEngine.Object.Destroy(go);
    }
}
