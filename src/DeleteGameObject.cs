/*
 * Destroys the parent or this GameObject one frame later. The subscription ends if this object
 * dies first.
 */
using UnityEngine;
using UniRx;

public class DeleteGameObject : MonoBehaviour {
	public void DeleteObject() {
		Observable.NextFrame().Subscribe( _ => Destroy(transform.parent.gameObject)).AddTo( this);
	}
	public void DeleteThisObject() {
		Observable.NextFrame().Subscribe( _ => Destroy(gameObject)).AddTo( this);
	}
}
