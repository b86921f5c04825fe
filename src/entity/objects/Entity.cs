/*
 * Entity holds an id, naming data, owner and parent ids, and an ordered list of components of any
 * type. Init and Dispose bracket its lifetime: Init injects shortcut attributes and points each
 * IComponent back at the entity, and Dispose reverses both, disposes the components and drops the
 * list. Components are attached by type and created through Activator. Lookups match either the
 * exact runtime type or anything assignable to the requested type, and return the first match in
 * list order.
 */
using System;
using System.Collections.Generic;

using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.component;
using allalor.common.log;

namespace com.garrarel.entitysystem.entity.objects {
  public class Entity : IEntity, IDisposable {
    private string templateId;
    /// <summary>
    /// Guards Init against a second call and makes Dispose do nothing on an entity that was never
    /// initialized.
    /// </summary>
    protected bool initialized = false;

    /// <summary>
    /// Holds components in attach order; lookups scan it front to back, so the earliest matching
    /// entry wins.
    /// </summary>
    internal List<object> components;
    internal EntityId      entityId;
    internal string        name;
    internal EntityId      parentId;
    internal string        prefabName;

    internal EntityId ownerId = EntityId.EMPTY;

    public Entity() {
      // Each entity gets a fresh EntityId at construction; the Id setter can replace it.
      entityId = new EntityId();
      components = new List<object>();
    }

    public string TemplateId { get => templateId; set => templateId = value; }

    public void Init() {
      if (initialized) {
        throw new InvalidOperationException($"Entity is already initialized, {this}");
      }

      ShortcutAttributeUtil.ShortcutInjection(this);

      // Components placed in the list before Init, for example through the Components setter, get
      // their entity back-reference here; entries that are not IComponent stay in the list
      // untouched.
      foreach (object component in components) {
        if (component is IComponent) {
          (component as IComponent).entity = this;
        }
      }

      initialized = true;
    }


    /// <summary>
    ///   Disposes all owned components and cleans up the Entity object.
    /// </summary>
    public void Dispose() {
      // An entity that was never initialized, or was already disposed, is left as is, including
      // its components.
      if (!initialized) {
        return;
      }

      ShortcutAttributeUtil.ShortcutRemoval(this);

      if (components != null) {
        foreach (object component in components) {
          if (component is IComponent) {
            (component as IComponent).entity = null;
          }

          if (component is IDisposable) {
            (component as IDisposable).Dispose();
          }
        }

        // After this, components is null, so attach and lookup calls need a new list through
        // Components before use.
        components.Clear();
        components = null;
      }

      initialized = false;
    }

    public EntityId Id { get { return entityId; } set { entityId = value; } }
    public EntityId OwnerId { get { return ownerId; } set { ownerId = value; } }
    public EntityId ParentId { get { return parentId; } set { parentId = value; } }


    public string Name { get { return name; } set { name = value; } }
    public string PrefabName { get { return prefabName; } set { prefabName = value; } }
    public List<object> Components { get { return components; } set { components = value; } }


    public object AttachComponent(Type type) {
      if (type == null)
        throw new ArgumentNullException("type");

      // The duplicate check is by exact type, so a subclass of an already attached component type
      // can still be attached alongside it.
      if (HasComponent(type)) {
        throw new InvalidOperationException(string.Format("Entity already has a component of Type={0}. {1}", type, this));
      }

      // Activator needs a public parameterless constructor on type; the new instance is appended
      // to the end of the list.
      object component = Activator.CreateInstance(type);
      components.Add(component);

      if (component is IComponent) {
        (component as IComponent).entity = this;
      }

      // Injection reruns on every attach, not only in Init.
      ShortcutAttributeUtil.ShortcutInjection(this);

      return component;
    }


    public T AttachComponent<T>() where T : class {
      // The cast cannot fail, because the created instance is exactly of type T.
      return (T) AttachComponent(typeof(T));
    }


    public object DetachComponent(Type type) {
      if (type == null)
        throw new ArgumentNullException("type");

      // A missing component is logged and reported as null rather than thrown.
      if (!HasComponent(type)) {
        Log.Info("Cannot detach component of Type={0} because none was found on {1}.", type, this);
        return null;
      }

      // Only the first component whose runtime type equals type is removed and disposed.
      object component = GetComponentByType(type);
      components.Remove(component);

      if (component is IComponent) {
        (component as IComponent).entity = null;
      }

      if (component is IDisposable) {
        (component as IDisposable).Dispose();
      }

      // The removed component is returned even though it has already been disposed.
      ShortcutAttributeUtil.ShortcutRemoval(this);

      return component;
    }


    public T DetachComponent<T>() where T : class {
      return (T) DetachComponent(typeof(T));
    }


    public bool HasComponent(Type type) {
      if (type == null)
        throw new ArgumentNullException("type");

      return GetComponentByType(type) != null;
    }


    public bool HasComponent(Type type, bool strictType) {
      if (type == null)
        throw new ArgumentNullException("type");

      return GetComponentByType(type, strictType) != null;
    }


    public T GetComponentByType<T>() where T : class {
      // Defaults to strict matching, so an interface or abstract T never matches, since GetType
      // returns a concrete class.
      return GetComponentByType<T>(true);
    }


    public T GetComponentByType<T>(bool strictType) where T : class {
      Type type = typeof(T);
      object component = GetComponentByType(type, strictType);

      if (component != null) {
        return (T) component;
      }

      return null;
    }


    public object GetComponentByType(Type type) {
      if (type == null)
        throw new ArgumentNullException("type");

      return GetComponentByType(type, true);
    }


    public object GetComponentByType(Type type, bool strictType) {
      if (type == null)
        throw new ArgumentNullException("type");

      // Example: with a Derived component where Derived extends Base, a strict lookup for Base
      // returns null, while a non-strict one returns the Derived instance.
      if (strictType) {
        foreach (object component in components) {
          if (component.GetType() == type) {
            return component;
          }
        }
      } else {
        foreach (object component in components) {
          if (type.IsAssignableFrom(component.GetType())) {
            return component;
          }
        }
      }

      return null;
    }


    public List<T> GetComponentsByType<T>() where T : class {
      return GetComponentsByType<T>(true);
    }


    public List<T> GetComponentsByType<T>(bool strictType) where T : class {
      Type type = typeof(T);
      // This local shadows the components field and holds only the filtered matches, in list
      // order.
      List<object> components = GetComponentsByType(type, strictType);

      List<T> conversion = new List<T>();
      foreach (object component in components) {
        conversion.Add((T) component);
      }

      return conversion;
    }


    public List<object> GetComponentsByType(Type type) {
      if (type == null)
        throw new ArgumentNullException("type");

      return GetComponentsByType(type, true);
    }


    public List<object> GetComponentsByType(Type type, bool strictType) {
      if (type == null)
        throw new ArgumentNullException("type");

      // A new list is returned on each call, and it is empty when nothing matches.
      List<object> foundComponents = new List<object>();

      if (strictType) {
        foreach (object component in components) {
          if (type == component.GetType()) {
            foundComponents.Add(component);
          }
        }
      } else {
        foreach (object component in components) {
          if (type.IsAssignableFrom(component.GetType())) {
            foundComponents.Add(component);
          }
        }
      }

      return foundComponents;
    }

    public void OnSerialization() { }

    /// <summary>
    /// Used in the exception and log messages above to identify the entity.
    /// </summary>
    public override string ToString() {
      return $"Entity Name={Name}, PrefabName={PrefabName}, EntityId={Id}";
    }
  }
}
