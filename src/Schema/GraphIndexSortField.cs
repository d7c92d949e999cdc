/*
 * Names one index field by ordinal and the direction it sorts in.
 */
namespace PelraNor.Schema;

public readonly record struct GraphIndexSortField(ushort FieldOrdinal, GraphIndexSortDirection Direction);
