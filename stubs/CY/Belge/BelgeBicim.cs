// Stand-in for the CY framework (CY.Belge): text helpers for documents.
// Written for Pati Pusulası from the calls in src/; not the original framework.
namespace CY.Belge;

public static class BelgeBicim
{
    /// <summary>Escapes the "**bold**" markup of document text, so a value prints as it is.</summary>
    public static string Kacis(string? metin) => (metin ?? "").Replace("\\", "\\\\").Replace("*", "\\*");
}
