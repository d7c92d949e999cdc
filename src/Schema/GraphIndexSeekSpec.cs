using System.Collections.Immutable;

namespace PelraNor.Schema;

/// <summary>
/// Seek into a declared index: an equality prefix on leading index fields, an optional row limit and an
/// optional range on the field that follows the prefix.
/// </summary>
public readonly record struct GraphIndexSeekSpec(
    ImmutableArray<GraphIndexEqualityBinding> EqualityPrefix,
    int? MaxRows = null,
    GraphIndexRangeBound? TrailingRange = null);
