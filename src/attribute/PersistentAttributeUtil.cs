/*
 * Moves [Persistent] member values between entity components and flat lists of name/value pairs by
 * reflection. Reading collects each component's [Persistent] fields, then its read/write
 * properties, as KeyValue pairs, and rejects any name that occurs twice across the whole set.
 * Writing goes the other way. Every pair is offered to every component and matched by member name,
 * fields before properties. GetAssignableValue then coerces the value to the member's type,
 * recursing through ConvertArrayType for dictionaries, lists and arrays. Pairs that match no
 * member are skipped, so members absent from the input keep their values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.exception;
using allalor.common.log;

namespace com.garrarel.entitysystem.attribute
{
    public static class PersistentAttributeUtil
    {
        /// <summary>
        /// Lookup flags for the write path cover public and non-public instance members, so a
        /// private field named by a key is found; static members are never matched.
        /// </summary>
        private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Get all persistent key-value pairs
        /// </summary>
        /// <param name='entity'>
        /// Entity.
        /// </param>
        public static List<KeyValue> GetPersistentKeyValue(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            return GetPersistentKeyValue(entity.Components);
        }

        /// <summary>
        /// Get all persistent key-value pairs
        /// </summary>
        public static List<KeyValue> GetPersistentKeyValue(IEnumerable<Object> components)
        {
            if (components == null) throw new ArgumentNullException("components");

            List<KeyValue> l = new List<KeyValue>();
            foreach (Object component in components)
            {
                l.AddRange(GetPersistentKeyValue(component));
            }
            // Uniqueness is checked across all components together, so two components that each
            // persist a member named hp make the whole call throw; on the way back every key is
            // offered to every component.
            ValidateKeysAreUnique(l);
            return l;
        }


        /// <summary>
        /// Get all persistent key-value pairs
        /// </summary>
        private static List<KeyValue> GetPersistentKeyValue(Object component)
        {
            if (component == null) throw new ArgumentNullException("component");

            List<KeyValue> l = new List<KeyValue>();
            Type t = component.GetType();

            FieldInfo[] fieldInfos = t.GetFields<PersistentAttribute>();
            foreach (FieldInfo f in fieldInfos)
            {
                l.Add(new KeyValue(f.Name, f.GetValue(component)));
            }

            PropertyInfo[] propertyInfos = t.GetProperties<PersistentAttribute>();
            foreach (PropertyInfo p in propertyInfos)
            {
                // Only read access is used here, but a property that cannot be written could not
                // be restored by SetPersistentKeyValue, so read-only and write-only properties are
                // rejected up front.
                if (!p.CanRead || !p.CanWrite)
                {
                    string err = String.Format("The {0}.{1} propertyInfo must be read/write to be persisted using the [Persistent] attribute", t, p.Name);
                    throw new MemberAccessException(err);
                }
                l.Add(new KeyValue(p.Name, p.GetGetMethod().Invoke(component, null)));
            }
            return l;
        }

        /// <summary>
        /// Set all persistent key-value pairs. The components keyvalues who do not exist in the keyValues argument stay intacts.
        /// </summary>
        public static void SetPersistentKeyValue(IEntity entity, IEnumerable<KeyValue> keyValues)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            if (keyValues == null) throw new ArgumentNullException("keyValues");

            SetPersistentKeyValue(entity.Components, keyValues);
        }

        /// <summary>
        /// Sets the properties of the component. The components keyValues who doest not exist in the keyValues argument stay intacts.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="keyValues"></param>
        public static void SetPersistentKeyValue(Object component, IEnumerable<KeyValue> keyValues)
        {
            if (component == null) throw new ArgumentNullException("component");
            if (keyValues == null) throw new ArgumentNullException("keyValues");

            Type t = component.GetType();

            foreach (KeyValue keyValue in keyValues)
            {
                // Any field of that name is assigned, whether or not it carries [Persistent], and
                // a field wins over a property with the same name.
                FieldInfo f = t.GetField(keyValue.key, MemberFlags);
                // if the keyValue is a FieldInfo
                if (f != null)
                {

                    // Field assignment is not wrapped, so a failed conversion or SetValue
                    // propagates as raised, and the continue below keeps the property lookup from
                    // also running.
                    object correctlyTypedValue = GetAssignableValue(keyValue.value, f.FieldType);
                    f.SetValue(component, correctlyTypedValue);
                    continue;
                }

                // if the keyValue is a PropertyInfo
                PropertyInfo p = t.GetProperty(keyValue.key, MemberFlags);
                // With no field or property of that name, the pair is ignored for this component.
                if (p != null)
                {
                    // Property setters run arbitrary code, so any failure, conversion included, is
                    // logged and rethrown as a PersistentException that carries the original as
                    // its inner exception.
                    try
                    {
                        object correctlyTypedValue = GetAssignableValue(keyValue.value, p.PropertyType);
                        p.SetValue(component, correctlyTypedValue, null);
                    }
                    catch (Exception e)
                    {
                        string msg = String.Format("Could not set value of the '{0}.{1}' property." +
                                                   "This is often due to an faulty code block inside the property setter. Check inner exception for details.", t, p.Name);
                        var exception = new PersistentException(msg, e);
                        Log.Error(msg + exception.StackTrace);
                        throw exception;
                    }
                }
            }
        }

        /// <summary>
        /// Set all persistent key-value pairs
        /// </summary>
        public static void SetPersistentKeyValue(IEnumerable<Object> components, IEnumerable<KeyValue> keyValues)
        {
            if (components == null) { throw new ArgumentNullException("components"); }
            if (keyValues == null) { throw new ArgumentNullException("keyValues"); }

            foreach (Object component in components)
            {
                // Each component receives the whole list; a key reaches whichever components have
                // a member of that name.
                SetPersistentKeyValue(component, keyValues);
            }
        }

        // Makes sure the keyValues don't have identical keys
        private static void ValidateKeysAreUnique(List<KeyValue> keyValues)
        {
            foreach (KeyValue keyValue in keyValues)
            {
                // FindAll per entry makes this quadratic in the pair count; the first repeated key
                // found aborts with a MemberAccessException that names it.
                if (keyValues.FindAll(kv => kv.key == keyValue.key).Count > 1)
                {
                    string compError = String.Format("The [Persistent] attribute cannot be used on more then one fieldInfo or propertyInfo named '{0}'.", keyValue.key);
                    throw new MemberAccessException(compError);
                }
            }
        }

        /// <summary>
        /// Convert basic .net Types
        /// </summary>
        /// <returns>The value of type typefield</returns>
        /// <param name="value">The original value to convert</param>
        /// <param name="typefield">The target type of the field</param>
        private static object GetAssignableValue(object value, Type typefield)
        {
            object ret = value;

            if (value == null) return ret;

            Type instancetype = value.GetType();
            // A value that is already assignable, such as a string into an object field, is
            // returned as it is.
            if (!typefield.IsAssignableFrom(instancetype))
            {
                // If the value is IConvertible, do the conversion
                if (ret is IConvertible)
                {
                    // Nullable targets are unwrapped so the conversion aims at the inner type: a
                    // long 5 bound for an int? field becomes int 5, which is assignable to int?.
                    Type target = Nullable.GetUnderlyingType(typefield) ?? typefield;
                    // Enums are built from their underlying type: an int 2 for a byte-backed enum
                    // is first changed to byte 2, then Enum.ToObject yields the member with that
                    // value. Convert.ChangeType throws when no conversion exists, for example a
                    // non-numeric string to int.
                    ret = target.IsEnum
                        ? Enum.ToObject(target, Convert.ChangeType(ret, Enum.GetUnderlyingType(target)))
                        : Convert.ChangeType(ret, target);
                    if (!typefield.IsAssignableFrom(typefield))
                    {
                        ret = null;
                    }

                }
                else
                {
                    // Values that are not IConvertible, such as collections, go to
                    // ConvertArrayType.
                    ret = ConvertArrayType(value, typefield);
                }

            }
            return ret;
        }

        // Converts complex object's types
        private static object ConvertArrayType(object value, Type fieldType)
        {
            // This stays null unless one of the three shapes below matches, so an unsupported
            // combination assigns null to the member.
            object ret = null;
            Type instanceType = value.GetType();
            // List<T> & Dictionary<T, K>
            if (instanceType.IsGenericType && fieldType.IsGenericType)
            {
                Type[] instanceParams = instanceType.GetGenericArguments();
                Type[] fieldParams = fieldType.GetGenericArguments();

                // Dictionary compatibility
                if (instanceParams.Length == 2 && fieldParams.Length == 2)
                {
                    // Two type arguments on both sides are treated as a dictionary: a new
                    // Dictionary of the field's key and value types is built, and the source is
                    // cast to IDictionary, which throws if it is not one.
                    Type dictType = typeof(Dictionary<,>).MakeGenericType(fieldParams[0], fieldParams[1]);
                    var newDic = (IDictionary)Activator.CreateInstance(dictType);
                    var oldEnum = ((IDictionary)value).Keys;
                    foreach (var key in oldEnum)
                    {
                        var newKey = GetAssignableValue(key, fieldParams[0]);
                        // Keys that convert to null are skipped because a Dictionary rejects null
                        // keys; values are converted recursively, so nested collections convert
                        // too.
                        if (newKey != null)
                        {
                            newDic.Add(newKey, GetAssignableValue(((IDictionary)value)[key], fieldParams[1]));
                        }


                    }
                    ret = newDic;
                }

                // List<T> & List<K> compatibility
                else if (instanceParams.Length == 1 && fieldParams.Length == 1)
                {
                    // One type argument on both sides is treated as a list: a List<long> of 1 and
                    // 2 headed for a List<int> field becomes a new List<int> of 1 and 2, each
                    // element converted separately.
                    Type listType = typeof(List<>).MakeGenericType(fieldParams[0]);
                    var newList = (IList)Activator.CreateInstance(listType);
                    var source = (IList)value;
                    var size = source.Count;
                    for (var i = 0; i < size; i++)
                    {
                        newList.Add(GetAssignableValue(source[i], fieldParams[0]));
                    }
                    ret = newList;
                }

            }

            // List<T> && ArrayList
            else if (fieldType.IsGenericType && value is ArrayList)
            {
                // An untyped ArrayList headed for a generic field is read as a list of the field's
                // first type argument.
                Type[] fieldParams = fieldType.GetGenericArguments();
                Type listType = typeof(List<>).MakeGenericType(fieldParams[0]);
                var newList = (IList)Activator.CreateInstance(listType);
                var source = (IList)value;
                var size = source.Count;
                for (var i = 0; i < size; i++)
                {
                    newList.Add(GetAssignableValue(source[i], fieldParams[0]));
                }
                ret = newList;
            }

            // Arrays
            else if (fieldType.IsArray && value is ArrayList)
            {
                var arrayLst = value as ArrayList;
                // Activator, given the element count, creates an array of the field's type and
                // that length; each ArrayList item is converted to the element type and stored at
                // the same index.
                var array = (Array)Activator.CreateInstance(fieldType, arrayLst.Count);
                for (var i = 0; i < arrayLst.Count; i++)
                {
                    array.SetValue(GetAssignableValue(arrayLst[i], fieldType.GetElementType()), i);
                }
                ret = array;
            }

            return ret;
        }
    }
}
