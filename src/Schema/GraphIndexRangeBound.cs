using LorrovexWire;

namespace PelraNor.Schema;

/// <summary>
/// Half-open range <c>[MinInclusive, MaxExclusive)</c> on the last declared index field after the equality prefix.
/// Null bounds are open on that side.
/// </summary>
public readonly record struct GraphIndexRangeBound(
    ushort FieldOrdinal,
    LorrovexCellValue? MinInclusive,
    LorrovexCellValue? MaxExclusive);
