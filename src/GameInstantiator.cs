/*
 * Clones a prefab, loaded by name through Resources or passed as a prototype, and injects Zenject
 * dependencies into the copy. Every overload ends in the single-argument clone, and the callers
 * then set position and rotation.
 */
using UnityEngine;
using Zenject;

public class GameInstantiator {
	[Inject] DiContainer Container;
	public GameObject Instantiate(string name) {
		return Instantiate(Resources.Load(name) as GameObject);
	}
	public GameObject Instantiate(string name, Vector3 position, Quaternion rotation) {
		return Instantiate(Resources.Load(name) as GameObject, position, rotation);
	}

	public GameObject Instantiate(GameObject prototype, Vector3 position, Quaternion rotation) {
		GameObject go = Instantiate(prototype, position);
		go.transform.rotation = rotation;
		return go;
	}
	public GameObject Instantiate(GameObject prototype, Vector3 position) {
		GameObject go = Instantiate(prototype);
		go.transform.position = position;
		return go;
	}

	public GameObject Instantiate(GameObject prototype) {
		GameObject go = GameObject.Instantiate(prototype);
		// Injection runs before the calling overloads set position and rotation.
		Container.InjectGameObject(go);
		return go;
	}
}
