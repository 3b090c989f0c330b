// Stand-in for the CY framework (CY.Belge): documents for pages and templates, the print path, PDF and spreadsheet export.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using CY.Arayuz;
using CY.Veri;
using MiniExcelLibs;

namespace CY.Belge;

public static class BelgeServisi
{
    /// <summary>A new document: title, subtitle, document number, date, landscape.</summary>
    public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik = null, string? belgeNo = null, DateTime? tarih = null, bool yatay = false)
        => new(app, baslik, altBaslik, belgeNo, tarih, yatay);

    /// <summary>A wide table (breaks between rows and repeats its header).</summary>
    public static void TabloYaz(BelgeIcerigi y, string[] basliklar, IEnumerable<IReadOnlyList<string>> satirlar, int[] sagaYasli,
        string[]? toplam = null, float satirYuksekligi = 0)
        => y.Tablo(basliklar, satirlar, sagaYasli, toplam, null, satirYuksekligi);

    /// <summary>
    /// The print path: the record, its registered template, the PDF (no window). Returns the file's path;
    /// opening it is the window's part.
    /// </summary>
    public static string Yazdir(Uygulama app, string varlik, long id, string anahtar)
    {
        var sablon = app.Sektor.Yazdirmalar.FirstOrDefault(y => y.Varlik == varlik && y.Anahtar == anahtar)
                     ?? throw new Hata($"Belge tanımlı değil: {varlik}/{anahtar}");
        if (!app.Motor.ErisimVar(varlik, id)) throw new Hata("Bu kaydı görme yetkiniz yok.");
        var k = app.Bul(varlik, id) ?? throw new Hata($"{app.Varlik(varlik).Baslik} kaydı bulunamadı (#{id}).");
        var belge = Yazici(app, sablon.Baslik, BelgeBicim.Kacis(app.GorunumAdi(varlik, id)));
        sablon.Sablon(belge, k, app);
        return DisaAktar.Pdf(app, belge, anahtar + "-" + app.GorunumAdi(varlik, id))!;
    }
}

public static class DisaAktar
{
    /// <summary>Raised with the path of every file written; the window opens it.</summary>
    public static event Action<string>? Yazildi;

    /// <summary>Renders the document to "belgeler/&lt;dosyaAdi&gt;.pdf" under the data folder; returns the path.</summary>
    public static string? Pdf(Uygulama app, BelgeYazici belge, string dosyaAdi)
    {
        var yol = Yol(app, dosyaAdi, ".pdf");
        Yaz(yol, () => Cizici.Pdf(belge, yol));
        Yazildi?.Invoke(yol);
        return yol;
    }

    /// <summary>Writes one sheet (header row, then rows) to "belgeler/&lt;dosyaAdi&gt;.xlsx" under the data folder; returns the path.</summary>
    public static string? Tablo(Uygulama app, string dosyaAdi, string sayfaAdi, string[] basliklar, IEnumerable<IReadOnlyList<object?>> satirlar)
    {
        var yol = Yol(app, dosyaAdi, ".xlsx");
        var veri = satirlar.Select(s =>
        {
            var d = new Dictionary<string, object?>();
            for (int i = 0; i < basliklar.Length; i++) d[basliklar[i]] = i < s.Count ? s[i] : null;
            return d;
        }).ToList();
        Yaz(yol, () =>
        {
            File.Delete(yol);
            MiniExcel.SaveAs(yol, veri, sheetName: sayfaAdi.Length > 31 ? sayfaAdi[..31] : sayfaAdi);
        });
        Yazildi?.Invoke(yol);
        return yol;
    }

    /// <summary>Writes the file; when another program holds it open (a workbook in Excel, a PDF in its viewer), a Hata names it.</summary>
    static void Yaz(string yol, Action yaz)
    {
        try { yaz(); }
        catch (IOException) { throw new Hata($"{Path.GetFileName(yol)} yazılamadı: dosya başka bir programda açık. Dosyayı kapatıp yeniden deneyin."); }
    }

    static string Yol(Uygulama app, string dosyaAdi, string uzanti)
    {
        var gecersiz = Path.GetInvalidFileNameChars().Concat([' ', '/', '\\', ':']).ToHashSet();
        var ad = new string(dosyaAdi.Select(ch => gecersiz.Contains(ch) ? '-' : ch).ToArray());
        var klasor = Path.Combine(app.Yollar.Kok, "belgeler");
        Directory.CreateDirectory(klasor);
        return Path.Combine(klasor, ad + uzanti);
    }
}
