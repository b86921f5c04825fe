using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.entity.objects;
using Snowstorm.Serialization.Amf;

namespace com.garrarel.entitysystem.prefab.adaptor
{
	/// <summary>
	/// The default adaptor: keeps entity prefabs by PrefabName and makes each instance a deep copy
	/// of its prefab, with its own ids.
	/// </summary>
	public class EntityPrefabAdaptor : IPrefabAdaptor
	{
		private readonly Dictionary<string, IEntity> prefabs = new Dictionary<string, IEntity>();

		public Type PrefabType
		{
			get { return typeof(Entity); }
		}

		public void AddPrefab(IEntity prefab)
		{
			if (prefab == null) throw new ArgumentNullException("prefab");
			prefabs.Add(prefab.PrefabName, prefab);
		}

		public IEntity GetPrefab(string prefabName)
		{
			if (prefabName == null) throw new ArgumentNullException("prefabName");
			IEntity prefab;
			return prefabs.TryGetValue(prefabName, out prefab) ? prefab : null;
		}

		public bool HasPrefab(IEntity prefab)
		{
			if (prefab == null) throw new ArgumentNullException("prefab");
			return prefabs.ContainsValue(prefab);
		}

		public bool HasPrefab(string prefabName)
		{
			if (prefabName == null) throw new ArgumentNullException("prefabName");
			return prefabs.ContainsKey(prefabName);
		}

		public void RemovePrefab(IEntity prefab)
		{
			if (prefab == null) throw new ArgumentNullException("prefab");
			if (HasPrefab(prefab)) prefabs.Remove(prefab.PrefabName);
		}

		public void RemovePrefab(string prefabName)
		{
			if (prefabName == null) throw new ArgumentNullException("prefabName");
			prefabs.Remove(prefabName);
		}

		/// <summary>
		/// Returns a deep copy of the prefab with fresh ids, initialized, so that no instance shares
		/// a component with the prefab or another instance.
		/// </summary>
		public IEntity Instantiate(string prefabName)
		{
			IEntity prefab = GetPrefab(prefabName);
			if (prefab == null) throw new ArgumentException(string.Format("Prefab not found for prefabName={0}", prefabName));

			IEntity entity = Cloner.Clone(prefab);
			EntityUtility.ResetIdRecursively(entity);
			entity.Init();
			return entity;
		}

		/// <summary>
		/// Returns a new instance of the transport's prefab, for the prefab manager to synchronise.
		/// A game object comes without the prefab's children: each child has its own transport.
		/// </summary>
		public IEntity Reconstruct(TransportEntity transportEntity)
		{
			if (transportEntity == null) throw new ArgumentNullException("transportEntity");
			IEntity entity = Instantiate(transportEntity.prefabName);
			if (entity is IGameObject) ((IGameObject)entity).RemoveChildren();
			return entity;
		}

		public void Dispose()
		{
			prefabs.Clear();
		}
	}
}
