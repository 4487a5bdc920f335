/*
 * An empty marker for static spawners, and holders exposing their pooled references.
 */
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;

public interface IStaticSpawner
{
}

public interface IStaticReferenceHolder
{
    List<PooledObject> References { get; }
}
