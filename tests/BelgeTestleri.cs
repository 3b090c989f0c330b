/*
 * Checks each print template the sector registers, using the shared database DoluVeri fills. Each
 * PDF must contain the first word of the record's display name and the company name DoluVeri sets.
 */
using CY.Belge;
using Xunit;

namespace PatiPusula.Tests;

/// <summary>Printed documents: every registered template printed through the print path for records the program saved.</summary>
public sealed class BelgeTestleri(DoluVeri veri) : IClassFixture<DoluVeri>
{
    [Fact]
    public void Her_sablon_kaydin_kendi_numarasiyla_okunur_PDF_basar()
    {
        var app = veri.App;
        Assert.Equal(20, app.Sektor.Yazdirmalar.Count);
        foreach (var s in app.Sektor.Yazdirmalar)
        {
            // Prints for the newest record of the template's entity. Single throws if the filled
            // database has no record of that entity.
            var kayit = app.Listele(s.Varlik, null, "id DESC", 1).Single();
            var metin = DoluVeri.PdfMetni(BelgeServisi.Yazdir(app, s.Varlik, kayit.Id, s.Anahtar));
            var ad = app.GorunumAdi(s.Varlik, kayit.Id).Split(' ')[0];
            Assert.True(metin.Contains(ad), $"{s.Anahtar}: '{ad}' yok");
            Assert.Contains("Test Belediyesi Bakımevi", metin);
        }
    }
}
