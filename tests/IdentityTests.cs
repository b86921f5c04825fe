/*
 * Tests EntityId equality and formatting, and the lookup of database collections by canonical name
 * through DatabaseCollectionUtil.
 */
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.collection;
using Xunit;

namespace com.garrarel.entitysystem.tests
{
    public class IdentityTests
    {
        [Fact]
        public void EntityIdsCompareByCollectionAndId()
        {
            var id = new EntityId();
            // Equal collection and databaseId give equal ids and equal hash codes, although these
            // are two separate objects.
            var same = new EntityId { databaseCollection = id.databaseCollection, databaseId = id.databaseId };
            // Same databaseId but another collection, so the ids differ.
            var other = new EntityId(PlayerCollection.Instance) { databaseId = id.databaseId };

            Assert.True(id == same);
            Assert.Equal(id.GetHashCode(), same.GetHashCode());
            Assert.True(id != other);
            Assert.False(id == null);
            Assert.False(EntityId.Equals(id, null));
            Assert.False(EntityId.Equals(null, id));
            Assert.True(EntityId.EMPTY == EntityId.EMPTY);
            // A new EntityId is not EMPTY, while EMPTY compares equal to itself.
            Assert.NotEqual(EntityId.EMPTY, new EntityId());
            // databaseId prints as 24 lowercase hex digits, and the default collection is named
            // after its type.
            Assert.Matches("^EntityId databaseId=[0-9a-f]{24}, collectionName=DefaultCollection$", id.ToString());
            Assert.Equal("players", other.databaseCollection);
        }

        [Fact]
        public void CollectionsAreKnownByCanonicalName()
        {
            Assert.Equal("players", PlayerCollection.Instance.CollectionCanonicalName);
            Assert.Equal(typeof(ItemCollection).FullName, ItemCollection.Instance.CollectionCanonicalName);
            Assert.Equal(PlayerCollection.Instance, DatabaseCollectionUtil.GetCollection("players"));
            // A collection with an alias is found only by that alias, not by its full type name.
            Assert.Null(DatabaseCollectionUtil.GetCollection(typeof(PlayerCollection).FullName));
            Assert.True(DatabaseCollectionUtil.isCanonicalNameValid(typeof(DefaultCollection).FullName));
            Assert.False(DatabaseCollectionUtil.isCanonicalNameValid("nothing"));
            Assert.Contains(typeof(ItemCollection).FullName, DatabaseCollectionUtil.collectionCNames);
            // The collection built while LoadingCollection was being created is also known, so the
            // scan takes in assemblies loaded during it.
            Assert.NotNull(DatabaseCollectionUtil.GetCollection(LoadingCollection.LateCollectionName));
        }
    }
}
