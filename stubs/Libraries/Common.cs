// Stand-in for the allalor.common library (updatable, atomic, log, patterns, typeregistry and
// objectutils), with the reflection and list helpers that it adds to the framework's namespaces.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace allalor.common
{
    public interface IUpdatable
    {
        void Update();
    }
}

namespace allalor.common.atomic
{
    public class AtomicBoolean
    {
        private int value;

        public AtomicBoolean(bool value)
        {
            this.value = value ? 1 : 0;
        }

        /// <summary>
        /// Sets the value to update if it equals expect, as one atomic step; true when it did.
        /// </summary>
        public bool CompareAndSet(bool expect, bool update)
        {
            int e = expect ? 1 : 0;
            return Interlocked.CompareExchange(ref value, update ? 1 : 0, e) == e;
        }
    }
}

namespace allalor.common.log
{
    /// <summary>
    /// Writes to the console. A message without arguments is written as it is.
    /// </summary>
    public static class Log
    {
        public static void Info(string format, params object[] args) { Write("INFO", format, args); }
        public static void Error(string format, params object[] args) { Write("ERROR", format, args); }
        public static void Debug(string format, params object[] args) { Write("DEBUG", format, args); }

        private static void Write(string level, string format, object[] args)
        {
            string message = args == null || args.Length == 0 ? format : String.Format(format, args);
            Console.WriteLine("[{0}] {1}", level, message);
        }
    }
}

namespace allalor.common.patterns
{
    /// <summary>
    /// One instance per T, made on first use through T's private parameterless constructor.
    /// </summary>
    public abstract class Singleton<T> where T : class
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        protected Singleton()
        {
        }

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}

namespace allalor.common.typeregistry
{
    public class RemoteClassAttribute : Attribute
    {
        public string alias;
    }

    /// <summary>
    /// Knows the class names of the types in the registered assemblies.
    /// </summary>
    public static class TypeRegistry
    {
        private static readonly Dictionary<Type, string> classNames = new Dictionary<Type, string>();

        public static void RegisterAssembly(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");
            lock (classNames)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    classNames[type] = Snowstorm.Serialization.Amf.TypeExtensions.GetClassAlias(type);
                }
            }
        }

        /// <summary>
        /// The RemoteClass alias of a registered type, else its full name; null when its
        /// assembly is not registered.
        /// </summary>
        public static string GetRegisteredClassName(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            lock (classNames)
            {
                string name;
                return classNames.TryGetValue(type, out name) ? name : null;
            }
        }
    }
}

namespace allalor.common.objectutils
{
    public static class ObjectUtils
    {
        /// <summary>
        /// Copies every instance field of source, public or not and inherited ones included, into target.
        /// </summary>
        public static void CopyMembersValue(object source, object target)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (target == null) throw new ArgumentNullException("target");
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = source.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    f.SetValue(target, f.GetValue(source));
                }
            }
        }
    }
}

namespace System.Reflection
{
    public static class ReflectionExtensions
    {
        private const BindingFlags InstanceMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static AssemblyName GetNameSafe(this Assembly assembly)
        {
            return assembly.GetName();
        }

        public static FieldInfo[] GetFields<TAttribute>(this Type type) where TAttribute : Attribute
        {
            return type.GetFields(typeof(TAttribute), InstanceMembers);
        }

        public static FieldInfo[] GetFields<TAttribute>(this Type type, BindingFlags flags) where TAttribute : Attribute
        {
            return type.GetFields(typeof(TAttribute), flags);
        }

        public static FieldInfo[] GetFields(this Type type, Type attributeType)
        {
            return type.GetFields(attributeType, InstanceMembers);
        }

        public static FieldInfo[] GetFields(this Type type, Type attributeType, BindingFlags flags)
        {
            return Array.FindAll(type.GetFields(flags), f => f.IsDefined(attributeType, false));
        }

        public static PropertyInfo[] GetProperties<TAttribute>(this Type type) where TAttribute : Attribute
        {
            return Array.FindAll(type.GetProperties(InstanceMembers), p => p.IsDefined(typeof(TAttribute), false));
        }
    }
}

namespace System.Collections.Generic
{
    public static class ListExtensions
    {
        /// <summary>
        /// The elements in brackets, or "null" for a null list.
        /// </summary>
        public static string ToStringElement<T>(this IList<T> list)
        {
            if (list == null) return "null";
            var parts = new List<string>(list.Count);
            foreach (T element in list)
            {
                parts.Add(element == null ? "null" : element.ToString());
            }
            return "[" + String.Join(", ", parts) + "]";
        }
    }
}
