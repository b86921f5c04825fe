using System.Collections.Generic;
using allalor.common.patterns;

namespace com.garrarel.entitysystem.prefab.model
{
	/// <summary>
	/// Holds the entity models of the process.
	/// </summary>
	public class EntityModelCache : Singleton<EntityModelCache>
	{
		private readonly List<EntityModel> models = new List<EntityModel>();

		private EntityModelCache()
		{
		}

		public void Clear()
		{
			models.Clear();
		}
	}
}
