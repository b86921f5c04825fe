using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.entitysystem.entity.collection;
using allalor.common.caching;
using allalor.common.patterns;

namespace com.garrarel.entitysystem.entity.caching
{
    /// <summary>
    /// Process-wide cache of entities keyed by EntityId, with secondary keys for collection, owner,
    /// prefab name and template id.
    /// </summary>
    public class EntityCache : Singleton<EntityCache>
    {
        private Cache<IEntity, EntityId>.SecondaryKey<string> databaseCollectionSecondaryKey;
        private readonly Cache<IEntity, EntityId> entityCache;
        private Cache<IEntity, EntityId>.SecondaryKey<EntityId> ownerIdSecondaryKey;
        private Cache<IEntity, EntityId>.SecondaryKey<string> prefabNameSecondaryKey;
        private Cache<IEntity, EntityId>.SecondaryKey<string> templateIdSecondaryKey;

        private EntityCache()
        {
            // The primary key is read from the entity itself, so changing an entity's Id while it
            // is cached leaves it stored under the old key.
            entityCache = new Cache<IEntity, EntityId>(entity => entity.Id);
            // Secondary keys are created after the cache exists, so the properties that expose
            // them are never null once the singleton is built.
            CreateSecondaryKeys();
        }

        public Cache<IEntity, EntityId> Cache
        {
            get { return entityCache; }
        }

        public Cache<IEntity, EntityId>.SecondaryKey<string> DatabaseCollectionSecondaryKey
        {
            get { return databaseCollectionSecondaryKey; }
        }

        public Cache<IEntity, EntityId>.SecondaryKey<EntityId> OwnerIdSecondaryKey
        {
            get { return ownerIdSecondaryKey; }
        }

        public Cache<IEntity, EntityId>.SecondaryKey<string> PrefabNameSecondaryKey
        {
            get { return prefabNameSecondaryKey; }
        }

        public Cache<IEntity, EntityId>.SecondaryKey<string> TemplateIdSecondaryKey
        {
            get { return templateIdSecondaryKey; }
        }

        public IEntity this[EntityId key]
        {
            get { return Get(key); }
            set { Put(value); }
        }

        private void CreateSecondaryKeys()
        {
            databaseCollectionSecondaryKey = entityCache.AddSecondaryKey(entity => entity.Id.databaseCollection);
            // Entities without an owner are indexed under EntityId.EMPTY rather than null, so they
            // share one bucket.
            ownerIdSecondaryKey = entityCache.AddSecondaryKey(entity => entity.OwnerId != null ? entity.OwnerId : EntityId.EMPTY);
            // Entities with a null or empty prefab name are left out of this index, and the same
            // rule applies to template ids below.
            prefabNameSecondaryKey = entityCache.AddSecondaryKey(e => e.PrefabName, e => !String.IsNullOrEmpty(e.PrefabName));
            templateIdSecondaryKey = entityCache.AddSecondaryKey(e => e.TemplateId, e => !String.IsNullOrEmpty(e.TemplateId));
        }

        /// <summary>
        /// Secondary keys are derived from entity state; call this after entities change owner,
        /// prefab or template so lookups do not return stale results.
        /// </summary>
        public void RefreshKeys()
        {
            databaseCollectionSecondaryKey.Refresh();
            ownerIdSecondaryKey.Refresh();
            prefabNameSecondaryKey.Refresh();
            templateIdSecondaryKey.Refresh();
        }

        #region entityCache funcs

        public void Clear()
        {
            // Entities are disposed before the cache is cleared, so no cached entity is left
            // undisposed.
            foreach (IEntity entity in entityCache.Values)
                entity.Dispose();
            entityCache.Clear();
        }

        public bool ContainsKey(EntityId entityId)
        {
            if (entityId == null) throw new ArgumentNullException("entityId");
            return entityCache.ContainsKey(entityId);
        }


        public bool ContainsValue(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            return entityCache.ContainsValue(entity);
        }

        /// <summary>
        /// Get entities by id
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns>Returns entity or null if entityId is not found</returns>
        public IEntity Get(EntityId entityId)
        {
            if (entityId == null) throw new ArgumentNullException("entityId");

            return entityCache.Get(entityId);
        }

