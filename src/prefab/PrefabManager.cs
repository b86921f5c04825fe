using System;
using System.Collections.Generic;
using System.Linq;

using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab.adaptor;
using com.garrarel.entitysystem.prefab.model;
using com.garrarel.snowstorm.template;

using allalor.common.patterns;
using allalor.common.log;

namespace com.garrarel.entitysystem.prefab
{
    /// <summary>
    /// The prefab manager is the interface used by the web application and the test web application to load prefab objects 
    /// into a Snowstorm application.
    /// </summary>
    public sealed class PrefabManager : Singleton<PrefabManager>, IPrefabManager, IDisposable
    {
        private List<AdaptorInfo> adaptorList;

        /// <summary>
        /// Private so that the only instance comes from Singleton&lt;PrefabManager&gt;; Init
        /// registers the default entity adaptor.
        /// </summary>
        private PrefabManager() : base()
        {
            Init();
        }

        /// <summary>
        /// Disposes of the memory used by this class and its dependant classes.
        /// </summary>
        public void Dispose()
        {
            // Each AdaptorInfo is cleared and the list is dropped, then the shared
            // EntityModelCache is emptied as well.
            adaptorList.ForEach(adaptorInfo => adaptorInfo.Dispose());
            adaptorList.Clear();
            adaptorList = null;

            Singleton<EntityModelCache>.Instance.Clear();
        }

        private void Init()
        {
            adaptorList = new List<AdaptorInfo>();

            AddAdaptor(new EntityPrefabAdaptor());
        }

        /// <summary>
        /// Resets the state of this class and its dependant classes.
        /// Useful for re-initializing these classes between tests.
        /// </summary>
        public void Reset()
        {
            // Dispose sets adaptorList to null, so Init must follow it to rebuild the list and
            // register the default EntityPrefabAdaptor again.
            Dispose();
            Init();
        }

        /// <summary>
        /// Reorders the list in place so that each entity comes after its parent. An entity may be
        /// placed once it has no parent, its parent is already placed earlier in the list, or its
        /// parent is already in the EntityCache. Any other entity is moved to the end to be tried
        /// again later.
        /// </summary>
        private void SortBySceneGraphHierarchy(List<TransportEntity> transportEntities)
        {
            // Ids of the entities placed so far, in order; used to find parents that will be
            // rebuilt earlier in this same batch.
            List<EntityId> sortedEntityIdIndex = new List<EntityId>(transportEntities.Count);

            // j is the next slot still to be placed, and i counts the steps taken. For [child of
            // P, P]: step 1 moves the child to the end, giving [P, child] with j=0 and i=1. Step 2
            // places P, so j=1 and i=1. Step 3 places the child, so j=2 and the loop ends.
            int i = 0, j = 0, n = transportEntities.Count;
            while (i < n && j < n)
            {
                TransportEntity transport = transportEntities[j];
                if (transport.parentId == null || sortedEntityIdIndex.Contains(transport.parentId) || Singleton<EntityCache>.Instance.ContainsKey(transport.parentId))
                {
                    sortedEntityIdIndex.Add(transport.entityId);
                    // Placing an entity moves both counters to the next slot, so i never falls
                    // behind j.
                    i = ++j;
                }
                else
                {
                    // The entity is moved to the tail rather than swapped, so the others keep
                    // their relative order. j stays put because a new entry now sits at slot j.
                    transportEntities.RemoveAt(j);
                    transportEntities.Add(transport);
                    i++;
                }
            }
        }

        /// <summary>
        /// Links a rebuilt child into its parent's scene graph. The parent is looked up only in the
        /// EntityCache, which is why Reconstruct caches each entity before calling this.
        /// </summary>
        private void AddChildToParent(IEntity entity)
        {
            if (entity == null) throw new ArgumentException("entity");
            // Only IGameObject entities take part in the hierarchy. Other entities and root
            // entities are skipped without error.
            if ((entity is IGameObject) == false) return;
            if (entity.ParentId == null) return;

            IGameObject entityChild = entity as IGameObject;
            IGameObject entityParent = (IGameObject)Singleton<EntityCache>.Instance.Get(entity.ParentId);

            // A parent that is not cached leaves the child unattached rather than throwing.
            if (entityParent == null) return;
            entityParent.AddChild(entityChild);
        }

