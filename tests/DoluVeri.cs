using CY.Veri;
using PatiPusula;

namespace PatiPusula.Tests;

/// <summary>A database filled by the program's own behaviour cases, through its save path and hooks.</summary>
public sealed class DoluVeri : IDisposable
{
    readonly string _klasor = Path.Combine(Path.GetTempPath(), "pp-dolu-" + Guid.NewGuid().ToString("N"));

    public DoluVeri()
    {
        var sektor = new PatiPusulaSektoru();
        App = new Uygulama(sektor, _klasor);
        App.AyarYaz("firma_adi", "Test Belediyesi Bakımevi");
        var d = new Davranis();
        sektor.Testler(d);
        var yonetici = App.KullaniciOlustur("Belge Yöneticisi", "belge@test.local", "Yonetici1234", Kimlik.YoneticiRolu);
        foreach (var (_, govde) in d.Testler) { App.Kimlik.OturumAc(yonetici); govde(App); }
    }

    public Uygulama App { get; }

    public void Dispose() { App.Dispose(); try { Directory.Delete(_klasor, true); } catch (IOException) { } }

    /// <summary>The words of a PDF, in page order.</summary>
    public static string PdfMetni(string pdf)
    {
        using var belge = UglyToad.PdfPig.PdfDocument.Open(pdf);
        return string.Join(" ", belge.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }
}
