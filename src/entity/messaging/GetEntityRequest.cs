/*
 * Request message naming a single entity by its id; ToString prints that id.
 */
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
	public class GetEntityRequest : AbstractRequest
	{
		public 	EntityId			entityId;
		
		public GetEntityRequest()
		{
		}

		public override string ToString()
		{
			return string.Format("[GetEntityRequest entityId={0}]", entityId);
		}
	}
}
