namespace Axiom.CodeGen;

/// <summary>
/// The <b>compile-time</b> policy of the operator-pure surface — the mapping from one recovered ATen
/// <see cref="IrOperator"/> to its presentation (the PascalCased method name, the camelCased PyTorch
/// keywords, the C# types <c>long</c> / <c>double</c> / tuples, the <c>self</c> receiver made
/// <c>this</c>), and the exclusions the surface must keep off its front.
/// </summary>
/// <remarks>
/// <para>
/// Static, and deterministic as a function of the recovered operator.
/// </para>
/// </remarks>
public static class SurfacePolicy
{
    /// <summary>
    /// Whether the clean surface keeps an operator off its front, and why. In-place variants are
    /// excluded — their restatement is the parenthesised pure base — and so are explicit <c>.out</c>
    /// variants. Every other operator is ergonomically wrappable.
    /// </summary>
    public static SurfaceExclusion Exclusion(IrOperator op)
    {
        Guard.NotNull(op, nameof(op));

        // The trailing underscore is checked before the out flag, so an operator that is both
        // reports InPlace. A dunder such as __and__ ends in "_" too; only its "__i" form
        // (__iand__) is in place.
        if (op.OpName.StartsWith("__", StringComparison.Ordinal) ? op.OpName.StartsWith("__i", StringComparison.Ordinal) : Guard.EndsWith(op.OpName, '_'))
        {
            return SurfaceExclusion.InPlace;
        }

        return op.IsOutVariant ? SurfaceExclusion.Out : SurfaceExclusion.None;
    }

    /// <summary>Whether the operator is ergonomically wrappable.</summary>
    public static bool IsErgonomic(IrOperator op) => Exclusion(op) == SurfaceExclusion.None;

    /// <summary>
    /// The C# presentation of the operator's name for a dotted-resolver invocation —
    /// <c>"abs.out"</c> reads <c>abs_out</c>, an overload <c>"add.Scalar"</c> reads <c>add_Scalar</c>, and
    /// a plain operator reads its own name. Member names in C# identifiers cannot contain a dot.
    /// </summary>
    public static string RawInvocationName(IrOperator op)
    {
        Guard.NotNull(op, nameof(op));

        return op.Name.Replace('.', '_');
    }

    /// <summary>
    /// The operator-pure method name — the operator's name PascalCased, without its overload name.
    /// </summary>
    public static string MethodName(IrOperator op)
    {
        Guard.NotNull(op, nameof(op));

        return PascalCase(op.OpName);
    }

    /// <summary>The operator's C# signature — the <c>self</c> receiver, when it has one, made <c>this</c>.</summary>
    public static CleanSignature Signature(IrOperator op)
    {
        Guard.NotNull(op, nameof(op));

        List<IrArgument> inputs = op.Inputs.ToList();

        // Only an operator exposed as a method whose first input is self becomes an instance
        // method; a function-only operator keeps self as an ordinary parameter.
        bool instance = op.Variants.Contains("Method") && inputs.Count > 0 && inputs[0].IsSelf();
        IReadOnlyList<IrArgument> values = instance ? inputs.Skip(1).ToList() : inputs;

        return new CleanSignature(
            MethodName: MethodName(op),
            IsInstanceMethod: instance,
            Parameters: MapParameters(values),
            ReturnType: ReturnType(op));
    }

