/*
 * Response message pairing an owner id and a collection name with a list of transport snapshots,
 * the counterpart of GetEntitiesByOwnerIdRequest.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class GetEntitiesByOwnerIdResponse : AbstractResponse
    {
        public string      			  	  databaseCollectionCanonicalName;
        public EntityId    			  	  ownerId;
        /// <summary>
        /// One snapshot per entity returned; ToString labels this list as transports.
        /// </summary>
        public List<TransportEntity>      transportEntities;

        public GetEntitiesByOwnerIdResponse()
        {
        }

        public override string ToString()
        {
            return string.Format("[GetEntitiesByOwnerIdResponse ownerId={0}, databaseCollectionCanonicalName={1}, transports={2}]",
                                 ownerId, databaseCollectionCanonicalName, transportEntities);
        }
    }
}
