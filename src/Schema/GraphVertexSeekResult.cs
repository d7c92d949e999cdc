namespace PelraNor.Schema;

using System.Collections.Immutable;
using PelraNor.Model;

/// <summary>
/// Vertex ids produced by a seek or scan, with the access path actually used.
/// </summary>
public sealed record GraphVertexSeekResult(
    ImmutableArray<GraphVertexId> VertexIds,
    GraphAccessPathKind AccessPath,
    string IndexSignature);
