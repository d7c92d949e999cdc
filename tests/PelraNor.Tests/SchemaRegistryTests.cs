/*
 * Checks GraphSchemaRegistry: how it is created from label and edge-type catalogs with schemas
 * keyed by name, how rows are encoded and decoded by that name, and which error code each failure
 * carries. Registry() builds a valid registry in which City and LIVES_IN are catalogued but have
 * no schema.
 */
namespace PelraNor.Tests;

using System.Collections.Immutable;
using LorrovexWire;
using PelraNor.Abstractions;
using PelraNor.Schema;
using static PelraNor.Tests.Results;

public class SchemaRegistryTests
{
    /// <summary>
    /// The fields cover all three wire types, so one round trip exercises every encoding.
    /// </summary>
    private static readonly LorrovexTypeDescriptor PersonType = new(
        [new("name", LorrovexWireType.Utf8), new("age", LorrovexWireType.Int64), new("score", LorrovexWireType.Float64)]);

    private static readonly LorrovexTypeDescriptor KnowsType = new([new("since", LorrovexWireType.Int64)]);

    private static GraphIndexDescriptor Index(params ushort[] ordinals)
        => new(false, ordinals.Select(o => new GraphIndexSortField(o, GraphIndexSortDirection.Ascending)).ToImmutableArray());

    private static GraphSchemaRegistry Registry()
        => Value(GraphSchemaRegistry.TryCreate(
            ["Person", "City"],
            [new GraphLabelPropertySchema("Person", PersonType, [Index(0, 1)])],
            ["KNOWS", "LIVES_IN"],
            [new GraphEdgePropertySchema("KNOWS", KnowsType)]));

    [Fact]
    public void RowsRoundTripThroughTheRegistry()
    {
        var registry = Registry();
        ImmutableArray<LorrovexCellValue> person =
            [new(LorrovexWireType.Utf8, "Zoë"), new(LorrovexWireType.Int64, -7L), new(LorrovexWireType.Float64, 2.5)];
        ImmutableArray<LorrovexCellValue> knows = [new(LorrovexWireType.Int64, 2019L)];

        var personRow = Value(registry.TryEncodeVertexProperties("Person", person));
        var knowsRow = Value(registry.TryEncodeEdgeProperties("KNOWS", knows));

        // "Zoë" is 4 UTF-8 bytes because ë takes two. With its 4-byte length, 8 for age and 8 for
        // score, that gives 24.
        Assert.Equal(4 + 4 + 8 + 8, personRow.Length);
        Assert.Equal(person.ToArray(), Value(registry.TryDecodeVertexProperties("Person", personRow)).ToArray());
        Assert.Equal(knows.ToArray(), Value(registry.TryDecodeEdgeProperties("KNOWS", knowsRow)).ToArray());
    }

    /// <summary>
    /// Each row holds labels, label schemas, edge types, edge schemas and an expected message
    /// fragment. The blank label " " counts as missing, 99 is no defined wire type, ordinal 3 is
    /// past the three fields 0..2, and ordinal 2 is the Float64 score, which cannot be an index
    /// key.
    /// </summary>
    public static TheoryData<string[], GraphLabelPropertySchema[], string[], GraphEdgePropertySchema[], string> InvalidSchemas()
    {
        var person = new GraphLabelPropertySchema("Person", PersonType);
        return new()
        {
            { ["Person", " "], [], [], [], "Label name is required." },
            { ["Person", "Person"], [], [], [], "Duplicate label 'Person'." },
            { ["City"], [person], [], [], "Schema label 'Person' is not in the catalog" },
            { ["Person"], [person, person], [], [], "Duplicate schema for label 'Person'." },
            {
                ["Person"], [new("Person", new([new("x", (LorrovexWireType)99)]))], [], [],
                "Unsupported LorrovexWireType '99' on field 'x'."
            },
            { ["Person"], [new("Person", PersonType, [Index()])], [], [], "requires at least one field" },
            { ["Person"], [new("Person", PersonType, [Index(1, 3)])], [], [], "Index ordinal 3 out of range" },
            { ["Person"], [new("Person", PersonType, [Index(2)])], [], [], "Wire type 'Float64' on 'Person' is not secondary-index eligible." },
            { ["Person"], [person], ["KNOWS"], [new("LIKES", KnowsType)], "Schema edge type 'LIKES' is not in the catalog" },
        };
    }

    [Theory]
    [MemberData(nameof(InvalidSchemas))]
    public void TryCreateRejectsInvalidCatalogsAndSchemas(
        string[] labels,
        GraphLabelPropertySchema[] schemas,
        string[] edgeTypes,
        GraphEdgePropertySchema[] edgeSchemas,
        string message)
    {
        var error = Failure(GraphSchemaRegistry.TryCreate(labels, schemas, edgeTypes, edgeSchemas));

        Assert.Equal(GraphErrors.SchemaCode, error.Code);
        // Contains matches only the fragment, so the rest of the message can change freely.
        Assert.Contains(message, error.Message);
    }

    [Fact]
    public void RowsNeedADeclaredSchema()
    {
        var registry = Registry();

        // City and LIVES_IN have no schema, and Nowhere and LIKES are not catalogued at all. Each
        // gives SchemaCode before any cells are looked at.
        Assert.Equal(GraphErrors.SchemaCode, Failure(registry.TryEncodeVertexProperties("City", [])).Code);
        Assert.Equal(GraphErrors.SchemaCode, Failure(registry.TryDecodeVertexProperties("Nowhere", [])).Code);
        Assert.Equal(GraphErrors.SchemaCode, Failure(registry.TryEncodeEdgeProperties("LIVES_IN", [])).Code);
        Assert.Equal(GraphErrors.SchemaCode, Failure(registry.TryDecodeEdgeProperties("LIKES", [])).Code);
    }

    [Fact]
    public void CodecRejectsWrongCellsAndTruncatedBodies()
    {
        var registry = Registry();

        // In order: zero cells for one field, a Utf8 cell for an Int64 field, and 7 bytes where an
        // Int64 needs 8.
        var errors = new[]
        {
            Failure(registry.TryEncodeEdgeProperties("KNOWS", [])),
            Failure(registry.TryEncodeEdgeProperties("KNOWS", [new(LorrovexWireType.Utf8, "2019")])),
            Failure(registry.TryDecodeEdgeProperties("KNOWS", new byte[7])),
        };

        // Codec failures keep the codec's own error code instead of SchemaCode.
        Assert.All(errors, error => Assert.Equal(LorrovexSlabV2Codec.ErrorCode, error.Code));
    }
}
