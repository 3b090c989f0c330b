// Stand-in for the CY framework: where a sector registers its screens — pages by key, pages a record screen
// offers, the detail section of a table, dashboard panels and reports.
// Written for Pati Pusulası from the calls in src/; not the original framework. The builders return object (a WPF
// element the window shows), and these types hold no WPF type, so defining a sector loads no WPF type.
using CY.Arayuz;

namespace CY.Veri;

/// <summary>A page under its key, with its Turkish title.</summary>
public sealed record SayfaKaydi(string Anahtar, string Baslik, Func<Uygulama, SayfaBaglami, object> Ciz);

/// <summary>A page that a table's record screen offers; it opens with "v" = the table and "id" = the record.</summary>
public sealed record KayitEylemi(string Varlik, string Sayfa, string Etiket);

/// <summary>A dashboard panel with its Turkish title.</summary>
public sealed record PanoKaydi(string Baslik, Func<Uygulama, object> Ciz);

/// <summary>A report under its key, with its Turkish title; drawn like a page.</summary>
public sealed record RaporKaydi(string Anahtar, string Baslik, Func<Uygulama, SayfaBaglami, object> Ciz);

public abstract partial class Sektor
{
    public Dictionary<string, SayfaKaydi> Sayfalar { get; } = new(StringComparer.Ordinal);
    public List<KayitEylemi> KayitEylemleri { get; } = new();
    /// <summary>The section shown under a table's record form, by table.</summary>
    public Dictionary<string, Func<Kayit, Uygulama, object>> Detaylar { get; } = new(StringComparer.Ordinal);
    /// <summary>Dashboard panels in the order they are shown.</summary>
    public List<PanoKaydi> PanoPanelleri { get; } = new();
    /// <summary>Reports in menu order.</summary>
    public List<RaporKaydi> Raporlar { get; } = new();

    /// <summary>Registers a page under its key (Gezgin.Sayfa opens it).</summary>
    protected void Sayfa(string anahtar, string baslik, Func<Uygulama, SayfaBaglami, object> ciz)
        => Sayfalar[anahtar] = new SayfaKaydi(anahtar, baslik, ciz);

    /// <summary>Offers a page on the record screen of a table, opened from that record.</summary>
    protected void KayitSayfasi(string varlik, string sayfa, string etiket)
        => KayitEylemleri.Add(new KayitEylemi(Tanimli(varlik), sayfa, etiket));

    /// <summary>Registers the detail section of a table's records.</summary>
    protected void Detay(string varlik, Func<Kayit, Uygulama, object> ciz) => Detaylar[Tanimli(varlik)] = ciz;

    /// <summary>Adds a dashboard panel after the ones already added.</summary>
    protected void Pano(string baslik, Func<Uygulama, object> ciz) => PanoPanelleri.Add(new PanoKaydi(baslik, ciz));

    /// <summary>Adds a report under its key, with its Turkish title.</summary>
    protected void Rapor(string anahtar, string baslik, Func<Uygulama, SayfaBaglami, object> ciz)
        => Raporlar.Add(new RaporKaydi(anahtar, baslik, ciz));

    string Tanimli(string varlik) => Varliklar.ContainsKey(varlik) ? varlik : throw new Hata("Tanımsız tablo: " + varlik);
}
