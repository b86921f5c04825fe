/*
 * Builds a "hero" prefab carrying a Stats and a Health component, makes an instance of it with an
 * owner and changed values, and sends that instance through the entity manager's add, fetch by id,
 * fetch by owner, update and delete requests to an in-memory game server. The handlers that print
 * each response are subscribed to the manager's events before the first request is sent. Every
 * request is followed by a call to manager.Update().
 */
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.objects;
using com.garrarel.entitysystem.prefab;
using com.garrarel.entitysystem.stubs;

namespace com.garrarel.entitysystem.example
{
    [DataComponent]
    public class Stats
    {
        public int level = 1;
    }

    public class Health
    {
        [Persistent] public int hp = 100;
    }

    public static class Program
    {
        public static void Main()
        {
            EntitySystemAssembly.Initialize();

            var prefab = new Entity { Name = "Hero", PrefabName = "hero" };
            prefab.AttachComponent<Stats>();
            prefab.AttachComponent<Health>();
            // The prefab is registered under its PrefabName, "hero", which is the name the next
            // call passes to Instantiate.
            PrefabManager.Instance.GetAdaptor(typeof(Entity)).AddPrefab(prefab);

            IEntity hero = PrefabManager.Instance.Instantiate("hero");
            // The owner id is set before the entity is added, so the fetch by owner further down
            // has an owner to search for.
            hero.OwnerId = new EntityId();
            hero.GetComponentByType<Stats>().level = 7;
            hero.GetComponentByType<Health>().hp = 42;
            Console.WriteLine("Instantiated: " + hero);

            new GameServer().Connect();
            var manager = EntityManager.Instance;
            manager.OnAddEntityResponseEvent += ids => Console.WriteLine("Added: " + string.Join(", ", ids));
            manager.OnGetEntityResponseEvent += Print;
            manager.OnGetEntitiesByOwnerIdResponseEvent += (owner, collection, entities) =>
                Console.WriteLine("Entities of the owner in " + collection.CollectionCanonicalName + ": " + entities.Count);
            manager.OnUpdateEntityResponseEvent += ids => Console.WriteLine("Updated: " + string.Join(", ", ids));
            manager.OnDeleteEntityResponseEvent += ids => Console.WriteLine("Deleted: " + string.Join(", ", ids));

            manager.AddEntity(hero);
            manager.Update();

            EntityCache.Instance.Remove(hero.Id);
            manager.GetEntity(hero.Id);
            manager.Update();
            // Passes the hero's owner id together with the default collection; the handler prints
            // how many entities came back.
            manager.GetEntityByOwnerId(hero.OwnerId, AbstractCollection<DefaultCollection>.Instance);
            manager.Update();

            IEntity fetched = EntityCache.Instance.Get(hero.Id);
            fetched.GetComponentByType<Health>().hp = 50;
            // The hp change to 50 is made on the instance read from the entity cache, and that
            // instance is what UpdateEntity sends.
            manager.UpdateEntity(fetched);
            manager.Update();

            manager.DeleteEntity(fetched);
            manager.Update();
        }

        private static void Print(IEntity entity)
        {
            // Reads level and hp from the fetched entity, so the output shows whether the values
            // set on the hero, 7 and 42, came back with it.
            Console.WriteLine("Fetched: {0}, level={1}, hp={2}", entity,
                entity.GetComponentByType<Stats>().level, entity.GetComponentByType<Health>().hp);
        }
    }
}
