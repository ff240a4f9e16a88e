namespace Axiom.CodeGen;

/// <summary>
/// A parsed PyTorch type expression: an <see cref="BaseType"/>, an optional fixed list length,
/// and an optional (Optional/<c>?</c>) marker.
/// </summary>
/// <param name="BaseType">The base type name with sizes, list syntax and optionality removed, e.g. <c>Tensor</c>, <c>SymInt</c>, <c>Scalar</c>.</param>
/// <param name="IsList">Whether the type is a list (<c>[</c>…<c>]</c> with or without a length).</param>
/// <param name="ListLength">The fixed length when the list declares one (e.g. <c>[2]</c>); otherwise <see langword="null"/>.</param>
/// <param name="IsOptional">Whether the type carries the Optional <c>?</c> marker.</param>
public readonly record struct IrType(string BaseType, bool IsList, int? ListLength, bool IsOptional)
{
    /// <summary>Whether this is a list of integer-like dimensions (<c>int[]</c> or <c>SymInt[]</c>).</summary>
    public bool IsIntList => IsList && BaseType is "int" or "SymInt";

    /// <summary>Whether the base type is a tensor.</summary>
    public bool IsTensor => BaseType == "Tensor";

    /// <summary>Whether the base type is a scalar.</summary>
    public bool IsScalar => BaseType == "Scalar";

    /// <summary>
    /// Parses a PyTorch type expression. Handles list syntax with or without a fixed length
    /// (<c>int[2]</c>, <c>int[]</c>), an optional marker (<c>Tensor?</c>), and any combination.
    /// </summary>
    /// <param name="type">The raw type text, e.g. <c>"int[2]"</c> or <c>"Tensor?"</c>.</param>
    /// <returns>The parsed <see cref="IrType"/>.</returns>
    public static IrType Parse(string type)
    {
        Guard.NotNull(type, nameof(type));

        var rest = type.Trim();
        var isOptional = false;
        var isList = false;
        int? listLength = null;

        // Suffixes are peeled from the right one at a time, so "int[2]?" and "Tensor?[]" both
        // reduce to their base type; the loop ends once neither a trailing "?" nor "]" remains.
        bool peeled;
        do
        {
            peeled = false;

            if (rest.Length > 0 && rest[^1] == '?')
            {
                isOptional = true;
                rest = rest[..^1].TrimEnd();
                peeled = true;
                continue;
            }

            if (rest.Length > 0 && rest[^1] == ']')
            {
                var open = rest.LastIndexOf('[');
                if (open < 0)
                {
                    // A "]" with no matching "[" stops peeling and leaves the bracket in the base
                    // type.
                    break;
                }

                var inside = rest[(open + 1)..^1].Trim();
                // An empty or non-numeric bracket still marks a list but leaves the length null,
                // as in "int[]".
                if (inside.Length > 0 && int.TryParse(inside, out var length))
                {
                    // Only the outermost declared length is kept; for "int[2][3]" the "[3]" is
                    // peeled first, so the length is 3.
                    listLength ??= length;
                }

                isList = true;
                rest = rest[..open].TrimEnd();
                peeled = true;
            }
        }
        while (peeled);

        // Whitespace-only input yields an empty base type with no list or optional flags.
        return new IrType(rest, isList, listLength, isOptional);
    }
}
