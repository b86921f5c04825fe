using System;

namespace com.garrarel.entitysystem.attribute
{
    /// <summary>
    /// Used to define aggregate data components. This component will be merged into prefab instances.
    /// </summary>
    /// <remarks>Using AggregateDataComponentAttribute on a value will prevent to value from being initialized, it's entity owner from being set. Which means the value is locked.</remarks>
    [Obsolete("Please use [DataComponentPart] instead.")]
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class AggregateDataComponentAttribute : DataComponentPartAttribute
    {
    }
}
