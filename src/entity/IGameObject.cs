/*
 * Extends the entity contract into a tree: each game object has a settable Parent, a Root, and an
 * ordered list of children. Children can be added or removed by index and found by index, name or
 * EntityId.
 */
using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity
{
	public interface IGameObject : IEntity
	{
		IGameObject Root { get; }

		IGameObject Parent { get; set; }
		List<IGameObject> Children { get; }
		int numChildren { get; }

		IGameObject AddChild(IGameObject child);
		IGameObject AddChild(IGameObject child, int index);
		IGameObject RemoveChild(IGameObject child);
		IGameObject RemoveChild(int index);
		void RemoveChildren();

		bool Contains(IGameObject child);
		int GetChildIndex(IGameObject child);

		IGameObject GetChild(int index);
		IGameObject GetChild(string name);
		/// <summary>
		/// The recursive flag sets whether the search goes below the direct children.
		/// </summary>
		IGameObject GetChild(string name, bool recursive);
		IGameObject GetChild(EntityId entityId);
		IGameObject GetChild(EntityId entityId, bool recursive);
		List<IGameObject> GetChildren();
		List<IGameObject> GetChildren(bool recursive);
	}
}
