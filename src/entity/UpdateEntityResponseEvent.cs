/*
 * Declares a callback type that is handed a list of entity ids.
 */
using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity
{
	public delegate void UpdateEntityResponseEvent(List<EntityId> entityIds);
}
