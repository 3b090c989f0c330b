/*
 * Checks what three pages export without a window, against the database DoluVeri fills. Each test
 * computes the page's data through Pp and calls the page's own export method by reflection. It
 * then reads the written xlsx back with MiniExcel and the PDF text with PdfPig. It compares both
 * with the computed values.
 */
using System.Reflection;
using CY.Veri;
using MiniExcelLibs;
using PatiPusula;
using Xunit;

namespace PatiPusula.Tests;

/// <summary>What the pages compute and write without a window: the period-end report, the daily sheet, the PETVET lists.</summary>
public sealed class SayfaTestleri(DoluVeri veri) : IClassFixture<DoluVeri>
{
    Uygulama App => veri.App;

    /// <summary>Runs a page's own export method, as its button does.</summary>
    static void Calistir(Type sayfa, string ad, params object[] a)
        => sayfa.GetMethod(ad, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)!.Invoke(null, a);

    /// <summary>
    /// Exports are expected in the "belgeler" folder under the app root. The tests rebuild each
    /// file name from the same dates passed to the export.
    /// </summary>
    string Dosya(string ad) => Path.Combine(App.Yollar.Kok, "belgeler", ad);

    static List<IDictionary<string, object>> Oku(string xlsx)
        => MiniExcel.Query(xlsx, useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();

    [Fact]
    public void Donem_sonu_istatistigi_PDF_ve_tabloya_toplamlarla_yazilir()
    {
        var (bas, bit) = (Pp.GunOnce(400), Tr.Bugun());
        var s = Pp.DonemIstatistik(App, bas, bit);
        Calistir(typeof(DonemSonuSayfasi), "Excel", App, s);
        Calistir(typeof(DonemSonuSayfasi), "Pdf", App, s);
        var satirlar = Oku(Dosya($"resmi-istatistik-{bas}-{bit}.xlsx"));
        // The totals row is found by its label. Single fails if it is missing or repeated.
        var toplam = satirlar.Single(r => (string)r["Tür / cinsiyet"] == "Toplam");
        // Cells are compared as text via Convert.ToString, because a cell may come back as a
        // number or a string. Pp.N gives the expected form.
        Assert.Equal(Pp.N(s.Toplam(s.Giris)), Convert.ToString(toplam["Giriş"]));
        Assert.Equal(Pp.N(s.Toplam(s.SonMevcut)), Convert.ToString(toplam["Dönem sonu"]));
        var pdf = DoluVeri.PdfMetni(Dosya($"faaliyet-istatistik-{bas}-{bit}.pdf"));
        Assert.Contains("(tutarlı)", pdf);
        Assert.Contains("Sahiplendirme " + Pp.N(s.Sahiplendirme), pdf);
    }

    [Fact]
    public void Gunluk_tedavi_cizelgesi_gunun_islerini_listeler()
    {
        var tarih = Tr.Bugun();
        var isler = Pp.GunlukIsler(App, tarih);
        Assert.NotEmpty(isler);
        Calistir(typeof(GunlukTedaviSayfasi), "Yazdir", App, tarih, isler);
        var pdf = DoluVeri.PdfMetni(Dosya($"tedavi-cizelgesi-{tarih}.pdf"));
        foreach (var i in isler.Take(5)) Assert.Contains(i.Hayvan.Metin("kayit_no"), pdf);
        // The number of "GECİKTİ" words must equal the number of late jobs. So each late job
        // prints the marker exactly once, and no other word on the sheet may match it.
        Assert.Equal(isler.Count(i => i.Durum == "geciken"), pdf.Split(' ').Count(k => k == "GECİKTİ"));
    }

    [Fact]
    public void PETVET_bekleyen_liste_tabloya_ve_PDFe_yazilir_ve_kayda_gecer()
    {
        var liste = App.Listele("sahiplendirme", new Kosul { ["petvet_islendi"] = 0, ["durum !="] = "iptal" }, "tarih ASC");
        Assert.NotEmpty(liste);
        Calistir(typeof(SahiplendirmeMasasiSayfasi), "PetvetExcel", App, liste);
        Calistir(typeof(SahiplendirmeMasasiSayfasi), "PetvetPdf", App, liste);
        var satirlar = Oku(Dosya($"petvet-bekleyen-{Tr.Bugun()}.xlsx"));
        // Sheet rows must follow the list's order, which is sorted by date ascending.
        Assert.Equal(liste.Select(s => s.Metin("sozlesme_no")), satirlar.Select(r => (string)r["Sözleşme"]));
        Assert.Equal(liste[0].Metin("sahiplenen_tckn"), Convert.ToString(satirlar[0]["TCKN"]));
        Assert.Contains(liste[^1].Metin("sozlesme_no"), DoluVeri.PdfMetni(Dosya($"petvet-bekleyen-{Tr.Bugun()}.pdf")));
        // The two export calls above are expected to leave exactly two petvet_listesi log rows in
        // total.
        Assert.Equal(2, App.Db.DegerTam("SELECT COUNT(*) FROM `sistem_kayit` WHERE `islem` = 'petvet_listesi'"));
    }
}
