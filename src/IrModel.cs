using System.Collections.Generic;

namespace Axiom.CodeGen;

/// <summary>Top-level ATen operator IR document.</summary>
public sealed record IrModel(
    int SchemaVersion,
    IReadOnlyList<IrEnumeration> Enums,
    IReadOnlyList<IrOperator> Operators);

/// <summary>An ATen C++ enumeration used in operator signatures.</summary>
public sealed record IrEnumeration(
    string Name,
    string UnderlyingType,
    string SourceHeader,
    IReadOnlyList<IrEnumMember> Members);

/// <summary>One named constant within an <see cref="IrEnumeration"/>.</summary>
public sealed record IrEnumMember(string Name, long Value);
