/*
 * Holds an immutable routing table that gives each partition a leader and follower nodes and
 * records which partitions the local node serves. The factories validate their input, build the
 * replica rows, and derive LocalPartitionIds before calling the private constructor. TryCreate
 * forwards to TryCreateMultiNode with one node, and CreateSingleNode builds the one-partition case
 * directly. Most failures come back as error results, while null lists throw. Lookups scan
 * Replicas linearly and rely on each factory giving every in-range partition exactly
 * ReplicationFactor rows and one leader.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Robotico.Result;

namespace PelraNor.Topology;

/// <summary>
/// Deterministic mapping from <see cref="GraphPartitionId" /> to replica placement (primary + fan-out replicas).
/// </summary>
public sealed class GraphPartitionMap
{
    /// <summary>
    /// Partition ids therefore run from 0 to 255.
    /// </summary>
    public const int MaxPartitionCount = 256;

    /// <summary>
    /// Checked against the raw list length in TryNormalizeNodeIds, before duplicates are rejected.
    /// </summary>
    public const int MaxNodeCount = 64;

    /// <summary>Maximum replication fan-out (primary plus replicas), capped for bounded topology payloads.</summary>
    public const int MaxReplicationFactor = 7;

    /// <summary>
    /// Takes the arrays as given; the factories have already validated and ordered them.
    /// </summary>
    private GraphPartitionMap(
        int partitionCount,
        GraphNodeId localNodeId,
        ImmutableArray<GraphNodeId> nodeIds,
        ImmutableArray<GraphPartitionReplica> replicas,
        ImmutableArray<GraphPartitionId> localPartitionIds,
        int replicationFactor
    )
    {
        PartitionCount = partitionCount;
        LocalNodeId = localNodeId;
        NodeIds = nodeIds;
        Replicas = replicas;
        LocalPartitionIds = localPartitionIds;
        ReplicationFactor = replicationFactor;
    }

    public int PartitionCount { get; }

    public GraphNodeId LocalNodeId { get; }

    public ImmutableArray<GraphNodeId> NodeIds { get; }

    /// <summary>All partition → node assignments (primary first per partition).</summary>
    public ImmutableArray<GraphPartitionReplica> Replicas { get; }

    /// <summary>
    /// <para>Partitions for which the local node is a member (primary or replica).</para>
    /// <para>Single-node maps use <c>replicationFactor == 1</c>, so this list covers all partitions.</para>
    /// </summary>
    public ImmutableArray<GraphPartitionId> LocalPartitionIds { get; }

    /// <summary>Configured fan-out per partition (1 = primary-only).</summary>
    public int ReplicationFactor { get; }

    /// <summary>Single-node bootstrap: 1 partition, this node is sole replica (primary-only semantics).</summary>
    public static GraphPartitionMap CreateSingleNode(string localNodeId = "local")
    {
        // GraphNodeId throws here on a blank id, unlike TryCreate, which returns an error. The id
        // is not trimmed.
        var n = new GraphNodeId(localNodeId);
        var p = new GraphPartitionId(0);
        return new GraphPartitionMap(
            1,
            n,
            ImmutableCollectionsMarshal.AsImmutableArray(new[] { n }),
            ImmutableCollectionsMarshal.AsImmutableArray(
                new[] { new GraphPartitionReplica(p, n, true) }
            ),
            ImmutableCollectionsMarshal.AsImmutableArray(new[] { p }),
            1
        );
    }

    /// <summary>Single-node bootstrap with configurable partition count.</summary>
    public static Result<GraphPartitionMap> TryCreate(int partitionCount, string localNodeId = "local")
    {
        // Only a null list throws from these factories; every other invalid argument becomes an
        // error result.
        if (partitionCount is < 1 or > MaxPartitionCount)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                $"PartitionCount must be between 1 and {MaxPartitionCount} (inclusive)."
            ));
        }

        if (string.IsNullOrWhiteSpace(localNodeId))
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster("Local node id is required."));
        }

        // The same trimmed id is both the only node and the local node, so the result has
        // replication factor 1 and lists every partition as local.
        return TryCreateMultiNode(partitionCount, [localNodeId.Trim()], 1, localNodeId.Trim());
    }

    /// <summary>
    /// Round-robin placement with additional replicas when <paramref name="replicationFactor" /> exceeds 1.
    /// </summary>
    /// <remarks>
    /// For <c>replicationFactor &gt; 1</c>, the map may list replicas on other <c>NodeIds</c> while
    /// <see cref="LocalPartitionIds" /> only includes partitions where the local node is assigned (leader or a replica).
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="nodeIds" /> is null.</exception>
    public static Result<GraphPartitionMap> TryCreateMultiNode(
        int partitionCount,
        IReadOnlyList<string> nodeIds,
        int replicationFactor,
        string localNodeId
    )
    {
        ArgumentNullException.ThrowIfNull(nodeIds);
        if (partitionCount is < 1 or > MaxPartitionCount)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                $"PartitionCount must be between 1 and {MaxPartitionCount} (inclusive)."
            ));
        }

        if (replicationFactor is < 1 or > MaxReplicationFactor)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                $"ReplicationFactor must be between 1 and {MaxReplicationFactor} (inclusive)."
            ));
        }

        if (string.IsNullOrWhiteSpace(localNodeId))
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster("Local node id is required."));
        }

        // Normalization trims each id and rejects blank or duplicate ones while keeping the
        // caller's order, and that order fixes the round-robin placement below.
        var nodeListResult = TryNormalizeNodeIds(nodeIds);
        if (!nodeListResult.IsSuccess(out var canonicalNodes, out var nodeIdsError))
        {
            return Result.Error<GraphPartitionMap>(nodeIdsError);
        }

        // Each partition needs ReplicationFactor distinct nodes. With fewer nodes, the modulo
        // placement would put one node into a partition twice.
        if (canonicalNodes.Length < replicationFactor)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                "NodeIds.Count must be >= ReplicationFactor."
            ));
        }

        // Compared by GraphNodeId's ordinal equality after trimming, so the local id must match a
        // listed id exactly apart from surrounding whitespace.
        var local = new GraphNodeId(localNodeId.Trim());
        if (!canonicalNodes.Contains(local))
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                "Local node id must appear in NodeIds."
            ));
        }

        // Capacity equals the exact row count, which MoveToImmutable below requires.
        var replicasBuilder =
            ImmutableArray.CreateBuilder<GraphPartitionReplica>(
                partitionCount * replicationFactor
            );
        var localSet = new HashSet<uint>();

        for (var pi = 0; pi < partitionCount; pi++)
        {
            // The checked cast cannot overflow, since pi never exceeds 255.
            var pid = new GraphPartitionId(checked((uint)pi));
            for (var r = 0; r < replicationFactor; r++)
            {
                // Replica r of partition pi sits on node (pi + r) mod nodeCount, and the r == 0
                // row is leader. With nodes [A,B,C], factor 2 and four partitions, p0 gets A,B; p1
                // gets B,C; p2 gets C,A; p3 gets A,B; local A then serves partitions 0, 2 and 3.
                var node = canonicalNodes[(pi + r) % canonicalNodes.Length];
                var isLeader = r == 0;
                replicasBuilder.Add(new GraphPartitionReplica(pid, node, isLeader));
                if (node == local)
                {
                    localSet.Add(pid.Value);
                }
            }
        }

        var localPartitionBuilder = ImmutableArray.CreateBuilder<GraphPartitionId>(
            localSet.Count
        );
        // Partitions are visited in increasing order, so LocalPartitionIds comes out ascending.
        foreach (var v in localSet.OrderBy(x => x))
        {
            localPartitionBuilder.Add(new GraphPartitionId(v));
        }

        return Result.Success(
            new GraphPartitionMap(
                partitionCount,
                local,
                canonicalNodes,
                replicasBuilder.MoveToImmutable(),
                localPartitionBuilder.MoveToImmutable(),
                replicationFactor
            )
        );
    }

    /// <summary>
    /// Builds a routing map from an explicit replica layout (same shape as <see cref="TryCreateMultiNode" />).
    /// <para>
    /// <paramref name="replicas" /> must have the same total count as <see cref="TryCreateMultiNode" /> would emit:
    /// <c>PartitionCount * ReplicationFactor</c>.
    /// Partition ids must span <c>[0, implied PartitionCount)</c> with no gaps. Exactly one leader per partition.
    /// </para>
    /// </summary>
    public static Result<GraphPartitionMap> TryCreateFromReplicas(
        IReadOnlyList<GraphPartitionReplica> replicas,
        string localNodeId,
        int replicationFactor
    )
    {
        // Rebuilds a map from rows supplied by the caller, for example by
        // TryMovePartitionReplicas. The partition count is derived from the row count rather than
        // passed in.
        ArgumentNullException.ThrowIfNull(replicas);
        if (string.IsNullOrWhiteSpace(localNodeId))
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster("Local node id is required."));
        }

        if (replicationFactor is < 1 or > MaxReplicationFactor)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                $"ReplicationFactor must be between 1 and {MaxReplicationFactor} (inclusive)."
            ));
        }

        if (replicas.Count == 0)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster("At least one replica is required."));
        }

        // The row count must be a whole multiple of the factor, so 7 rows at factor 3 are rejected
        // before any partition is examined.
        if (replicas.Count % replicationFactor != 0)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                "Replica count must be divisible by ReplicationFactor."
            ));
        }

        // For example, 6 rows at factor 3 imply 2 partitions, so any row with partition id 2 or
        // more is rejected below.
        var impliedPartitions = replicas.Count / replicationFactor;
        if (impliedPartitions is < 1 or > MaxPartitionCount)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                $"Implied {nameof(PartitionCount)} must be between 1 and {MaxPartitionCount}."
            ));
        }

        var localNode = new GraphNodeId(localNodeId.Trim());
        // Per-partition row and leader tallies are checked after the loop, so a missing partition
        // shows up as a zero count.
        var countByPartition = new Dictionary<uint, int>();
        var leaderCountByPartition = new Dictionary<uint, int>();
        // An ordinal set that collects every node named in any row; it later becomes NodeIds.
        var nodeSet = new HashSet<string>(StringComparer.Ordinal);
        var localPartitionSet = new HashSet<uint>();

        foreach (var replica in replicas)
        {
            var pid = replica.PartitionId.Value;
            // Partition ids are unsigned, so only the upper bound needs checking.
            if (pid >= impliedPartitions)
            {
                return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                    $"Partition id {pid} is outside 0..{impliedPartitions - 1}."
                ));
            }

            countByPartition[pid] = countByPartition.GetValueOrDefault(pid) + 1;
            if (replica.IsLeader)
            {
                leaderCountByPartition[pid] = leaderCountByPartition.GetValueOrDefault(pid) + 1;
            }

            nodeSet.Add(replica.NodeId.Value);
            if (replica.NodeId == localNode)
            {
                localPartitionSet.Add(pid);
            }
        }

        // The total is impliedPartitions times the factor and every id is in range, so an overfull
        // partition forces another to be short, and the first of them met fails here.
        for (uint pid = 0; pid < impliedPartitions; pid++)
        {
            if (countByPartition.GetValueOrDefault(pid) != replicationFactor)
            {
                return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                    $"Partition {pid} must have exactly {replicationFactor} replicas."
                ));
            }

            // Zero leaders and two or more leaders are both rejected.
            if (leaderCountByPartition.GetValueOrDefault(pid) != 1)
            {
                return Result.Error<GraphPartitionMap>(GraphErrors.Cluster($"Partition {pid} must have exactly one leader."));
            }
        }

        // Checked after the per-partition loop, so layout errors are reported before a missing
        // local node.
        if (!nodeSet.Contains(localNode.Value))
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster("Local node id must appear in replicas."));
        }

        // NodeIds here holds only nodes that appear in some row, sorted ordinally, whereas
        // TryCreateMultiNode keeps the caller's order. A node left with no rows drops out of the
        // topology.
        var nodeBuilder =
            ImmutableArray.CreateBuilder<GraphNodeId>(nodeSet.Count);
        foreach (var n in nodeSet.OrderBy(n => n, StringComparer.Ordinal))
        {
            nodeBuilder.Add(new GraphNodeId(n));
        }

        var localPartitionBuilder = ImmutableArray.CreateBuilder<GraphPartitionId>(
            localPartitionSet.Count
        );
        foreach (var p in localPartitionSet.OrderBy(x => x))
        {
            localPartitionBuilder.Add(new GraphPartitionId(p));
        }

        // Replicas keep the caller's row order in a fresh array, so a partition's rows need not be
        // contiguous and its leader need not come first.
        return Result.Success(
            new GraphPartitionMap(
                impliedPartitions,
                localNode,
                nodeBuilder.MoveToImmutable(),
                ImmutableCollectionsMarshal.AsImmutableArray(
                    replicas.ToArray()
                ),
                localPartitionBuilder.MoveToImmutable(),
                replicationFactor
            )
        );
    }

    /// <summary>True when this node is a replica (leader or follower) for <paramref name="partitionId" />.</summary>
    public bool IsLocalPartition(GraphPartitionId partitionId)
    {
        // Linear scan of the ascending local list; an out-of-range id finds no match and returns
        // false.
        foreach (var p in LocalPartitionIds)
        {
            if (p == partitionId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>True when this node leads <paramref name="partitionId" />.</summary>
    public bool IsLocalLeader(GraphPartitionId partitionId) =>
        TryGetLeader(partitionId).IsSuccess(out var leader, out _) && leader == LocalNodeId;

    /// <summary>
    /// Checks the range first, then scans linearly and returns the partition's leader row; each
    /// factory guarantees one leader per in-range partition.
    /// </summary>
    public Result<GraphNodeId> TryGetLeader(GraphPartitionId partitionId)
    {
        if (partitionId.Value >= (uint)PartitionCount)
        {
            return Result.Error<GraphNodeId>(GraphErrors.Partition($"Unknown partition id {partitionId.Value}."));
        }

        foreach (var replica in Replicas)
        {
            if (replica.PartitionId == partitionId && replica.IsLeader)
            {
                return Result.Success(replica.NodeId);
            }
        }

        return Result.Error<GraphNodeId>(
            GraphErrors.Partition($"No leader configured for partition {partitionId.Value}.")
        );
    }

    public Result<ImmutableArray<GraphPartitionReplica>> TryGetReplicas(
        GraphPartitionId partitionId
    )
    {
        if (partitionId.Value >= (uint)PartitionCount)
        {
            return Result.Error<ImmutableArray<GraphPartitionReplica>>(
                GraphErrors.Partition($"Unknown partition id {partitionId.Value}.")
            );
        }

        // Capacity is the factor because every in-range partition has exactly that many rows;
        // MoveToImmutable throws unless the count equals the capacity.
        var builder = ImmutableArray.CreateBuilder<GraphPartitionReplica>(ReplicationFactor);
        foreach (var replica in Replicas)
        {
            if (replica.PartitionId == partitionId)
            {
                builder.Add(replica);
            }
        }

        if (builder.Count == 0)
        {
            return Result.Error<ImmutableArray<GraphPartitionReplica>>(
                GraphErrors.Partition($"No replicas configured for partition {partitionId.Value}.")
            );
        }

        return Result.Success(builder.MoveToImmutable());
    }

    /// <summary>
    /// Count limits apply to the raw list, and uniqueness is ordinal on trimmed ids, so "a" and "
    /// a" count as duplicates while "a" and "A" do not.
    /// </summary>
    private static Result<ImmutableArray<GraphNodeId>> TryNormalizeNodeIds(
        IReadOnlyList<string> nodeIds
    )
    {
        if (nodeIds.Count == 0)
        {
            return Result.Error<ImmutableArray<GraphNodeId>>(
                GraphErrors.Cluster("At least one node id is required.")
            );
        }

        if (nodeIds.Count > MaxNodeCount)
        {
            return Result.Error<ImmutableArray<GraphNodeId>>(
                GraphErrors.Cluster($"NodeIds.Count must be <= {MaxNodeCount}.")
            );
        }

        var builder = ImmutableArray.CreateBuilder<GraphNodeId>(nodeIds.Count);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var raw in nodeIds)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return Result.Error<ImmutableArray<GraphNodeId>>(
                    GraphErrors.Cluster("Node ids must be non-blank.")
                );
            }

            var trimmed = raw.Trim();
            // HashSet.Add returns false for a repeat, which ends normalization with an error
            // instead of silently dropping the duplicate.
            if (!seen.Add(trimmed))
            {
                return Result.Error<ImmutableArray<GraphNodeId>>(
                    GraphErrors.Cluster("Node ids must be distinct.")
                );
            }

            builder.Add(new GraphNodeId(trimmed));
        }

        return Result.Success(builder.MoveToImmutable());
    }
}
