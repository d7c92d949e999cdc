/*
 * Wraps a non-blank string as a node identity with ordinal equality and hashing, so ids that
 * differ only in case are distinct, and the struct can serve as a dictionary or set key.
 */
namespace PelraNor.Topology;

/// <summary>Stable peer identifier (string) for a node in the graph topology.</summary>
public readonly struct GraphNodeId : IEquatable<GraphNodeId>
{
    public GraphNodeId(string value)
    {
        // No trimming happens here; callers trim first.
        ArgumentException.ThrowIfNullOrWhiteSpace(value);
        Value = value;
    }

    public string Value { get; }

    public bool Equals(GraphNodeId other) => string.Equals(Value, other.Value, StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is GraphNodeId n && Equals(n);

    public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Value);

    public override string ToString() => Value;

    public static bool operator ==(GraphNodeId left, GraphNodeId right) => left.Equals(right);

    public static bool operator !=(GraphNodeId left, GraphNodeId right) => !left.Equals(right);
}
