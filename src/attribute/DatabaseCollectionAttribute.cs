using System;

namespace com.garrarel.entitysystem.attribute
{
    /// <summary>
    /// Used to annotate the 'AbstractCollection' derived classes
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class DatabaseCollectionAttribute : Attribute
    {
    }
}
