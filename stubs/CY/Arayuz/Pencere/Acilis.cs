// Stand-in for the CY framework (CY.Arayuz): the start of the window — the WPF application with the theme, the
// database in the data folder, sign-in, the sample-data offer and the main window.
// Written for Pati Pusulası from the calls in src/; not the original framework. Only Baslat.Pencere reaches it.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz.Gorunum;
using CY.Veri;

namespace CY.Arayuz;

internal static class Acilis
{
    /// <summary>
    /// Opens the database in the data folder, signs in when users exist (no user: no session, so access control is
    /// off), offers sample data on an empty database, then runs the main window; returns Application.Run's exit code,
    /// or 0 when sign-in is cancelled.
    /// </summary>
    public static int Calistir(Sektor sektor)
    {
        // Dialogs come before the main window, so the application may not end when the first of them closes.
        var wpf = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        wpf.Resources.MergedDictionaries.Add(Tema.Kaynaklar());
        wpf.DispatcherUnhandledException += (_, e) =>
        {
            if (e.Exception is not Hata h) return;
            Ileti.Uyari(h.Message, sektor.Ad);
            e.Handled = true;
        };
        using var app = new Uygulama(sektor, VeriKlasoru(sektor));
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `sistem_kullanici`") > 0 && !GirisYap(app)) return 0;
        OrnekVeriSor(app);
        var pencere = new AnaPencere(app);
        wpf.MainWindow = pencere;
        wpf.ShutdownMode = ShutdownMode.OnMainWindowClose;
        return wpf.Run(pencere);
    }

    /// <summary>The data folder: the entry assembly's name under the user's local application data.</summary>
    static string VeriKlasoru(Sektor sektor)
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? sektor.Ad);

    /// <summary>Asks for e-mail and password until they match an active user; false when cancelled.</summary>
    static bool GirisYap(Uygulama app)
    {
        var eposta = Ui.Metin("E-posta");
        var sifre = new PasswordBox { Padding = new Thickness(6, 4, 6, 4) };
        var hata = Diyalog.HataSatiri();
        return Diyalog.Goster(app.Sektor.Ad + ": giriş", Ui.Dikey(10, eposta, Diyalog.Etiketli("Şifre", sifre), hata), "Giriş yap", () =>
        {
            if (app.Kimlik.GirisYap(eposta.Deger, sifre.Password)) return true;
            hata.Text = "E-posta ya da şifre yanlış.";
            sifre.Clear();
            sifre.Focus();
            return false;
        }, odak: eposta.Kutu);
    }

    /// <summary>
    /// When the sector has sample data, every table is empty and the session may write every table, asks whether to
    /// load it, and loads it in one transaction on yes.
    /// </summary>
    static void OrnekVeriSor(Uygulama app)
    {
        var s = app.Sektor;
        if (s.OrnekVeri is not { } ornek || s.Varliklar.Keys.Any(v => app.Say(v) > 0) || !s.Varliklar.Keys.All(v => app.Kimlik.Izin(v, "yaz"))) return;
        if (Ileti.Sor("Veritabanı boş. Denemek için örnek veriler yüklensin mi?", s.Ad, "Örnek verileri yükle", "Boş başla"))
            KayitIslemleri.Dene(app, () => app.Db.Islem(() => ornek(app)));
    }
}
