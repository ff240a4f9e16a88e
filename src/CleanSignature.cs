namespace Axiom.CodeGen;

/// <summary>
/// One method parameter of the operator-pure surface — a camelCased name, a surface type, and the
/// C# default it can carry (e.g. <c>bool keepdim = false</c>), or none.
/// </summary>
/// <param name="Name">The C# parameter name.</param>
/// <param name="Type">The surface type, rendered (<c>long</c>, <c>long[]</c>, <c>double</c>, <c>Tensor?</c>).</param>
/// <param name="DefaultLiteral">The optional-invariant default literal, or <see langword="null"/> for a required parameter.</param>
public sealed record CleanParameter(string Name, string Type, string? DefaultLiteral)
{
    /// <summary>Whether the parameter carries a default. Defaulted parameters are kept trailing.</summary>
    public bool IsOptional => DefaultLiteral is not null;

    /// <summary>The parameter as it is written in a C# signature — <c>bool keepdim = false</c>, <c>Tensor? alpha = null</c>, or <c>long dim</c>.</summary>
    public string Render() => DefaultLiteral is null ? Type + " " + Name : $"{Type} {Name} = {DefaultLiteral}";
}

/// <summary>
/// The C# surface shape of one <see cref="IrOperator"/> — its method name, whether it is an instance
/// method (a <c>self</c> receiver lifted off and put in front rather than repeated), its parameters, and
/// its return type.
/// </summary>
/// <param name="MethodName">The operator-pure method name (<see cref="SurfacePolicy.MethodName"/>).</param>
/// <param name="IsInstanceMethod">Whether the operator has a <c>self</c> receiver, carried as <c>this Tensor</c>.</param>
/// <param name="Parameters">The operator's value arguments, with any <c>self</c> receiver lifted off.</param>
/// <param name="ReturnType">The C# return type.</param>
public sealed record CleanSignature(
    string MethodName,
    bool IsInstanceMethod,
    IReadOnlyList<CleanParameter> Parameters,
    string ReturnType)
{
    /// <summary>
    /// The signature as written — <c>Tensor Add(Scalar other, Scalar alpha = null)</c>. The instance-method
    /// <c>this</c> marker is rendered by the caller, because it sits on the generated method's own
    /// declaration rather than in this parameter list.
    /// </summary>
    public string Render() =>
        $"{ReturnType} {MethodName}({string.Join(", ", Parameters.Select(p => p.Render()))})";
}
