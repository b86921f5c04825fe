/*
 * Declares a registry of prefab adaptors, looked up by adaptor instance or by prefab type. Through
 * it, callers find prefabs by name, create entities from prefab names or Blueprint values, and
 * rebuild entities from TransportEntity messages. Each creation method has a generic form
 * returning T and a non-generic form returning IEntity.
 */
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab.adaptor;

namespace com.garrarel.entitysystem.prefab
{
	public interface IPrefabManager
	{
		void AddAdaptor(IPrefabAdaptor prefabAdaptor);
		/// <summary>
		/// A call with only an adaptor binds to the one-parameter overload, because C# prefers a
		/// candidate that needs no default arguments. This overload is chosen only when a priority
		/// is passed.
		/// </summary>
		void AddAdaptor(IPrefabAdaptor prefabAdaptor, int priority = 0);
		bool HasAdaptor(IPrefabAdaptor adaptor);
		bool HasAdaptor(System.Type prefabType);
		bool HasPrefab(string prefabName);
		IEntity GetPrefab(string prefabName);
		IPrefabAdaptor GetAdaptor(System.Type prefabType);
		IPrefabAdaptor RemoveAdaptor(IPrefabAdaptor adaptor);
		IPrefabAdaptor RemoveAdaptor(System.Type prefabType);

		T Instantiate<T>(string prefabName) where T : IEntity;
		T Instantiate<T>(string prefabName, string templateId) where T : IEntity;
		[System.Obsolete("Use the overload with IEnumerable<T> instead.")]
		List<T> Instantiate<T>(List<string> prefabNames) where T : IEntity;
		IEnumerable<T> Instantiate<T>(IEnumerable<string> prefabNames) where T : IEntity;
		IEnumerable<T> Instantiate<T>(IEnumerable<Blueprint> prefabNameTemplateIdPairs) where T : IEntity;

		IEntity Instantiate(string prefabName);
		IEntity Instantiate(string prefabName, string templateId);
		[System.Obsolete("Use the overload with IEnumerable<T> instead.")]
		List<IEntity> Instantiate(List<string> prefabNames);
		IEnumerable<IEntity> Instantiate(IEnumerable<string> prefabNames);
		IEnumerable<IEntity> Instantiate(IEnumerable<Blueprint> prefabNameTemplateIdPairs);

		/// <summary>
		/// Reconstruct works from a TransportEntity instead of a prefab name, and its batch forms
		/// still take and return List.
		/// </summary>
		T Reconstruct<T>(TransportEntity transport) where T : IEntity;
		List<T> Reconstruct<T>(List<TransportEntity> transportEntities) where T : IEntity;
		List<IEntity> Reconstruct(List<TransportEntity> transportEntities);
		IEntity Reconstruct(TransportEntity transport);
	}
}
