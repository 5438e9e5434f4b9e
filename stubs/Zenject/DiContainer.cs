// Replacement for Zenject's DiContainer (old ToSingle/ToInstance API): bindings, lazy singletons, field injection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
	public class DiContainer
	{
		private class Binding
		{
			public Type Contract;
			public string Id;
			public Type Concrete;   // set for singletons
			public object Instance; // set for instances
		}

		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private readonly List<Binding> bindings = new List<Binding>();
		private readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
		private readonly HashSet<object> injected = new HashSet<object>(ReferenceEqualityComparer.Instance);

		public BinderGeneric<T> Bind<T>()
		{
			return new BinderGeneric<T>(this, null);
		}

		public BinderGeneric<T> Bind<T>(string id)
		{
			return new BinderGeneric<T>(this, id);
		}

		public void BindAllInterfacesToSingle<T>() where T : class
		{
			foreach (Type contract in typeof(T).GetInterfaces())
				AddBinding(contract, null, typeof(T), null);
		}

		internal void AddBinding(Type contract, string id, Type concrete, object instance)
		{
			bindings.Add(new Binding { Contract = contract, Id = id, Concrete = concrete, Instance = instance });
		}

		public T Resolve<T>()
		{
			return (T)Resolve(typeof(T), null, null);
		}

		private object Resolve(Type type, string id, Type wantedBy)
		{
			List<Binding> matches = bindings.FindAll(b => b.Contract == type && b.Id == id);
			if (matches.Count == 0 && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				foreach (Binding b in bindings.FindAll(b => b.Contract == element && b.Id == id))
					list.Add(Instantiate(b));
				return list;
			}
			if (matches.Count != 1)
				throw new ZenjectResolveException((matches.Count == 0 ? "Unable to resolve type '" : "Found multiple matches for type '")
					+ type.Name + "'" + (id == null ? "" : " with ID '" + id + "'")
					+ (wantedBy == null ? "" : " while building object with type '" + wantedBy.Name + "'"));
			return Instantiate(matches[0]);
		}

		private object Instantiate(Binding b)
		{
			if (b.Concrete == null)
				return b.Instance;
			object single;
			if (!singletons.TryGetValue(b.Concrete, out single))
			{
				// Only a parameterless constructor is called; Zenject would also inject
				// constructor parameters, here dependencies arrive only through [Inject] fields.
				single = Activator.CreateInstance(b.Concrete, true);
				singletons[b.Concrete] = single;
				Inject(single);
			}
			return single;
		}

		public void Inject(object obj)
		{
			injected.Add(obj);
			List<Type> types = new List<Type>();
			for (Type t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
				types.Insert(0, t);
			foreach (Type t in types)
				foreach (FieldInfo field in t.GetFields(Members))
				{
					// Only fields are looked at; Zenject also injects into properties marked
					// [Inject].
					InjectAttribute attr = field.GetCustomAttribute<InjectAttribute>();
					if (attr != null)
						field.SetValue(obj, Resolve(field.FieldType, attr.Id, obj.GetType()));
				}
			foreach (Type t in types)
				foreach (MethodInfo method in t.GetMethods(Members))
					if (method.IsDefined(typeof(PostInjectAttribute), false))
						method.Invoke(obj, null);
		}

		public void InjectGameObject(GameObject go)
		{
			foreach (Component c in go.GetComponents<Component>())
				if (c != null && !injected.Contains(c))
					Inject(c);
			Transform tr = go.transform;
			for (int i = 0; i < tr.childCount; i++)
				InjectGameObject(tr.GetChild(i).gameObject);
		}

		internal void InitializeAll()
		{
			HashSet<object> done = new HashSet<object>(ReferenceEqualityComparer.Instance);
			foreach (Binding b in bindings.FindAll(b => b.Contract == typeof(IInitializable)))
			{
				IInitializable i = (IInitializable)Instantiate(b);
				if (i != null && done.Add(i))
					i.Initialize();
			}
		}

		internal void DisposeAll()
		{
			HashSet<object> done = new HashSet<object>(ReferenceEqualityComparer.Instance);
			foreach (Binding b in bindings.FindAll(b => b.Contract == typeof(IDisposable)))
			{
				object single;
				if (b.Concrete != null && singletons.TryGetValue(b.Concrete, out single) && done.Add(single))
					((IDisposable)single).Dispose();
			}
		}
	}

	public class BinderGeneric<TContract>
	{
		private readonly DiContainer container;
		private readonly string id;

		internal BinderGeneric(DiContainer container, string id)
		{
			this.container = container;
			this.id = id;
		}

		public void ToSingle()
		{
			container.AddBinding(typeof(TContract), id, typeof(TContract), null);
		}

		public void ToSingle<TConcrete>() where TConcrete : TContract
		{
			container.AddBinding(typeof(TContract), id, typeof(TConcrete), null);
		}

		public void ToInstance(TContract instance)
		{
			container.AddBinding(typeof(TContract), id, null, instance);
		}
	}
}
