// Stand-in for the CY framework (CY.Belge): lays documents out on A4 pages and writes the PDF (PdfSharpCore),
// with QR codes from QRCoder. Written for Pati Pusulası from the calls in src/; not the original framework.
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Utils;
using CY.Veri;
using QRCoder;
using SixLabors.ImageSharp.PixelFormats;
using ImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;

namespace CY.Belge;

/// <summary>Measuring and drawing context: one graphics surface and the fonts.</summary>
internal sealed class Cizim
{
    static readonly string Aile = OperatingSystem.IsWindows() ? "Arial" : "DejaVu Sans";
    static readonly XPdfFontOptions Unicode = new(PdfFontEncoding.Unicode);
    readonly Dictionary<(float, bool), XFont> _fontlar = new();
    public Cizim(XGraphics g) { G = g; }
    public XGraphics G { get; set; }
    public static readonly XBrush Siyah = XBrushes.Black;
    public static readonly XBrush Soluk = new XSolidBrush(XColor.FromArgb(95, 95, 95));
    public static readonly XBrush Golge = new XSolidBrush(XColor.FromArgb(238, 240, 243));
    public static readonly XPen Cizgi = new(XColor.FromArgb(150, 150, 150), 0.5);
    public XFont Font(float boyut, bool kalin)
    {
        if (!_fontlar.TryGetValue((boyut, kalin), out var f))
            _fontlar[(boyut, kalin)] = f = new XFont(Aile, boyut, kalin ? XFontStyle.Bold : XFontStyle.Regular, Unicode);
        return f;
    }
    public float En(string metin, XFont f) => (float)G.MeasureString(metin, f).Width;
    public static float Satir(float boyut) => boyut * 1.3f;
}

/// <summary>One laid-out line of words: (text, font, x offset).</summary>
internal sealed record Satir(List<(string Metin, XFont Font, float X)> Kelimeler, float Genislik, bool SonSatir);

internal abstract class Blok
{
    public abstract float Olc(Cizim c, float w);
    public abstract void Ciz(Cizim c, float x, float y, float w);

    /// <summary>Word-wraps markup to width w.</summary>
    protected static List<Satir> Sar(Cizim c, string markup, float boyut, bool kalin, float w)
    {
        var satirlar = new List<Satir>();
        var kelimeler = new List<(string, XFont, float)>();
        float x = 0;
        void Bitir(bool son) { satirlar.Add(new Satir(kelimeler, x, son)); kelimeler = new(); x = 0; }
        foreach (var (metin, k) in BelgeBicim.Parcala(markup))
        {
            if (metin == "\n") { Bitir(true); continue; }
            var f = c.Font(boyut, kalin || k);
            var bosluk = c.En(" ", f);
            var parcalar = metin.Split(' ');
            for (int i = 0; i < parcalar.Length; i++)
            {
                var p = parcalar[i];
                if (i > 0 && kelimeler.Count > 0) x += bosluk;
                if (p.Length == 0) continue;
                var en = c.En(p, f);
                if (x + en > w && kelimeler.Count > 0) { x -= i > 0 ? bosluk : 0; Bitir(false); }
                while (en > w && p.Length > 1)
                {
                    int n = p.Length - 1;
                    while (n > 1 && c.En(p[..n], f) > w - x) n--;
                    kelimeler.Add((p[..n], f, x)); x += c.En(p[..n], f); Bitir(false);
                    p = p[n..]; en = c.En(p, f);
                }
                kelimeler.Add((p, f, x)); x += en;
            }
        }
        Bitir(true);
        return satirlar;
    }

