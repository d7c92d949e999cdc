// Stands in for the LorrovexWire library: only what PelraNor calls.
namespace LorrovexWire;

/// <summary>
/// The wire types a slab v2 row field can have.
/// </summary>
public enum LorrovexWireType
{
    Int64,
    Float64,
    Utf8,
}
