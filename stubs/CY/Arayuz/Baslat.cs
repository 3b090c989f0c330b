// Stand-in for the CY framework (CY.Arayuz): the start — the headless behaviour-test run (--test), or the window.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Runtime.CompilerServices;
using CY.Veri;

namespace CY.Arayuz;

public static class Baslat
{
    /// <summary>
    /// "--test [text]": runs the sector's behaviour tests whose names contain the text, on a new database
    /// in a new temporary folder with an administrator signed in; prints a line per case and
    /// "N passed, M failed"; returns M. Otherwise opens the window. The test path loads no WPF type.
    /// </summary>
    public static int Calistir(Sektor sektor, string[] args)
    {
        if (args.Length > 0 && args[0] == "--test")
            return Testler(sektor, string.Join(" ", args.Skip(1)).Trim());
        return Pencere(sektor);
    }

    static int Testler(Sektor sektor, string suzgec)
    {
        var d = new Davranis();
        sektor.Testler(d);
        var secili = d.Testler.Where(t => t.Ad.Contains(suzgec, StringComparison.Ordinal)).ToList();
        var klasor = Path.Combine(Path.GetTempPath(), "cy-test-" + Guid.NewGuid().ToString("N"));
        int gecen = 0, kalan = 0;
        using (var app = new Uygulama(sektor, klasor))
        {
            var yonetici = app.KullaniciOlustur("Test Yöneticisi", "yonetici@test.local", "Yonetici1234", Kimlik.YoneticiRolu);
            foreach (var (ad, govde) in secili)
            {
                app.Kimlik.OturumAc(yonetici);
                try { govde(app); gecen++; Console.WriteLine("PASS " + ad); }
                catch (Exception e) { kalan++; Console.WriteLine("FAIL " + ad + ": " + e.GetType().Name + ": " + e.Message); }
            }
        }
        try { Directory.Delete(klasor, true); } catch (IOException) { }
        Console.WriteLine($"{gecen} passed, {kalan} failed");
        return kalan;
    }

    /// <summary>
    /// The window (Windows only): Acilis and everything it opens are reached from here alone, so the test path
    /// never loads a WPF type.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static int Pencere(Sektor sektor) => Acilis.Calistir(sektor);
}
