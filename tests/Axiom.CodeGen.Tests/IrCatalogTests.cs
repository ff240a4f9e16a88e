/*
 * These tests cover how intermediate-representation documents are read from JSON, either from the
 * bundled sample or from a supplied stream. They also check that type strings parse into
 * structured types, and that the catalog looks operators up by name and by overload set and
 * assigns marshalling categories. LoadOperators wraps raw operator JSON fragments in a
 * schema-version-1 document with no enums. Bundled is a single catalog over the bundled sample
 * that SurfacePolicyTests also reads.
 */
using System.Text;
using System.Text.Json;

namespace Axiom.CodeGen.Tests;

public class IrCatalogTests
{
    /// <summary>Loads a document of the given operators through <see cref="IrLoader.Load"/>.</summary>
    internal static IrModel LoadOperators(params string[] operators) =>
        Load($$"""{"schemaVersion":1,"enums":[],"operators":[{{string.Join(",", operators)}}]}""");

    /// <summary>
    /// Encodes the text as UTF-8 into a memory stream, so test documents pass through the same
    /// stream-based Load as a file would.
    /// </summary>
    private static IrModel Load(string json) => IrLoader.Load(new MemoryStream(Encoding.UTF8.GetBytes(json)));

    /// <summary>
    /// Built once and shared by every test in both test classes.
    /// </summary>
    internal static readonly IrCatalog Bundled = new(IrLoader.LoadBundled());

    [Fact]
    public void LoadBundled_ReadsTheSampleOperatorsAndEnum()
    {
        var model = IrLoader.LoadBundled();

        Assert.Equal(
            ["abs", "abs_", "abs.out", "add.Tensor", "add.Scalar", "sum.dim_IntList", "max.dim", "view"],
            model.Operators.Select(o => o.Name));
        var reduction = Assert.Single(model.Enums);
        Assert.Equal(["None", "Mean", "Sum"], reduction.Members.Select(m => m.Name));
        Assert.Equal(2, reduction.Members[2].Value);
    }

    [Fact]
    public void Load_ReadsASuppliedDocumentWithTheSharedOptions()
    {
        var model = LoadOperators("""{"name":"relu","opName":"relu","overloadName":"","arguments":[{"name":"self","type":"Tensor"}],"returns":[{"type":"Tensor"}],"variants":["Function"]}""");

        var relu = Assert.Single(model.Operators);
        Assert.Equal("self", Assert.Single(relu.Arguments).Name);
        // An argument whose JSON has no "default" property loads with a null Default.
        Assert.Null(relu.Arguments[0].Default);

        // The shared options write the same contract back, so the document round-trips.
        var again = Load(JsonSerializer.Serialize(model, IrLoader.SerializerOptions));
        // Serializing with IrLoader.SerializerOptions and loading the result again must give back
        // the same operator.
        Assert.Equal("relu", Assert.Single(again.Operators).OpName);
    }

    [Fact]
    public void ParsedType_ReadsArgumentAndReturnTypes()
    {
        var sum = Bundled["sum.dim_IntList"];

        // The dim argument parses to an optional int list of fixed length 1.
        Assert.Equal(new IrType("int", true, 1, true), sum.Arguments[1].ParsedType);
        Assert.True(sum.Arguments[1].ParsedType.IsIntList);
        Assert.True(Bundled["view"].Arguments[1].ParsedType.IsIntList);
        Assert.True(Bundled["add.Scalar"].Arguments[1].ParsedType.IsScalar);
        Assert.True(sum.Returns[0].ParsedType.IsTensor);
    }

    /// <summary>
    /// "Tensor?[]" drops "[]" first, and the remaining "?" marks it optional. "int[2][3]" keeps 3,
    /// the rightmost length. "int]" has no opening bracket, so the whole text stays the base type
    /// and is not a list.
    /// </summary>
    [Theory]
    [InlineData("int[2]?", "int", true, 2, true)]
    [InlineData("Tensor?[]", "Tensor", true, null, true)]
    [InlineData("int[2][3]", "int", true, 3, false)]
    [InlineData("int]", "int]", false, null, false)]
    public void Parse_PeelsSuffixesFromTheRight(string text, string baseType, bool isList, int? length, bool isOptional) =>
        Assert.Equal(new IrType(baseType, isList, length, isOptional), IrType.Parse(text));

    [Fact]
    public void Catalog_LooksUpOperatorsAndOverloadSets()
    {
        Assert.Equal("Scalar", Bundled["add.Scalar"].OverloadName);
        Assert.Equal(["add.Tensor", "add.Scalar"], Bundled.Overloads("add").Select(o => o.Name));
        // "abs_" is not in the abs set, even though its name starts with "abs".
        Assert.Equal(["abs", "abs.out"], Bundled.Overloads("abs").Select(o => o.Name));
    }

    [Fact]
    public void Catalog_RefusesBadInputAndUnknownNames()
    {
        // A document that is the JSON literal null is refused instead of producing an empty model.
        Assert.Throws<JsonException>(() => Load("null"));

        const string abs = """{"name":"abs","opName":"abs","overloadName":"","arguments":[],"returns":[],"variants":[]}""";
        // Two operators with the same name make the catalog constructor throw.
        Assert.Throws<ArgumentException>(() => new IrCatalog(LoadOperators(abs, abs)));

        Assert.Throws<KeyNotFoundException>(() => Bundled["relu"]);
        // An unknown name throws from the indexer, but Overloads returns an empty sequence.
        Assert.Empty(Bundled.Overloads("relu"));
    }

    [Fact]
    public void Classify_AssignsCategoriesAndListsThem()
    {
        Assert.Equal(MarshallingCategory.ScalarTensorOverload, Bundled.Classify(Bundled["add.Scalar"]));
        Assert.Equal(MarshallingCategory.ScalarTensorOverload, Bundled.Classify(Bundled["add.Tensor"]));
        Assert.Equal(MarshallingCategory.Reduction | MarshallingCategory.MultiOutput, Bundled.Classify(Bundled["max.dim"]));
        // sum.dim_IntList also carries Reduction, so InCategory matches on the flag being set, not
        // on equality.
        Assert.Equal(["sum.dim_IntList", "view"], Bundled.InCategory(MarshallingCategory.ShapeIntList).Select(o => o.Name));
    }

    [Theory]
    [InlineData("sum.dim_IntList", MarshallingCategory.Reduction | MarshallingCategory.ShapeIntList)]
    [InlineData("abs", MarshallingCategory.None)]
    public void Classify_CombinesFlagsAndNeedsASibling(string name, MarshallingCategory expected) =>
        Assert.Equal(expected, Bundled.Classify(Bundled[name]));
}
