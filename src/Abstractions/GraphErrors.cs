namespace PelraNor.Abstractions;

using Robotico.Result.Errors;

/// <summary>
/// Builds the library's error values; the code tells schema, cluster and partition errors apart.
/// </summary>
public static class GraphErrors
{
    public const string SchemaCode = "graph.schema";

    public const string ClusterCode = "graph.cluster";

    public const string PartitionCode = "graph.partition";

    public static Error Schema(string message) => new(SchemaCode, message);

    public static Error Cluster(string message) => new(ClusterCode, message);

    public static Error Partition(string message) => new(PartitionCode, message);
}
