/*
 * Identifies an entity by the pair of its database collection's canonical name and a generated
 * ObjectId. Two ids are equal, and hash alike, only when both parts match. The == and != operators
 * settle the null cases first and otherwise route through Equals.
 */
using System;
using com.garrarel.entitysystem.entity.collection;
using org.bson.types;

namespace com.garrarel.entitysystem.entity
{
    [Serializable]
    public class EntityId
    {
        public String databaseCollection;
        public ObjectId databaseId;
        private const String TO_STRING_TEMPLATE = "EntityId databaseId={0}, collectionName={1}";

        #region CONSTRUCTOR

        public EntityId()
        {
            // Without a collection, ids fall into the DefaultCollection singleton's name, and each
            // construction draws a fresh ObjectId.
            databaseCollection = AbstractCollection<DefaultCollection>.Instance.CollectionCanonicalName;
            databaseId = ObjectId.GenerateNewId();
        }

        public EntityId(IDatabaseCollection collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            databaseCollection = collection.CollectionCanonicalName;
            databaseId = ObjectId.GenerateNewId();
        }

        #endregion CONSTRUCTOR

        public static EntityId EMPTY
        {
            // Built anew on each read, so no shared instance can be altered; it still equals any
            // other EMPTY through value equality.
            get { return new EntityId { databaseId = ObjectId.EMPTY, databaseCollection = AbstractCollection<DefaultCollection>.Instance.CollectionCanonicalName }; }
        }

        public ObjectId id
        {
            get { return databaseId; }
        }

        protected internal virtual void Reset()
        {
            // Only the ObjectId is regenerated; the collection name stays.
            databaseId = ObjectId.GenerateNewId();
        }

        #region OVERRIDES

        public override Int32 GetHashCode()
        {
            // Combines both parts so the hash agrees with Equals.
            return (databaseCollection.GetHashCode() ^ databaseId.GetHashCode());
        }

        public override Boolean Equals(Object obj)
        {
            if (!(obj is EntityId)) { return false; }
            return Equals((EntityId)obj);
        }

        public Boolean Equals(EntityId other)
        {
            if (databaseCollection != other.databaseCollection) { return false; }
            if (databaseId != other.databaseId) { return false; }
            return true;
        }

        public static Boolean Equals(EntityId a, EntityId b)
        {
            return a == b;
        }

        public static Boolean operator ==(EntityId x, EntityId y)
        {
            // Casting to Object avoids calling this operator recursively; when either side is
            // null, Object.Equals is true only if both are null.
            if ((Object)x == null || (Object)y == null)
            {
                return Object.Equals(x, y);
            }
            return x.Equals(y);
        }

        public static Boolean operator !=(EntityId x, EntityId y)
        {
            if ((Object)x == null || (Object)y == null)
            {
                return !Object.Equals(x, y);
            }
            return !x.Equals(y);
        }

        public override String ToString()
        {
            ObjectId oid = databaseId ?? ObjectId.EMPTY;
            String collectionName = databaseCollection ?? String.Empty;
            // Trims the namespace, so com.a.DefaultCollection prints as DefaultCollection.
            var lastDot = collectionName.LastIndexOf(".", StringComparison.Ordinal); // we want only the Type name.
            if (lastDot > -1)
            {
                collectionName = collectionName.Substring(lastDot + 1);
            }
            return String.Format(TO_STRING_TEMPLATE, oid.ValueOf(), collectionName);
        }
        #endregion
    }
}
