namespace PelraNor.Schema;

/// <summary>
/// How a property query was satisfied.
/// </summary>
public enum GraphAccessPathKind : byte
{
    /// <summary>
    /// Seek is 0, so default(GraphAccessPathKind) reads as Seek.
    /// </summary>
    Seek = 0,
    Scan = 1,
}
