/*
 * Makes this object copy the target's active state, turning on and off with it, until the target
 * is destroyed.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class EnableWhenTargetEnables : MonoBehaviour
{
    public GameObject target;

	void Awake()
    {
        target.OnEnableAsObservable()
            .Select(_=>true)
            .Merge(target.OnDisableAsObservable().Select(_ => false))
            .Subscribe(enabled => gameObject.SetActive(enabled))
            .AddTo(target);
    }
}
