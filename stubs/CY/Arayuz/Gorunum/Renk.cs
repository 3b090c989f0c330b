// Stand-in for the CY framework (CY.Arayuz.Gorunum): the theme's colours by badge class.
// Written for Pati Pusulası from the calls in src/; not the original framework.
namespace CY.Arayuz.Gorunum;

public static class Renk
{
    /// <summary>The colour of a badge class, as "#RRGGBB".</summary>
    public static string Hex(BadgeSinifi sinif) => sinif switch
    {
        BadgeSinifi.Mavi => "#2563EB",
        BadgeSinifi.Yesil => "#16A34A",
        BadgeSinifi.Sari => "#CA8A04",
        BadgeSinifi.Turuncu => "#EA580C",
        BadgeSinifi.Kirmizi => "#DC2626",
        BadgeSinifi.Mor => "#7C3AED",
        _ => "#6B7280",
    };

    /// <summary>The colour of a colour name the screens use ("mavi", "yesil", …, "ana" for the accent), as "#RRGGBB"; grey when unknown.</summary>
    public static string Hex(string? ad) => ad switch
    {
        "mavi" => Hex(BadgeSinifi.Mavi),
        "yesil" => Hex(BadgeSinifi.Yesil),
        "sari" => Hex(BadgeSinifi.Sari),
        "turuncu" => Hex(BadgeSinifi.Turuncu),
        "kirmizi" => Hex(BadgeSinifi.Kirmizi),
        "mor" => Hex(BadgeSinifi.Mor),
        "turkuaz" => "#0D9488",
        "pembe" => "#DB2777",
        "ana" => "#0F766E",
        _ => Hex(BadgeSinifi.Gri),
    };
}
