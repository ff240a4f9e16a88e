using System.Text.Json.Serialization;

namespace Axiom.CodeGen;

/// <summary>A declared parameter (or output) of an ATen operator.</summary>
public sealed record IrArgument(
    string Name,
    string Type,
    string? Default,
    bool IsKwargOnly,
    bool IsOut)
{
    /// <summary>Gets the structured form of <see cref="Type"/>, parsed from the schema string on each access.</summary>
    [JsonIgnore]
    public IrType ParsedType => IrType.Parse(Type);

    /// <summary>Gets a value indicating whether this argument is the implicit <c>self</c> receiver
    /// (i.e. the operator is a method).</summary>
    public bool IsSelf() => Name == "self";
}