    protected static void Yaz(Cizim c, List<Satir> satirlar, float x, float y, float w, float boyut, Hiza hiza, XBrush firca)
    {
        foreach (var s in satirlar)
        {
            float bas = hiza switch { Hiza.Ortala => (w - s.Genislik) / 2, Hiza.Saga => w - s.Genislik, _ => 0 };
            float ek = hiza == Hiza.Yasla && !s.SonSatir && s.Kelimeler.Count > 1 ? (w - s.Genislik) / (s.Kelimeler.Count - 1) : 0;
            for (int i = 0; i < s.Kelimeler.Count; i++)
            {
                var (m, f, kx) = s.Kelimeler[i];
                c.G.DrawString(m, f, firca, x + bas + kx + ek * i, y, XStringFormats.TopLeft);
            }
            y += Cizim.Satir(boyut);
        }
    }

    protected static float Yukseklik(List<Blok> bloklar, Cizim c, float w) => bloklar.Sum(b => b.Olc(c, w));
    protected static void Hepsi(List<Blok> bloklar, Cizim c, float x, float y, float w)
    {
        foreach (var b in bloklar) { b.Ciz(c, x, y, w); y += b.Olc(c, w); }
    }
}

internal sealed class YaziBlok(string metin, Hiza hiza, float boyut, bool soluk, bool kalin = false, float bosluk = 4) : Blok
{
    public override float Olc(Cizim c, float w) => Sar(c, metin, boyut, kalin, w).Count * Cizim.Satir(boyut) + bosluk;
    public override void Ciz(Cizim c, float x, float y, float w)
        => Yaz(c, Sar(c, metin, boyut, kalin, w), x, y, w, boyut, hiza, soluk ? Cizim.Soluk : Cizim.Siyah);
}

internal sealed class BolumBlok(string baslik) : Blok
{
    public override float Olc(Cizim c, float w) => 8 + Sar(c, baslik, 11.5f, true, w).Count * Cizim.Satir(11.5f) + 6;
    public override void Ciz(Cizim c, float x, float y, float w)
    {
        var s = Sar(c, baslik, 11.5f, true, w);
        Yaz(c, s, x, y + 8, w, 11.5f, Hiza.Sola, Cizim.Siyah);
        var alt = y + 8 + s.Count * Cizim.Satir(11.5f) + 1;
        c.G.DrawLine(Cizim.Cizgi, x, alt, x + w, alt);
    }
}

internal sealed class UzunMetinBlok(string baslik, string metin) : Blok
{
    readonly YaziBlok _baslik = new(baslik, Hiza.Sola, 9f, true, true, 1);
    readonly YaziBlok _metin = new(metin.Trim().Length > 0 ? metin : "—", Hiza.Sola, 10f, false, false, 6);
    public override float Olc(Cizim c, float w) => _baslik.Olc(c, w) + _metin.Olc(c, w);
    public override void Ciz(Cizim c, float x, float y, float w) { _baslik.Ciz(c, x, y, w); _metin.Ciz(c, x, y + _baslik.Olc(c, w), w); }
}

/// <summary>A framed box with an optional title and nested blocks; shaded for info boxes.</summary>
internal sealed class KutuBlok(string? baslik, List<Blok> icerik, bool golgeli, bool cerceveli = true) : Blok
{
    const float Pay = 6;
    YaziBlok? Baslik => baslik == null ? null : new YaziBlok(baslik, Hiza.Sola, 9.5f, false, true, 3);
    public override float Olc(Cizim c, float w) => Ic(c, w) + 6;
    float Ic(Cizim c, float w) => 2 * Pay + (Baslik?.Olc(c, w - 2 * Pay) ?? 0) + Yukseklik(icerik, c, w - 2 * Pay);
    public override void Ciz(Cizim c, float x, float y, float w)
    {
        var h = Ic(c, w);
        if (golgeli) c.G.DrawRectangle(Cizim.Golge, x, y, w, h);
        if (cerceveli) c.G.DrawRectangle(Cizim.Cizgi, x, y, w, h);
        float iy = y + Pay;
        if (Baslik is { } b) { b.Ciz(c, x + Pay, iy, w - 2 * Pay); iy += b.Olc(c, w - 2 * Pay); }
        Hepsi(icerik, c, x + Pay, iy, w - 2 * Pay);
    }
}

