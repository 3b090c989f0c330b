// Stand-in for the CY framework (CY.Belge): the document text markup — "**bold**" spans and "\n" breaks.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Text;

namespace CY.Belge;

public static class BelgeBicim
{
    /// <summary>Escapes the "**bold**" markup of document text, so a value prints as it is.</summary>
    public static string Kacis(string? metin) => (metin ?? "").Replace("\\", "\\\\").Replace("*", "\\*");

    /// <summary>Splits markup into (text, bold) runs; a line break is its own run "\n".</summary>
    internal static List<(string Metin, bool Kalin)> Parcala(string? markup)
    {
        var sonuc = new List<(string, bool)>();
        var sb = new StringBuilder();
        bool kalin = false;
        void Ekle() { if (sb.Length > 0) { sonuc.Add((sb.ToString(), kalin)); sb.Clear(); } }
        var s = (markup ?? "").Replace("\r\n", "\n");
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '\\' && i + 1 < s.Length) { sb.Append(s[++i]); continue; }
            if (s[i] == '*' && i + 1 < s.Length && s[i + 1] == '*') { Ekle(); kalin = !kalin; i++; continue; }
            if (s[i] == '\n') { Ekle(); sonuc.Add(("\n", false)); continue; }
            sb.Append(s[i]);
        }
        Ekle();
        return sonuc;
    }

    /// <summary>The plain text of markup.</summary>
    internal static string Duz(string? markup) => string.Concat(Parcala(markup).Select(p => p.Metin == "\n" ? " " : p.Metin));
}
