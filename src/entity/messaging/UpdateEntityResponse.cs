/*
 * Response message for an update, holding a list of entity ids; with no access modifier it is
 * internal to its assembly.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
	class UpdateEntityResponse : AbstractResponse
	{
		public List<EntityId> ids;

		public UpdateEntityResponse()
		{
		}

		public override string ToString()
		{
			return string.Format("[UpdateEntityResponse ids={0}]", ids);
		}
	}
}
