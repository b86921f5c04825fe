/*
 * Request message asking for the entities of one owner id, within the database collection named by
 * databaseCollectionCanonicalName; ToString shows both values.
 */
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class GetEntitiesByOwnerIdRequest : AbstractRequest
    {
        public string      databaseCollectionCanonicalName;
        public EntityId    ownerId;

        public GetEntitiesByOwnerIdRequest()
        {
        }

        public override string ToString()
        {
            return string.Format("[GetEntitiesByOwnerIdRequest ownerId={0}, databaseCollectionCanonicalName={1}]",
                                 ownerId, databaseCollectionCanonicalName);
        }
    }
}
