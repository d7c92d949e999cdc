/*
 * Pairs an index field ordinal with the value a seek must match exactly.
 */
using LorrovexWire;

namespace PelraNor.Schema;

public readonly record struct GraphIndexEqualityBinding(
    ushort FieldOrdinal,
    LorrovexCellValue Value);
