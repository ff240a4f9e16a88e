using System;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Axiom.CodeGen;

/// <summary>Loads the ATen operator IR from JSON (bundled, or passed explicitly).</summary>
public static class IrLoader
{
    /// <summary>
    /// Web defaults already match names case-insensitively; setting it here keeps that explicit for
    /// readers sharing these options.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// Gets the shared deserializer options (Web defaults plus case-insensitive member matching),
    /// so that other readers of the same JSON apply the same contract.
    /// </summary>
    public static JsonSerializerOptions SerializerOptions => Options;

    /// <summary>Loads the bundled <c>scorch-ir.json</c> embedded resource.</summary>
    /// <returns>The deserialized intermediate-representation model.</returns>
    /// <exception cref="InvalidOperationException">The embedded resource was not found.</exception>
    /// <exception cref="JsonException">The document did not deserialize to a non-null model.</exception>
    public static IrModel LoadBundled()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // The resource name must match the manifest name exactly; a missing resource yields null,
        // which is turned into a clear exception.
        using var stream = assembly.GetManifestResourceStream("scorch-ir.json")
            ?? throw new InvalidOperationException("Embedded scorch-ir.json resource was not found.");
        // The stream is disposed by the using declaration after Load returns, so Load must finish
        // reading before then.
        return Load(stream);
    }

    /// <summary>Loads the IR model from the supplied stream.</summary>
    /// <param name="stream">A readable stream that yields the IR JSON document.</param>
    /// <returns>The deserialized intermediate-representation model.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
    /// <exception cref="JsonException">The document did not deserialize to a non-null model.</exception>
    public static IrModel Load(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // A JSON document of literal null deserializes to null rather than throwing, so it is
        // rejected here to keep the result non-null.
        return JsonSerializer.Deserialize<IrModel>(stream, Options)
            ?? throw new JsonException("scorch-ir.json deserialized to null.");
    }
}
