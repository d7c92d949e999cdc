/*
 * Produces a new partition map by rewriting one partition's replica rows and passing the whole row
 * list back through GraphPartitionMap.TryCreateFromReplicas. That call re-derives the node list
 * and local partitions and re-checks the layout. TryReplaceReplica turns a single node swap into
 * an ordered node list with the leader first and hands it to TryMovePartitionReplicas. The input
 * map is never modified.
 */
using System.Collections.Immutable;
using Robotico.Result;

namespace PelraNor.Topology;

/// <summary>
/// Pure replica-placement transforms on <see cref="GraphPartitionMap" />.
/// </summary>
/// <remarks>
/// <para>
/// These methods produce a new bounded map from an existing topology.
/// </para>
/// <para>
/// The result is validated with <see cref="GraphPartitionMap.TryCreateFromReplicas" />.
/// </para>
/// </remarks>
public static class GraphPartitionRebalance
{
    /// <summary>
    /// Replaces the full replica list for one partition with <paramref name="newReplicaNodeIds" />
    /// (size must equal <see cref="GraphPartitionMap.ReplicationFactor" />). Index 0 becomes leader (<c>IsLeader == true</c>).
    /// All other partitions are copied unchanged from <paramref name="map" />.
    /// </summary>
    public static Result<GraphPartitionMap> TryMovePartitionReplicas(
        GraphPartitionMap map,
        GraphPartitionId partitionId,
        IReadOnlyList<string> newReplicaNodeIds
    )
    {
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(newReplicaNodeIds);

        if (partitionId.Value >= (uint)map.PartitionCount)
        {
            return Result.Error<GraphPartitionMap>(
                GraphErrors.Partition($"Unknown partition id {partitionId.Value}.")
            );
        }

        // The new list must match the factor exactly, because TryCreateFromReplicas requires every
        // partition to hold that many rows.
        if (newReplicaNodeIds.Count != map.ReplicationFactor)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                $"Rebalance requires exactly {map.ReplicationFactor} replica node ids."
            ));
        }

        // Only nodes already in the map may be used, so a rebalance cannot add a new node to the
        // topology.
        var topoNodes = new HashSet<string>(StringComparer.Ordinal);
        foreach (var n in map.NodeIds)
        {
            topoNodes.Add(n.Value);
        }

        var replicaSet = new HashSet<string>(StringComparer.Ordinal);
        var ordered = new List<GraphNodeId>(map.ReplicationFactor);
        foreach (var raw in newReplicaNodeIds)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                    "Replica node id is blank."
                ));
            }

            var trimmed = raw.Trim();
            if (!topoNodes.Contains(trimmed))
            {
                return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                    $"Replica node '{trimmed}' is not in the current topology NodeIds."
                ));
            }

            // Uniqueness is ordinal after trimming. Without this check a node could hold two
            // replicas of the same partition.
            if (!replicaSet.Add(trimmed))
            {
                return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                    $"Duplicate replica node '{trimmed}' in rebalance list."
                ));
            }

            ordered.Add(new GraphNodeId(trimmed));
        }

        var mergedBuilder = ImmutableArray.CreateBuilder<GraphPartitionReplica>(
            map.Replicas.Length
        );
        // Other partitions keep their rows and order. The moved partition's new rows are appended
        // at the end, so the rows are no longer in partition order.
        foreach (var row in map.Replicas)
        {
            if (row.PartitionId != partitionId)
            {
                mergedBuilder.Add(row);
            }
        }

        for (var i = 0; i < ordered.Count; i++)
        {
            // Position 0 of the caller's list becomes the sole leader.
            mergedBuilder.Add(new GraphPartitionReplica(partitionId, ordered[i], i == 0));
        }

        // The local node id and factor are carried over. NodeIds is rebuilt from the rows, so a
        // node removed from its last partition disappears from the result, and if that node is the
        // local one the call fails.
        return GraphPartitionMap.TryCreateFromReplicas(
            mergedBuilder.ToImmutable(),
            map.LocalNodeId.Value,
            map.ReplicationFactor
        );
    }

    /// <summary>
    /// Swaps one node id in an existing replica set for another, preserving replica count and keeping the leader first.
    /// </summary>
    public static Result<GraphPartitionMap> TryReplaceReplica(
        GraphPartitionMap map,
        GraphPartitionId partitionId,
        string fromNodeId,
        string toNodeId
    )
    {
        ArgumentNullException.ThrowIfNull(map);
        if (string.IsNullOrWhiteSpace(fromNodeId) || string.IsNullOrWhiteSpace(toNodeId))
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                "from/to node ids are required."
            ));
        }

        var from = fromNodeId.Trim();
        var to = toNodeId.Trim();
        // Trimmed ids are compared, so "a" and " a" count as the same node.
        if (string.Equals(from, to, StringComparison.Ordinal))
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                "from and to node ids must differ."
            ));
        }

        // Also rejects an unknown partition id with the lookup's own error.
        var replicasResult = map.TryGetReplicas(partitionId);
        if (!replicasResult.IsSuccess(out var replicas, out var replicasError))
        {
            return Result.Error<GraphPartitionMap>(replicasError);
        }

        var sawFrom = false;
        var fromWasLeader = false;
        var nextNodes = new List<string>(replicas.Length);
        GraphNodeId? remainingLeader = null;

        // The to node takes the from node's slot. If the to node already replicates the partition,
        // the list gets a duplicate, which TryMovePartitionReplicas rejects.
        foreach (var row in replicas)
        {
            if (row.NodeId.Value == from)
            {
                sawFrom = true;
                fromWasLeader = row.IsLeader;
                nextNodes.Add(to);
                continue;
            }

            nextNodes.Add(row.NodeId.Value);
            if (row.IsLeader)
            {
                remainingLeader = row.NodeId;
            }
        }

        if (!sawFrom)
        {
            return Result.Error<GraphPartitionMap>(GraphErrors.Cluster(
                $"Node '{from}' is not a replica of partition {partitionId.Value}."
            ));
        }

        // The leader must be moved to the front because rows from an explicit layout need not list
        // it first, and index 0 becomes leader. For example, rows [B, A(leader), C] with B
        // replaced by D give [D, A, C] and then [A, D, C], so A stays leader.
        if (fromWasLeader)
        {
            nextNodes.Remove(to);
            nextNodes.Insert(0, to);
        }
        else if (remainingLeader is { } lead)
        {
            nextNodes.Remove(lead.Value);
            nextNodes.Insert(0, lead.Value);
        }

        // The to node is checked against the topology there.
        return TryMovePartitionReplicas(map, partitionId, nextNodes);
    }
}
