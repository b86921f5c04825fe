/*
 * Flat, serializable snapshot of an entity, used by the messaging requests and responses: identity
 * fields, names, data components and persistent key values. The Instantiate overloads build
 * snapshots from one entity, from a game object with its descendants, or from a sequence. All of
 * them end in the private single-entity builder, which calls the entity's OnSerialization hook
 * before reading its fields. EntityUtility.SynchroniseEntity applies such a snapshot back onto an
 * entity.
 */
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.exception;
using com.garrarel.entitysystem.attribute;
using Snowstorm.Serialization.Amf;

namespace com.garrarel.entitysystem.entity.messaging
{
    [Serializable]
    public class TransportEntity : IDisposable
    {
        public List<object> dataComponents;
        public EntityId entityId;
        public List<KeyValue> keyValueStore;
        public string name;
        public EntityId ownerId;
        public EntityId parentId;
        public string prefabName;
        public string templateId;

        public TransportEntity()
        {
        }

        /// <summary>
        /// Empties both lists before dropping the references, so any other holder of the same list
        /// instances also sees them cleared.
        /// </summary>
        public void Dispose()
        {
            if (dataComponents != null) dataComponents.Clear();
            if (keyValueStore != null) keyValueStore.Clear();

            entityId = null;
            ownerId = null;
            parentId = null;
            name = null;
            prefabName = null;
            dataComponents = null;
            keyValueStore = null;
        }

        public static TransportEntity Instantiate(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            return Instantiate_private(entity);
        }

        public static List<TransportEntity> Instantiate(IEntity entity, bool includeChildren)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            var transports = new List<TransportEntity>();

            // The cast selects the hierarchy overload, which returns the game object and all its
            // descendants; other entities, or includeChildren false, give a one-element list.
            if (includeChildren && entity is IGameObject)
                transports.AddRange(Instantiate_private((IGameObject) entity));
            else
                transports.Add(Instantiate_private(entity));

            return transports;
        }

        /// <summary>
        /// Same as the two-argument overload with includeChildren false: one snapshot per non-null
        /// entity.
        /// </summary>
        public static List<TransportEntity> Instantiate(IEnumerable<IEntity> entities)
        {
            if (entities == null) throw new ArgumentNullException("entities");
            return Instantiate(entities, false);
        }

        public static List<TransportEntity> Instantiate(IEnumerable<IEntity> entities, bool includeChildren)
        {
            if (entities == null) throw new ArgumentNullException("entities");

            var transports = new List<TransportEntity>();
            foreach (var entity in entities)
            {
                // Null entries are skipped rather than rejected, so the result can be shorter than
                // the input.
                if (entity == null) continue;

                if (includeChildren && entity is IGameObject)
                    transports.AddRange(Instantiate_private((IGameObject) entity));
                else
                    transports.Add(Instantiate_private(entity));
            }

            return transports;
        }

        private static TransportEntity Instantiate_private(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            // OnSerialization runs before any field is read, so the entity can prepare its state;
            // any exception is wrapped in EntitySystemException with the original as inner
            // exception.
            try
            {
                entity.OnSerialization();
            }
            catch (Exception ex)
            {
                throw new EntitySystemException("Exception was thrown inside a OnSerialization() method " +
                                                "implementation. Check innerException for details.", ex);
            }

            // Data components come from EntityUtility.GetDataComponents and key values from
            // PersistentAttributeUtil, and each list is passed through Cloner.Clone before being
            // stored.
            return new TransportEntity
            {
                entityId   = entity.Id,
                templateId = entity.TemplateId,
                parentId   = entity.ParentId,
                ownerId    = entity.OwnerId,
                name       = entity.Name,
                prefabName = entity.PrefabName,
                dataComponents  = Cloner.Clone(EntityUtility.GetDataComponents(entity)),
                keyValueStore   = Cloner.Clone(PersistentAttributeUtil.GetPersistentKeyValue(entity))
            };
        }

        /// <summary>
        /// Breadth-first walk with the list used as a queue, so the result starts at the root and
        /// lists each level before the next: root R with children A and B, and C under A, gives [R,
        /// A, B, C].
        /// </summary>
        private static List<TransportEntity> Instantiate_private(IGameObject gameObject)
        {
            if (gameObject == null) throw new ArgumentNullException("gameObject");

            var transports = new List<TransportEntity>();
            var toCover = new List<IGameObject> {gameObject};
            while (toCover.Count > 0)
            {
                var current = toCover[0];
                toCover.RemoveAt(0);
                toCover.AddRange(current.Children);

                // The cast picks the single-entity overload; without it this call would resolve to
                // this method again.
                transports.Add(Instantiate_private((IEntity) current));
            }

            return transports;
        }

        public override string ToString()
        {
            return string.Format("[TransportEntity entityId='{0}', ownerId='{1}', parentId='{2}', name='{3}', " +
                                 "prefabName='{4}', dataComponents.Count='{5}', keyValueStore.Count='{6}'", entityId,
                ownerId, parentId, name, prefabName, dataComponents.Count, keyValueStore.Count);
        }
    }
}