        /// <summary>
        /// Get a list of entity by id
        /// </summary>
        /// <param name="entityIds"></param>
        /// <returns></returns>
        public List<IEntity> Get(IEnumerable<EntityId> entityIds)
        {
            if (entityIds == null) throw new ArgumentNullException("entityIds");
            var entityLst = new List<IEntity>();
            foreach (EntityId id in entityIds)
            {
                IEntity entity = Get(id);
                // Ids missing from the cache are silently skipped, so the result can be shorter
                // than the input.
                if (entity != null)
                {
                    entityLst.Add(entity);
                }
            }

            return entityLst;
        }

        /// <summary>
        /// Get a dictionary of entity by id
        /// </summary>
        /// <param name="entityIds"></param>
        /// <param name="entityDict"></param>
        /// <returns>True if all entityIds have been found in the cache</returns>
        public bool Get(IEnumerable<EntityId> entityIds, out Dictionary<EntityId, IEntity> entityDict)
        {
            if (entityIds == null) throw new ArgumentNullException("entityIds");
            List<IEntity> cachedEntities = Get(entityIds);
            // An id given twice finds the same cached entity twice, which the dictionary holds once.
            entityDict = cachedEntities.Distinct().ToDictionary(e => e.Id);
            // entityIds is enumerated twice, so a one-shot sequence gives a wrong count.
            return cachedEntities.Count == entityIds.Count();
        }

        /// <summary>
        /// Get entities by owner id
        /// </summary>
        /// <param name="ownerId"></param>
        /// <param name="databaseCollection"></param>
        /// <returns>Returns entities</returns>
        public List<IEntity> GetByOwnerId(EntityId ownerId, IDatabaseCollection databaseCollection)
        {
            if (ownerId == null) throw new ArgumentNullException("ownerId");
            if (databaseCollection == null) throw new ArgumentNullException("databaseCollection");

            // Both constraints must match, so the result holds only entities of that owner within
            // that one collection.
            using (Cache<IEntity, EntityId>.BatchGet batch = entityCache.CreateBatch())
            {
                batch.AddConstraint(databaseCollectionSecondaryKey, databaseCollection.CollectionCanonicalName);
                batch.AddConstraint(ownerIdSecondaryKey, ownerId);

                return batch.Result;
            }
        }

        /// <summary>
        /// Get entities by named parent.
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public List<IEntity> GetByParentId(EntityId parentId)
        {
            if (parentId == null) throw new ArgumentNullException("parentId");
            // This is a linear scan over every cached entity; there is no parent index.
            return entityCache.Values.Where(entity => (entity.ParentId == parentId)).ToList();
        }

        /// <summary>
        /// Depreciated, get the entities filtered by an exact value in one of the objects implementing IData. This
        /// function only works for basic types (uint, int, double, String, etc.). The fieldName should be the
        /// the exact name of the field in the data type as defined. Nested fields are not supported.
        /// 
        /// You should use secondairy keys, you can create them with Cache.AddSecondaryKey.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [Obsolete(
            "You should use secondary keys instead. You can create secondary keys with Cache.AddSecondaryKey for more info see: http://wiki.example/display/SnowStorm/C%23+Caching#C#Caching-Secondarykeys",
            true)]
        public List<IEntity> GetByDataComponentFieldValue(Type type, String fieldName, ValueType value)
        {
            throw new NotImplementedException("Method is obsolete, you should use secondairy keys instead.");
        }

        public void Put(IEntity entity)
        {
            // Upsert inserts the entity or replaces the one stored under the same id.
            entityCache.Upsert(new[] {entity});
        }

        public void Put(IEnumerable<IEntity> entities)
        {
            entityCache.Upsert(entities);
        }

        public void Remove(IEntity entity)
        {
            entityCache.Remove(entity);
        }

        public void Remove(IEnumerable<IEntity> entities)
        {
            entityCache.Remove(entities);
        }

        public void Remove(EntityId entityId)
        {
            entityCache.Remove(entityId);
        }

        public void Remove(IEnumerable<EntityId> entityIds)
        {
            entityCache.Remove(entityIds);
        }

        #endregion
    }
}
