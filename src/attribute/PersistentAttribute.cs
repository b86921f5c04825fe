using System;

namespace com.garrarel.entitysystem.attribute
{
    /// <summary>
    /// Used to annotate field and property name that you want to persist.
    /// </summary>
    /// <remarks>Using the PersistentAttribute on a value will allow it to be persisted on the server and database.</remarks>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class PersistentAttribute : Attribute
    {}
}
