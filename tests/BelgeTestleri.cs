using CY.Belge;
using CY.Veri;
using PatiPusula;
using UglyToad.PdfPig;
using Xunit;

namespace PatiPusula.Tests;

/// <summary>Printed documents: every registered template printed through the print path for records the program saved.</summary>
public sealed class BelgeTestleri : IDisposable
{
    readonly string _klasor = Path.Combine(Path.GetTempPath(), "pp-belge-" + Guid.NewGuid().ToString("N"));
    readonly Uygulama _app;

    public BelgeTestleri()
    {
        var sektor = new PatiPusulaSektoru();
        _app = new Uygulama(sektor, _klasor);
        _app.AyarYaz("firma_adi", "Test Belediyesi Bakımevi");
        // The program's own behaviour cases fill the database through its save path and hooks.
        var d = new Davranis();
        sektor.Testler(d);
        var yonetici = _app.KullaniciOlustur("Belge Yöneticisi", "belge@test.local", "Yonetici1234", Kimlik.YoneticiRolu);
        foreach (var (_, govde) in d.Testler) { _app.Kimlik.OturumAc(yonetici); govde(_app); }
    }

    public void Dispose() { _app.Dispose(); try { Directory.Delete(_klasor, true); } catch (IOException) { } }

    static string Metin(string pdf)
    {
        using var belge = PdfDocument.Open(pdf);
        return string.Join(" ", belge.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }

    [Fact]
    public void Her_sablon_kaydin_kendi_numarasiyla_okunur_PDF_basar()
    {
        Assert.Equal(20, _app.Sektor.Yazdirmalar.Count);
        foreach (var s in _app.Sektor.Yazdirmalar)
        {
            var kayit = _app.Listele(s.Varlik, null, "id DESC", 1).Single();
            var yol = BelgeServisi.Yazdir(_app, s.Varlik, kayit.Id, s.Anahtar);
            var metin = Metin(yol);
            var ad = _app.GorunumAdi(s.Varlik, kayit.Id).Split(' ')[0];
            Assert.True(metin.Contains(ad), $"{s.Anahtar}: '{ad}' yok");
            Assert.Contains("Test Belediyesi Bakımevi", metin);
        }
    }
}
