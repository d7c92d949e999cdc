/*
 * Walks one graph through the library end to end: it declares labels and edge types, registers
 * property schemas for Person and KNOWS, and round-trips a property row for one vertex and one
 * edge through the registry. It then builds a four-partition map over nodes a, b and c as seen
 * from a, and applies two rebalance steps, printing the layout after each one. Every fallible call
 * goes through Unwrap, so the first error prints its code and message and ends the program with
 * exit code 1.
 */
using LorrovexWire;
using PelraNor.Model;
using PelraNor.Schema;
using PelraNor.Topology;
using Robotico.Result;

// 1. A catalog and the schema registry over it.
var catalog = new GraphCatalog(["Person", "City"], ["KNOWS"]);
var personSchema = new GraphLabelPropertySchema(
    "Person",
    new LorrovexTypeDescriptor([new("name", LorrovexWireType.Utf8), new("age", LorrovexWireType.Int64)]),
    [new GraphIndexDescriptor(false, [new GraphIndexSortField(0, GraphIndexSortDirection.Ascending)])]);
var knowsSchema = new GraphEdgePropertySchema(
    "KNOWS",
    new LorrovexTypeDescriptor([new("since", LorrovexWireType.Int64)]));
// The registry is built from the catalog's own name lists, so the schema names must match catalog
// entries.
var registry = Unwrap(GraphSchemaRegistry.TryCreate(catalog.Labels, [personSchema], catalog.EdgeTypes, [knowsSchema]));
Console.WriteLine($"schemas: labels [{string.Join(", ", registry.LabelSchemas.Select(s => s.LabelName))}], "
    + $"edge types [{string.Join(", ", registry.EdgeSchemas.Select(s => s.EdgeTypeName))}]");

// 2. Property rows encoded and decoded through the registry.
var personRow = Unwrap(registry.TryEncodeVertexProperties(
    "Person",
    [new(LorrovexWireType.Utf8, "Ada"), new(LorrovexWireType.Int64, 36L)]));
// A label id is the position of the name in catalog.Labels, so Person gets 0. The properties shown
// are the decoded row, not the cells that were passed in.
var vertex = new GraphVertexView(
    new GraphVertexId(1),
    [new GraphLabelId((uint)catalog.Labels.IndexOf("Person"))],
    Unwrap(registry.TryDecodeVertexProperties("Person", personRow)));
// Under the row layout the tests check, "Ada" takes a 4-byte length plus 3 bytes and age takes 8,
// so the row is 15 bytes.
Console.WriteLine($"vertex {vertex.Id} labels [{string.Join(", ", vertex.LabelIds)}] "
    + $"from {personRow.Length} bytes: {Cells(vertex.Properties)}");

// The KNOWS row holds a single Int64, so it is 8 bytes long. Its edge type id is the position in
// catalog.EdgeTypes, which is 0.
var knowsRow = Unwrap(registry.TryEncodeEdgeProperties("KNOWS", [new(LorrovexWireType.Int64, 2019L)]));
var edge = new GraphEdgeView(
    new GraphVertexId(1),
    new GraphVertexId(2),
    new GraphEdgeTypeId((uint)catalog.EdgeTypes.IndexOf("KNOWS")),
    Unwrap(registry.TryDecodeEdgeProperties("KNOWS", knowsRow)));
Console.WriteLine($"edge {edge.Source} -[{edge.EdgeTypeId}]-> {edge.Target} "
    + $"from {knowsRow.Length} bytes: {Cells(edge.Properties)}");

// 3. A partition map over three nodes, seen from node a.
var map = Unwrap(GraphPartitionMap.TryCreateMultiNode(4, ["a", "b", "c"], 2, "a"));
// By the placement the tests check, partition p is led by node p % 3 with the next node as
// follower: 0 [a, b], 1 [b, c], 2 [c, a], 3 [a, b].
PrintMap("map", map);

// 4. Rebalance: swap out partition 0's leader, then move partition 1.
var replaced = Unwrap(GraphPartitionRebalance.TryReplaceReplica(map, new GraphPartitionId(0), "a", "c"));
// Replacing the leader puts the new node in first place as leader, so partition 0 becomes [c, b].
// Node a still leads 3 and follows on 2.
PrintMap("after replacing a with c on partition 0", replaced);
var moved = Unwrap(GraphPartitionRebalance.TryMovePartitionReplicas(replaced, new GraphPartitionId(1), ["c", "a"]));
// The new list must name exactly ReplicationFactor distinct nodes that are already in the
// topology, so here it must name two.
PrintMap("after moving partition 1 to c, a", moved);

// Environment.Exit does not return, but C# still needs a return value on that path.
static T Unwrap<T>(Result<T> result)
{
    if (result.IsSuccess(out var value, out var error))
    {
        return value;
    }

    Console.WriteLine($"error {error.Code}: {error.Message}");
    Environment.Exit(1);
    return default!;
}

static string Cells(IEnumerable<LorrovexCellValue> cells)
    => string.Join(", ", cells.Select(c => $"{c.WireType} {c.Value}"));

// Lookups go through Unwrap, so any partition id the map rejects ends the program.
static void PrintMap(string title, GraphPartitionMap map)
{
    Console.WriteLine($"{title} (local {map.LocalNodeId}):");
    for (var p = 0u; p < map.PartitionCount; p++)
    {
        var id = new GraphPartitionId(p);
        var leader = Unwrap(map.TryGetLeader(id));
        var replicas = Unwrap(map.TryGetReplicas(id));
        Console.WriteLine($"  partition {p}: leader {leader}, replicas [{string.Join(", ", replicas.Select(r => r.NodeId))}], "
            + $"local {map.IsLocalPartition(id)}, local leader {map.IsLocalLeader(id)}");
    }
}
