/*
 * Tests the EntityManager singleton, whose requests are answered only when Update runs. The
 * constructor routes every response event into the shared results list. Receive runs one Update
 * and requires exactly one answer. Fetch makes GetEntity go past EntityCache so that the answer is
 * a fresh object rather than the cached one. ResetSingletons resets the managers and the
 * connection before and after each test, so subscriptions and cache entries do not carry over
 * between tests.
 */
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab;
using com.garrarel.entitysystem.stubs;
using Xunit;

namespace com.garrarel.entitysystem.tests
{
    public class EntityManagerTests : ResetSingletons
    {
        /// <summary>
        /// The singleton itself, so every test works on the same object; only the resets in
        /// ResetSingletons keep the tests apart.
        /// </summary>
        private readonly EntityManager manager = EntityManager.Instance;
        private readonly List<object> results = new List<object>();

        public EntityManagerTests()
        {
            AddHeroPrefab();
            // Every handler stores its payload, whatever its type, in one list, so Receive can
            // count answers without knowing which event raised them.
            manager.OnAddEntityResponseEvent += ids => results.Add(ids);
            manager.OnGetEntityResponseEvent += entity => results.Add(entity);
            manager.OnGetEntitiesByOwnerIdResponseEvent += (owner, collection, entities) => results.Add(entities);
            manager.OnUpdateEntityResponseEvent += ids => results.Add(ids);
            manager.OnDeleteEntityResponseEvent += ids => results.Add(ids);
        }

        /// <summary>
        /// Clearing first keeps answers from earlier calls out of the count; Assert.Single fails if
        /// Update delivers no answer or more than one, and it returns the payload so the caller can
        /// cast it.
        /// </summary>
        private object Receive()
        {
            results.Clear();
            manager.Update();
            return Assert.Single(results);
        }

        private IEntity Fetch(EntityId id)
        {
            // Without this removal, GetEntity answers from the cache with the very object that was
            // stored, as the null-answer test shows, and NotSame below would fail.
            EntityCache.Instance.Remove(id);
            manager.GetEntity(id);
            return (IEntity)Receive();
        }

        [Fact]
        public void EntitiesAreKeptOnTheGameServer()
        {
            // Connecting a GameServer is what lets requests be answered; in
            // FailedCallsDeliverNullAndEmptyInputAnswersAtOnce no server is connected and every
            // answer is null.
            new GameServer().Connect();
            IEntity hero = PrefabManager.Instance.Instantiate("hero");
            hero.OwnerId = new EntityId();
            hero.GetComponentByType<Stats>().level = 5;

            manager.AddEntity(hero);
            // Nothing is raised by AddEntity itself; the answer, a list holding the added id,
            // arrives only with the next Update.
            Assert.Empty(results);
            Assert.Equal(new List<EntityId> { hero.Id }, Receive());

            IEntity fetched = Fetch(hero.Id);
            Assert.NotSame(hero, fetched);
            Assert.Equal(5, fetched.GetComponentByType<Stats>().level);

            // Asking the default collection finds the fetched copy, while the same owner in
            // PlayerCollection gives an empty list rather than null.
            manager.GetEntityByOwnerId(hero.OwnerId, DefaultCollection.Instance);
            Assert.Equal(new List<IEntity> { fetched }, Receive());
            manager.GetEntityByOwnerId(hero.OwnerId, PlayerCollection.Instance);
            Assert.Empty((List<IEntity>)Receive());

            fetched.GetComponentByType<Health>().hp = 1;
            manager.UpdateEntity(fetched);
            Assert.Equal(new List<EntityId> { hero.Id }, Receive());
            Assert.Equal(1, Fetch(hero.Id).GetComponentByType<Health>().hp);

            manager.DeleteEntity(hero.Id);
            Assert.Equal(new List<EntityId> { hero.Id }, Receive());
            // Once deleted, a fetch that bypasses the cache answers null.
            Assert.Null(Fetch(hero.Id));
        }

