/*
 * Declares a store of prefabs for one PrefabType, whose prefabs can be added, checked and removed
 * by instance or name. It creates entities from a stored prefab or from a transport message, and
 * it must be disposed.
 */
using System;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.entitysystem.prefab.adaptor
{
	public interface IPrefabAdaptor : IDisposable
	{
		Type PrefabType { get; }

		void AddPrefab(IEntity prefab);
		IEntity GetPrefab(string prefabName);
		bool HasPrefab(IEntity prefab);
		bool HasPrefab(string prefabName);
		void RemovePrefab(IEntity prefab);
		void RemovePrefab(string prefabName);

		IEntity Instantiate(string prefabName);
		IEntity Reconstruct(TransportEntity transportEntity);
	}
}
