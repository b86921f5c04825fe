/*
 * Registered fallback collection whose singleton names entities created without a collection.
 */
using System;
using com.garrarel.entitysystem.attribute;

namespace com.garrarel.entitysystem.entity.collection
{
    [Serializable]
    [DatabaseCollection]
    public sealed class DefaultCollection : AbstractCollection<DefaultCollection>
    {
    }
}
