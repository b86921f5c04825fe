/*
 * GameObject adds a parent link and an ordered child list to Entity. AddChild and RemoveChild keep
 * both sides in step by updating the child's Parent and ParentId along with this list. GetChildren
 * and GetChild search either the direct children or the whole subtree breadth-first.
 */
using System;
using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity.objects {
  /// <summary>
  /// Entity that keeps its children in order and a link to its parent. A child belongs to one
  /// parent at a time.
  /// </summary>
  public partial class GameObject : Entity, IGameObject {
    internal List<IGameObject> children;
    internal IGameObject       parent;

    public GameObject() {
      children = new List<IGameObject>();
    }

    public IGameObject Parent { get { return parent; } set { parent = value; } }
    /// <summary>
    /// Returns the live list, so changes made through it skip the Parent and ParentId updates done
    /// by AddChild and RemoveChild.
    /// </summary>
    public List<IGameObject> Children { get { return children; } }
    public int numChildren { get { return children.Count; } }

    public IGameObject Root {
      get {
        // Follows Parent links upward; an object without a parent is its own root.
        IGameObject root = this;
        while (root.Parent != null) {
          root = root.Parent;
        }
        return root;
      }
    }

    public IGameObject AddChild(IGameObject child) {
      return AddChild(child, children.Count);
    }

    /// <summary>
    /// A child that already has a parent leaves it first, so it is never listed twice.
    /// </summary>
    public IGameObject AddChild(IGameObject child, int index) {
      if (child == null)
        throw new ArgumentNullException("child");

      if (child.Parent != null) {
        child.Parent.RemoveChild(child);
      }

      // The index is clamped to the end, but a negative one makes Insert throw. Example: with
      // children [A, B, C], AddChild(A, 2) first removes A, leaving [B, C], then inserts at Min(2,
      // 2) = 2, giving [B, C, A].
      children.Insert(Math.Min(index, children.Count), child);
      child.Parent = this;
      child.ParentId = Id;
      return child;
    }

    public IGameObject RemoveChild(IGameObject child) {
      if (child == null)
        throw new ArgumentNullException("child");

      // Links are cleared only if the child was listed here; the child is returned either way.
      if (children.Remove(child)) {
        child.Parent = null;
        child.ParentId = null;
      }
      return child;
    }

    public IGameObject RemoveChild(int index) {
      return RemoveChild(children[index]);
    }

    public void RemoveChildren() {
      while (children.Count > 0) {
        // Removing from the end avoids shifting the remaining items.
        RemoveChild(children.Count - 1);
      }
    }

    public bool Contains(IGameObject child) {
      return children.Contains(child);
    }

    public int GetChildIndex(IGameObject child) {
      return children.IndexOf(child);
    }

    public IGameObject GetChild(int index) {
      return children[index];
    }

    public IGameObject GetChild(string name) {
      return GetChild(name, false);
    }

    public IGameObject GetChild(string name, bool recursive) {
      // Find returns the first breadth-first match, or null when no child has this name.
      return GetChildren(recursive).Find(child => child.Name == name);
    }

    public IGameObject GetChild(EntityId entityId) {
      return GetChild(entityId, false);
    }

    public IGameObject GetChild(EntityId entityId, bool recursive) {
      return GetChildren(recursive).Find(child => child.Id == entityId);
    }

    public List<IGameObject> GetChildren() {
      return GetChildren(false);
    }

    /// <summary>
    /// Recursive lists are breadth-first: the direct children, then their children.
    /// </summary>
    public List<IGameObject> GetChildren(bool recursive) {
      // Copying keeps callers' changes to the result away from children. Example: children [A, B]
      // where A has [A1]; the loop rereads found.Count on each pass, so i=0 appends A1, giving [A,
      // B, A1], and i=1 and i=2 add nothing.
      var found = new List<IGameObject>(children);
      for (int i = 0; recursive && i < found.Count; i++) {
        found.AddRange(found[i].Children);
      }
      return found;
    }
  }
}
