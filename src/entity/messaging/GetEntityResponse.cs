/*
 * Response message holding one transport snapshot of an entity; ToString prints it.
 */
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
	public class GetEntityResponse : AbstractResponse
	{
		public TransportEntity transportEntity;

		public GetEntityResponse()
		{
		}

		public override string ToString()
		{
			return string.Format("[GetEntityResponse transportEntity={0}]", transportEntity);
		}
	}
}
