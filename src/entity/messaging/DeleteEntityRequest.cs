/*
 * Request message carrying transport snapshots of the entities to delete; ToString prints the list
 * for logging.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class DeleteEntityRequest : AbstractRequest
    {
        public List<TransportEntity> transportEntities;

        public DeleteEntityRequest()
        {
        }

        public override string ToString()
        {
            return string.Format("[DeleteEntityRequest transportEntities={0}]", transportEntities);
        }
    }
}
