using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.entitysystem.prefab.model
{
	/// <summary>
	/// The stored state of an entity: ids, names, data components and persistent key values.
	/// </summary>
	public class EntityModel
	{
		public List<object>   dataComponents;
		public EntityId       entityId;
		public List<KeyValue> keyValueStore;
		public string         name;
		public EntityId       ownerId;
		public EntityId       parentId;
		public string         prefabName;
	}
}
