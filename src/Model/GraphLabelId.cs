/*
 * Wraps a 32-bit unsigned value as a typed label key, kept separate from edge-type and vertex ids.
 * Equality, hashing and both operators compare only that value, so two ids holding the same number
 * are equal no matter where they came from.
 */
namespace PelraNor.Model;

using System.Globalization;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque interned identifier for a graph label (ordinal catalog index).
/// </summary>
[StructLayout(LayoutKind.Auto)]
public readonly struct GraphLabelId : IEquatable<GraphLabelId>
{
    public GraphLabelId(uint value)
    {
        Value = value;
    }

    public uint Value { get; }

    public bool Equals(GraphLabelId other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is GraphLabelId other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

    public static bool operator ==(GraphLabelId left, GraphLabelId right) => left.Equals(right);

    public static bool operator !=(GraphLabelId left, GraphLabelId right) => !left.Equals(right);
}