    /// <summary>An operator's arguments, as surface parameters — defaults kept only where every later argument has one too.</summary>
    private static List<CleanParameter> MapParameters(IReadOnlyList<IrArgument> args)
    {
        List<CleanParameter> parameters = new List<CleanParameter>(args.Count);

        for (int i = 0; i < args.Count; i++)
        {
            // A C# optional parameter may not precede a required one, so a default is dropped when
            // any later argument lacks one; for defaults (none, 1, none, False) only the last
            // keeps "false".
            var laterRequired = false;

            for (var j = i + 1; j < args.Count; j++)
            {
                // The scan looks ahead once per argument, quadratic in argument count, which stays
                // small for operator schemas.
                if (args[j].Default is null)
                {
                    laterRequired = true;
                    break;
                }
            }

            // A C# array parameter can only default to null, so a list default such as [] or 1 reads null.
            var defaultLiteral = args[i].Default is not null && !laterRequired
                ? (args[i].ParsedType.IsList ? "null" : DefaultLiteral(args[i].Default!))
                : null;

            parameters.Add(new CleanParameter(CamelCase(args[i].Name), SurfaceType(args[i].ParsedType), defaultLiteral));
        }

        return parameters;
    }

    /// <summary>The operator's C# return type — <c>void</c>, a <c>Tensor</c>, or a tuple.</summary>
    private static string ReturnType(IrOperator op)
    {
        if (op.Returns.Count == 0)
        {
            return "void";
        }

        if (op.Returns.Count == 1)
        {
            return SurfaceType(op.Returns[0].ParsedType);
        }

        // Unnamed results are named by their one-based position, so two unnamed tensors render
        // "(Tensor Item1, Tensor Item2)".
        IEnumerable<string> elements = op.Returns
            .Select((r, i) => SurfaceType(r.ParsedType) + " " + PascalCase(r.Name ?? $"item{i + 1}"));

        return "(" + string.Join(", ", elements) + ")";
    }

    /// <summary>A descriptor type as a surface type — arrays single-dimensional, optionals marked nullable.</summary>
    private static string SurfaceType(IrType type)
    {
        // Integer lists always render as long[], whatever the declared length; a fixed length such
        // as [2] is not carried into the C# type.
        var core = type.IsIntList ? "long[]" : BaseType(type.BaseType) + (type.IsList ? "[]" : string.Empty);
        // The "?" goes after the array marker, so "Tensor?[]" renders "Tensor[]?" and the elements
        // themselves are not nullable.
        return type.IsOptional ? core + "?" : core;
    }

    /// <summary>The C# type for a PyTorch type name.</summary>
    private static string BaseType(string baseType) => baseType switch
    {
        "Tensor" => "Tensor",
        "Scalar" => "Scalar",
        "SymInt" or "int" => "long",
        "float" => "double",
        "bool" => "bool",
        "str" => "string",
        _ => baseType,
    };

    /// <summary>The optional-invariant literal for a PyTorch default — <c>None</c> → <c>null</c>, booleans lower-cased.</summary>
    private static string DefaultLiteral(string torchDefault) => torchDefault switch
    {
        "None" => "null",
        "True" => "true",
        "False" => "false",
        _ => torchDefault,
    };

    private static string PascalCase(string name) => Convert(name, upperFirst: true);

    private static string CamelCase(string name) => Convert(name, upperFirst: false);

    private static readonly char[] Underscore = ['_'];

    /// <summary>Underscore-separated segments run-on — <c>int_lists</c> reads <c>IntLists</c>, not <c>Int_Lists</c>.</summary>
    private static string Convert(string name, bool upperFirst)
    {
        // Empty segments are dropped, so leading, trailing or doubled underscores vanish;
        // "__and__" becomes "And", and this also keeps segment[0] from indexing an empty string.
        var segments = name.Split(Underscore, StringSplitOptions.RemoveEmptyEntries);
        var sb = new System.Text.StringBuilder(name.Length);

        for (var i = 0; i < segments.Length; i++)
        {
            var segment = segments[i];
            // Only the first segment follows upperFirst; every later segment is capitalised,
            // giving "keepDim" in camel case and "KeepDim" in Pascal case.
            var capitalise = upperFirst || i > 0;
            sb.Append(capitalise ? char.ToUpperInvariant(segment[0]) : char.ToLowerInvariant(segment[0]));
            // Characters after the first keep their case, so "addmm_BF16" reads "AddmmBF16".
            sb.Append(segment, 1, segment.Length - 1);
        }

        return sb.ToString();
    }
}
