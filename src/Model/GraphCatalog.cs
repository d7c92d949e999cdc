namespace PelraNor.Model;

using System.Collections.Immutable;

/// <summary>
/// Full ordinal catalog for a graph session (required for slab v2 label/edge rows).
/// </summary>
public sealed class GraphCatalog
{
    /// <summary>
    /// Both arrays are stored as given. Nothing here checks them for blank names, duplicates or
    /// default arrays.
    /// </summary>
    public GraphCatalog(
        ImmutableArray<string> labels,
        ImmutableArray<string> edgeTypes)
    {
        Labels = labels;
        EdgeTypes = edgeTypes;
    }

    public ImmutableArray<string> Labels { get; }

    public ImmutableArray<string> EdgeTypes { get; }

    public static GraphCatalog Empty { get; } = new(
        ImmutableArray<string>.Empty,
        ImmutableArray<string>.Empty);
}
