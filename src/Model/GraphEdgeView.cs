/*
 * Holds an edge from Source to Target with an edge-type id, plus property cells held by position.
 * Both constructors leave Properties non-default, so readers can enumerate it without checking for
 * a default array.
 */
namespace PelraNor.Model;

using System.Collections.Immutable;
using System.Runtime.InteropServices;
using LorrovexWire;

/// <summary>
/// Runtime edge projection with optional slab property columns.
/// </summary>
[StructLayout(LayoutKind.Auto)]
public readonly struct GraphEdgeView
{
    public GraphEdgeView(
        GraphVertexId source,
        GraphVertexId target,
        GraphEdgeTypeId edgeTypeId,
        ImmutableArray<LorrovexCellValue> properties = default)
    {
        Source = source;
        Target = target;
        EdgeTypeId = edgeTypeId;
        // A default array, as when the optional argument is left out, is replaced by the empty
        // array, because enumerating a default ImmutableArray throws.
        Properties = properties.IsDefault
            ? ImmutableArray<LorrovexCellValue>.Empty
            : properties;
    }

    /// <summary>
    /// Creates an edge view without property columns.
    /// </summary>
    public GraphEdgeView(GraphVertexId source, GraphVertexId target, GraphEdgeTypeId edgeTypeId)
        : this(source, target, edgeTypeId, ImmutableArray<LorrovexCellValue>.Empty)
    {
    }

    public GraphVertexId Source { get; }

    public GraphVertexId Target { get; }

    public GraphEdgeTypeId EdgeTypeId { get; }

    public ImmutableArray<LorrovexCellValue> Properties { get; }
}
