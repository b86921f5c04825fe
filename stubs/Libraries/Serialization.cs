// Stand-in for the Snowstorm.Serialization.Amf library: deep copies, handed on to the DeepCloner
// package, and the class alias that a type is serialized under.
using System;
using System.Reflection;
using allalor.common.typeregistry;
using Force.DeepCloner;

namespace Snowstorm.Serialization.Amf
{
    public static class Cloner
    {
        public static T Clone<T>(T value)
        {
            return value.DeepClone();
        }
    }

    public static class TypeExtensions
    {
        /// <summary>
        /// The RemoteClass alias of the type, else its full name.
        /// </summary>
        public static string GetClassAlias(this Type type)
        {
            var attribute = type.GetCustomAttribute<RemoteClassAttribute>(false);
            return attribute != null && !String.IsNullOrEmpty(attribute.alias) ? attribute.alias : type.FullName;
        }
    }
}
