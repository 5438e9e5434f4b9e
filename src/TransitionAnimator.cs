/*
 * Runs a scene transition as a reactive state machine: StartTransition and EndTransition set start
 * and finish, which fire the Animator's loading triggers, and the animation reports back through
 * Started and Finished. A timed chain then moves start to started and finish to finished, and
 * callers wait on OnceStarted or OnceFinished.
 */
using UnityEngine;
using UniRx;
using System;
using Zenject;

public class TransitionAnimator : MonoBehaviour
{
    [Inject]
    private GameSettings settings;

    public enum states
    {
        notinitialized,
        start,
        animation_started,
        started,
        finish,
        animation_finished,
        finished,
    }

    public ReactiveProperty<states> State = new ReactiveProperty<states>(states.notinitialized);

    public GameObject Container;

    public float DelayIdleSeconds = 0.5f;
    public float ForceIdleSeconds = 2.5f;

    public float DelayFinishedSeconds = 0.5f;
    public float ForceFinishedSeconds = 5.0f;

    [PostInject]
    private void Init()
    {
        // Wires the subscriptions only once, while State still holds its initial value.
        if(State.Value != states.notinitialized) { return; }

        State.Where(s => s == states.start)
            .Subscribe(_ =>
            {
                // Keeps the transition container alive across the scene load it covers.
                GameObject.DontDestroyOnLoad(Container);

                var animator = GetComponent<Animator>();
                animator.SetTrigger("LoadingStart");
            }).AddTo(this);

        State.Where(s => s == states.finish)
            .Subscribe(_ =>
            {
                var animator = GetComponent<Animator>();
                animator.SetTrigger("LoadingEnd");

            }).AddTo(this);

        // started comes DelayIdleSeconds after the animation reports, or ForceIdleSeconds after
        // start if it never does, whichever is first; Switch drops a pending timer when start is
        // set again. With defaults, a report at 1.2 s gives started at 1.7 s, and no report gives
        // 2.5 s.
        State.Where(s => s == states.start)
            .Select(_ =>
                State.Where(s => s == states.animation_started)
                    .Take(1)
                    .Delay(TimeSpan.FromSeconds(DelayIdleSeconds))
                    .Merge(
                        Observable.Return(states.animation_started)
                            .Delay(TimeSpan.FromSeconds(ForceIdleSeconds))
                    ).Take(1)
            ).Switch()
            .Subscribe(_ =>
            {
                State.Value = states.started;
            }).AddTo(this);

        // Same race for finishing, with 0.5 and 5 second defaults.
        State.Where(s => s == states.finish)
            .Select(_ =>
                State.Where(s => s == states.animation_finished)
                    .Take(1)
                    .Delay(TimeSpan.FromSeconds(DelayFinishedSeconds))
                    .Merge(
                        Observable.Return(states.animation_finished)
                            .Delay(TimeSpan.FromSeconds(ForceFinishedSeconds))
                    ).Take(1)
            ).Switch()
            .Subscribe(_ =>
            {
                State.Value = states.finished;
            }).AddTo(this);
    }

    public void StartTransition()
    {
        State.Value = states.start;

        // kick us off!
    }

    public void EndTransition()
    {
        State.Value = states.finish;

        // kick us off!
    }

    public void Started()
    {
        // starting animation has ended.. okay to switch scenes
        if(State.Value == states.start)
        {
            State.Value = states.animation_started;
        }
    }

    public void Finished()
    {
        // completion animation has ended.. okay to switch scenes
        if(State.Value == states.finish)
        {
            State.Value = states.animation_finished;
        }
    }

    public IObservable<states> OnceStarted()
    {
        // State replays its current value on subscribe, so a caller arriving after started gets it
        // at once.
        return State.Where(s => s == states.started)
            .Take(1);
    }

    public IObservable<states> OnceFinished()
    {
        return State.Where(s => s == states.finished)
            .Take(1);
    }

    public static TransitionAnimator FromGameObject(GameObject obj)
    {
        // Expects a direct child named cloudParent carrying this component.
        return obj.transform.Find("cloudParent").gameObject.GetComponent<TransitionAnimator>();
    }
}
