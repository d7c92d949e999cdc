namespace PelraNor.Topology;

/// <summary>One (partition, node) assignment; exactly one leader per partition in a valid <see cref="GraphPartitionMap" />.</summary>
public sealed record GraphPartitionReplica(
    GraphPartitionId PartitionId,
    GraphNodeId NodeId,
    bool IsLeader
);
