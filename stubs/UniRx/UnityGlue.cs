// Replacement for UniRx over System.Reactive: AddTo, the uGUI helpers and ObservableWWW.
using System;
using System.Reactive;
using System.Reactive.Disposables;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx.Triggers;

namespace UniRx
{
    public static class DisposableExtensions
    {
        // Disposed when the GameObject is destroyed (at once when it is null or already destroyed).
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null)
            {
                disposable.Dispose();
                return disposable;
            }
            return AddTo(disposable, gameObjectComponent.gameObject);
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IDisposable SubscribeToText(this IObservable<string> source, Text text)
            => source.Subscribe(x => text.text = x);

        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text)
            => source.Subscribe(x => text.text = x.ToString());

        public static IDisposable SubscribeToInteractable(this IObservable<bool> source, Selectable selectable)
            => source.Subscribe(x => selectable.interactable = x);

        public static IObservable<Unit> OnClickAsObservable(this Button button)
            => Observable.Create<Unit>(o =>
            {
                UnityAction h = () => o.OnNext(Unit.Default);
                button.onClick.AddListener(h);
                return Disposable.Create(() => button.onClick.RemoveListener(h));
            });
    }

    /// <summary>
    /// Its message is only the WWW's error text; UniRx's WWWErrorException also carries the status
    /// code, response headers and response text.
    /// </summary>
    public class WWWErrorException : Exception
    {
        public WWWErrorException(WWW www) : base(www.error)
        {
        }
    }

    public static class ObservableWWW
    {
        // Cold: each subscription makes a WWW and polls it once a frame; an error goes to OnError as WWWErrorException.
        public static IObservable<WWW> GetWWW(string url)
            => Observable.Create<WWW>(o =>
            {
                var www = new WWW(url);
                Func<bool> finished = () =>
                {
                    if (!www.isDone) return false;
                    if (!string.IsNullOrEmpty(www.error)) o.OnError(new WWWErrorException(www));
                    else { o.OnNext(www); o.OnCompleted(); }
                    return true;
                };
                if (finished()) return Disposable.Empty;
                var poll = new SingleAssignmentDisposable();
                poll.Disposable = FrameScheduler.Instance.EveryFrame(() => { if (finished()) poll.Dispose(); });
                return poll;
            });
    }
}
