/*
 * Request message carrying transport snapshots of the entities to add; ToString prints the list
 * for logging.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class AddEntityRequest : AbstractRequest
    {
        public List<TransportEntity> transportEntities;

        public AddEntityRequest()
        {
        }

        public override string ToString()
        {
            return string.Format("[AddEntityRequest transportEntities={0}]", transportEntities);
        }
    }
}
