// Stand-in for the CY framework (CY.Arayuz): navigation from screens to records, forms, lists, pages and
// documents, routed to the window (IKabuk), which sets Gezgin.Kabuk when it opens.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Reflection;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>The window's side of Gezgin.</summary>
public interface IKabuk
{
    /// <summary>Shows a record: its form and the table's detail section.</summary>
    void Ac(string varlik, long id);
    /// <summary>Edits a record in a dialog; true when it was saved.</summary>
    bool Duzenle(string varlik, long id);
    /// <summary>A new record in a dialog, its fields pre-filled by field name; the new id, or null when cancelled.</summary>
    long? YeniKayit(string varlik, Kayit onDegerler);
    void Liste(string varlik);
    /// <summary>Opens the page registered under the key with these parameters.</summary>
    void Sayfa(string anahtar, Dictionary<string, string?> parametreler);
    /// <summary>Prints a record with the template registered under its key.</summary>
    void Yazdir(string varlik, long id, string sablon);
    /// <summary>Draws the shown record again.</summary>
    void Yenile();
}

public static class Gezgin
{
    /// <summary>The open window; null before it opens (then every call fails with a Hata).</summary>
    public static IKabuk? Kabuk { get; set; }

    static IKabuk K => Kabuk ?? throw new Hata("Pencere açık değil.");

    public static void Ac(string varlik, long id) => K.Ac(varlik, id);

    public static bool Duzenle(string varlik, long id) => K.Duzenle(varlik, id);

    /// <summary>onDegerler: an object whose properties are field names, e.g. new { hayvan_id = 5 }.</summary>
    public static long? YeniKayit(string varlik, object? onDegerler = null)
    {
        var k = new Kayit();
        foreach (var (ad, deger) in Ozellikler(onDegerler)) k[ad] = deger;
        return K.YeniKayit(varlik, k);
    }

    public static void Liste(string varlik) => K.Liste(varlik);

    /// <summary>parametreler: an object whose properties become the page's parameters, e.g. new { tesis = 3 }.</summary>
    public static void Sayfa(string anahtar, object? parametreler = null)
        => K.Sayfa(anahtar, Ozellikler(parametreler).ToDictionary(p => p.Ad, p => p.Deger is null ? null : Cevir.Metin(p.Deger), StringComparer.Ordinal));

    public static void Yazdir(string varlik, long id, string sablon) => K.Yazdir(varlik, id, sablon);

    public static void Yenile() => K.Yenile();

    static IEnumerable<(string Ad, object? Deger)> Ozellikler(object? nesne)
        => nesne is null ? [] : nesne.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0).Select(p => (p.Name, p.GetValue(nesne)));
}
