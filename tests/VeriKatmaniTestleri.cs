using CY.Veri;
using PatiPusula;
using Xunit;

namespace PatiPusula.Tests;

/// <summary>The data layer's rules that the jobs rest on and that no behaviour case reaches on its own.</summary>
public sealed class VeriKatmaniTestleri : IDisposable
{
    readonly string _klasor = Path.Combine(Path.GetTempPath(), "pp-veri-" + Guid.NewGuid().ToString("N"));
    readonly Uygulama _app;

    public VeriKatmaniTestleri() { _app = new Uygulama(new PatiPusulaSektoru(), _klasor); }

    public void Dispose() { _app.Dispose(); try { Directory.Delete(_klasor, true); } catch (IOException) { } }

    long Tesis(string kod, int aktif = 1) =>
        _app.Kaydet("tesis", new Kayit { ["kod"] = kod, ["ad"] = "Tesis " + kod, ["tur"] = "gecici_bakimevi", ["aktif"] = aktif });

    [Fact]
    public void Guncelleme_verilen_alanlari_kayitli_kayda_isler_ve_null_alani_temizler()
    {
        long id = Tesis("A");
        _app.Kaydet("tesis", new Kayit { ["ad"] = "Yeni ad", ["tur"] = null }, id);
        var k = _app.Bul("tesis", id)!;
        Assert.Equal("A", k["kod"]);
        Assert.Equal("Yeni ad", k["ad"]);
        Assert.Null(k["tur"]);
        Assert.Throws<Hata>(() => _app.Kaydet("tesis", new Kayit { ["ad"] = "x" }, 999_999));
    }

    [Fact]
    public void Kosul_islecleri_listeler_null_ve_ham_parcalar()
    {
        Tesis("K1"); Tesis("K2", 0); var k3 = Tesis("K3");
        _app.Kaydet("tesis", new Kayit { ["tur"] = null }, k3);
        Assert.Equal(2, _app.Say("tesis", new Kosul { ["kod"] = new[] { "K1", "K3", "YOK" } }));
        Assert.Equal(1, _app.Say("tesis", new Kosul { ["kod !="] = new[] { "K1", "K3" } }));
        Assert.Equal(0, _app.Say("tesis", new Kosul { ["kod"] = Array.Empty<string>() }));
        Assert.Equal(1, _app.Say("tesis", new Kosul { ["tur"] = null }));
        Assert.Equal(2, _app.Say("tesis", new Kosul { ["tur !="] = null }));
        Assert.Equal(2, _app.Say("tesis", new Kosul { ["kod >="] = "K2", ["kod <="] = "K3" }));
        Assert.Equal(1, _app.Say("tesis", new Kosul { { "aktif", 1 }, "`kod` <> 'K1'" } + new Kosul { ["kod <"] = "K9" }));
        var sira = _app.Listele("tesis", null, "kod DESC").Select(t => t.Metin("kod"));
        Assert.Equal(new[] { "K3", "K2", "K1" }, sira);
    }

    [Fact]
    public void Kullanici_belirteci_oturumdaki_kullaniciyla_eslesir()
    {
        long a = _app.KullaniciOlustur("A", "a@test.local", "Deneme1234", "saha_ekibi");
        long b = _app.KullaniciOlustur("B", "b@test.local", "Deneme1234", "saha_ekibi");
        _app.Kaydet("ihbar", new Kayit { ["tarih_saat"] = Tr.Simdi(), ["durum"] = "atandi", ["atanan_personel"] = b, ["aciliyet"] = "normal" });
        _app.Kimlik.OturumAc(a);
        Assert.Equal(0, _app.Say("ihbar", new Kosul { ["atanan_personel"] = ":kullanici" }));
        _app.Kimlik.OturumAc(b);
        Assert.Equal(1, _app.Say("ihbar", new Kosul { ["atanan_personel"] = ":kullanici" }));
    }

    [Fact]
    public void Numaralar_yil_icinde_sirayla_verilir_elle_verilen_korunur()
    {
        long tesis = Tesis("N");
        long Kafes(string? qr) => _app.Kaydet("kafes", new Kayit { ["kod"] = "N-" + Guid.NewGuid().ToString("N")[..6], ["tesis_id"] = tesis, ["kapasite"] = 1, ["qr_kod"] = qr });
        var yil = Saat.Bugun.Year;
        var k1 = _app.Bul("kafes", Kafes(null))!; var k2 = _app.Bul("kafes", Kafes("ELLE")); var k3 = _app.Bul("kafes", Kafes(null))!;
        Assert.Equal($"KF-{yil}-00001", k1["qr_kod"]);
        Assert.Equal("ELLE", k2!["qr_kod"]);
        Assert.Equal($"KF-{yil}-00002", k3["qr_kod"]);
    }

    [Fact]
    public void Soru_isaretleri_sirayla_baglanir_tirnak_icindekiler_degil()
    {
        long id = Tesis("B?");
        Assert.Equal(id, _app.Db.DegerTam("SELECT `id` FROM `tesis` WHERE `kod` = ? AND `ad` <> '?' AND `aktif` = ?", "B?", 1));
        Assert.Equal("real", _app.Db.DegerMetin("SELECT typeof(?)", 45.25m));
        Assert.Equal("integer", _app.Db.DegerMetin("SELECT typeof(?)", true));
        Assert.Equal(45.25m, _app.Db.DegerOndalik("SELECT ? * 1.0", 45.25m));
        Assert.Null(_app.Db.DegerMetin("SELECT `ad` FROM `tesis` WHERE `id` = ?", -1));
        Assert.Throws<InvalidOperationException>(() => _app.Db.DegerTam("SELECT ?", 1, 2));
    }

    [Fact]
    public void Ic_ice_islem_ic_hatada_yalniz_icini_geri_alir_dis_hatada_hepsini()
    {
        _app.Db.Islem(() =>
        {
            Tesis("D1");
            try { _app.Db.Islem(() => { Tesis("D2"); throw new Hata("iç"); }); } catch (Hata) { }
        });
        Assert.Equal(1, _app.Say("tesis", new Kosul { ["kod"] = new[] { "D1", "D2" } }));
        Assert.Throws<Hata>(() => _app.Db.Islem(() => { Tesis("D3"); _app.Db.Islem(() => Tesis("D4")); throw new Hata("dış"); }));
        Assert.Equal(0, _app.Say("tesis", new Kosul { ["kod"] = new[] { "D3", "D4" } }));
    }
}