internal sealed class SutunBlok(List<Blok> sol, List<Blok> sag) : Blok
{
    const float Ara = 12;
    public override float Olc(Cizim c, float w) => Math.Max(Yukseklik(sol, c, (w - Ara) / 2), Yukseklik(sag, c, (w - Ara) / 2));
    public override void Ciz(Cizim c, float x, float y, float w)
    {
        var sw = (w - Ara) / 2;
        Hepsi(sol, c, x, y, sw);
        Hepsi(sag, c, x + sw + Ara, y, sw);
    }
}

internal sealed class KutularBlok(KutuIcerigi[] kutular) : Blok
{
    const float Ara = 6;
    List<KutuBlok> Kutular => kutular.Select(k => new KutuBlok(k.Baslik, k.Satirlar.Select(s => (Blok)new YaziBlok(s, Hiza.Sola, 9.5f, false, false, 1)).ToList(), false, false)).ToList();
    float En(float w) => kutular.Length == 0 ? w : (w - Ara * (kutular.Length - 1)) / kutular.Length;
    public override float Olc(Cizim c, float w) => Kutular.Select(k => k.Olc(c, En(w))).DefaultIfEmpty(0).Max();
    public override void Ciz(Cizim c, float x, float y, float w)
    {
        var h = Olc(c, w) - 6;
        foreach (var k in Kutular)
        {
            c.G.DrawRectangle(Cizim.Cizgi, x, y, En(w), h);
            k.Ciz(c, x, y, En(w));
            x += En(w) + Ara;
        }
    }
}

internal sealed class TanimBlok(List<(string Etiket, string Deger)> ciftler, int kolon) : Blok
{
    IEnumerable<List<(string Etiket, string Deger)>> Satirlar() => ciftler.Chunk(kolon).Select(s => s.ToList());
    float SatirH(Cizim c, List<(string Etiket, string Deger)> s, float w)
    {
        var pw = w / kolon;
        return s.Max(p => Math.Max(Sar(c, p.Etiket, 8.5f, false, pw * 0.4f - 4).Count * Cizim.Satir(8.5f),
                                   Sar(c, p.Deger, 9.5f, false, pw * 0.6f - 4).Count * Cizim.Satir(9.5f))) + 5;
    }
    public override float Olc(Cizim c, float w) => Satirlar().Sum(s => SatirH(c, s, w)) + 6;
    public override void Ciz(Cizim c, float x, float y, float w)
    {
        var pw = w / kolon;
        foreach (var s in Satirlar())
        {
            var h = SatirH(c, s, w);
            for (int i = 0; i < s.Count; i++)
            {
                Yaz(c, Sar(c, s[i].Etiket, 8.5f, false, pw * 0.4f - 4), x + i * pw, y + 2, pw * 0.4f - 4, 8.5f, Hiza.Sola, Cizim.Soluk);
                Yaz(c, Sar(c, s[i].Deger, 9.5f, false, pw * 0.6f - 4), x + i * pw + pw * 0.4f, y + 2, pw * 0.6f - 4, 9.5f, Hiza.Sola, Cizim.Siyah);
            }
            c.G.DrawLine(Cizim.Cizgi, x, y + h, x + w, y + h);
            y += h;
        }
    }
}

/// <summary>A bordered table; at the top level it breaks between rows and repeats its header.</summary>
internal sealed class TabloBlok(string[] basliklar, List<IReadOnlyList<string>> satirlar, int[] sagaYasli, string[]? toplam, float[]? genislikler, float yukseklik) : Blok
{
    const float Pay = 3, Boyut = 9f;
    int N => basliklar.Length;

