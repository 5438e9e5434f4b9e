// Replacement for UniRx over System.Reactive: UniRx.Triggers (destroy, pointer and enable/disable trigger components).
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    // What AddTo ties to a GameObject is disposed by its OnDestroy (sent by the engine on Destroy and scene unload).
    // The triggers make their state in field initializers, so a clone made by Instantiate gets its own.
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        readonly CompositeDisposable disposablesOnDestroy = new CompositeDisposable();

        void OnDestroy() { disposablesOnDestroy.Dispose(); }

        public void ForceRaiseOnDestroy() { OnDestroy(); }

        // Disposed at once when the object was already destroyed.
        public void AddDisposableOnDestroy(IDisposable disposable) { disposablesOnDestroy.Add(disposable); }
    }

    // Base of the event triggers: their streams complete when the object is destroyed.
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        void OnDestroy() { RaiseOnCompletedOnDestroy(); }
        protected abstract void RaiseOnCompletedOnDestroy();
    }

    public class ObservablePointerClickTrigger : ObservableTriggerBase, IPointerClickHandler
    {
        readonly Subject<PointerEventData> onPointerClick = new Subject<PointerEventData>();
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) { onPointerClick.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerClickAsObservable() => onPointerClick;
        protected override void RaiseOnCompletedOnDestroy() { onPointerClick.OnCompleted(); }
    }

    public class ObservablePointerEnterTrigger : ObservableTriggerBase, IPointerEnterHandler
    {
        readonly Subject<PointerEventData> onPointerEnter = new Subject<PointerEventData>();
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) { onPointerEnter.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerEnterAsObservable() => onPointerEnter;
        protected override void RaiseOnCompletedOnDestroy() { onPointerEnter.OnCompleted(); }
    }

    public class ObservablePointerExitTrigger : ObservableTriggerBase, IPointerExitHandler
    {
        readonly Subject<PointerEventData> onPointerExit = new Subject<PointerEventData>();
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) { onPointerExit.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerExitAsObservable() => onPointerExit;
        protected override void RaiseOnCompletedOnDestroy() { onPointerExit.OnCompleted(); }
    }

    // Added on first use, so only later enable/disable transitions are sent.
    public class ObservableEnableTrigger : ObservableTriggerBase
    {
        readonly Subject<Unit> onEnable = new Subject<Unit>();
        readonly Subject<Unit> onDisable = new Subject<Unit>();
        void OnEnable() { onEnable.OnNext(Unit.Default); }
        void OnDisable() { onDisable.OnNext(Unit.Default); }
        public IObservable<Unit> OnEnableAsObservable() => onEnable;
        public IObservable<Unit> OnDisableAsObservable() => onDisable;
        protected override void RaiseOnCompletedOnDestroy() { onEnable.OnCompleted(); onDisable.OnCompleted(); }
    }

    public static class ObservableTriggerExtensions
    {
        static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component == null) component = gameObject.AddComponent<T>();
            return component;
        }

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAddComponent<ObservablePointerClickTrigger>(component.gameObject).OnPointerClickAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAddComponent<ObservablePointerEnterTrigger>(component.gameObject).OnPointerEnterAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerExitAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAddComponent<ObservablePointerExitTrigger>(component.gameObject).OnPointerExitAsObservable();
        }

        public static IObservable<Unit> OnEnableAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.Empty<Unit>();
            return GetOrAddComponent<ObservableEnableTrigger>(gameObject).OnEnableAsObservable();
        }

        public static IObservable<Unit> OnDisableAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.Empty<Unit>();
            return GetOrAddComponent<ObservableEnableTrigger>(gameObject).OnDisableAsObservable();
        }
    }
}