        /// <summary>
        /// Adds prefab adaptor to this manager.
        /// </summary>
        /// <param name="prefabAdaptor"> The prefab adaptor to add to this manager.</param>
        public void AddAdaptor(IPrefabAdaptor prefabAdaptor)
        {
            AddAdaptor(prefabAdaptor, 0);
        }

        /// <summary>
        /// Adds prefab adaptor to this manager.
        /// </summary>
        /// <param name="prefabAdaptor"> The prefab adaptor to add to this manager.</param>
        public void AddAdaptor(IPrefabAdaptor prefabAdaptor, int priority = 0)
        {
            // Each adaptor instance and each PrefabType may be registered only once. Lookups by
            // type return the first match, so a second adaptor for the same type could never be
            // reached.
            if (prefabAdaptor == null) throw new ArgumentNullException("prefabAdaptor");
            if (HasAdaptor(prefabAdaptor)) throw new ArgumentException("The received prefabAdaptor is already registered.");
            if (prefabAdaptor.PrefabType == null) throw new ArgumentException("The received prefabAdaptor's manager type is null.");
            if (HasAdaptor(prefabAdaptor.PrefabType)) throw new ArgumentException(
                string.Format("Another prefabAdaptor is already registered for prefab Type={0}", prefabAdaptor.PrefabType)
            );

            adaptorList.Add(new AdaptorInfo(prefabAdaptor, priority));
            // The list is kept sorted by descending priority, so every Find in this class returns
            // the highest-priority adaptor that matches. For priorities 0, 5 and 2 the order is 5,
            // 2, 0.
            adaptorList.Sort(AdaptorInfo.Comparer);
        }

        /// <summary>
        /// Determines whether this manager has a specific prefab adaptor.
        /// </summary>
        /// <param name="adaptor"> The prefab adaptor to check for.</param>
        public bool HasAdaptor(IPrefabAdaptor adaptor)
        {
            if (adaptor == null) throw new ArgumentNullException("adaptor");
            AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor == adaptor);

            return (ai != null);
        }

        /// <summary>
        /// Determines whether this manager has a specific prefab type's adaptor.
        /// </summary>
        /// <param name="prefabType"> The prefab type of the adaptor to check for.</param>
        public bool HasAdaptor(Type prefabType)
        {
            if (prefabType == null) throw new ArgumentNullException("prefabType");
            AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor.PrefabType == prefabType);

