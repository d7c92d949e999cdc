// Stands in for the LorrovexWire library: only what PelraNor calls.
namespace LorrovexWire;

/// <summary>
/// One cell of a row: its wire type and its value (long for Int64, double for Float64, string for
/// Utf8). Equality compares the values, so a decoded row equals the row that was encoded.
/// </summary>
public readonly record struct LorrovexCellValue(LorrovexWireType WireType, object Value);
