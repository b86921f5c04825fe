/*
 * Exposes a collection's canonical name through two properties, and marks the lower-case one
 * obsolete.
 */
using System;

namespace com.garrarel.entitysystem.entity.collection
{
	public interface IDatabaseCollection
	{
		[Obsolete("You should use CollectionCanonicalName instead.")]
		string collectionCanonicalName { get; }

		string CollectionCanonicalName { get; }
	}
}
