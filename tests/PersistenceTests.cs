/*
 * Tests the persistence helpers. PersistentAttributeUtil turns Persistent members into key/value
 * pairs and writes them back, converting the values. TransportEntity snapshots an entity and, when
 * asked, its descendants. EntityUtility finds components by attribute and copies data components
 * into the components or parts that match them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.entity.objects;
using com.garrarel.entitysystem.exception;
using Xunit;

namespace com.garrarel.entitysystem.tests
{
    public class PersistenceTests
    {
        public class Saved
        {
            [Persistent] public int level;
            /// <summary>
            /// A private field is read and written like a public one.
            /// </summary>
            [Persistent] private string secret = "s";
            [Persistent] public List<int> scores { get; set; }
            [Persistent] public Dictionary<string, int> map;
            [Persistent] public int[] slots;
            [Persistent] public DayOfWeek day;
            [Persistent] public int? bonus;
            public string Secret { get { return secret; } }
        }

        /// <summary>
        /// A getter-only property cannot be written back, and reading it as persistent throws.
        /// </summary>
        public class ReadOnly { [Persistent] public int level { get { return 1; } } }

        private static Entity EntityWith(params object[] components)
        {
            return new Entity { Components = new List<object>(components) };
        }

        [Fact]
        public void PersistentMembersAreReadAndWrittenBackWithConversions()
        {
            var saved = new Saved { level = 3 };
            var entity = EntityWith(saved, new Health());

            var keyValues = PersistentAttributeUtil.GetPersistentKeyValue(entity);
            // Eight pairs: the seven Persistent members of Saved plus hp from Health.
            Assert.Equal(8, keyValues.Count);
            Assert.Contains(keyValues, kv => kv.key == "secret" && (string)kv.value == "s");

            // Values come in other types than the members: long for int, ArrayList for List<int>
            // and int[], a long-valued dictionary, a number for an enum, and a string for hp. Each
            // is converted to the member's type, and the key "unknown", which matches no member,
            // is passed over.
            PersistentAttributeUtil.SetPersistentKeyValue(entity, new List<KeyValue>
            {
                new KeyValue("level", 7L),
                new KeyValue("secret", "kept"),
                new KeyValue("scores", new ArrayList { 1L, 2L }),
                new KeyValue("map", new Dictionary<string, long> { { "a", 5L } }),
                new KeyValue("slots", new ArrayList { 4L, 5 }),
                new KeyValue("day", 2L),
                new KeyValue("bonus", 3L),
                new KeyValue("hp", "12"),
                new KeyValue("unknown", 1)
            });

            Assert.Equal(7, saved.level);
            Assert.Equal("kept", saved.Secret);
            Assert.Equal(new List<int> { 1, 2 }, saved.scores);
            Assert.Equal(5, saved.map["a"]);
            Assert.Equal(new[] { 4, 5 }, saved.slots);
            // The value 2 becomes DayOfWeek.Tuesday, the enum member with that number.
            Assert.Equal(DayOfWeek.Tuesday, saved.day);
            Assert.Equal(3, saved.bonus);
            Assert.Equal(12, entity.GetComponentByType<Health>().hp);
        }

        [Fact]
        public void DuplicateKeysAndReadOnlyPropertiesAreRefused()
        {
            // Two Health components both yield "hp", and a duplicate key throws.
            Assert.Throws<MemberAccessException>(() =>
                PersistentAttributeUtil.GetPersistentKeyValue(EntityWith(new Health(), new Health())));

            var e = Assert.Throws<MemberAccessException>(() =>
                PersistentAttributeUtil.GetPersistentKeyValue(EntityWith(new ReadOnly())));
            // The message names the type and member, joined by a dot.
            Assert.Contains(typeof(ReadOnly) + ".level", e.Message);
        }

        [Fact]
        public void TransportSnapshotsCloneDataAndWalkChildren()
        {
            var root = new GameObject { Name = "root", PrefabName = "node", TemplateId = "t" };
            var child = new GameObject { Name = "child" };
            root.AddChild(child);
            child.AddChild(new GameObject { Name = "grandchild" });
            var stats = root.AttachComponent<Stats>();
            var equipment = root.AttachComponent<Equipment>();
            equipment.armor = new Armor { value = 4 };
            root.AttachComponent<Health>().hp = 9;

            TransportEntity transport = TransportEntity.Instantiate(root);
            // The snapshot holds the entity's own Id object, not a copy.
            Assert.Same(root.Id, transport.entityId);
            Assert.Equal("t", transport.templateId);
            // Two data components: Stats itself and the Armor held in Equipment's part; the Health
            // value goes to keyValueStore instead.
            Assert.Equal(2, transport.dataComponents.Count);
            Assert.NotSame(stats, transport.dataComponents[0]);
            Assert.Equal(4, ((Armor)transport.dataComponents[1]).value);
            Assert.Equal(9, transport.keyValueStore[0].value);

            stats.level = 50;
            // Data components are clones, so changing the entity's Stats afterwards leaves the
            // snapshot at 1.
            Assert.Equal(1, ((Stats)transport.dataComponents[0]).level);

            var names = TransportEntity.Instantiate(root, true).ConvertAll(t => t.name);
            Assert.Equal(new List<string> { "root", "child", "grandchild" }, names);
            Assert.Single(TransportEntity.Instantiate(root, false));
            // Null entries are skipped, leaving two snapshots.
            Assert.Equal(2, TransportEntity.Instantiate(new List<IEntity> { root, null, child }).Count);
            // No merging of repeats: child with its grandchild gives 2, and root with its whole
            // tree gives 3, so 5.
            Assert.Equal(5, TransportEntity.Instantiate(new List<IEntity> { child, root }, true).Count);
        }

        [Fact]
        public void ComponentsAreFoundByTheirAttributes()
        {
            var entity = EntityWith(new Look(), new RemoteAi(), new Stats(), new Equipment());
            // Look counts as a template component and Stats as a data component, while RemoteAi
            // gives its alias "ai"; Equipment is neither a template nor a data component.
            Assert.Single(EntityUtility.GetTemplateComponents(entity));
            Assert.Equal(new List<string> { "ai" }, EntityUtility.GetRemoteClassCNames(entity));
            Assert.Single(EntityUtility.GetDataComponents(entity));
        }

        [Fact]
        public void DataComponentsAreCopiedIntoComponentsOrParts()
        {
            var stats = new Stats();
            var equipment = new Equipment();
            var entity = EntityWith(stats, equipment);
            var armor = new Armor { value = 8 };

            // Stats values are copied into the Stats already attached, which stays the same
            // object, while the Armor is stored in Equipment's part as the very instance passed.
            EntityUtility.SetDataComponent(entity, new List<object> { new Stats { level = 6 }, armor });
            Assert.Equal(6, stats.level);
            Assert.Same(stats, entity.GetComponentByType<Stats>());
            Assert.Same(armor, equipment.armor);

            // Armor finds no matching component or part, two Equipment parts are ambiguous, and
            // Body has no data component attribute, each giving its own exception.
            Assert.Throws<MissingComponentException>(() =>
                EntityUtility.SetDataComponent(EntityWith(new Stats()), new List<object> { armor }));
            Assert.Throws<DuplicationDataComponentException>(() =>
                EntityUtility.SetDataComponent(EntityWith(new Equipment(), new Equipment()), new List<object> { armor }));
            Assert.Throws<MissingAttributeException>(() =>
                EntityUtility.SetDataComponent(entity, new List<object> { new Body() }));
        }
    }
}
