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
}
