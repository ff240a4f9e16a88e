namespace Axiom.CodeGen;

/// <summary>The marshalling categories, decomposed into orthogonal flags.</summary>
/// <remarks>
/// <para>
/// A single category per operator would force an operator into exactly one class — but an
/// integer-sequence reduction belongs to <b>both</b> <see cref="Reduction"/> and <see cref="ShapeIntList"/>.
/// Decomposing the categories as bit flags is the same classification with the intersection simply made
/// expressible.
/// </para>
/// </remarks>
[Flags]
public enum MarshallingCategory
{
    /// <summary>No distinctive interop shape.</summary>
    None = 0,

    /// <summary>
    /// A scalar/tensor argument paired with its scalar overload — the operator itself takes a tensor.
    /// </summary>
    ScalarTensorOverload = 1 << 0,

    /// <summary>A reduction.</summary>
    Reduction = 1 << 1,

    /// <summary>Carries an <c>int[]</c> argument.</summary>
    ShapeIntList = 1 << 2,

    /// <summary>Two or more distinct result values.</summary>
    MultiOutput = 1 << 3,
}

/// <summary>Why an operator is held out of the clean surface, if it is.</summary>
public enum SurfaceExclusion
{
    /// <summary>Ergonomically wrappable.</summary>
    None,

    /// <summary>An in-place variant (name ends in <c>_</c>, or a dunder such as <c>__iand__</c>) — restated by parenthesising the pure base.</summary>
    InPlace,

    /// <summary>An explicit <c>.out</c> variant — an aliasing escape hatch.</summary>
    Out,
}
