/*
 * Checks that the sample data fills an empty database with listings on the showcase, each with a
 * photo file that exists. The test builds its own Uygulama in a unique temp folder, which Dispose
 * deletes; an IOException there is ignored.
 */
using CY.Veri;
using PatiPusula;
using Xunit;

namespace PatiPusula.Tests;

/// <summary>The sample data the window offers on an empty database: the showcase listings and their photos.</summary>
public sealed class OrnekVeriTestleri : IDisposable
{
    readonly string _klasor = Path.Combine(Path.GetTempPath(), "pp-ornek-" + Guid.NewGuid().ToString("N"));

    public void Dispose() { try { Directory.Delete(_klasor, true); } catch (IOException) { } }

    [Fact]
    public void Ornek_veri_bos_veritabanini_vitrindeki_fotografli_ilanlarla_doldurur()
    {
        var sektor = new PatiPusulaSektoru();
        using var app = new Uygulama(sektor, _klasor);
        // Precondition: every entity the sector defines must start with zero rows.
        Assert.All(sektor.Varliklar.Keys, v => Assert.Equal(0, app.Say(v)));
        // OrnekVeri is nullable on the sector, hence the !. It runs inside Db.Islem, the block the
        // data-layer tests show rolling back as one unit on failure.
        app.Db.Islem(() => sektor.OrnekVeri!(app));
        var vitrin = app.Listele("hayvan", new Kosul { ["vitrinde"] = 1, ["durum"] = "sahiplendirmeye_hazir" });
        Assert.True(vitrin.Count >= 2);
        Assert.All(vitrin, h => Assert.True(File.Exists(app.DosyaYolu(h.Metin("foto"))), h.Metin("foto")));
        Assert.True(app.Say("hayvan", new Kosul { ["durum"] = "karantina" }) > 0);
    }
}
