/*
 * Checks how GraphCompositeIndexSeek.BuildSpec turns (field ordinal, value) equality predicates
 * into an equality prefix. Each test uses a three-field type and indexes built from lists of
 * ordinals.
 */
namespace PelraNor.Tests;

using System.Collections.Immutable;
using LorrovexWire;
using PelraNor.Schema;

public class CompositeIndexSeekTests
{
    private static readonly LorrovexCellValue X = new(LorrovexWireType.Int64, 1L);
    private static readonly LorrovexCellValue Y = new(LorrovexWireType.Utf8, "y");

    private static GraphLabelPropertySchema Schema(params ushort[][] indexes)
        => new(
            "Person",
            new LorrovexTypeDescriptor([new("a", LorrovexWireType.Int64), new("b", LorrovexWireType.Int64), new("c", LorrovexWireType.Utf8)]),
            indexes.Select(fields => new GraphIndexDescriptor(
                false,
                fields.Select(f => new GraphIndexSortField(f, GraphIndexSortDirection.Ascending)).ToImmutableArray()))
                .ToImmutableArray());

    [Fact]
    public void BindsInFieldOrderOfTheEarliestCoveringIndex()
    {
        // Index [1] does not cover fields 0 and 2. Index [2, 0, 1] is the first index that covers
        // both, so the prefix follows its order, 2 then 0, even though the later [0, 2] matches
        // exactly.
        var schema = Schema([1], [2, 0, 1], [0, 2]);

        var spec = GraphCompositeIndexSeek.BuildSpec(schema, [(0, X), (2, Y)]);

        Assert.Equal([new(2, Y), new(0, X)], spec.EqualityPrefix.ToArray());
    }

    [Fact]
    public void WithNoCoveringIndexPredicatesPassThrough()
    {
        var schema = Schema([0, 1], [2]);

        // Neither [0, 1] nor [2] covers fields 2 and 0, so the predicates come back in input
        // order, with the repeat on field 2 kept.
        Assert.Equal([new(2, X), new(0, Y), new(2, Y)], GraphCompositeIndexSeek.BuildSpec(schema, [(2, X), (0, Y), (2, Y)]).EqualityPrefix.ToArray());
        Assert.Empty(GraphCompositeIndexSeek.BuildSpec(schema, []).EqualityPrefix);
    }
}
