/*
 * Declares what an entity exposes: identity, template, owner and parent ids, names, and a list of
 * components that can be attached, detached and looked up by Type. Most lookup overloads also take
 * a strictType flag.
 */
using System;
using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity
{
	/// <summary>
	/// Inherits IDisposable, so holders of an entity must call Dispose on it.
	/// </summary>
	public interface IEntity : IDisposable
	{
		EntityId Id { get; set; }

		string TemplateId { get; set; }
		
		EntityId OwnerId { get; set; }
		EntityId ParentId { get; set; }

		string Name { get; set; }
		string PrefabName { get; set; }

		/// <summary>
		/// The property has only a getter, so the list cannot be replaced through it, but its
		/// contents can still be changed.
		/// </summary>
		List<object> Components { get; }

		void Init();

		object AttachComponent(Type type);
		T AttachComponent<T>() where T : class;
		object DetachComponent(Type type);
		T DetachComponent<T>() where T : class;

		bool HasComponent(Type aType);
		bool HasComponent(Type type, bool strictType);

		T GetComponentByType<T>() where T : class;
		T GetComponentByType<T>(bool strictType) where T : class;
		object GetComponentByType(Type type);
		object GetComponentByType(Type type, bool strictType);

		List<T> GetComponentsByType<T>() where T : class;
		List<T> GetComponentsByType<T>(bool strictType) where T : class;
		List<object> GetComponentsByType(Type type);
		List<object> GetComponentsByType(Type type, bool strictType);

		void OnSerialization();
	}
}