    /// <summary>
    /// Column widths: each column gets at least its longest word (so words don't break), and the rest of the
    /// width goes to the columns by how much longer their text is; given relative widths win.
    /// </summary>
    public float[] Enler(Cizim c, float w)
    {
        if (genislikler is { Length: > 0 } g && g.Length == N) return g.Select(a => w * a / g.Sum()).ToArray();
        float[] en = new float[N], dogal = new float[N];
        for (int i = 0; i < N; i++)
        {
            var hucreler = satirlar.Take(60).Select(s => i < s.Count ? s[i] : "").Prepend(basliklar[i]).ToList();
            en[i] = hucreler.Max(h => EnUzunKelime(c, h, h == basliklar[i])) + 2 * Pay;
            dogal[i] = Math.Max(en[i], hucreler.Max(h => Enli(c, h, h == basliklar[i])));
        }
        var kalan = w - en.Sum();
        if (kalan <= 0) return en.Select(e => w * e / en.Sum()).ToArray();
        var fark = dogal.Zip(en, (d, e) => d - e).ToArray();
        var toplamFark = fark.Sum();
        return en.Select((e, i) => e + kalan * (toplamFark > 0 ? fark[i] / toplamFark : 1f / N)).ToArray();
    }

    static float EnUzunKelime(Cizim c, string metin, bool kalin)
        => BelgeBicim.Parcala(metin).SelectMany(p => p.Metin.Split(' ', '\n')).Select(k => c.En(k, c.Font(Boyut, kalin))).DefaultIfEmpty(0).Max();

    /// <summary>Natural width of a cell, its longest line capped so that long text wraps.</summary>
    static float Enli(Cizim c, string metin, bool kalin)
        => Math.Min(220, metin.Split('\n').Max(s => c.En(string.Concat(BelgeBicim.Parcala(s).Select(p => p.Metin)), c.Font(Boyut, kalin)))) + 2 * Pay;

    public float SatirH(Cizim c, IReadOnlyList<string> s, float[] en, bool kalin)
        => Math.Max(yukseklik, Enumerable.Range(0, N).Max(i => Sar(c, i < s.Count ? s[i] : "", Boyut, kalin, en[i] - 2 * Pay).Count) * Cizim.Satir(Boyut) + 2 * Pay);

    public void SatirCiz(Cizim c, IReadOnlyList<string> s, float[] en, float x, float y, bool kalin, bool golge)
    {
        var h = SatirH(c, s, en, kalin);
        for (int i = 0; i < N; i++)
        {
            if (golge) c.G.DrawRectangle(Cizim.Golge, x, y, en[i], h);
            c.G.DrawRectangle(Cizim.Cizgi, x, y, en[i], h);
            var hiza = sagaYasli.Contains(i) ? Hiza.Saga : Hiza.Sola;
            Yaz(c, Sar(c, i < s.Count ? s[i] : "", Boyut, kalin, en[i] - 2 * Pay), x + Pay, y + Pay, en[i] - 2 * Pay, Boyut, hiza, Cizim.Siyah);
            x += en[i];
        }
    }

    public IReadOnlyList<string> Baslik => basliklar;
    public IEnumerable<(IReadOnlyList<string> Satir, bool Kalin)> Govde
        => satirlar.Select(s => (s, false)).Concat(toplam == null ? [] : new[] { ((IReadOnlyList<string>)toplam, true) });

    public override float Olc(Cizim c, float w)
    {
        var en = Enler(c, w);
        return SatirH(c, Baslik, en, true) + Govde.Sum(g => SatirH(c, g.Satir, en, g.Kalin)) + 6;
    }

    public override void Ciz(Cizim c, float x, float y, float w)
    {
        var en = Enler(c, w);
        SatirCiz(c, Baslik, en, x, y, true, true); y += SatirH(c, Baslik, en, true);
        foreach (var (s, k) in Govde) { SatirCiz(c, s, en, x, y, k, k); y += SatirH(c, s, en, k); }
    }
}

