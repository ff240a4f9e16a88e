using Axiom.CodeGen;

// With no argument, the bundled sample IR; with a path, that IR file.
IrModel model;
if (args.Length == 0)
{
    model = IrLoader.LoadBundled();
}
else
{
    using var stream = File.OpenRead(args[0]);
    model = IrLoader.Load(stream);
}

var catalog = new IrCatalog(model);

foreach (var op in model.Operators)
{
    // CleanSignature leaves the instance method's "this" receiver to its caller.
    var signature = SurfacePolicy.Signature(op);
    var receiver = signature.IsInstanceMethod ? "[this] " : "";
    Console.WriteLine(
        $"{op.Name,-16} {SurfacePolicy.RawInvocationName(op),-16} {catalog.Classify(op),-32} {SurfacePolicy.Exclusion(op),-8} {receiver}{signature.Render()}");
}
