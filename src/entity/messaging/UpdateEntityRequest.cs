/*
 * Request message carrying transport snapshots of the entities to update; with no access modifier
 * it is internal to its assembly.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
	class UpdateEntityRequest : AbstractRequest
	{
		public List<TransportEntity>    transportEntities;

		public UpdateEntityRequest()
		{
		}

		public override string ToString()
		{
			return string.Format("[UpdateEntityRequest transports={0}]", transportEntities);
		}
	}
}
