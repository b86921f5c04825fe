/*
 * Gives each database collection type a canonical name and one shared instance. The non-generic
 * base derives the name from the concrete type and compares collections by that name alone. The
 * generic base takes the concrete type as its argument and creates the single instance in its
 * static constructor.
 */
using System;
using System.Reflection;
using com.garrarel.entitysystem.attribute;
using allalor.common.typeregistry;

namespace com.garrarel.entitysystem.entity.collection
{
    public abstract class AbstractCollection : IDatabaseCollection
    {
        private readonly string _canonicalName;

        protected AbstractCollection(Type derivedType)
        {
            // A RemoteClassAttribute, including an inherited one, supplies its alias as the name;
            // otherwise the full type name is used, e.g.
            // com.garrarel.entitysystem.entity.collection.DefaultCollection.
            if (derivedType.IsDefined(typeof(RemoteClassAttribute), true))
            {
                var attrib = derivedType.GetCustomAttribute<RemoteClassAttribute>(true);
                _canonicalName = attrib.alias;
            }
            else
            {
                _canonicalName = derivedType.FullName;
            }
        }

        [Obsolete("You should use CollectionCanonicalName instead.")]
        public String collectionCanonicalName
        {
            get { return _canonicalName; }
        }

        public String CollectionCanonicalName
        {
            get { return _canonicalName; }
        }

        #region OVERRIDES

        public override Boolean Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var p = obj as IDatabaseCollection;
            return p != null && Equals(p);
        }

        public Boolean Equals(IDatabaseCollection p)
        {
            if (p == null)
            {
                return false;
            }
            // Any IDatabaseCollection reporting the same name counts as equal, whatever its type.
            return _canonicalName == p.CollectionCanonicalName;
        }

        public override Int32 GetHashCode()
        {
            return _canonicalName.GetHashCode();
        }

        public override String ToString()
        {
            return String.Format("[Database collection collectionCanonicalName={0}]", CollectionCanonicalName);
        }

        #endregion OVERRIDES
    }

    public abstract class AbstractCollection<T> : AbstractCollection
    {
        static AbstractCollection()
        {
            // Runs once per closed type; T needs a public parameterless constructor, and the
            // created object must be an IDatabaseCollection or the cast throws.
            if (Instance == null)
            {
                Type type = typeof(T);
                Instance = (IDatabaseCollection)Activator.CreateInstance(type);
            }
        }

        protected AbstractCollection()
            : base(typeof(T))
        {
        }

        [Obsolete("Use 'Instance' instead.")]
        public static IDatabaseCollection instance
        {
            get { return Instance; }
        }

        public static IDatabaseCollection Instance { get; private set; }
    }
}
