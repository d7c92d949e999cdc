/*
 * Wraps a 32-bit unsigned value as a typed edge-type key, so it cannot be mixed up with label or
 * vertex ids at compile time. Equality, hashing and both operators compare only that value.
 */
namespace PelraNor.Model;

using System.Globalization;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque interned identifier for a graph edge type label (ordinal catalog index).
/// </summary>
[StructLayout(LayoutKind.Auto)]
public readonly struct GraphEdgeTypeId : IEquatable<GraphEdgeTypeId>
{
    public GraphEdgeTypeId(uint value)
    {
        Value = value;
    }

    public uint Value { get; }

    public bool Equals(GraphEdgeTypeId other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is GraphEdgeTypeId other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    /// <summary>
    /// Uses the invariant culture, so the text does not depend on the current thread culture.
    /// </summary>
    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

    public static bool operator ==(GraphEdgeTypeId left, GraphEdgeTypeId right) => left.Equals(right);

    public static bool operator !=(GraphEdgeTypeId left, GraphEdgeTypeId right) => !left.Equals(right);
}
