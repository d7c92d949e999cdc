// Stands in for the LorrovexWire library: only what PelraNor calls.
namespace LorrovexWire;

/// <summary>
/// What the catalog knows of a supported wire type.
/// </summary>
public readonly record struct LorrovexWireTypeInfo(bool SupportsSecondaryIndexKeys);

/// <summary>
/// The supported wire types. Int64 and Utf8 can be secondary-index keys, Float64 cannot.
/// </summary>
public static class LorrovexWireTypeCatalog
{
    public static bool IsSupported(LorrovexWireType wireType) => TryGet(wireType, out _);

    public static bool TryGet(LorrovexWireType wireType, out LorrovexWireTypeInfo info)
    {
        switch (wireType)
        {
            case LorrovexWireType.Int64:
            case LorrovexWireType.Utf8:
                info = new LorrovexWireTypeInfo(SupportsSecondaryIndexKeys: true);
                return true;
            case LorrovexWireType.Float64:
                info = new LorrovexWireTypeInfo(SupportsSecondaryIndexKeys: false);
                return true;
            default:
                info = default;
                return false;
        }
    }
}
