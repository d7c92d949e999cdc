/*
 * Wraps an unsigned partition index as a value type, with equality, hashing and operators working
 * on the raw number.
 */
using System.Globalization;

namespace PelraNor.Topology;

/// <summary>Logical partition index (0-based) for graph sharding.</summary>
public readonly struct GraphPartitionId : IEquatable<GraphPartitionId>
{
    public GraphPartitionId(uint value) => Value = value;

    public uint Value { get; }

    public bool Equals(GraphPartitionId other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is GraphPartitionId n && Equals(n);

    public override int GetHashCode() => Value.GetHashCode();

    /// <summary>
    /// Invariant culture keeps the text the same on every machine, so 12 prints as "12".
    /// </summary>
    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

    public static bool operator ==(GraphPartitionId left, GraphPartitionId right) => left.Equals(right);

    public static bool operator !=(GraphPartitionId left, GraphPartitionId right) => !left.Equals(right);
}
