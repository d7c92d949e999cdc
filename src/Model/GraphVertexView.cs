/*
 * Bundles a vertex id with its label ids and property cells. Unlike the edge view, the constructor
 * stores both arrays exactly as given, so a default array stays default and throws when
 * enumerated.
 */
namespace PelraNor.Model;

using System.Collections.Immutable;
using System.Runtime.InteropServices;
using LorrovexWire;

/// <summary>
/// Runtime vertex projection with labels and immutable property columns.
/// </summary>
[StructLayout(LayoutKind.Auto)]
public readonly struct GraphVertexView
{
    public GraphVertexView(
        GraphVertexId id,
        ImmutableArray<GraphLabelId> labelIds,
        ImmutableArray<LorrovexCellValue> properties)
    {
        Id = id;
        LabelIds = labelIds;
        Properties = properties;
    }

    public GraphVertexId Id { get; }

    public ImmutableArray<GraphLabelId> LabelIds { get; }

    public ImmutableArray<LorrovexCellValue> Properties { get; }
}
