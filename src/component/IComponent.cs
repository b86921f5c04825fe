/*
 * Defines a component contract with a readable and writable IEntity property.
 */
using com.garrarel.entitysystem.entity;

namespace com.garrarel.entitysystem.component
{
    public interface IComponent
    {
        IEntity entity
        {
            get; set;
        }
    }
}
