/*
 * Holds a label's name, its property type descriptor and its declared indexes, all fixed at
 * construction and read back through get-only properties.
 */
using System.Collections.Immutable;
using LorrovexWire;

namespace PelraNor.Schema;

/// <summary>
/// Schema for a label's property column family.
/// </summary>
public sealed class GraphLabelPropertySchema
{
    public GraphLabelPropertySchema(
        string labelName,
        LorrovexTypeDescriptor propertyType,
        ImmutableArray<GraphIndexDescriptor> indexes = default)
    {
        LabelName = labelName;
        PropertyType = propertyType;
        // Default and empty input both become an empty array, so Indexes can be enumerated without
        // an IsDefault check, which a default ImmutableArray would otherwise need.
        Indexes = indexes.IsDefaultOrEmpty ? [] : indexes;
    }

    public string LabelName { get; }
    public LorrovexTypeDescriptor PropertyType { get; }
    public ImmutableArray<GraphIndexDescriptor> Indexes { get; }
}
