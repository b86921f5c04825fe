using System;

namespace com.garrarel.entitysystem.attribute
{
    /// <summary>
    /// Used to define a local data components that you want to persist.
    /// </summary>
    /// <remarks>Using DataComponentAttribute on a value will allow it to be initialized, it's entity owner set; But the value won't be persisted on the DB.</remarks>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class DataComponentPartAttribute : Attribute
    {}
}
