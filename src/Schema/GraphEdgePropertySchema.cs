/*
 * Holds an edge type's name, its property type descriptor and its declared indexes, all fixed at
 * construction and read back through get-only properties.
 */
using System.Collections.Immutable;
using LorrovexWire;

namespace PelraNor.Schema;

/// <summary>
/// Schema for an edge type's property column family.
/// </summary>
public sealed class GraphEdgePropertySchema
{
    public GraphEdgePropertySchema(
        string edgeTypeName,
        LorrovexTypeDescriptor propertyType,
        ImmutableArray<GraphIndexDescriptor> indexes = default)
    {
        EdgeTypeName = edgeTypeName;
        PropertyType = propertyType;
        // A default ImmutableArray throws when enumerated or counted, so both default and empty
        // input become an empty array and Indexes can always be iterated safely.
        Indexes = indexes.IsDefaultOrEmpty ? [] : indexes;
    }

    public string EdgeTypeName { get; }
    public LorrovexTypeDescriptor PropertyType { get; }
    public ImmutableArray<GraphIndexDescriptor> Indexes { get; }
}
