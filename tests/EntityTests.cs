/*
 * Tests EntitySystemAssembly.Initialize and the component model of Entity. Components are
 * attached, looked up and detached by type. By default a lookup matches the exact type only;
 * passing false also accepts subclasses. Init and Dispose fill and clear Shortcut members and the
 * entity property of IComponent parts.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.objects;
using com.garrarel.snowstorm.template;
using allalor.common.typeregistry;
using Xunit;

namespace com.garrarel.entitysystem.tests
{
    public class EntityTests
    {
        /// <summary>
        /// Not an IComponent, yet its Shortcut property, which has a private setter, is still
        /// filled by Init and cleared by Dispose.
        /// </summary>
        public class Eyes { [Shortcut] public Body body { get; private set; } }

        [Fact]
        public void InitializeRegistersAndLogsOnce()
        {
            string output = ConsoleOutput.Of(() =>
            {
                EntitySystemAssembly.Initialize();
                EntitySystemAssembly.Initialize();
            });

            // Two calls produce one log line, so the second call does no new work.
            Assert.Single(Regex.Matches(output, "'EntitySystem' initialized at version 1.0.0.0"));
            Assert.Equal(typeof(Entity).FullName, TypeRegistry.GetRegisteredClassName(typeof(Entity)));
            Assert.NotNull(TypeRegistry.GetRegisteredClassName(typeof(TemplateManager)));
        }

        [Fact]
        public void EntityAttachesLooksUpAndDetachesComponents()
        {
            var entity = new Entity();
            var body = entity.AttachComponent<BigBody>();
            var stats = (Stats)entity.AttachComponent(typeof(Stats));

            Assert.True(entity.HasComponent(typeof(Stats)));
            Assert.Same(stats, entity.GetComponentByType(typeof(Stats)));
            // The lookup without a flag matches exact types, so a BigBody is not returned for
            // Body; passing false lets a subclass match.
            Assert.Null(entity.GetComponentByType<Body>());
            Assert.Same(body, entity.GetComponentByType<Body>(false));
            Assert.False(entity.HasComponent(typeof(Body)));
            Assert.True(entity.HasComponent(typeof(Body), false));
            Assert.Empty(entity.GetComponentsByType<Body>());
            // With false, typeof(object) matches every component, here the BigBody and the Stats.
            Assert.Equal(2, entity.GetComponentsByType(typeof(object), false).Count);
            // A second component of a type already attached is refused.
            Assert.Throws<InvalidOperationException>(() => entity.AttachComponent<Stats>());

            Assert.Same(stats, entity.DetachComponent<Stats>());
            // Detaching a type that is no longer attached returns null rather than throwing.
            Assert.Null(entity.DetachComponent(typeof(Stats)));
            Assert.Equal(new List<object> { body }, entity.Components);
        }

        [Fact]
        public void InitInjectsShortcutsAndDisposeClearsThem()
        {
            var brain = new Brain();
            var body = new Body();
            var eyes = new Eyes();
            var entity = new Entity { Components = new List<object> { brain, body, eyes } };

            // Dispose before Init leaves the components alone: brain is not disposed.
            entity.Dispose();
            Assert.False(brain.disposed);

            entity.Init();
            Assert.Same(entity, brain.entity);
            Assert.Same(body, brain.body);
            Assert.Same(body, eyes.body);
            // Init is allowed once per entity.
            Assert.Throws<InvalidOperationException>(() => entity.Init());

            entity.Dispose();
            Assert.Null(brain.entity);
            Assert.Null(brain.body);
            Assert.Null(eyes.body);
            Assert.True(brain.disposed);
            // Dispose clears shortcuts and entity references, disposes IDisposable components and
            // drops the component list itself.
            Assert.Null(entity.Components);
        }

        [Fact]
        public void ShortcutsFollowAttachAndDetachByExactType()
        {
            var entity = new Entity();
            var brain = entity.AttachComponent<Brain>();
            Assert.Same(entity, brain.entity);

            entity.AttachComponent<BigBody>();
            // Shortcut filling is by exact type as well, so a BigBody does not fill a Body
            // shortcut, but a later plain Body does.
            Assert.Null(brain.body);

            var body = entity.AttachComponent<Body>();
            Assert.Same(body, brain.body);

            entity.DetachComponent<Body>();
            Assert.Null(brain.body);
        }
    }
}
