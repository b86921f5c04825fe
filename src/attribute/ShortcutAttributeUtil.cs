using System;
using System.Reflection;
using com.garrarel.entitysystem.entity;

namespace com.garrarel.entitysystem.attribute
{
    /// <summary>
    /// Injects or clears [Shortcut] fields and properties on every component of an entity, including
    /// non-public instance members.
    /// </summary>
    public static class ShortcutAttributeUtil
    {
        /// <summary> Invokes field/property shortcut injection on each entity components that are annotated with the ShortcutAttribute </summary>
        /// <param name="entity"></param>
        public static void ShortcutInjection(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            foreach (object component in entity.Components)
            {
                // A component's shortcut fields can point at other components of the same entity,
                // so all components should be present before injection.
                AssignShortcutValue(entity, component);
            }
        }

        /// <summary> Invokes field/property shortcut removal on each entity components that are annotated with the ShortcutAttribute </summary>
        /// <param name="entity"></param>
        public static void ShortcutRemoval(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            foreach (object component in entity.Components)
            {
                ClearShortcutValue(component);
            }
        }

        /// <summary>Set all the fields and properties with the ShortcutAttribute to null.</summary>
        /// <param name="component"></param>
        private static void ClearShortcutValue(object component)
        {
            if (component == null) throw new ArgumentNullException("component");

            FieldInfo[] fieldInfos = component.GetType().GetFields<ShortcutAttribute>(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (FieldInfo f in fieldInfos)
            {
                f.SetValue(component, null);
            }

            foreach (PropertyInfo p in component.GetType().GetProperties<ShortcutAttribute>())
            {
                p.SetValue(component, null, null);
            }
        }

        /// <summary>Finds in the entity all components corresponding to the types of the fields and properties with the ShortcutAttribute and set the value</summary>
        /// <param name="entity"></param>
        /// <param name="component"></param>
        private static void AssignShortcutValue(IEntity entity, object component)
        {
            Type t = component.GetType();

            FieldInfo[] fieldInfos = t.GetFields<ShortcutAttribute>(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (FieldInfo f in fieldInfos)
            {
                // The true flag is passed on to GetComponentByType; the lookup is by the field's
                // declared type.
                f.SetValue(component, entity.GetComponentByType(f.FieldType, true));
            }

            foreach (PropertyInfo p in t.GetProperties<ShortcutAttribute>())
            {
                p.SetValue(component, entity.GetComponentByType(p.PropertyType, true), null);
            }
        }
    }
}
