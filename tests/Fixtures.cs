/*
 * Shared test fixtures. ResetSingletons returns the shared managers, the template cache, the
 * legacy-template switch and the communication driver to their first state. ConsoleOutput captures
 * what code writes to the console. The small classes after these carry the component, persistence
 * and collection attributes that the tests look up. Test parallelisation is switched off because
 * all tests share these singletons and Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.component;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.objects;
using com.garrarel.entitysystem.prefab;
using com.garrarel.entitysystem.prefab.adaptor;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.attribute;
using allalor.common.typeregistry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.garrarel.entitysystem.tests
{
    /// <summary>
    /// Puts the singletons back to their first state before and after each test.
    /// </summary>
    public abstract class ResetSingletons : IDisposable
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test and disposes it afterwards, so
        /// running Reset in both places brackets every test.
        /// </summary>
        protected ResetSingletons() { Reset(); }

        public void Dispose() { Reset(); }

        private static void Reset()
        {
            EntityManager.Instance.Reset();
            PrefabManager.Instance.Reset();
            // Removes templates such as "gold" that a test puts straight into the cache.
            TemplateManager.Instance.TemplateCache.Cache.Clear();
            EntityUtility.AllowLegacyTemplates = false;
            // Leaves no connection behind, so a test that connects no GameServer sees null
            // answers.
            Communication.MainDriver.Disconnect();
        }

        protected static IPrefabAdaptor DefaultAdaptor
        {
            // The adaptor registered for Entity, the one that PrefabManager.Reset keeps.
            get { return PrefabManager.Instance.GetAdaptor(typeof(Entity)); }
        }

        /// <summary>
        /// A prefab named "hero" with Stats, Health and a Brain whose shortcut points at the Body.
        /// </summary>
        protected static Entity AddHeroPrefab()
        {
            // Name is copied onto every instance, where the tests expect "Hero"; PrefabName is the
            // key the prefab is looked up by.
            var prefab = new Entity { Name = "Hero", PrefabName = "hero" };
            prefab.AttachComponent<Stats>();
            prefab.AttachComponent<Health>();
            prefab.AttachComponent<Body>();
            prefab.AttachComponent<Brain>();
            DefaultAdaptor.AddPrefab(prefab);
            return prefab;
        }
    }

    public static class ConsoleOutput
    {
        /// <summary>
        /// What the action writes to the console.
        /// </summary>
        public static string Of(Action action)
        {
            // The previous writer is kept so the finally block can restore it even if the action
            // throws; the captured text is read only after the console is back.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }

    [DataComponent]
    public class Stats { public int level = 1; }

    [DataComponent(alias = "armor")]
    public class Armor { public int value; }

    /// <summary>
    /// Not a data component; its hp travels as a persistent key/value pair named "hp".
    /// </summary>
    public class Health { [Persistent] public int hp = 100; }

    public class Body { }

    public class BigBody : Body { }

    /// <summary>
    /// Implementing IComponent gets the entity property set on Init; Dispose only records that it
    /// was called.
    /// </summary>
    public class Brain : IComponent, IDisposable
    {
        [Shortcut] public Body body;
        public bool disposed;
        public IEntity entity { get; set; }
        public void Dispose() { disposed = true; }
    }

    /// <summary>
    /// Equipment itself has no data component attribute; only its armor part takes part in data
    /// component copying.
    /// </summary>
    public class Equipment { [DataComponentPart] public Armor armor; }

    [TemplateComponent]
    public class Look { public string color = "red"; }

    [RemoteScript(alias = "ai")]
    public class RemoteAi { }

    /// <summary>
    /// The alias "players" becomes the canonical name, while ItemCollection, having no alias, is
    /// known by its full type name.
    /// </summary>
    [DatabaseCollection, RemoteClass(alias = "players")]
    public sealed class PlayerCollection : AbstractCollection<PlayerCollection> { }

    [DatabaseCollection]
    public sealed class ItemCollection : AbstractCollection<ItemCollection> { }

    /// <summary>
    /// A collection whose creation, during DatabaseCollectionUtil's first scan, loads a new assembly
    /// holding another collection, named LateCollectionName.
    /// </summary>
    [DatabaseCollection]
    public sealed class LoadingCollection : AbstractCollection<LoadingCollection>
    {
        public const string LateCollectionName = "late.LateCollection";

        /// <summary>
        /// Building this collection creates a public sealed type that derives from
        /// AbstractCollection of itself and carries DatabaseCollection. A parameterless constructor
        /// calls the non-public base one. The type is then loaded as a new assembly, so the first
        /// collection scan is still running when the new assembly appears.
        /// </summary>
        public LoadingCollection()
        {
            var assembly = new PersistedAssemblyBuilder(new AssemblyName("LateCollections"), typeof(object).Assembly);
            TypeBuilder type = assembly.DefineDynamicModule("LateCollections").DefineType(LateCollectionName, TypeAttributes.Public | TypeAttributes.Sealed);
            Type parent = typeof(AbstractCollection<>).MakeGenericType(type);
            type.SetParent(parent);
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(DatabaseCollectionAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
            ILGenerator il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            // The parent is generic over a type that is not finished yet, so its constructor must
            // be found through TypeBuilder.GetConstructor rather than plain reflection.
            il.Emit(OpCodes.Call, TypeBuilder.GetConstructor(parent, typeof(AbstractCollection<>).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes)));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            var image = new MemoryStream();
            // The assembly is saved to bytes and loaded from them, which makes the built type
            // usable.
            assembly.Save(image);
            Assembly.Load(image.ToArray());
        }
    }

    /// <summary>
    /// An adaptor for game objects, keeping its prefabs like the default one.
    /// </summary>
    public class GameObjectAdaptor : EntityPrefabAdaptor, IPrefabAdaptor
    {
        /// <summary>
        /// The new keyword hides the base PrefabType, and relisting IPrefabAdaptor on this class
        /// makes calls through the interface use this property and so report GameObject.
        /// </summary>
        public new Type PrefabType { get { return typeof(GameObject); } }
    }
}
