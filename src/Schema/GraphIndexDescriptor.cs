/*
 * Describes one declared index: whether its keys are unique, and its ordered sort fields.
 */
using System.Collections.Immutable;

namespace PelraNor.Schema;

public sealed record GraphIndexDescriptor(
    bool IsUnique,
    ImmutableArray<GraphIndexSortField> Fields);
