// Stand-in for the CY framework (CY.Arayuz.Gorunum): the theme's brush keys and the brushes under them.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Windows;
using System.Windows.Media;

namespace CY.Arayuz.Gorunum;

/// <summary>Resource keys of the theme's brushes (screens look them up with SetResourceReference).</summary>
public static class Tema
{
    public const string AccentBrush = "AccentBrush";
    public const string CardBrush = "CardBrush";
    public const string CardAltBrush = "CardAltBrush";
    public const string LineBrush = "LineBrush";
    public const string LineStrongBrush = "LineStrongBrush";
    public const string WarnBrush = "WarnBrush";
    public const string WarnLightBrush = "WarnLightBrush";
    public const string DangerBrush = "DangerBrush";
    public const string DangerLightBrush = "DangerLightBrush";
    public const string PurpleBrush = "PurpleBrush";
    public const string PurpleLightBrush = "PurpleLightBrush";
    public const string OkBrush = "OkBrush";
    public const string OkLightBrush = "OkLightBrush";
    public const string OrangeBrush = "OrangeBrush";
    public const string OrangeLightBrush = "OrangeLightBrush";

    static readonly (string Anahtar, string Hex)[] Renkler =
    [
        (AccentBrush, Renk.Hex("ana")), (CardBrush, "#FFFFFF"), (CardAltBrush, "#F8FAFC"),
        (LineBrush, "#E2E8F0"), (LineStrongBrush, "#CBD5E1"),
        (WarnBrush, "#D97706"), (WarnLightBrush, "#FEF3C7"), (DangerBrush, Renk.Hex("kirmizi")), (DangerLightBrush, "#FEE2E2"),
        (PurpleBrush, Renk.Hex("mor")), (PurpleLightBrush, "#EDE9FE"), (OkBrush, Renk.Hex("yesil")), (OkLightBrush, "#DCFCE7"),
        (OrangeBrush, Renk.Hex("turuncu")), (OrangeLightBrush, "#FFEDD5"),
    ];

    /// <summary>The theme's brushes under their keys; the window merges this into its resources.</summary>
    public static ResourceDictionary Kaynaklar()
    {
        var d = new ResourceDictionary();
        foreach (var (anahtar, hex) in Renkler) d[anahtar] = Firca(hex);
        return d;
    }

    /// <summary>A frozen brush of "#RRGGBB", with the given opacity (0–255).</summary>
    internal static SolidColorBrush Firca(string hex, byte alfa = 255)
    {
        var r = (Color)ColorConverter.ConvertFromString(hex);
        r.A = alfa;
        var f = new SolidColorBrush(r);
        f.Freeze();
        return f;
    }
}
