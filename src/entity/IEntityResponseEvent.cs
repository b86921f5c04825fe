using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity
{
    /// <summary>
    /// Describes the message that is called when an OwnerId of an entity is fetched from the server.
    /// </summary>
    ///
    /// <param name="ownerId">The OwnerId that was looked up on the server.</param>
    /// <param name="databaseCollection">The collection on the server that the OwnerId was looked up in.</param>
    /// <param name="entities">The returned entities list to hold Entity instances of that OwnerId.</param>
    public delegate void GetEntitiesByOwnerIdResponseEvent(EntityId ownerId, collection.IDatabaseCollection databaseCollection, IList<IEntity> entities);

    /// <summary>
    /// Describes the message that is called when an EntityId is fetched from the server.
    /// </summary>
    ///
    /// <param name="entity">The returned entity instance of the EntityId that was looked up in either Cache or Server.</param>
    public delegate void GetEntityResponseEvent(IEntity entity);

    /// <summary>
    /// Describes the message that is called when deleting entities on the server.
    /// </summary>
    ///
    /// <param name="entityIds">The entity ids of the entities that were deleted.</param>
    public delegate void DeleteEntityResponseEvent(List<EntityId> entityIds);

    /// <summary>
    /// Describes the message that is called when adding entities on the server.
    /// </summary>
    ///
    /// <param name="entityIds">The entity ids of the entities that were added.</param>
    public delegate void AddEntityResponseEvent(List<EntityId> entityIds);
}
