/*
 * These tests cover how operators map onto the generated C# surface. They check which variants are
 * excluded (in-place before out), how raw invocation names and surface method names are formed,
 * and how signatures render under C# rules. Most cases use the shared bundled catalog. Operators
 * the sample lacks are built with LoadOperators.
 */
namespace Axiom.CodeGen.Tests;

public class SurfacePolicyTests
{
    private static readonly IrCatalog Bundled = IrCatalogTests.Bundled;

    [Fact]
    public void Exclusion_KeepsInPlaceAndOutVariantsOffTheSurface()
    {
        Assert.Equal(SurfaceExclusion.None, SurfacePolicy.Exclusion(Bundled["abs"]));
        Assert.Equal(SurfaceExclusion.InPlace, SurfacePolicy.Exclusion(Bundled["abs_"]));
        Assert.Equal(SurfaceExclusion.Out, SurfacePolicy.Exclusion(Bundled["abs.out"]));
        Assert.True(SurfacePolicy.IsErgonomic(Bundled["add.Scalar"]));
        Assert.False(SurfacePolicy.IsErgonomic(Bundled["abs.out"]));

        // Both dunder names end in underscores, yet only __iand__ counts as in-place, so the check
        // does not rest on a trailing underscore alone.
        var dunders = IrCatalogTests.LoadOperators(
            """{"name":"__and__.Tensor","opName":"__and__","overloadName":"Tensor","arguments":[{"name":"self","type":"Tensor"},{"name":"other","type":"Tensor"}],"returns":[{"type":"Tensor"}],"variants":["Method"]}""",
            """{"name":"__iand__.Tensor","opName":"__iand__","overloadName":"Tensor","arguments":[{"name":"self","type":"Tensor"},{"name":"other","type":"Tensor"}],"returns":[{"type":"Tensor"}],"variants":["Method"]}""").Operators;
        Assert.Equal(SurfaceExclusion.None, SurfacePolicy.Exclusion(dunders[0]));
        Assert.Equal(SurfaceExclusion.InPlace, SurfacePolicy.Exclusion(dunders[1]));
    }

    [Fact]
    public void Exclusion_ReportsInPlaceBeforeOut()
    {
        // This operator is both in-place (opName abs_) and out (an isOut argument), which tests
        // the precedence.
        var op = Assert.Single(IrCatalogTests.LoadOperators("""{"name":"abs_.out","opName":"abs_","overloadName":"out","arguments":[{"name":"out","type":"Tensor","isOut":true}],"returns":[],"variants":["Function"]}""").Operators);

        Assert.Equal(SurfaceExclusion.InPlace, SurfacePolicy.Exclusion(op));
    }

    [Fact]
    public void Names_ReadAsRawInvocationAndSurfaceMethod()
    {
        // The "." in the operator name becomes "_", and a name without a dot is kept unchanged.
        Assert.Equal("abs_out", SurfacePolicy.RawInvocationName(Bundled["abs.out"]));
        Assert.Equal("sum_dim_IntList", SurfacePolicy.RawInvocationName(Bundled["sum.dim_IntList"]));
        Assert.Equal("view", SurfacePolicy.RawInvocationName(Bundled["view"]));
        Assert.Equal("Sum", SurfacePolicy.MethodName(Bundled["sum.dim_IntList"]));
        // The surface name comes from the op name in Pascal case, so the trailing underscore and
        // the overload part are dropped.
        Assert.Equal("Abs", SurfacePolicy.MethodName(Bundled["abs_"]));
    }

    [Fact]
    public void Signature_RendersTheSurfaceMethod()
    {
        var sum = SurfacePolicy.Signature(Bundled["sum.dim_IntList"]);

        Assert.True(sum.IsInstanceMethod);
        // The self receiver is dropped for instance methods. An optional int list becomes long[]?,
        // and defaults carry over as C# defaults.
        Assert.Equal("Tensor Sum(long[]? dim, bool keepdim = false, ScalarType? dtype = null)", sum.Render());
        Assert.Equal("bool keepdim = false", sum.Parameters[1].Render());
        Assert.Equal("long[]? dim", sum.Parameters[0].Render());
        // Several returns render as a named value tuple.
        Assert.Equal("(Tensor Values, Tensor Indices) Max(long dim, bool keepdim = false)", SurfacePolicy.Signature(Bundled["max.dim"]).Render());
    }

    /// <summary>
    /// Case one drops a's default because the required bC follows it, and C# forbids optional
    /// parameters before required ones; b_c becomes bC. Case two is a Function variant, so it is
    /// not an instance method and keeps self. Case three renders list defaults as "= null". Case
    /// four names unnamed returns Item1 and Item2. Case five maps __and__ to And.
    /// </summary>
    [Theory]
    [InlineData("""{"name":"f","opName":"f","overloadName":"","arguments":[{"name":"self","type":"Tensor"},{"name":"a","type":"int","default":"1"},{"name":"b_c","type":"int"}],"returns":[],"variants":["Method"]}""", true, "void F(long a, long bC)")]
    [InlineData("""{"name":"f","opName":"f","overloadName":"","arguments":[{"name":"self","type":"Tensor"}],"returns":[{"type":"Tensor"}],"variants":["Function"]}""", false, "Tensor F(Tensor self)")]
    [InlineData("""{"name":"f","opName":"f","overloadName":"","arguments":[{"name":"self","type":"Tensor"},{"name":"dim","type":"int[1]","default":"[]"},{"name":"stride","type":"int[2]","default":"1"}],"returns":[],"variants":["Method"]}""", true, "void F(long[] dim = null, long[] stride = null)")]
    [InlineData("""{"name":"f","opName":"f","overloadName":"","arguments":[{"name":"self","type":"Tensor"}],"returns":[{"type":"Tensor"},{"type":"Tensor"}],"variants":["Method"]}""", true, "(Tensor Item1, Tensor Item2) F()")]
    [InlineData("""{"name":"__and__.Tensor","opName":"__and__","overloadName":"Tensor","arguments":[{"name":"self","type":"Tensor"},{"name":"other","type":"Tensor"}],"returns":[{"type":"Tensor"}],"variants":["Method"]}""", true, "Tensor And(Tensor other)")]
    public void Signature_FollowsCSharpRules(string op, bool isInstance, string expected)
    {
        var signature = SurfacePolicy.Signature(Assert.Single(IrCatalogTests.LoadOperators(op).Operators));

        Assert.Equal(isInstance, signature.IsInstanceMethod);
        Assert.Equal(expected, signature.Render());
    }
}