        [Fact]
        public void EveryFormOfUpdateAndDeleteReachesTheServer()
        {
            new GameServer().Connect();
            var heroes = PrefabManager.Instance.Instantiate(new List<string> { "hero", "hero" });
            var ids = heroes.ConvertAll(e => e.Id);
            manager.AddEntity(heroes);
            Assert.Equal(ids, Receive());

            manager.UpdateEntity(heroes);
            Assert.Equal(ids, Receive());
            manager.UpdateEntity(ids);
            Assert.Equal(ids, Receive());
            manager.UpdateEntity(ids[0]);
            Assert.Equal(ids.GetRange(0, 1), Receive());

            // An unknown id inside a list is passed over: only the known first id comes back.
            manager.DeleteEntity(new List<EntityId> { new EntityId(), ids[0] });
            Assert.Equal(ids.GetRange(0, 1), Receive());
            manager.DeleteEntity(heroes[1]);
            Assert.Equal(ids.GetRange(1, 1), Receive());
            manager.DeleteEntity(heroes);
            Assert.Equal(ids, Receive());

            // Unlike an unknown id inside a delete list, a single unknown id, an unknown id in an
            // update list, and a collection name that matches no collection throw at once and
            // answer nothing.
            Assert.Throws<ArgumentException>(() => manager.DeleteEntity(new EntityId()));
            Assert.Throws<ArgumentException>(() => manager.UpdateEntity(new List<EntityId> { new EntityId() }));
            Assert.Throws<ArgumentException>(() => manager.GetEntityByOwnerId(new EntityId(), "nothing"));
        }

        [Fact]
        public void FailedCallsDeliverNullAndEmptyInputAnswersAtOnce()
        {
            // No GameServer is connected here, so each call still yields exactly one answer after
            // Update, and that answer is null.
            IEntity hero = PrefabManager.Instance.Instantiate("hero");
            manager.AddEntity(hero);
            Assert.Null(Receive());
            manager.UpdateEntity(hero);
            Assert.Null(Receive());
            manager.DeleteEntity(hero);
            Assert.Null(Receive());
            manager.GetEntity(new EntityId());
            Assert.Null(Receive());
            manager.GetEntityByOwnerId(new EntityId(), DefaultCollection.Instance);
            Assert.Null(Receive());

            // Instantiate put the hero in EntityCache, so GetEntity answers with that same object
            // even without a server.
            manager.GetEntity(hero.Id);
            Assert.Same(hero, Receive());

            // Empty lists are answered with an empty id list straight away, with no Update; the
            // count of four shows one answer per call.
            results.Clear();
            manager.AddEntity(new List<IEntity>());
            manager.UpdateEntity(new List<EntityId>());
            manager.DeleteEntity(new List<IEntity>());
            manager.DeleteEntity(new List<EntityId>());
            Assert.Equal(4, results.FindAll(r => ((List<EntityId>)r).Count == 0).Count);
        }

        [Fact]
        public void ResetDropsSubscribersAndCachedEntities()
        {
            IEntity hero = PrefabManager.Instance.Instantiate("hero");
            // A fresh manager reports a queue length of zero in its dump.
            Assert.Contains("Length: 0", ConsoleOutput.Of(manager.DumpQueue));

            manager.GetEntity(hero.Id);
            // Reset removes the handlers added in the constructor and empties the cache, so the
            // Update that follows adds nothing to results even though a GetEntity was pending.
            manager.Reset();
            manager.Update();
            Assert.Empty(results);
            Assert.False(EntityCache.Instance.ContainsKey(hero.Id));
        }

        [Fact]
        public void MessagesDescribeThemselves()
        {
            var id = new EntityId();
            Assert.Equal("[GetEntityRequest entityId=" + id + "]", new GetEntityRequest { entityId = id }.ToString());
            Assert.Equal("[DeleteEntityResponse ids=]", new DeleteEntityResponse().ToString());
            Assert.Contains("ownerId=" + id + ", databaseCollectionCanonicalName=players",
                new GetEntitiesByOwnerIdRequest { ownerId = id, databaseCollectionCanonicalName = "players" }.ToString());
            // Parameters are joined with ", " and a null entry is written as "null".
            Assert.EndsWith("methodName=Jump, parameters=1, null]",
                new InvokeComponentRequest { methodName = "Jump", parameters = new List<object> { 1, null } }.ToString());
            Assert.EndsWith("invokeResult=InvokeResult [developerMessage=ok, result=null]]",
                new InvokeComponentResponse { invokeResult = new InvokeResult { developerMessage = "ok" } }.ToString());
            // A missing developerMessage prints as nothing, and a list result prints bracketed.
            Assert.Equal("InvokeResult [developerMessage=, result=[2, a]]",
                new InvokeResult { result = new List<object> { 2, "a" } }.ToString());
        }
    }
}
