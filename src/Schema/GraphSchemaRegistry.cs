/*
 * Validates label and edge-type names and their property schemas once, then serves name-keyed
 * lookups and row encoding. TryCreate checks the label list first, then each label schema (known
 * label, not repeated, supported wire types, valid indexes), then passes the edge lists to
 * TryBuildEdgeSchemas, which repeats the same checks. Null lists or null schema entries throw,
 * while the first content problem is returned as an error result and no registry is built. The
 * encode and decode methods look up a schema by name and hand its property type to the slab v2
 * codec.
 */
namespace PelraNor.Schema;

using System.Collections.Immutable;
using PelraNor.Abstractions;
using Robotico.Result;
using LorrovexWire;

/// <summary>
/// Maps labels and edge types to optional Lorrovex property schemas located in the catalog.
/// </summary>
public sealed class GraphSchemaRegistry
{
    /// <summary>
    /// Keyed by label name with ordinal comparison, so "Person" and "person" are different keys. A
    /// label that appears in the known list but has no schema is simply absent here.
    /// </summary>
    private readonly ImmutableDictionary<string, GraphLabelPropertySchema> _byLabel;
    private readonly ImmutableDictionary<string, GraphEdgePropertySchema> _byEdgeType;

    private GraphSchemaRegistry(
        ImmutableDictionary<string, GraphLabelPropertySchema> byLabel,
        ImmutableDictionary<string, GraphEdgePropertySchema> byEdgeType)
    {
        _byLabel = byLabel;
        _byEdgeType = byEdgeType;
    }

    /// <summary>
    /// Empty registry with no declared schemas.
    /// </summary>
    public static GraphSchemaRegistry Empty { get; } = new(
        ImmutableDictionary<string, GraphLabelPropertySchema>.Empty,
        ImmutableDictionary<string, GraphEdgePropertySchema>.Empty);

    /// <summary>
    /// Copies the values into a new array on every access. The order follows the immutable
    /// dictionary's enumeration, not the order in which the schemas were supplied.
    /// </summary>
    public IReadOnlyCollection<GraphLabelPropertySchema> LabelSchemas
        => _byLabel.Values.ToArray();

    public IReadOnlyCollection<GraphEdgePropertySchema> EdgeSchemas
        => _byEdgeType.Values.ToArray();

    /// <summary>
    /// The out value is only meaningful when this returns true; on false it holds its default value
    /// and should not be read.
    /// </summary>
    public bool TryGetLabelSchema(string labelName, out GraphLabelPropertySchema schema)
        => _byLabel.TryGetValue(labelName, out schema!);

    public bool TryGetEdgeSchema(string edgeTypeName, out GraphEdgePropertySchema schema)
        => _byEdgeType.TryGetValue(edgeTypeName, out schema!);

    /// <summary>
    /// Label-only overload; no edge types or edge schemas are declared.
    /// </summary>
    public static Result<GraphSchemaRegistry> TryCreate(
        IReadOnlyList<string> knownLabels,
        IReadOnlyList<GraphLabelPropertySchema> schemas)
        => TryCreate(
            knownLabels,
            schemas,
            Array.Empty<string>(),
            Array.Empty<GraphEdgePropertySchema>());

    public static Result<GraphSchemaRegistry> TryCreate(
        IReadOnlyList<string> knownLabels,
        IReadOnlyList<GraphLabelPropertySchema> schemas,
        IReadOnlyList<string> knownEdgeTypes,
        IReadOnlyList<GraphEdgePropertySchema> edgeSchemas)
    {
        ArgumentNullException.ThrowIfNull(knownLabels);
        ArgumentNullException.ThrowIfNull(schemas);
        ArgumentNullException.ThrowIfNull(knownEdgeTypes);
        ArgumentNullException.ThrowIfNull(edgeSchemas);

        // Ordinal set, so names that differ only in case count as distinct labels. Null, empty and
        // whitespace-only names are rejected before the duplicate check runs.
        var labels = new HashSet<string>(StringComparer.Ordinal);
        foreach (var name in knownLabels)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Result.Error<GraphSchemaRegistry>(
                    GraphErrors.Schema("Label name is required."));
            }

