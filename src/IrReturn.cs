using System.Text.Json.Serialization;

namespace Axiom.CodeGen;

/// <summary>
/// A result value of an operator. Mirrors the <c>"return"</c> object of the normalized
/// descriptor, e.g. <c>{"type": "Tensor", "name": "result"}</c>.
/// </summary>
/// <param name="Type">The raw ATen return type as recorded by the extractor, e.g. <c>Tensor</c>.</param>
/// <param name="Name">The declared name of the result, or <see langword="null"/> when the schema leaves it unnamed.</param>
public sealed record IrReturn(string Type, string? Name)
{
    /// <summary>The return type, parsed into its canonical form.</summary>
    [JsonIgnore]
    public IrType ParsedType => IrType.Parse(Type);
}