            return (ai != null);
        }

        /// <summary>
        /// Determines whether this manager has a specific prefab name.
        /// </summary>
        /// <param name="prefabName"> The name of the prefab to check for.</param>
        public bool HasPrefab(string prefabName)
        {
            // An empty name is rejected the same way as null.
            if (String.IsNullOrEmpty(prefabName)) throw new ArgumentNullException("prefabName");
            AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor.HasPrefab(prefabName));

            return (ai != null);
        }

        /// <summary>
        /// Gets the prefab IEntity for the given prefabName.
        /// </summary>
        /// <param name="prefabName"> The prefabName used to look up a stored prefab IEntity.</param>
        public IEntity GetPrefab(string prefabName)
        {
            if (String.IsNullOrEmpty(prefabName)) throw new ArgumentNullException("prefabName");

            IEntity entity = null;
            AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor.HasPrefab(prefabName));

            // Returns null when no adaptor knows the name; this method does not throw in that
            // case.
            if (ai != null)
            {
                entity = ai.adaptor.GetPrefab(prefabName);
            }

            return entity;
        }

        /// <summary>
        /// Gets the prefab adaptor for the given prefab type.
        /// </summary>
        /// <param name="prefabType"> The prefab type of the adaptor to get.</param>
        public IPrefabAdaptor GetAdaptor(Type prefabType)
        {
            if (prefabType == null) throw new ArgumentNullException("prefabType");
            AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor.PrefabType == prefabType);

            return ai != null ? ai.adaptor : null;
        }

        /// <summary>
        /// Removes the given prefab adaptor from this manager and returns the removed instance.
        /// </summary>
        /// <param name="adaptor"> The prefab adaptor to remove.</param>
        public IPrefabAdaptor RemoveAdaptor(IPrefabAdaptor adaptor)
        {
            if (adaptor == null) throw new ArgumentNullException("adaptor");
            AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor == adaptor);
            // Remove with a null item returns false and leaves the list unchanged, so an unknown
            // adaptor yields null.
            adaptorList.Remove(ai);

            return ai != null ? ai.adaptor : null;
        }

        /// <summary>
        /// Removes an prefab adaptor from this manager with matching prefab type and returns the removed instance.
        /// </summary>
        /// <param name="prefabType"> The prefab type of the adaptor to remove.</param>
        public IPrefabAdaptor RemoveAdaptor(Type prefabType)
        {
            if (prefabType == null) throw new ArgumentNullException("prefabType");
            // An unknown type is logged and null is returned, rather than throwing.
            if (!HasAdaptor(prefabType))
            {
                Log.Info("No adaptor found for prefabType={0}", prefabType);
                return null;
            }

            AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor.PrefabType == prefabType);
            adaptorList.Remove(ai);

            return ai.adaptor;
        }

        /// <summary>
        /// Instantiates a prefab object.
        /// </summary>
        /// <typeparam name="T">The entity type to be instantiated.</typeparam>
        /// <param name="prefabName">The name of a prefab.</param>
        /// <param name="templateId">The id of a template to add to the instantiated Entity.</param>
        /// <returns>The new instantiated IEntity.</returns>
        public T Instantiate<T>(string prefabName, string templateId) where T : IEntity
        {
            // The cast throws InvalidCastException if the adaptor builds an entity that is not a
            // T.
            return (T)Instantiate(prefabName, templateId);
        }

        /// <summary>
        /// Instantiates a list of prefab IEntity objects based on a list of Blueprints.
        /// <para>The returned set of IEntity objects is deferred-executed and will only instantiate
        /// the IEntity objects when that collection is iterated.</para>Do not use semi-deferred
        /// LINQ operators, such as ToList, as they will not return the whole list of collected
        /// IEntity objects. Use full-deferred LINQ operators, such as those listed here:
        /// http://msdn.microsoft.com/en-gb/library/cc656905.aspx
        /// </summary>
        /// <typeparam name="T">The entity type to be instantiated.</typeparam>
        /// <param name="prefabNameTemplateIdPairs">A list of Blueprint objects with contents of prefabName and templateId.</param>
        /// <returns>A set of instantiated IEntity objects.</returns>
        public IEnumerable<T> Instantiate<T>(IEnumerable<Blueprint> prefabNameTemplateIdPairs) where T : IEntity
        {
            if (prefabNameTemplateIdPairs == null) throw new ArgumentNullException("prefabNameTemplateIdPairs");
            // Because of yield, the null check and each Instantiate call run only when the
            // sequence is enumerated, and every enumeration creates and caches new entities.
            foreach (Blueprint pair in prefabNameTemplateIdPairs)
            {
                yield return Instantiate<T>(pair.prefabName, pair.templateId);
            }
        }

        /// <summary>
        /// Instantiates a list of prefab IEntity objects based on a list of Blueprints.
        /// <para>The returned set of IEntity objects is deferred-executed and will only instantiate
        /// the IEntity objects when that collection is iterated.</para>Do not use semi-deferred
        /// LINQ operators, such as ToList, as they will not return the whole list of collected
        /// IEntity objects. Use full-deferred LINQ operators, such as those listed here:
        /// http://msdn.microsoft.com/en-gb/library/cc656905.aspx
        /// </summary>
        /// <param name="prefabNameTemplateIdPairs">A list of Blueprint objects with contents of prefabName and templateId.</param>
        /// <returns>A set of instantiated IEntity objects.</returns>
        public IEnumerable<IEntity> Instantiate(IEnumerable<Blueprint> prefabNameTemplateIdPairs)
        {
            if (prefabNameTemplateIdPairs == null) throw new ArgumentNullException("prefabNameTemplateIdPairs");
            foreach (Blueprint pair in prefabNameTemplateIdPairs)
            {
                yield return Instantiate(pair.prefabName, pair.templateId);
            }
        }

        /// <summary>
        /// Instantiates a list of prefab objects.
        /// <para>The returned set of IEntity objects is deferred-executed and will only instantiate
        /// the IEntity objects when that collection is iterated.</para>Do not use semi-deferred
        /// LINQ operators, such as ToList, as they will not return the whole list of collected
        /// IEntity objects. Use full-deferred LINQ operators, such as those listed here:
        /// http://msdn.microsoft.com/en-gb/library/cc656905.aspx
        /// </summary>
        /// <typeparam name="T">The entity type to be instantiated.</typeparam>
        /// <param name="prefabNames">The names of the prefabs to be instantiated.</param>
        public IEnumerable<T> Instantiate<T>(IEnumerable<string> prefabNames) where T : IEntity
        {
            if (prefabNames == null) throw new ArgumentNullException("prefabNames");
            foreach (string prefabName in prefabNames)
            {
                yield return Instantiate<T>(prefabName);
            }
        }

        /// <summary>
        /// Instantiates a list of prefab objects.
        /// <para>The returned set of IEntity objects is deferred-executed and will only instantiate
        /// the IEntity objects when that collection is iterated.</para>Do not use semi-deferred
        /// LINQ operators, such as ToList, as they will not return the whole list of collected
        /// IEntity objects. Use full-deferred LINQ operators, such as those listed here:
        /// http://msdn.microsoft.com/en-gb/library/cc656905.aspx
        /// </summary>
        /// <param name="prefabNames">The names of the prefabs to be instantiated.</param>
        public IEnumerable<IEntity> Instantiate(IEnumerable<string> prefabNames)
        {
            if (prefabNames == null) throw new ArgumentNullException("prefabNames");
            foreach (string prefabName in prefabNames)
            {
                yield return Instantiate(prefabName);
            }
        }

        /// <summary>
        /// Instantiates a prefab object.
        /// </summary>
        /// <typeparam name="T">The entity type to be instantiated.</typeparam>
        /// <param name="prefabName">The name of a prefab.</param>
        public T Instantiate<T>(string prefabName) where T : IEntity
        {
            // An empty templateId skips template validation, and the entity's TemplateId is set to
            // the empty string.
            return Instantiate<T>(prefabName, String.Empty);
        }

        /// <summary>
        /// Instantiates a list of prefab objects.
        /// </summary>
        /// <typeparam name="T">The entity type to be instantiated.</typeparam>
        /// <param name="prefabNames">The names of the prefabs to be instantiated.</param>
        public List<T> Instantiate<T>(List<string> prefabNames) where T : IEntity
        {
            if (prefabNames == null) throw new ArgumentNullException("prefabNames");
            // ToList enumerates the deferred sequence once, so every entity is created and cached
            // before this method returns.
            return Instantiate<T>(prefabNames as IEnumerable<string>).ToList<T>();
        }

        /// <summary>
        /// Instantiates a prefab object.
        /// </summary>
        /// <param name="prefabName">The name of a prefab.</param>
        public IEntity Instantiate(string prefabName)
        {
            return Instantiate(prefabName, string.Empty);
        }

        /// <summary>
        /// Instantiates a list of prefab objects.
        /// </summary>
        /// <param name="prefabNames">The names of the prefabs to be instantiated.</param>
        public List<IEntity> Instantiate(List<string> prefabNames)
        {
            if (prefabNames == null) throw new ArgumentNullException("prefabNames");
            return Instantiate(prefabNames as IEnumerable<string>).ToList<IEntity>();
        }

        /// <summary>
        /// Creates a new entity from the highest-priority adaptor that knows prefabName and puts it
        /// in the EntityCache. A non-empty templateId must already be a key in the
        /// TemplateManager's template cache, otherwise ArgumentException is thrown before anything
        /// is created.
        /// </summary>
        public IEntity Instantiate(string prefabName, string templateId)
        {
            if (String.IsNullOrEmpty(prefabName)) throw new ArgumentNullException("prefabName");
            if (!HasPrefab(prefabName)) throw new ArgumentException(
                string.Format("Prefab not found for prefabName={0}", prefabName)
            );

            if (!String.IsNullOrEmpty(templateId))
            {
                if (!Singleton<TemplateManager>.Instance.TemplateCache.Cache.ContainsKey(templateId))
                {
                    throw new ArgumentException("Needs to be a valid template.", "templateId");
                }
            }

            // Cannot be null here, because HasPrefab above ran the same search.
            AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor.HasPrefab(prefabName));
            IEntity entity = ai.adaptor.Instantiate(prefabName);
            // Set before caching, so the cached entity already carries its template.
            entity.TemplateId = templateId;

            Singleton<EntityCache>.Instance.Put(entity);

            return entity;
        }

        /// <summary>
        /// Reconstructs an IEntity using a TransportEntity data object.
        /// </summary>
        /// <typeparam name="T">The entity type to be reconstructed.</typeparam>
        /// <param name="transport"> The transport entity to reconstruct.</param>
        public T Reconstruct<T>(TransportEntity transport) where T : IEntity
        {
            return (T)Reconstruct(transport);
        }

        /// <summary>
        /// Reconstructs a list of IEntity object using a list of TransportEntity data objects.
        /// </summary>
        /// <typeparam name="T">The entity type to be reconstructed.</typeparam>
        /// <param name="transportEntities"> The transport entities to reconstruct.</param>
        public List<T> Reconstruct<T>(List<TransportEntity> transportEntities) where T : IEntity
        {
            // Cast throws if any rebuilt entity is not a T; the whole list is rebuilt before the
            // cast runs.
            return Reconstruct(transportEntities).Cast<T>().ToList<T>();
        }

        /// <summary>
        /// Reconstructs an IEntity using a TransportEntity data object.
        /// </summary>
        /// <param name="transport">The transport entity to reconstruct.</param>
        public IEntity Reconstruct(TransportEntity transport)
        {
            if (transport == null) throw new ArgumentNullException("transport");
            if (!HasPrefab(transport.prefabName)) throw new ArgumentException(
                string.Format("Prefab not found for prefabName={0}", transport.prefabName)
            );

            // An entity that is already cached is reused and updated from the transport instead of
            // being built again, so repeated transports for one id map to one instance.
            IEntity entity = Singleton<EntityCache>.Instance.Get(transport.entityId);

            if (entity == null)
            {
                // The adaptor is looked up only when the entity is new, yet HasPrefab above is
                // checked in both cases.
                AdaptorInfo ai = adaptorList.Find(ai => ai.adaptor.HasPrefab(transport.prefabName));
                entity = ai.adaptor.Reconstruct(transport);
            }

            // Synchronise before Put and before AddChildToParent, so the parent id and state used
            // for linking come from the transport.
            EntityUtility.SynchroniseEntity(transport, entity);
            Singleton<EntityCache>.Instance.Put(entity);

            // Needs the parent to be cached already; the batch overload sorts parents first for
            // this reason.
            AddChildToParent(entity);

            return entity;
        }

        /// <summary>
        /// Reconstructs a list of IEntity object using a list of TransportEntity data objects.
        /// </summary>
        /// <param name="transportEntities">The list of transport entities to reconstruct.</param>
        public List<IEntity> Reconstruct(List<TransportEntity> transportEntities)
        {
            if (transportEntities == null) throw new ArgumentNullException("transportEntities");
            // An empty input returns a new empty list without touching any cache.
            if (transportEntities.Count == 0) return new List<IEntity>(0);

            // Sorting works on a copy, so the caller's list keep its order. The result follows the
            // sorted order, not the input order.
            var myEntities = new List<TransportEntity>(transportEntities);
            SortBySceneGraphHierarchy(myEntities);

            var reconstructedEntities = new List<IEntity>(myEntities.Count);
            foreach (var transport in myEntities)
            {
                // Each Reconstruct caches its entity, so later children in the batch can find
                // their parent.
                reconstructedEntities.Add(Reconstruct(transport));
            }

            return reconstructedEntities;
        }

        /// <summary>
        /// Private class for containing runtime adaptor info.
        /// </summary>
        class AdaptorInfo : IDisposable
        {
            public IPrefabAdaptor adaptor;
            public int priority;

            public AdaptorInfo(IPrefabAdaptor adaptor, int priority)
            {
                this.adaptor = adaptor;
                this.priority = priority;
            }

            public void Dispose()
            {
                // Drops the adaptor reference only; the adaptor itself is not disposed here.
                this.adaptor = null;
                this.priority = 0;
            }

            /// <summary>
            /// Compares two adaptor infos by descending priority.
            /// Required for extra priority featue.
            /// </summary>
            /// <param name="x"> The adaptor info to check against.</param>
            /// <param name="y"> The adaptor info to check against.</param>
            public static int Comparer(AdaptorInfo x, AdaptorInfo y)
            {
                // Arguments are swapped to give descending order, so a higher priority sorts
                // first. List.Sort is not stable, so adaptors with equal priority have no set
                // order.
                return y.priority.CompareTo(x.priority);
            }
        }
    }
}
