// Stand-in for the CY framework (CY.Arayuz): the program's users, for an administrator — the list and a new user.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

internal static class KullaniciListesi
{
    /// <summary>The users with their roles, and a button that adds one; yenile draws the list again after an addition.</summary>
    public static UIElement Ciz(Uygulama app, Action yenile)
    {
        var kullanicilar = app.Db.Satirlar("SELECT `ad_soyad`, `eposta`, `rol`, `aktif` FROM `sistem_kullanici` ORDER BY `ad_soyad`");
        var tablo = Ui.Tablo(new TabloSutunu[] { "Ad soyad", "E-posta", "Rol", new("Durum", Uzunluk: "Auto") },
            kullanicilar.Select(k => new object?[] { k.Metin("ad_soyad"), k.Metin("eposta"), RolAdi(app.Sektor, k.Metin("rol")), k.Bool("aktif") ? "Aktif" : "Pasif" }),
            bos: "Kullanıcı yok.");
        var bilgi = kullanicilar.Count == 0
            ? "Kullanıcı yokken program girişsiz ve erişim denetimi olmadan açılır. İlk kullanıcıyı yönetici olarak ekleyin: sonraki açılışta e-posta ve şifre sorulur."
            : "Program açılışta e-posta ve şifre sorar. Yönetici her tabloyu okur ve yazar; diğer roller kendi tablolarını.";
        var yeni = Ui.Buton("Yeni kullanıcı", "ana", "ekle", () => { if (Yeni(app)) yenile(); });
        yeni.HorizontalAlignment = HorizontalAlignment.Left;
        return Ui.Dikey(12, Ui.Uyari(bilgi, "bilgi"), yeni, Ui.Kart(tablo));
    }

    /// <summary>The Turkish name of a role code; the administrator role is "Yönetici".</summary>
    internal static string RolAdi(Sektor sektor, string rol)
        => rol == Kimlik.YoneticiRolu ? "Yönetici" : sektor.Roller.TryGetValue(rol, out var d) ? d.Baslik : rol;

    /// <summary>Asks for name, e-mail, password and role, and creates the user (app.KullaniciOlustur); false when cancelled.</summary>
    static bool Yeni(Uygulama app)
    {
        var ad = Ui.Metin("Ad soyad");
        var eposta = Ui.Metin("E-posta");
        var sifre = new PasswordBox { Padding = new Thickness(6, 4, 6, 4) };
        var roller = app.Sektor.Roller.Values.Select(r => new SecimOgesi(r.Kod, r.Baslik)).Prepend(new SecimOgesi(Kimlik.YoneticiRolu, RolAdi(app.Sektor, Kimlik.YoneticiRolu)));
        var rol = Ui.Secim("Rol", roller, Kimlik.YoneticiRolu);
        var hata = Diyalog.HataSatiri();
        return Diyalog.Goster("Yeni kullanıcı", Ui.Dikey(10, ad, eposta, Diyalog.Etiketli("Şifre (en az 8 karakter)", sifre), rol, hata), "Ekle", () =>
        {
            try
            {
                app.KullaniciOlustur(ad.Deger, eposta.Deger, sifre.Password, rol.SeciliDeger ?? Kimlik.YoneticiRolu);
                return true;
            }
            catch (Hata e)
            {
                hata.Text = e.Message;
                return false;
            }
        }, odak: ad.Kutu);
    }
}
