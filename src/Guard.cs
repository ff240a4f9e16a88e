using System;

namespace Axiom.CodeGen;

/// <summary>Shared argument validation for the code-generation framework.</summary>
internal static class Guard
{
    /// <summary>Throws <see cref="ArgumentNullException"/> when <paramref name="value"/> is <see langword="null"/>.</summary>
    public static void NotNull(object value, string name) => ArgumentNullException.ThrowIfNull(value, name);

    /// <summary>
    /// Tests whether <paramref name="value"/> ends with the character <paramref name="suffix"/>
    /// without converting the character to a string.
    /// </summary>
    public static bool EndsWith(string value, char suffix) =>
        value.Length > 0 && value[value.Length - 1] == suffix;
}
