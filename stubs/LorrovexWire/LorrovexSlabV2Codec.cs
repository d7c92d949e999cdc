// Stands in for the LorrovexWire library: only what PelraNor calls.
namespace LorrovexWire;

using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Immutable;
using System.Text;
using System.Text.Unicode;
using Robotico.Result;
using Robotico.Result.Errors;

/// <summary>
/// Slab v2 row bodies: the fields in order with no header. Int64 is 8 bytes little-endian, Float64
/// its 8-byte IEEE bits little-endian, Utf8 a 4-byte little-endian byte length and then the bytes.
/// </summary>
public static class LorrovexSlabV2Codec
{
    public const string ErrorCode = "lorrovex.slab_v2";

    public static Result<byte[]> TryEncodeRowBody(
        LorrovexTypeDescriptor type,
        ImmutableArray<LorrovexCellValue> cells)
    {
        var fields = type.Fields;
        var cellCount = cells.IsDefault ? 0 : cells.Length;
        if (cellCount != fields.Length)
        {
            return Result.Error<byte[]>(Fail($"Row has {cellCount} cells for {fields.Length} fields."));
        }

        var body = new ArrayBufferWriter<byte>();
        for (var i = 0; i < fields.Length; i++)
        {
            var field = fields[i];
            var cell = cells[i];
            if (!LorrovexWireTypeCatalog.IsSupported(field.WireType))
            {
                return Result.Error<byte[]>(
                    Fail($"Unsupported wire type '{field.WireType}' on field '{field.NameUtf8}'."));
            }

            if (cell.WireType != field.WireType)
            {
                return Result.Error<byte[]>(
                    Fail($"Cell {i} is {cell.WireType}, field '{field.NameUtf8}' is {field.WireType}."));
            }

            switch (cell.Value)
            {
                case long value when field.WireType == LorrovexWireType.Int64:
                    BinaryPrimitives.WriteInt64LittleEndian(body.GetSpan(8), value);
                    body.Advance(8);
                    break;
                case double value when field.WireType == LorrovexWireType.Float64:
                    BinaryPrimitives.WriteDoubleLittleEndian(body.GetSpan(8), value);
                    body.Advance(8);
                    break;
                case string value when field.WireType == LorrovexWireType.Utf8:
                    var length = Encoding.UTF8.GetByteCount(value);
                    BinaryPrimitives.WriteInt32LittleEndian(body.GetSpan(4), length);
                    body.Advance(4);
                    body.Advance(Encoding.UTF8.GetBytes(value, body.GetSpan(length)));
                    break;
                default:
                    return Result.Error<byte[]>(
                        Fail($"Cell {i} does not hold a {field.WireType} value for field '{field.NameUtf8}'."));
            }
        }

        return Result.Success(body.WrittenSpan.ToArray());
    }

    public static Result<ImmutableArray<LorrovexCellValue>> TryDecodeRowBody(
        LorrovexTypeDescriptor type,
        ReadOnlySpan<byte> rowBody)
    {
        var cells = ImmutableArray.CreateBuilder<LorrovexCellValue>(type.Fields.Length);
        var rest = rowBody;
        foreach (var field in type.Fields)
        {
            object value;
            switch (field.WireType)
            {
                case LorrovexWireType.Int64 when rest.Length >= 8:
                    value = BinaryPrimitives.ReadInt64LittleEndian(rest);
                    rest = rest[8..];
                    break;
                case LorrovexWireType.Float64 when rest.Length >= 8:
                    value = BinaryPrimitives.ReadDoubleLittleEndian(rest);
                    rest = rest[8..];
                    break;
                case LorrovexWireType.Utf8 when rest.Length >= 4
                    && BinaryPrimitives.ReadUInt32LittleEndian(rest) <= rest.Length - 4:
                    var bytes = rest.Slice(4, (int)BinaryPrimitives.ReadUInt32LittleEndian(rest));
                    if (!Utf8.IsValid(bytes))
                    {
                        return Result.Error<ImmutableArray<LorrovexCellValue>>(
                            Fail($"Field '{field.NameUtf8}' is not valid UTF-8."));
                    }

                    value = Encoding.UTF8.GetString(bytes);
                    rest = rest[(4 + bytes.Length)..];
                    break;
                case LorrovexWireType.Int64 or LorrovexWireType.Float64 or LorrovexWireType.Utf8:
                    return Result.Error<ImmutableArray<LorrovexCellValue>>(
                        Fail($"Row body is truncated at field '{field.NameUtf8}'."));
                default:
                    return Result.Error<ImmutableArray<LorrovexCellValue>>(
                        Fail($"Unsupported wire type '{field.WireType}' on field '{field.NameUtf8}'."));
            }

            cells.Add(new LorrovexCellValue(field.WireType, value));
        }

        if (!rest.IsEmpty)
        {
            return Result.Error<ImmutableArray<LorrovexCellValue>>(
                Fail($"Row body has {rest.Length} bytes after the last field."));
        }

        return Result.Success(cells.MoveToImmutable());
    }

    private static Error Fail(string message) => new(ErrorCode, message);
}
