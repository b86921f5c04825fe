/*
 * Keeps a process-wide registry that maps canonical names to collection singletons. The static
 * constructor subscribes to assembly loads and then scans every loaded assembly. Any class marked
 * [DatabaseCollection] whose direct base is AbstractCollection<> is registered through its
 * Instance property. Assemblies loaded later are scanned under the registry lock, which lookups
 * also take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.garrarel.entitysystem.attribute;
using allalor.common.log;

namespace com.garrarel.entitysystem.entity.collection
{
    public static class DatabaseCollectionUtil
    {
        #region static

        private static Dictionary<String, IDatabaseCollection> collectionDict;

        static DatabaseCollectionUtil()
        {
            collectionDict = new Dictionary<String, IDatabaseCollection>();
            // Subscribing before the assemblies are listed registers an assembly loaded during the
            // scan as well.
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoadEvent;

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                try
                {
                    ScanAssembly(a);
                }
                catch (Exception e)
                {
                    // The wrapper names the failing assembly; because this runs in a static
                    // constructor, the runtime surfaces it as a TypeInitializationException and
                    // the class stays unusable.
                    throw new TypeLoadException(String.Format("Assembly '{0}' cannot be parsed.", a.FullName), e);
                }
            }
        }

        [Obsolete("This doesn't return the collectionNames anymore. It's returning collectionCanonicalNames.", true)]
        public static String[] collectionNames
        {
            get
            {
                return new List<string>(collectionDict.Keys).ToArray();
            }
        }

        public static String[] collectionCNames
        {
            // Returns a copy taken under the lock, so later registrations do not change it.
            get { lock (collectionDict) return collectionDict.Keys.ToArray(); }
        }

        private static void OnAssemblyLoadEvent(Object sender, AssemblyLoadEventArgs args)
        {
            lock (collectionDict) ScanAssembly(args.LoadedAssembly);
        }

        private static void ScanTypes(IEnumerable<Type> types)
        {
            foreach (Type type in types)
            {
                // Types that failed to load arrive as null entries from
                // ReflectionTypeLoadException.Types and are skipped.
                if (type == null)
                {
                    continue;
                }
                if (!type.IsDefined(typeof(DatabaseCollectionAttribute), false))
                {
                    continue;
                }

                // Only the direct base is checked, so a class two levels below
                // AbstractCollection<> is not registered.
                Type baseType = type.BaseType;
                Boolean isGeneric = baseType.IsGenericType;
                if (!isGeneric)
                {
                    continue;
                }

                Boolean isAbstractCollection = baseType.GetGenericTypeDefinition() == typeof(AbstractCollection<>);
                if (!isAbstractCollection)
                {
                    continue;
                }

                PropertyInfo prop = type.GetProperty("Instance",
                    BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Static);

                // Reading Instance runs the generic base's static constructor on first access,
                // which creates the singleton for the base's type argument.
                var instance = (IDatabaseCollection)prop.GetGetMethod().Invoke(null, null);
                String cName = instance.CollectionCanonicalName;
                IDatabaseCollection existing;
                // Collections are equal by name, so only the same singleton, from an assembly
                // scanned twice, passes the check; it is registered once.
                if (collectionDict.TryGetValue(cName, out existing))
                {
                    if (!ReferenceEquals(existing, instance))
                    {
                        throw new InvalidOperationException(String.Format("Collection name '{0}' already registered to collection '{1}'.",
                            cName, existing.GetType().FullName));
                    }
                    continue;
                }
                collectionDict.Add(cName, instance);
            }

        }

        private static void ScanAssembly(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                Log.Error("Caught exception '{0}', loader exceptions follow.", ex);
                if (ex.LoaderExceptions != null)
                {
                    foreach (Exception e in ex.LoaderExceptions)
                    {
                        Log.Error("Loader exception : {0}", e);
                    }
                }
                // A partial load is not treated as a failure: the types that did load are still
                // scanned after the loader errors are logged.
                types = ex.Types;
                Log.Error("{0} types loaded anyway, scanning those.", types.Length);
            }

            if (types.Length > 0)
                ScanTypes(types);
        }

        public static IDatabaseCollection GetCollection(String collectionCName)
        {
            IDatabaseCollection collection;
            lock (collectionDict)
            {
                // Returns null for an unknown name; a null name makes TryGetValue throw
                // ArgumentNullException.
                if (collectionDict.TryGetValue(collectionCName, out collection))
                {
                    return collection;
                }
            }
            return null;
        }

        public static Boolean isCanonicalNameValid(String collectionCanonicalName)
        {
            Boolean ret = false;

            IDatabaseCollection collection = GetCollection(collectionCanonicalName);

            // True only when the name is registered and the stored collection reports that same
            // name back.
            if (collection != null && collection.CollectionCanonicalName == collectionCanonicalName)
            {
                ret = true;
            }
            return ret;
        }
        #endregion
    }
}
