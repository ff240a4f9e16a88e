using System.Collections.Generic;
using System.Linq;

namespace Axiom.CodeGen;

/// <summary>
/// Indexed, queryable view over an <see cref="IrModel"/>. This is the input every generator
/// consumes: lookup by per-overload name, enumeration of overload sets, and assignment of
/// operators into SCORCH marshalling categories.
/// </summary>
public sealed class IrCatalog
{
    private readonly Dictionary<string, IrOperator> byName;
    private readonly ILookup<string, IrOperator> byOpName;

    /// <summary>
    /// Initializes a new instance of the <see cref="IrCatalog"/> class.
    /// </summary>
    /// <param name="model">The immutable intermediate representation to index.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="model"/> is <see langword="null"/>.</exception>
    public IrCatalog(IrModel model)
    {
        Guard.NotNull(model, nameof(model));

        Model = model;
        // ToDictionary throws ArgumentException on a duplicate Name, so every overload name in the
        // model must be unique or construction fails.
        byName = model.Operators.ToDictionary(static o => o.Name);
        // A lookup returns an empty sequence for an unknown key instead of throwing, which
        // Overloads and the sibling search rely on.
        byOpName = model.Operators.ToLookup(static o => o.OpName);
    }

    /// <summary>Gets the underlying IR model.</summary>
    public IrModel Model { get; }

    /// <summary>
    /// Resolves an operator by its <see cref="IrOperator.Name"/>, including the overload suffix
    /// for non-default overloads (for example <c>relu</c> or <c>add_Scalar</c>).
    /// </summary>
    /// <param name="name">The unique per-overload operator name.</param>
    /// <returns>The matching operator.</returns>
    /// <exception cref="System.Collections.Generic.KeyNotFoundException">
    /// No operator with the requested name exists in the catalog.
    /// </exception>
    public IrOperator this[string name] => byName[name];

    /// <summary>Enumerates every overload of the ATen operator with the given base name.</summary>
    /// <param name="opName">The ATen base name shared by all overloads.</param>
    /// <returns>The overloads, or an empty sequence when none exist.</returns>
    public IEnumerable<IrOperator> Overloads(string opName) => byOpName[opName];

    /// <summary>
    /// Assigns an operator to a set of marshalling categories, computed from the argument names,
    /// argument types and return count of the operator.
    /// </summary>
    /// <param name="op">The operator to classify.</param>
    /// <returns>The set of <see cref="MarshallingCategory"/> flags the operator satisfies.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="op"/> is <see langword="null"/>.</exception>
    public MarshallingCategory Classify(IrOperator op)
    {
        Guard.NotNull(op, nameof(op));

        var categories = MarshallingCategory.None;

        // Categories are flags and not exclusive, so one operator can fall into several at once.
        if (HasScalarTensorSibling(op))
        {
            categories |= MarshallingCategory.ScalarTensorOverload;
        }

        // Any input literally named dim marks a reduction, whatever its type.
        if (op.Inputs.Any(static a => a.Name == "dim"))
        {
            categories |= MarshallingCategory.Reduction;
        }

        if (op.Inputs.Any(static a => a.ParsedType.IsIntList))
        {
            categories |= MarshallingCategory.ShapeIntList;
        }

        if (op.IsMultiOutput)
        {
            categories |= MarshallingCategory.MultiOutput;
        }

        return categories;
    }

    /// <summary>Returns the operators that are members of the requested category.</summary>
    /// <param name="category">The category to filter by.</param>
    /// <returns>The matching operators.</returns>
    public IEnumerable<IrOperator> InCategory(MarshallingCategory category) =>
        Model.Operators.Where(o => Classify(o).HasFlag(category));

    // An operator has a scalar/tensor sibling when another overload of the same operator takes a
    // non-self tensor where this one takes a scalar, or takes a scalar where this one takes a
    // non-self tensor.
    private bool HasScalarTensorSibling(IrOperator op)
    {
        // An operator with neither a scalar nor a non-self tensor input can never pair with a
        // sibling, so the overload set is skipped entirely.
        var acceptsScalar = op.Inputs.Any(static a => a.ParsedType.IsScalar);
        var acceptsTensor = op.Inputs.Any(static a => !a.IsSelf() && a.ParsedType.IsTensor);

        if (!acceptsScalar && !acceptsTensor)
        {
            return false;
        }

        // The current operator is itself in its own overload set, so it is skipped by reference;
        // value equality would also skip any identical record.
        foreach (var sibling in byOpName[op.OpName])
        {
            if (ReferenceEquals(sibling, op))
            {
                continue;
            }

            var siblingHasTensor = sibling.Inputs.Any(static a => !a.IsSelf() && a.ParsedType.IsTensor);
            var siblingHasScalar = sibling.Inputs.Any(static a => a.ParsedType.IsScalar);

            // Either direction counts: add_Scalar pairs with add_Tensor because it takes a scalar
            // where the sibling takes a tensor, and add_Tensor pairs back through the reverse
            // test.
            if ((acceptsScalar && siblingHasTensor) || (acceptsTensor && siblingHasScalar))
            {
                return true;
            }
        }

        return false;
    }
}
