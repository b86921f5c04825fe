using System;
using allalor.common.typeregistry;

namespace com.garrarel.entitysystem.attribute
{
    /// <summary>
    /// Used to define remote data components.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class DataComponentAttribute : RemoteClassAttribute
    {
    }
}
