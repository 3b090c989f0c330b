using CY.Veri;
using PatiPusula;
using Xunit;

namespace PatiPusula.Tests;

/// <summary>
/// One headless run of the program's behaviour cases (src/PpTestler.cs) through Giris.Main --test. The cases
/// share one database and some read what earlier ones left (as PpTestler says), so they run together, in
/// order, as the program runs them; each case then has its own xunit case that reads its line.
/// </summary>
public sealed class DavranisKosusu
{
    public DavranisKosusu()
    {
        var yazi = new StringWriter();
        var eski = Console.Out;
        Console.SetOut(yazi);
        try { Sonuc = Giris.Main(["--test"]); }
        finally { Console.SetOut(eski); }
        Satirlar = yazi.ToString().Split('\n').Select(s => s.TrimEnd('\r')).ToList();
    }

    public int Sonuc { get; }
    public List<string> Satirlar { get; }
}

public class DavranisTestleri(DavranisKosusu kosu) : IClassFixture<DavranisKosusu>
{
    public static TheoryData<string> Adlar()
    {
        var d = new Davranis();
        new PatiPusulaSektoru().Testler(d);
        var t = new TheoryData<string>();
        foreach (var (ad, _) in d.Testler) t.Add(ad);
        return t;
    }

    [Theory]
    [MemberData(nameof(Adlar))]
    public void Durum(string ad)
    {
        var satir = kosu.Satirlar.SingleOrDefault(s => s == "PASS " + ad || s.StartsWith("FAIL " + ad + ":", StringComparison.Ordinal));
        Assert.Equal("PASS " + ad, satir);
    }

    [Fact]
    public void Kosu_her_durumu_sayar_ve_basarisiz_sayisini_doner()
    {
        Assert.Equal(0, kosu.Sonuc);
        Assert.Equal($"{Adlar().Count} passed, 0 failed", kosu.Satirlar.Last(s => s.Length > 0));
    }
}