internal sealed class GorselBlok(byte[] veri, float yukseklik, float? genislik, Hiza hiza) : Blok
{
    (float W, float H) Boyut(float w)
    {
        using var img = XImage.FromStream(() => new MemoryStream(veri));
        float h = yukseklik, en = genislik ?? yukseklik * img.PixelWidth / Math.Max(1, img.PixelHeight);
        if (en > w) { h = h * w / en; en = w; }
        return (en, h);
    }
    public override float Olc(Cizim c, float w) => Boyut(w).H + 6;
    public override void Ciz(Cizim c, float x, float y, float w)
    {
        var (en, h) = Boyut(w);
        using var img = XImage.FromStream(() => new MemoryStream(veri));
        var bx = hiza switch { Hiza.Ortala => x + (w - en) / 2, Hiza.Saga => x + w - en, _ => x };
        c.G.DrawImage(img, bx, y, en, h);
    }
}

internal sealed class ToplamBlok(List<(string Etiket, string Deger)> satirlar) : Blok
{
    public override float Olc(Cizim c, float w) => satirlar.Count * Cizim.Satir(10f) + 8;
    public override void Ciz(Cizim c, float x, float y, float w)
    {
        for (int i = 0; i < satirlar.Count; i++)
        {
            var f = c.Font(10f, i == satirlar.Count - 1);
            var (e, d) = satirlar[i];
            c.G.DrawString(BelgeBicim.Duz(e), f, Cizim.Siyah, new XRect(x, y, w - 110, Cizim.Satir(10f)), XStringFormats.TopRight);
            c.G.DrawString(d, f, Cizim.Siyah, new XRect(x + w - 105, y, 105, Cizim.Satir(10f)), XStringFormats.TopRight);
            y += Cizim.Satir(10f);
        }
    }
}

internal sealed class ImzaBlok(Imza[] imzalar) : Blok
{
    public override float Olc(Cizim c, float w) => 86;
    public override void Ciz(Cizim c, float x, float y, float w)
    {
        if (imzalar.Length == 0) return;
        var en = w / imzalar.Length;
        y += 16;
        foreach (var i in imzalar)
        {
            var r = new XRect(x + 6, y, en - 12, 14);
            c.G.DrawString(BelgeBicim.Duz(i.Unvan), c.Font(9.5f, true), Cizim.Siyah, r, XStringFormats.TopCenter);
            if (i.Ad is { Length: > 0 }) c.G.DrawString(BelgeBicim.Duz(i.Ad), c.Font(9.5f, false), Cizim.Siyah, new XRect(r.X, y + 14, r.Width, 14), XStringFormats.TopCenter);
            if (i.Tarih is { Length: > 0 }) c.G.DrawString(i.Tarih, c.Font(8.5f, false), Cizim.Soluk, new XRect(r.X, y + 28, r.Width, 12), XStringFormats.TopCenter);
            c.G.DrawLine(Cizim.Cizgi, x + 20, y + 56, x + en - 20, y + 56);
            c.G.DrawString("İmza", c.Font(8f, false), Cizim.Soluk, new XRect(r.X, y + 58, r.Width, 12), XStringFormats.TopCenter);
            x += en;
        }
    }
}

/// <summary>Lays a document out on A4 pages (header with institution, title and subtitle; page numbers) and saves it as PDF.</summary>
internal static class Cizici
{
    const float Kenar = 40, Alt = 36;

    static Cizici() { ImageSource.ImageSourceImpl ??= new ImageSharpImageSource<Rgba32>(); }

    public static byte[] Karekod(string metin)
    {
        using var uretici = new QRCodeGenerator();
        using var veri = uretici.CreateQrCode(metin, QRCodeGenerator.ECCLevel.M);
        return new PngByteQRCode(veri).GetGraphic(10);
    }

