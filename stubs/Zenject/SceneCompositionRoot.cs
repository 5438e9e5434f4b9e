// Replacement for Zenject's scene composition root: installs, injects the scene, then initializes.
using UnityEngine;

namespace Zenject
{
	public class SceneCompositionRoot : MonoBehaviour
	{
		public MonoInstaller[] Installers;

		private DiContainer container;

		public DiContainer Container { get { return container; } }

		void Awake()
		{
			container = new DiContainer();
			container.Bind<DiContainer>().ToInstance(container);
			foreach (MonoInstaller installer in Installers)
			{
				installer.Container = container;
				installer.InstallBindings();
			}
			foreach (GameObject root in EngineHost.SceneRoots())
				container.InjectGameObject(root);
			container.InitializeAll();
		}

		void OnDestroy()
		{
			if (container != null)
				container.DisposeAll();
		}
	}
}
