/*
 * Tests PrefabManager. Adaptors are registered by priority, and the first adaptor holding a name
 * answers for it. Instantiate makes cached copies of prefabs, optionally with a known template or
 * from blueprints. Reconstruct rebuilds entities from TransportEntity snapshots and updates
 * entities already in EntityCache in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.entity.objects;
using com.garrarel.entitysystem.prefab;
using com.garrarel.entitysystem.prefab.adaptor;
using com.garrarel.snowstorm.template;
using Xunit;

namespace com.garrarel.entitysystem.tests
{
    public class PrefabTests : ResetSingletons
    {
        private readonly PrefabManager manager = PrefabManager.Instance;

        [Fact]
        public void AdaptorsAreRegisteredByPriorityAndReset()
        {
            var hero = AddHeroPrefab();
            var adaptor = new GameObjectAdaptor();
            // A second "hero" prefab, held only by this adaptor.
            var otherHero = new GameObject { PrefabName = "hero" };
            adaptor.AddPrefab(otherHero);

            Assert.IsType<EntityPrefabAdaptor>(DefaultAdaptor);
            Assert.True(manager.HasPrefab("hero"));
            Assert.Same(hero, manager.GetPrefab("hero"));
            Assert.Null(manager.GetPrefab("nothing"));

            // Priority 5 puts this adaptor ahead of the default one, so its "hero" is found first.
            manager.AddAdaptor(adaptor, 5);
            Assert.True(manager.HasAdaptor(adaptor));
            Assert.Same(adaptor, manager.GetAdaptor(typeof(GameObject)));
            Assert.Same(otherHero, manager.GetPrefab("hero"));
            // The same adaptor twice, or a second adaptor for the Entity type, is refused.
            Assert.Throws<ArgumentException>(() => manager.AddAdaptor(adaptor));
            Assert.Throws<ArgumentException>(() => manager.AddAdaptor(new EntityPrefabAdaptor(), 9));

            Assert.Same(adaptor, manager.RemoveAdaptor(adaptor));
            Assert.Same(hero, manager.GetPrefab("hero"));
            // With priority -1 the adaptor sits behind the default one, so the default's hero wins
            // again.
            manager.AddAdaptor(adaptor, -1);
            Assert.Same(hero, manager.GetPrefab("hero"));
            Assert.Same(adaptor, manager.RemoveAdaptor(typeof(GameObject)));
            // Removing an adaptor that is no longer registered returns null.
            Assert.Null(manager.RemoveAdaptor(typeof(GameObject)));

            manager.AddAdaptor(adaptor);
            // Reset drops added adaptors and every prefab but keeps the default Entity adaptor.
            manager.Reset();
            Assert.False(manager.HasAdaptor(typeof(GameObject)));
            Assert.True(manager.HasAdaptor(typeof(Entity)));
            Assert.False(manager.HasPrefab("hero"));
        }

        [Fact]
        public void InstancesAreOwnCopiesOfThePrefab()
        {
            var prefab = AddHeroPrefab();

            IEntity first = manager.Instantiate("hero");
            Entity second = manager.Instantiate<Entity>("hero");

            // Each instance gets a new id, different from the prefab's and from the other
            // instance's.
            Assert.NotEqual(first.Id, second.Id);
            Assert.NotEqual(prefab.Id, first.Id);
            Assert.Equal("Hero", first.Name);
            // Instantiate also places the new instance in EntityCache under its id.
            Assert.Same(first, EntityCache.Instance.Get(first.Id));
            Assert.NotSame(prefab.GetComponentByType<Stats>(), first.GetComponentByType<Stats>());
            Assert.NotSame(first.GetComponentByType<Stats>(), second.GetComponentByType<Stats>());
            var brain = first.GetComponentByType<Brain>();
            Assert.Same(first, brain.entity);
            // Shortcuts and the entity link are set on the copy and point at the copy's own Body,
            // not at the prefab's.
            Assert.Same(first.GetComponentByType<Body>(), brain.body);
            // Without a template the TemplateId is an empty string, not null.
            Assert.Equal(string.Empty, first.TemplateId);
        }

        [Fact]
        public void InstantiateTakesKnownTemplatesListsAndBlueprints()
        {
            AddHeroPrefab();
            // A template id counts as known once it is a key in the template cache; the stored
            // value is not inspected.
            TemplateManager.Instance.TemplateCache.Cache["gold"] = new object();

            Assert.Equal("gold", manager.Instantiate("hero", "gold").TemplateId);
            // An unknown template or an unknown prefab name throws.
            Assert.Throws<ArgumentException>(() => manager.Instantiate("hero", "silver"));
            Assert.Throws<ArgumentException>(() => manager.Instantiate("nothing"));

            Assert.Equal(2, manager.Instantiate(new List<string> { "hero", "hero" }).Count);
            Assert.Equal(2, manager.Instantiate<Entity>(new List<string> { "hero", "hero" }).Count);
            var blueprints = new List<Blueprint> { new Blueprint { prefabName = "hero", templateId = "gold" } };
            Assert.Equal("gold", manager.Instantiate(blueprints).Single().TemplateId);
            Assert.Equal("gold", manager.Instantiate<Entity>(blueprints).Single().TemplateId);
        }

        [Fact]
        public void ReconstructPutsParentsFirstAndUpdatesCachedEntities()
        {
            DefaultAdaptor.AddPrefab(new GameObject { PrefabName = "node" });
            DefaultAdaptor.AddPrefab(new GameObject { PrefabName = "escort" });
            var convoy = new GameObject { PrefabName = "convoy" };
            convoy.AddChild(new GameObject { PrefabName = "escort" });
            DefaultAdaptor.AddPrefab(convoy);
            var root = manager.Instantiate<GameObject>("convoy");
            var child = (GameObject)root.GetChild(0);
            var grandchild = manager.Instantiate<GameObject>("node");
            child.AddChild(grandchild);
            child.Name = "child";
            child.OwnerId = new EntityId();
            var transports = TransportEntity.Instantiate(root, true);
            // Reversed so that Reconstruct has to put parents before children itself; the cache is
            // cleared so every entity is built anew.
            transports.Reverse();
            EntityCache.Instance.Clear();

            var rebuilt = manager.Reconstruct<GameObject>(transports);

            Assert.Equal(new[] { root.Id, child.Id, grandchild.Id }, rebuilt.Select(e => e.Id));
            // The rebuilt root holds only the transported child, with no extra escort added from
            // the convoy prefab.
            Assert.Equal(new[] { child.Id }, rebuilt[0].Children.Select(c => c.Id));
            Assert.Same(rebuilt[1], rebuilt[0].GetChild("child"));
            Assert.Same(rebuilt[1], rebuilt[2].Parent);
            Assert.Equal(child.OwnerId, rebuilt[1].OwnerId);
            Assert.Same(rebuilt[2], EntityCache.Instance.Get(grandchild.Id));

            // The cached entity is updated in place and returned, and the root's child list does
            // not grow.
            transports[1].name = "renamed";
            Assert.Same(rebuilt[1], manager.Reconstruct(transports[1]));
            Assert.Equal("renamed", rebuilt[1].Name);
            Assert.Single(rebuilt[0].Children);
        }

        [Fact]
        public void ReconstructAppliesDataKeyValuesAndLegacyTemplates()
        {
            var prefab = AddHeroPrefab();
            // Look is attached to the prefab before instantiation, so the instance carries a copy
            // of it.
            prefab.AttachComponent<Look>();
            IEntity hero = manager.Instantiate("hero");
            hero.GetComponentByType<Stats>().level = 4;
            hero.GetComponentByType<Health>().hp = 3;
            hero.GetComponentByType<Look>().color = "blue";
            var transport = TransportEntity.Instantiate(hero);
            // Taken out of the cache so that Reconstruct builds a new object rather than updating
            // hero.
            EntityCache.Instance.Remove(hero);

            IEntity rebuilt = manager.Reconstruct(transport);
            Assert.NotSame(hero, rebuilt);
            Assert.Equal(4, rebuilt.GetComponentByType<Stats>().level);
            Assert.Equal(3, rebuilt.GetComponentByType<Health>().hp);

            rebuilt.GetComponentByType<Look>().color = "green";
            EntityUtility.AllowLegacyTemplates = true;
            // Rebuilt is now in the cache, so it is updated in place, and with legacy templates
            // allowed its template component goes back to the prefab's "red".
            manager.Reconstruct(transport);
            Assert.Equal("red", rebuilt.GetComponentByType<Look>().color);
        }
    }
}
