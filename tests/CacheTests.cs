/*
 * Checks the entity cache in several ways: storing by id, lookups by a single id, by a list of ids
 * and by an all-or-nothing dictionary form, the owner index split by collection, the parent index,
 * removal by entity, id or list, the index refresh and Clear. Each test starts from entities a and
 * b and a player entity, all three stored by the constructor. The entity a and the player share
 * one owner, and b's parent is a.
 */
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.objects;
using Xunit;

namespace com.garrarel.entitysystem.tests
{
    public class CacheTests : ResetSingletons
    {
        private readonly EntityCache cache = EntityCache.Instance;
        private readonly EntityId owner = new EntityId();
        private readonly Entity a = new Entity();
        private readonly Entity b = new Entity();
        /// <summary>
        /// Only this entity gets an id in the player collection. Entities a and b keep the ids that
        /// a new Entity makes, and the owner lookups below find those in the default collection.
        /// </summary>
        private readonly Entity player = new Entity { Id = new EntityId(PlayerCollection.Instance) };

        public CacheTests()
        {
            a.OwnerId = owner;
            player.OwnerId = owner;
            // Set before the entities are put, because the second test shows that a key changed
            // after storing is not seen by the indexes until RefreshKeys.
            b.ParentId = a.Id;
            cache.Put(a);
            cache.Put(new List<IEntity> { b, player });
        }

        [Fact]
        public void CacheStoresFindsAndRemovesEntities()
        {
            Assert.Same(a, cache.Get(a.Id));
            Assert.Same(b, cache[b.Id]);
            Assert.True(cache.ContainsKey(b.Id));
            Assert.True(cache.ContainsValue(player));
            // The list form skips an id that is not cached and keeps the requested order, so the
            // unknown id in the middle leaves just a and b.
            Assert.Equal(new List<IEntity> { a, b }, cache.Get(new List<EntityId> { a.Id, new EntityId(), b.Id }));

            Dictionary<EntityId, IEntity> found;
            Assert.True(cache.Get(new List<EntityId> { a.Id, b.Id }, out found));
            Assert.Same(b, found[b.Id]);
            // The out form returns false when any requested id is missing, even though a is
            // cached.
            Assert.False(cache.Get(new List<EntityId> { a.Id, new EntityId() }, out found));

            Assert.Equal(new List<IEntity> { a }, cache.GetByOwnerId(owner, DefaultCollection.Instance));
            // Same owner as a, but the collection argument separates the player entity from a.
            Assert.Equal(new List<IEntity> { player }, cache.GetByOwnerId(owner, PlayerCollection.Instance));
            Assert.Equal(new List<IEntity> { b }, cache.GetByParentId(a.Id));

            cache.Remove(a);
            cache.Remove(b.Id);
            Assert.Null(cache.Get(a.Id));
            Assert.False(cache.ContainsValue(b));
            Assert.Empty(cache.GetByOwnerId(owner, DefaultCollection.Instance));

            cache.Put(new List<IEntity> { a, b });
            cache.Remove(new List<IEntity> { a });
            // The list overloads for entities and for ids remove the rest, after which none of the
            // three ids is found.
            cache.Remove(new List<EntityId> { b.Id, player.Id });
            Assert.Empty(cache.Get(new List<EntityId> { a.Id, b.Id, player.Id }));
        }

        [Fact]
        public void SecondaryKeysFollowEntitiesOnlyAfterRefreshKeys()
        {
            var newOwner = new EntityId();
            // Changing the OwnerId of a cached entity does not move it in the owner index: the
            // lookup under the new owner stays empty until RefreshKeys, and after the refresh the
            // old owner no longer finds it.
            a.OwnerId = newOwner;
            Assert.Empty(cache.GetByOwnerId(newOwner, DefaultCollection.Instance));

            cache.RefreshKeys();
            Assert.Equal(new List<IEntity> { a }, cache.GetByOwnerId(newOwner, DefaultCollection.Instance));
            Assert.Empty(cache.GetByOwnerId(owner, DefaultCollection.Instance));
        }

        [Fact]
        public void ClearDisposesTheCachedEntities()
        {
            // After Init has run on a, Clear both empties the cache and leaves a's Components
            // null.
            a.Init();
            cache.Clear();
            Assert.False(cache.ContainsKey(a.Id));
            Assert.Null(a.Components);
        }
    }
}
