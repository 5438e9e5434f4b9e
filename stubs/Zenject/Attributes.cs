// Replacement for Zenject: the [Inject] and [PostInject] attributes and the IInitializable / resolve-error types.
namespace Zenject
{
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class InjectAttribute : System.Attribute
	{
		public InjectAttribute() { }
		public InjectAttribute(string id) { Id = id; }
		public string Id { get; set; }
	}

	[System.AttributeUsage(System.AttributeTargets.Method)]
	public class PostInjectAttribute : System.Attribute { }

	public interface IInitializable
	{
		void Initialize();
	}

	public class ZenjectResolveException : System.Exception
	{
		public ZenjectResolveException(string message) : base(message) { }
	}
}
