// Stands in for the LorrovexWire library: only what PelraNor calls.
namespace LorrovexWire;

using System.Collections.Immutable;

/// <summary>
/// One named field of a row type.
/// </summary>
public sealed record LorrovexFieldDescriptor(string NameUtf8, LorrovexWireType WireType);

/// <summary>
/// A row type: its fields in row order.
/// </summary>
public sealed record LorrovexTypeDescriptor(ImmutableArray<LorrovexFieldDescriptor> Fields);
