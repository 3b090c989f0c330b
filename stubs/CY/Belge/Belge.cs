// Stand-in for the CY framework (CY.Belge): the document model that print templates and pages fill.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using CY.Veri;

namespace CY.Belge;

public enum Hiza { Sola, Ortala, Yasla, Saga }

/// <summary>A summary box of a box row: a title and its lines (markup).</summary>
public sealed record KutuIcerigi(string Baslik, params string[] Satirlar);

/// <summary>A signature place: the title, the printed name (blank line when null) and an optional date.</summary>
public sealed record Imza(string Unvan, string? Ad, string? Tarih);

/// <summary>
/// Document content: blocks in order. Text is markup — "**bold**" spans and "\n" line breaks; database
/// values are escaped with BelgeBicim.Kacis first.
/// </summary>
public class BelgeIcerigi
{
    internal List<Blok> Bloklar { get; } = new();

    public void Bolum(string baslik) => Bloklar.Add(new BolumBlok(baslik));
    public void Not(string metin) => Bloklar.Add(new YaziBlok(metin, Hiza.Sola, 8.5f, true));
    public void Paragraf(string metin, Hiza hiza = Hiza.Sola, bool kucuk = false, float boyut = 0)
        => Bloklar.Add(new YaziBlok(metin, hiza, boyut > 0 ? boyut : kucuk ? 8.5f : 10f, kucuk));
    public void UzunMetin(string baslik, string metin) => Bloklar.Add(new UzunMetinBlok(baslik, metin));
    public void BilgiKutusu(string metin) => Bloklar.Add(new KutuBlok(null, Tek(new YaziBlok(metin, Hiza.Sola, 9.5f, false)), true));

    /// <summary>Label/value pairs, kolon pairs a row.</summary>
    public void TanimTablosu(IEnumerable<(string Etiket, string Deger)> ciftler, int kolon = 2)
        => Bloklar.Add(new TanimBlok(ciftler.ToList(), Math.Max(1, kolon)));

    /// <summary>A table: right-aligned columns by index, a bold total row, relative column widths, a minimum row height.</summary>
    public void Tablo(string[] basliklar, IEnumerable<IReadOnlyList<string>> satirlar, int[]? sagaYasli = null,
        string[]? toplam = null, float[]? genislikler = null, float yukseklik = 0)
        => Bloklar.Add(new TabloBlok(basliklar, satirlar.ToList(), sagaYasli ?? [], toplam, genislikler, yukseklik));

    public void Kutular(params KutuIcerigi[] kutular) => Bloklar.Add(new KutularBlok(kutular));
    public void Kutu(string baslik, params string[] satirlar)
        => Bloklar.Add(new KutuBlok(baslik, satirlar.Select(s => (Blok)new YaziBlok(s, Hiza.Sola, 10f, false)).ToList(), false));
    public void Kutu(string baslik, Action<BelgeIcerigi> icerik) => Bloklar.Add(new KutuBlok(baslik, Ic(icerik), false));
    public void IkiSutun(Action<BelgeIcerigi> sol, Action<BelgeIcerigi> sag) => Bloklar.Add(new SutunBlok(Ic(sol), Ic(sag)));

    /// <summary>A QR code of the text, boyut points wide.</summary>
    public void Karekod(string metin, float boyut, Hiza hiza) => Bloklar.Add(new GorselBlok(Cizici.Karekod(metin), boyut, boyut, hiza));
    /// <summary>An image file at the given height (and width, else by its aspect).</summary>
    public void Gorsel(string yol, float yukseklik, float? genislik, Hiza hiza)
        => Bloklar.Add(new GorselBlok(File.ReadAllBytes(yol), yukseklik, genislik, hiza));

    /// <summary>Right-aligned totals, the last one bold.</summary>
    public void Toplamlar(IEnumerable<(string Etiket, decimal Tutar)> satirlar, string birim)
        => Bloklar.Add(new ToplamBlok(satirlar.Select(s => (s.Etiket, s.Tutar.ToString("#,0.00", Tr.Kultur) + " " + birim)).ToList()));

    public void Imzalar(params string[] unvanlar) => Imzalar(unvanlar.Select(u => new Imza(u, null, null)).ToArray());
    public void Imzalar(params Imza[] imzalar) => Bloklar.Add(new ImzaBlok(imzalar));

    static List<Blok> Tek(Blok b) => [b];
    static List<Blok> Ic(Action<BelgeIcerigi> doldur) { var i = new BelgeIcerigi(); doldur(i); return i.Bloklar; }
}

/// <summary>A whole A4 document: the institution's name, a title, a subtitle (the record's name) and a date on every page.</summary>
public class BelgeYazici : BelgeIcerigi
{
    public BelgeYazici(Uygulama app, string baslik, string? altBaslik = null, string? belgeNo = null, DateTime? tarih = null, bool yatay = false)
    {
        Kurum = app.Ayar("firma_adi", "") ?? "";
        Baslik = baslik; AltBaslik = altBaslik; BelgeNo = belgeNo; Tarih = tarih ?? Saat.Simdi; Yatay = yatay;
    }
    public string Kurum { get; }
    public string Baslik { get; }
    public string? AltBaslik { get; }
    public string? BelgeNo { get; }
    public DateTime Tarih { get; }
    public bool Yatay { get; }
}