    public static void Pdf(BelgeYazici b, string yol)
    {
        using var doc = new PdfDocument();
        doc.Info.Title = b.Baslik;
        PdfPage sayfa = null!;
        XGraphics g = null!;
        Cizim c = null!;
        float y = 0, alt = 0, en = 0;
        void YeniSayfa()
        {
            g?.Dispose();
            sayfa = doc.AddPage();
            sayfa.Size = PageSize.A4;
            sayfa.Orientation = b.Yatay ? PageOrientation.Landscape : PageOrientation.Portrait;
            g = XGraphics.FromPdfPage(sayfa);
            if (c == null) c = new Cizim(g); else c.G = g;
            en = (float)sayfa.Width.Point - 2 * Kenar;
            alt = (float)sayfa.Height.Point - Alt;
            y = Baslik(c, b, Kenar, 28, en);
        }
        YeniSayfa();
        float ust = y;
        foreach (var blok in b.Bloklar)
        {
            if (blok is TabloBlok t)
            {
                var enler = t.Enler(c, en);
                var bh = t.SatirH(c, t.Baslik, enler, true);
                if (y + bh * 2 > alt && y > ust) YeniSayfa();
                t.SatirCiz(c, t.Baslik, enler, Kenar, y, true, true); y += bh;
                foreach (var (s, k) in t.Govde)
                {
                    var h = t.SatirH(c, s, enler, k);
                    if (y + h > alt) { YeniSayfa(); t.SatirCiz(c, t.Baslik, enler, Kenar, y, true, true); y += bh; }
                    t.SatirCiz(c, s, enler, Kenar, y, k, k); y += h;
                }
                y += 6;
                continue;
            }
            var yuk = blok.Olc(c, en);
            if (y + yuk > alt && y > ust) YeniSayfa();
            blok.Ciz(c, Kenar, y, en);
            y += yuk;
        }
        g.Dispose();
        for (int i = 0; i < doc.PageCount; i++)
        {
            using var gg = XGraphics.FromPdfPage(doc.Pages[i], XGraphicsPdfPageOptions.Append);
            var p = doc.Pages[i];
            gg.DrawString($"Sayfa {i + 1} / {doc.PageCount}", c.Font(8f, false), Cizim.Soluk,
                new XRect(Kenar, p.Height.Point - 26, p.Width.Point - 2 * Kenar, 12), XStringFormats.TopRight);
            if (b.Kurum.Length > 0)
                gg.DrawString(b.Kurum, c.Font(8f, false), Cizim.Soluk, new XRect(Kenar, p.Height.Point - 26, p.Width.Point - 2 * Kenar, 12), XStringFormats.TopLeft);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(yol)!);
        doc.Save(yol);
    }

    /// <summary>Draws the page header; returns where the content starts.</summary>
    static float Baslik(Cizim c, BelgeYazici b, float x, float y, float w)
    {
        var sag = Tr.TarihBicim(b.Tarih.ToString("yyyy-MM-dd")) + (b.BelgeNo is { Length: > 0 } no ? " · " + no : "");
        c.G.DrawString(b.Kurum, c.Font(9f, true), Cizim.Soluk, new XRect(x, y, w - 130, 12), XStringFormats.TopLeft);
        c.G.DrawString(sag, c.Font(9f, false), Cizim.Soluk, new XRect(x + w - 200, y, 200, 12), XStringFormats.TopRight);
        y += 16;
        var baslik = new YaziBlok(BelgeBicim.Kacis(b.Baslik), Hiza.Sola, 15f, false, true, 2);
        baslik.Ciz(c, x, y, w); y += baslik.Olc(c, w);
        if (b.AltBaslik is { Length: > 0 } a)
        {
            var alt = new YaziBlok(a, Hiza.Sola, 10.5f, true, false, 2);
            alt.Ciz(c, x, y, w); y += alt.Olc(c, w);
        }
        c.G.DrawLine(new XPen(XColors.Black, 0.8), x, y + 2, x + w, y + 2);
        return y + 10;
    }
}
