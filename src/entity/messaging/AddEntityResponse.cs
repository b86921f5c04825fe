/*
 * Response message for an add request, holding a list of entity ids; ToString prints the list for
 * logging.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class AddEntityResponse : AbstractResponse
    {
        public List<EntityId> ids;

        public AddEntityResponse()
        {
        }

        public override string ToString()
        {
            return string.Format("[AddEntityResponse ids={0}]", ids);
        }
    }
}
