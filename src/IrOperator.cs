using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Axiom.CodeGen;

/// <summary>A single ATen operator overload.</summary>
public sealed record IrOperator(
    string Name,
    string OpName,
    string OverloadName,
    IReadOnlyList<IrArgument> Arguments,
    IReadOnlyList<IrReturn> Returns,
    IReadOnlyList<string> Variants)
{
    /// <summary>Gets the value arguments, excluding the <c>out=</c> outputs.</summary>
    [JsonIgnore]
    public IEnumerable<IrArgument> Inputs => Arguments.Where(static a => !a.IsOut);

    /// <summary>Gets a value indicating whether this overload is the <c>out=</c> variant of an operator.</summary>
    [JsonIgnore]
    public bool IsOutVariant => Arguments.Any(static a => a.IsOut);

    /// <summary>Gets a value indicating whether this operator returns more than one value.</summary>
    [JsonIgnore]
    public bool IsMultiOutput => Returns.Count > 1;
}
