// Stand-in for the game server: it is not rebuilt here. It connects itself to the communication
// driver and keeps the entities it is sent in memory, answering the five requests that the
// EntityManager sends.
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.stubs
{
    public class GameServer
    {
        private readonly Dictionary<EntityId, TransportEntity> entities = new Dictionary<EntityId, TransportEntity>();

        /// <summary>
        /// Connects this server to Communication's main driver, which raises the connection-success event.
        /// </summary>
        public void Connect()
        {
            Communication.MainDriver.Connect(Answer);
        }

        private AbstractResponse Answer(AbstractRequest request)
        {
            if (request is AddEntityRequest add)
            {
                return new AddEntityResponse { ids = Store(add.transportEntities) };
            }
            if (request is UpdateEntityRequest update)
            {
                return new UpdateEntityResponse { ids = Store(update.transportEntities) };
            }
            if (request is DeleteEntityRequest delete)
            {
                var ids = delete.transportEntities.Select(t => t.entityId).ToList();
                ids.ForEach(id => entities.Remove(id));
                return new DeleteEntityResponse { ids = ids };
            }
            if (request is GetEntityRequest get)
            {
                TransportEntity transport;
                if (!entities.TryGetValue(get.entityId, out transport))
                    throw new KeyNotFoundException(String.Format("No entity stored for {0}", get.entityId));
                return new GetEntityResponse { transportEntity = transport };
            }
            if (request is GetEntitiesByOwnerIdRequest byOwner)
            {
                return new GetEntitiesByOwnerIdResponse
                {
                    ownerId = byOwner.ownerId,
                    databaseCollectionCanonicalName = byOwner.databaseCollectionCanonicalName,
                    transportEntities = entities.Values.Where(t => t.ownerId == byOwner.ownerId &&
                        t.entityId.databaseCollection == byOwner.databaseCollectionCanonicalName).ToList()
                };
            }
            throw new NotSupportedException(String.Format("The game server does not answer {0}", request));
        }

        private List<EntityId> Store(List<TransportEntity> transports)
        {
            transports.ForEach(t => entities[t.entityId] = t);
            return transports.Select(t => t.entityId).ToList();
        }
    }
}