            // Add returns false on a repeated name, so for example ["A", "B", "A"] fails on the
            // third item with "Duplicate label 'A'".
            if (!labels.Add(name))
            {
                return Result.Error<GraphSchemaRegistry>(
                    GraphErrors.Schema($"Duplicate label '{name}'."));
            }
        }

        var labelBuilder = ImmutableDictionary.CreateBuilder<string, GraphLabelPropertySchema>(
            StringComparer.Ordinal);

        foreach (var schema in schemas)
        {
            // A null entry in the schema list throws instead of returning an error result.
            ArgumentNullException.ThrowIfNull(schema);

            // Schemas may only name labels accepted by the loop above, so the full label set must
            // be built before this loop runs.
            if (!labels.Contains(schema.LabelName))
            {
                return Result.Error<GraphSchemaRegistry>(
                    GraphErrors.Schema(
                        $"Schema label '{schema.LabelName}' is not in the catalog label list."));
            }

            // Allows at most one schema per label. The builder's Add would throw on a repeated
            // key, so this check turns that case into an error result instead.
            if (labelBuilder.ContainsKey(schema.LabelName))
            {
                return Result.Error<GraphSchemaRegistry>(
                    GraphErrors.Schema($"Duplicate schema for label '{schema.LabelName}'."));
            }

            // Field types are checked before indexes, so a schema with both problems reports the
            // unsupported wire type.
            var validateFields = ValidateWireFields(schema.PropertyType);
            if (validateFields.IsError(out var fieldError))
            {
                return Result.Error<GraphSchemaRegistry>(fieldError);
            }

            var validateIndexes = ValidateIndexes(
                schema.LabelName,
                schema.PropertyType,
                schema.Indexes);
            if (validateIndexes.IsError(out var indexError))
            {
                return Result.Error<GraphSchemaRegistry>(indexError);
            }

            labelBuilder.Add(schema.LabelName, schema);
        }

        // Edge validation runs only after every label check succeeds, so a label error is reported
        // even when the edge lists are also invalid.
        var edgeResult = TryBuildEdgeSchemas(knownEdgeTypes, edgeSchemas);
        if (!edgeResult.IsSuccess(out var byEdge, out var edgeError))
        {
            return Result.Error<GraphSchemaRegistry>(edgeError!);
        }

        // Both dictionaries are frozen here. A listed label or edge type without a schema is
        // accepted, and later encode or decode calls for that name return an error.
        return Result.Success<GraphSchemaRegistry>(
            new GraphSchemaRegistry(labelBuilder.ToImmutable(), byEdge!));
    }

    /// <summary>
    /// Follows the same steps as the label path: names must be non-blank and unique under ordinal
    /// comparison, and each schema must name a listed type, appear only once, and pass the same
    /// field and index checks.
    /// </summary>
    private static Result<ImmutableDictionary<string, GraphEdgePropertySchema>> TryBuildEdgeSchemas(
        IReadOnlyList<string> knownEdgeTypes,
        IReadOnlyList<GraphEdgePropertySchema> edgeSchemas)
    {
        var types = new HashSet<string>(StringComparer.Ordinal);
        foreach (var name in knownEdgeTypes)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Result.Error<ImmutableDictionary<string, GraphEdgePropertySchema>>(
                    GraphErrors.Schema("Edge type name is required."));
            }

            if (!types.Add(name))
            {
                return Result.Error<ImmutableDictionary<string, GraphEdgePropertySchema>>(
                    GraphErrors.Schema($"Duplicate edge type '{name}'."));
            }
        }

        var builder = ImmutableDictionary.CreateBuilder<string, GraphEdgePropertySchema>(
            StringComparer.Ordinal);

        foreach (var schema in edgeSchemas)
        {
            ArgumentNullException.ThrowIfNull(schema);

            // The edge-type set is filled completely before any schema is examined, so the order
            // of entries within the two lists does not matter.
            if (!types.Contains(schema.EdgeTypeName))
            {
                return Result.Error<ImmutableDictionary<string, GraphEdgePropertySchema>>(
                    GraphErrors.Schema(
                        $"Schema edge type '{schema.EdgeTypeName}' is not in the catalog edge-type list."));
            }

            if (builder.ContainsKey(schema.EdgeTypeName))
            {
                return Result.Error<ImmutableDictionary<string, GraphEdgePropertySchema>>(
                    GraphErrors.Schema($"Duplicate schema for edge type '{schema.EdgeTypeName}'."));
            }

            var validateFields = ValidateWireFields(schema.PropertyType);
            if (validateFields.IsError(out var fieldError))
            {
                return Result.Error<ImmutableDictionary<string, GraphEdgePropertySchema>>(fieldError);
            }

            var validateIndexes = ValidateIndexes(
                schema.EdgeTypeName,
                schema.PropertyType,
                schema.Indexes);
            if (validateIndexes.IsError(out var indexError))
            {
                return Result.Error<ImmutableDictionary<string, GraphEdgePropertySchema>>(indexError);
            }

            builder.Add(schema.EdgeTypeName, schema);
        }

        return Result.Success<ImmutableDictionary<string, GraphEdgePropertySchema>>(
            builder.ToImmutable());
    }

    /// <summary>
    /// Finds the label's schema and lets the codec encode the cells against its property type. The
    /// codec's result, success or error, is returned unchanged, and a label without a schema gives
    /// an error rather than an empty body.
    /// </summary>
    public Result<byte[]> TryEncodeVertexProperties(
        string labelName,
        ImmutableArray<LorrovexCellValue> cells)
    {
        if (!_byLabel.TryGetValue(labelName, out var schema))
        {
            return Result.Error<byte[]>(
                GraphErrors.Schema($"No property schema for label '{labelName}'."));
        }

        return LorrovexSlabV2Codec.TryEncodeRowBody(schema.PropertyType, cells);
    }

    /// <summary>
    /// Uses the same lookup as encoding: the label chooses the property type the codec decodes
    /// against, and the codec's result is returned as is.
    /// </summary>
    public Result<ImmutableArray<LorrovexCellValue>> TryDecodeVertexProperties(
        string labelName,
        ReadOnlySpan<byte> rowBody)
    {
        if (!_byLabel.TryGetValue(labelName, out var schema))
        {
            return Result.Error<ImmutableArray<LorrovexCellValue>>(
                GraphErrors.Schema($"No property schema for label '{labelName}'."));
        }

        return LorrovexSlabV2Codec.TryDecodeRowBody(schema.PropertyType, rowBody);
    }

    /// <summary>
    /// Edge version of vertex encoding, looked up in the separate edge dictionary, so a label and
    /// an edge type with the same name can resolve to different schemas.
    /// </summary>
    public Result<byte[]> TryEncodeEdgeProperties(
        string edgeTypeName,
        ImmutableArray<LorrovexCellValue> cells)
    {
        if (!_byEdgeType.TryGetValue(edgeTypeName, out var schema))
        {
            return Result.Error<byte[]>(
                GraphErrors.Schema($"No property schema for edge type '{edgeTypeName}'."));
        }

        return LorrovexSlabV2Codec.TryEncodeRowBody(schema.PropertyType, cells);
    }

    /// <summary>
    /// A missing edge schema produces an error result before the codec runs.
    /// </summary>
    public Result<ImmutableArray<LorrovexCellValue>> TryDecodeEdgeProperties(
        string edgeTypeName,
        ReadOnlySpan<byte> rowBody)
    {
        if (!_byEdgeType.TryGetValue(edgeTypeName, out var schema))
        {
            return Result.Error<ImmutableArray<LorrovexCellValue>>(
                GraphErrors.Schema($"No property schema for edge type '{edgeTypeName}'."));
        }

        return LorrovexSlabV2Codec.TryDecodeRowBody(schema.PropertyType, rowBody);
    }

    /// <summary>
    /// Checks each field's wire type against the catalog and stops at the first unsupported one; a
    /// type with no fields passes.
    /// </summary>
    private static Result ValidateWireFields(LorrovexTypeDescriptor type)
    {
        ArgumentNullException.ThrowIfNull(type);

        foreach (var field in type.Fields)
        {
            if (!LorrovexWireTypeCatalog.IsSupported(field.WireType))
            {
                return Result.Error(
                    GraphErrors.Schema(
                        $"Unsupported LorrovexWireType '{field.WireType}' on field '{field.NameUtf8}'."));
            }
        }

        return Result.Success();
    }

    /// <summary>
    /// A default or empty index list passes at once, so schemas without indexes skip the
    /// field-count lookup.
    /// </summary>
    private static Result ValidateIndexes(
        string schemaName,
        LorrovexTypeDescriptor propertyType,
        ImmutableArray<GraphIndexDescriptor> indexes)
    {
        if (indexes.IsDefaultOrEmpty)
        {
            return Result.Success();
        }

        // Valid ordinals run from 0 to fieldCount - 1; for example, with 3 fields, ordinal 3 is
        // rejected before Fields is indexed below.
        var fieldCount = propertyType.Fields.Length;

        foreach (var index in indexes)
        {
            // Each index needs at least one field, and a default field array counts as empty.
            if (index.Fields.IsDefaultOrEmpty)
            {
                return Result.Error(
                    GraphErrors.Schema(
                        $"Index on '{schemaName}' requires at least one field."));
            }

            foreach (var sortField in index.Fields)
            {
                if (sortField.FieldOrdinal >= fieldCount)
                {
                    return Result.Error(
                        GraphErrors.Schema(
                            $"Index ordinal {sortField.FieldOrdinal} out of range on '{schemaName}'."));
                }

                var wireType = propertyType.Fields[sortField.FieldOrdinal].WireType;
                // A wire type missing from the catalog fails the same way as one the catalog marks
                // as not eligible for secondary index keys. Every field of every index is checked,
                // and the first failure is the one returned.
                if (!LorrovexWireTypeCatalog.TryGet(wireType, out var info) ||
                    !info.SupportsSecondaryIndexKeys)
                {
                    return Result.Error(
                        GraphErrors.Schema(
                            $"Wire type '{wireType}' on '{schemaName}' is not secondary-index eligible."));
                }
            }
        }

        return Result.Success();
    }
}
