/*
 * Checks GraphPartitionMap placement, its lookups and local-node queries, the validation of
 * hand-built replica lists, and the two rebalance operations. Nodes lists the node ids of one
 * partition in map order.
 */
namespace PelraNor.Tests;

using PelraNor.Abstractions;
using PelraNor.Topology;
using static PelraNor.Tests.Results;

public class PartitionMapTests
{
    private static GraphPartitionId P(uint value) => new(value);

    private static string[] Nodes(GraphPartitionMap map, uint partition)
        => Value(map.TryGetReplicas(P(partition))).Select(r => r.NodeId.Value).ToArray();

    [Fact]
    public void MultiNodePlacementLeadsWithPartitionModNodeCount()
    {
        // " b " is expected back as "b", so node ids are trimmed. Worked case for p = 4: the
        // leader is nodes[1] = b and the follower is nodes[2] = c.
        var map = Value(GraphPartitionMap.TryCreateMultiNode(5, ["a", " b ", "c"], 2, "c"));

        string[] nodes = ["a", "b", "c"];
        for (var p = 0u; p < 5; p++)
        {
            Assert.Equal([nodes[p % 3], nodes[(p + 1) % 3]], Nodes(map, p));
            Assert.Equal(nodes[p % 3], Value(map.TryGetLeader(P(p))).Value);
        }

        // Local node c holds 1 [b, c], 2 [c, a] and 4 [b, c], but it leads only 2.
        Assert.Equal([P(1), P(2), P(4)], map.LocalPartitionIds.ToArray());
        Assert.True(map.IsLocalPartition(P(1)));
        Assert.False(map.IsLocalLeader(P(1)));
        Assert.True(map.IsLocalLeader(P(2)));
        Assert.False(map.IsLocalPartition(P(3)));
    }

    [Fact]
    public void LookupsRejectAnUnknownPartition()
    {
        // Two partitions means ids 0 and 1, so id 2 fails both lookups with PartitionCode, while
        // IsLocalLeader just returns false.
        var map = Value(GraphPartitionMap.TryCreate(2, "a"));

        Assert.Equal(GraphErrors.PartitionCode, Failure(map.TryGetLeader(P(2))).Code);
        Assert.Equal(GraphErrors.PartitionCode, Failure(map.TryGetReplicas(P(2))).Code);
        Assert.False(map.IsLocalLeader(P(2)));
    }

    /// <summary>
    /// Every row is checked with ReplicationFactor 2. The partition count comes from replicas / 2,
    /// so four replicas give 0..1. The fourth row has three replicas, which 2 does not divide.
    /// </summary>
    public static TheoryData<GraphPartitionReplica[], string, string> InvalidLayouts()
    {
        GraphPartitionReplica R(uint p, string node, bool leader) => new(P(p), new GraphNodeId(node), leader);
        return new()
        {
            { [R(0, "a", true), R(0, "b", false), R(2, "a", true), R(2, "b", false)], "a", "Partition id 2 is outside 0..1." },
            { [R(0, "a", true), R(0, "b", true)], "a", "Partition 0 must have exactly one leader." },
            { [R(0, "a", true), R(0, "b", false)], "c", "Local node id must appear in replicas." },
            { [R(0, "a", true), R(0, "b", false), R(1, "a", true)], "a", "Replica count must be divisible by ReplicationFactor." },
        };
    }

    [Theory]
    [MemberData(nameof(InvalidLayouts))]
    public void TryCreateFromReplicasRejectsInvalidLayouts(GraphPartitionReplica[] replicas, string local, string message)
    {
        // Layout errors carry ClusterCode, unlike the PartitionCode lookups give for an unknown
        // id.
        var error = Failure(GraphPartitionMap.TryCreateFromReplicas(replicas, local, 2));

        Assert.Equal(GraphErrors.ClusterCode, error.Code);
        Assert.Equal(message, error.Message);
    }

    [Fact]
    public void ReplaceReplicaKeepsTheLeaderFirst()
    {
        // Four nodes with RF 2 give 0 [a, b], 1 [b, c] and 2 [c, d]. Both swaps start from this
        // same map.
        var map = Value(GraphPartitionMap.TryCreateMultiNode(3, ["a", "b", "c", "d"], 2, "b"));

        var leaderSwapped = Value(GraphPartitionRebalance.TryReplaceReplica(map, P(0), "a", "d"));
        var followerSwapped = Value(GraphPartitionRebalance.TryReplaceReplica(map, P(1), "c", "d"));

        Assert.Equal(["d", "b"], Nodes(leaderSwapped, 0));
        Assert.Equal("d", Value(leaderSwapped.TryGetLeader(P(0))).Value);
        Assert.Equal(["b", "d"], Nodes(followerSwapped, 1));
        Assert.Equal("b", Value(followerSwapped.TryGetLeader(P(1))).Value);
        // Partition 2 stays [c, d], so the swap only touches the partition it names.
        Assert.Equal(["c", "d"], Nodes(followerSwapped, 2));
    }

    [Theory]
    [InlineData(new[] { "a" }, "Rebalance requires exactly 2 replica node ids.")]
    [InlineData(new[] { "a", "z" }, "Replica node 'z' is not in the current topology NodeIds.")]
    [InlineData(new[] { "a", " a" }, "Duplicate replica node 'a' in rebalance list.")]
    [InlineData(new[] { "b", "c" }, "Local node id must appear in replicas.")]
    public void MovePartitionReplicasRejectsInvalidMoves(string[] nodes, string message)
    {
        // This map is 0 [a, b] and 1 [b, c] with local node a. " a" trims to a duplicate, and [b,
        // c] would leave a in no partition.
        var map = Value(GraphPartitionMap.TryCreateMultiNode(2, ["a", "b", "c"], 2, "a"));

        var error = Failure(GraphPartitionRebalance.TryMovePartitionReplicas(map, P(0), nodes));

        Assert.Equal(GraphErrors.ClusterCode, error.Code);
        Assert.Equal(message, error.Message);
    }
}
