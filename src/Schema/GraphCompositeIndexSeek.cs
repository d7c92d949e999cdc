/*
 * Chooses the equality bindings for an index seek on one label. BuildSpec collapses the predicates
 * by field ordinal, looks for an index whose leading fields are exactly those ordinals, and orders
 * the bindings by that index's fields. If no index fits, the bindings follow the caller's
 * predicate order. The spec's last two arguments are always null here.
 */
using System.Collections.Immutable;
using LorrovexWire;

namespace PelraNor.Schema;

internal static class GraphCompositeIndexSeek
{
    internal static GraphIndexSeekSpec BuildSpec(
        GraphLabelPropertySchema labelSchema,
        IReadOnlyList<(ushort FieldOrdinal, LorrovexCellValue Value)> predicates
    )
    {
        ArgumentNullException.ThrowIfNull(labelSchema);
        ArgumentNullException.ThrowIfNull(predicates);

        if (predicates.Count == 0)
        {
            return new GraphIndexSeekSpec(
                ImmutableArray<GraphIndexEqualityBinding>.Empty,
                null,
                null
            );
        }

        // A later predicate on the same ordinal overwrites an earlier one, so the index match
        // below counts distinct fields.
        var byOrdinal = new Dictionary<ushort, LorrovexCellValue>();
        foreach (var (fieldOrdinal, value) in predicates)
        {
            byOrdinal[fieldOrdinal] = value;
        }

        GraphIndexDescriptor? best = null;
        var bestPrefix = 0;

        foreach (var index in labelSchema.Indexes)
        {
            if (index.Fields.IsDefaultOrEmpty)
            {
                continue;
            }

            var prefix = 0;
            while (prefix < index.Fields.Length && prefix < byOrdinal.Count)
            {
                var fieldOrdinal = index.Fields[prefix].FieldOrdinal;
                if (!byOrdinal.ContainsKey(fieldOrdinal))
                {
                    break;
                }

                prefix++;
            }

            // An index qualifies only if its leading fields cover every predicate. With predicates
            // on 3 and 1, fields [1,3,5] give prefix 2 and match, while [1,5,3] stop at 5 with
            // prefix 1 and are skipped.
            if (prefix == 0 || prefix != byOrdinal.Count)
            {
                continue;
            }

            var indexFields = new HashSet<ushort>();
            for (var i = 0; i < prefix; i++)
            {
                indexFields.Add(index.Fields[i].FieldOrdinal);
            }

            // Rejects an index whose leading fields repeat an ordinal, because then the prefix
            // would not hold every predicate field.
            if (indexFields.Count != byOrdinal.Count)
            {
                continue;
            }

            // Every qualifying index has the same prefix, equal to the distinct predicate count,
            // so the strict comparison keeps the first one found.
            if (prefix > bestPrefix)
            {
                bestPrefix = prefix;
                best = index;
            }
        }

        if (best is not null)
        {
            var bindings = ImmutableArray.CreateBuilder<GraphIndexEqualityBinding>(bestPrefix);
            for (var i = 0; i < bestPrefix; i++)
            {
                var fieldOrdinal = best.Fields[i].FieldOrdinal;
                bindings.Add(new GraphIndexEqualityBinding(fieldOrdinal, byOrdinal[fieldOrdinal]));
            }

            return new GraphIndexSeekSpec(bindings.ToImmutable(), null, null);
        }

        // The fallback reads the original list, so duplicate ordinals stay as separate bindings
        // here.
        var fallback = ImmutableArray.CreateBuilder<GraphIndexEqualityBinding>(
            predicates.Count
        );
        foreach (var (fieldOrdinal, value) in predicates)
        {
            fallback.Add(new GraphIndexEqualityBinding(fieldOrdinal, value));
        }

        return new GraphIndexSeekSpec(fallback.ToImmutable(), null, null);
    }
}
