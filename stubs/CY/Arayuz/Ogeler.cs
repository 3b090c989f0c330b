// Stand-in for the CY framework (CY.Arayuz): the plain values the screen builders take — table columns,
// choice items and form widths.
// Written for Pati Pusulası from the calls in src/; not the original framework.
namespace CY.Arayuz;

/// <summary>
/// A column of Ui.Tablo: header, right-aligned, width ("*" shares the rest; "2*", "1.3*", "Auto" or pixels "34"),
/// least width in pixels, and whether text is cut to one line instead of wrapping. A string is a column with that header.
/// </summary>
public sealed record TabloSutunu(string Baslik, bool Sag = false, string Uzunluk = "*", double EnAzGenislik = 0, bool Kirp = false)
{
    public static implicit operator TabloSutunu(string baslik) => new(baslik);
}

/// <summary>An item of Ui.Secim: the stored value and the label shown.</summary>
public sealed record SecimOgesi(string Deger, string Etiket);

/// <summary>How many of a Ui.Form row's 12 columns a field spans; a number is a span.</summary>
public readonly record struct AlanGenisligi(int Sutun)
{
    public static AlanGenisligi Tam12 => new(12);
    public static AlanGenisligi Yarim => new(6);
    public static AlanGenisligi UcBir => new(4);
    public static AlanGenisligi Ceyrek => new(3);

    public static implicit operator AlanGenisligi(int sutun) => new(sutun);
}
