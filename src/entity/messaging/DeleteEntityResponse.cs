/*
 * Response message for a delete request, holding a list of entity ids; ToString prints the list
 * for logging.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class DeleteEntityResponse : AbstractResponse
    {
        public List<EntityId> ids;

        public DeleteEntityResponse()
        {
        }

        public override string ToString()
        {
            return string.Format("[DeleteEntityResponse ids={0}]", ids);
        }
    }
}
