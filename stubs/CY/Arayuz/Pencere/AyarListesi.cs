// Stand-in for the CY framework (CY.Arayuz): the program's settings, for an administrator — one field per setting and Kaydet.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

internal static class AyarListesi
{
    /// <summary>
    /// One labelled field per registered setting (its title, its current value or default); Kaydet writes the changed
    /// values with app.AyarYaz (an emptied field goes back to the default) and shows a notice.
    /// </summary>
    public static UIElement Ciz(Uygulama app)
    {
        var alanlar = app.Sektor.Ayarlar.Values.Select(m => (m.Anahtar, Alan: Ui.Metin(m.Baslik, app.Ayar(m.Anahtar)))).ToList();
        var kaydet = Ui.Buton("Kaydet", "ana", "kaydet", () =>
        {
            var degisen = alanlar.Where(a => a.Alan.Deger != (app.Ayar(a.Anahtar) ?? "").Trim()).ToList();
            foreach (var (anahtar, alan) in degisen) app.AyarYaz(anahtar, alan.Deger.Length == 0 ? null : alan.Deger);
            app.Bildir("basari", degisen.Count == 0 ? "Değişen ayar yok." : degisen.Count + " ayar kaydedildi.");
        });
        kaydet.HorizontalAlignment = HorizontalAlignment.Left;
        return Ui.Dikey(12, kaydet, Ui.Kart(Ui.Izgara(alanlar.Select(a => (UIElement)a.Alan), kolon: 2, bosluk: 12, minGenislik: 320)));
    }
}
