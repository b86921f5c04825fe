/*
 * Tests the parent and child tree of GameObject. The constructor builds the tree root with
 * children a and b, and a with child c. Because xUnit makes a new instance per test, each test
 * starts from that tree. The tests cover ordering, lookup by name, index and id, with and without
 * searching deeper, moving and removing children, and the EntityUtility helpers that rebuild
 * parent links and replace ids.
 */
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.objects;
using Xunit;

namespace com.garrarel.entitysystem.tests
{
    public class GameObjectTests
    {
        private readonly GameObject root = new GameObject { Name = "root" };
        private readonly GameObject a = new GameObject { Name = "a" };
        private readonly GameObject b = new GameObject { Name = "b" };
        private readonly GameObject c = new GameObject { Name = "c" };

        public GameObjectTests()
        {
            root.AddChild(b);
            // Inserting at index 0 puts a ahead of b, which was added first.
            root.AddChild(a, 0);
            a.AddChild(c);
        }

        [Fact]
        public void TreeAnswersItsQueries()
        {
            Assert.Equal(new List<IGameObject> { a, b }, root.GetChildren());
            // The deep listing gives a, b, c, so direct children come before c rather than c
            // following a.
            Assert.Equal(new List<IGameObject> { a, b, c }, root.GetChildren(true));
            Assert.Equal(2, root.numChildren);
            Assert.True(root.Contains(b));
            Assert.False(root.Contains(c));
            Assert.Equal(1, root.GetChildIndex(b));
            Assert.Same(a, root.GetChild(0));
            Assert.Same(b, root.GetChild("b"));
            Assert.Null(root.GetChild("c"));
            Assert.Same(c, root.GetChild("c", true));
            // Lookup by id, like lookup by name, searches only direct children unless the second
            // argument is true.
            Assert.Null(root.GetChild(c.Id));
            Assert.Same(c, root.GetChild(c.Id, true));
            Assert.Same(a, c.Parent);
            Assert.Equal(a.Id, c.ParentId);
            Assert.Same(root, c.Root);
            Assert.Same(root, root.Root);
        }

        [Fact]
        public void ChildAddedAgainIsListedOnceAndMovesBetweenParents()
        {
            // Adding a child that is already there does not list it twice.
            root.AddChild(b);
            Assert.Equal(new List<IGameObject> { a, b }, root.Children);

            // Adding b under a removes it from root, so a child has one parent at a time.
            a.AddChild(b);
            Assert.Equal(new List<IGameObject> { a }, root.Children);
            Assert.Same(a, b.Parent);
            Assert.Equal(a.Id, b.ParentId);
        }

        [Fact]
        public void RemovingChildrenClearsTheirParent()
        {
            // Removing by index returns the removed child and clears both its Parent and its
            // ParentId.
            Assert.Same(b, root.RemoveChild(1));
            Assert.Null(b.Parent);
            Assert.Null(b.ParentId);

            root.RemoveChild(a);
            Assert.Null(a.Parent);
            Assert.Equal(0, root.numChildren);

            a.RemoveChildren();
            Assert.Null(c.Parent);
            Assert.Empty(a.Children);
        }

        [Fact]
        public void HierarchyIsAdjustedAndIdsResetThroughTheTree()
        {
            // Cutting only the Parent links; AjustHierarchy then sets them again from a down,
            // putting a under root and c back under a.
            a.Parent = null;
            c.Parent = null;
            EntityUtility.AjustHierarchy(a, root);
            Assert.Same(root, a.Parent);
            Assert.Same(a, c.Parent);

            var before = new List<string> { root.Id.ToString(), a.Id.ToString(), b.Id.ToString(), c.Id.ToString() };
            // Every entity in the tree gets an id not seen before, down to the grandchild c.
            EntityUtility.ResetIdRecursively((IEntity)root);
            foreach (var entity in new[] { root, a, b, c })
            {
                Assert.DoesNotContain(entity.Id.ToString(), before);
            }
        }
    }
}
