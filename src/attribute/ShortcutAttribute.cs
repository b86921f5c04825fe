using System;

namespace com.garrarel.entitysystem.attribute
{ 
    /// <summary>
    /// Used to annotate field and property name that you want to injecting IEntity and IComponents of the entity. (used on Scripts, Behaviours...).
    /// </summary>
    /// <remarks>Using the ShortcutAttribute on a value will allow it to be injected with IComponent (example: PhysicsBehaviour phy = entity.GetComponent<PhysicsBehaviour >();).</remarks>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class ShortcutAttribute : Attribute
    {

    }
}
