/*
 * Wraps a 64-bit unsigned value as a typed vertex key, twice the width of the label and edge-type
 * ids. Equality and hashing use only that value, and ToString prints it with the invariant
 * culture.
 */
namespace PelraNor.Model;

using System.Globalization;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque graph vertex identifier backed by durable temporal row identity.
/// </summary>
[StructLayout(LayoutKind.Auto)]
public readonly struct GraphVertexId : IEquatable<GraphVertexId>
{
    public GraphVertexId(ulong value)
    {
        Value = value;
    }

    /// <summary>
    /// The same type serves as the vertex identity in vertex views and as both endpoints in edge
    /// views.
    /// </summary>
    public ulong Value { get; }

    public bool Equals(GraphVertexId other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is GraphVertexId other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

    public static bool operator ==(GraphVertexId left, GraphVertexId right) => left.Equals(right);

    public static bool operator !=(GraphVertexId left, GraphVertexId right) => !left.Equals(right);
}
