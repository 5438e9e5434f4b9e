// Replacement for Zenject's MonoInstaller: a scene component that adds bindings to its container.
using UnityEngine;

namespace Zenject
{
	public abstract class MonoInstaller : MonoBehaviour
	{
		public DiContainer Container { get; set; }

		public abstract void InstallBindings();
	}
}
