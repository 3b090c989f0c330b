/*
 * Exercises the data layer on a fresh database for each test. It covers partial updates through
 * Kaydet, the Kosul filter operators, the :kullanici token, yearly numbering, positional ? binding
 * in raw SQL and nested Db.Islem rollback. It also covers the stock rules that tie exam lines and
 * stock slips to lot balances. Each test builds its own Uygulama in a unique temp folder and
 * disposes it before deleting that folder. The helpers Tesis and Amoksisilin seed the rows the
 * tests query.
 */
using CY.Veri;
using PatiPusula;
using Xunit;

namespace PatiPusula.Tests;

/// <summary>The data layer's rules that the jobs rest on and that no behaviour case reaches on its own, and saves
/// sent as the record forms send them.</summary>
public sealed class VeriKatmaniTestleri : IDisposable
{
    /// <summary>
    /// xunit creates a new instance per test, so every test gets its own folder and database.
    /// </summary>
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
        // Updating with an id is expected to change only the given fields: kod stays "A". A field
        // passed as null is cleared.
        _app.Kaydet("tesis", new Kayit { ["ad"] = "Yeni ad", ["tur"] = null }, id);
        var k = _app.Bul("tesis", id)!;
        Assert.Equal("A", k["kod"]);
        Assert.Equal("Yeni ad", k["ad"]);
        Assert.Null(k["tur"]);
        // Updating an id with no row throws Hata rather than inserting.
        Assert.Throws<Hata>(() => _app.Kaydet("tesis", new Kayit { ["ad"] = "x" }, 999_999));
    }

    [Fact]
    public void Kosul_islecleri_listeler_null_ve_ham_parcalar()
    {
        // Rows: K1 active with a type, K2 inactive, and K3 whose type is cleared to null on the
        // next line.
        Tesis("K1"); Tesis("K2", 0); var k3 = Tesis("K3");
        _app.Kaydet("tesis", new Kayit { ["tur"] = null }, k3);
        // An array value matches any listed code; "YOK" matches nothing, so the count is 2. With
        // "!=", only K2 is left, so the count is 1.
        Assert.Equal(2, _app.Say("tesis", new Kosul { ["kod"] = new[] { "K1", "K3", "YOK" } }));
        Assert.Equal(1, _app.Say("tesis", new Kosul { ["kod !="] = new[] { "K1", "K3" } }));
        // An empty array matches no row. A null value matches only null (K3), and "!= null"
        // matches K1 and K2.
        Assert.Equal(0, _app.Say("tesis", new Kosul { ["kod"] = Array.Empty<string>() }));
        Assert.Equal(1, _app.Say("tesis", new Kosul { ["tur"] = null }));
        Assert.Equal(2, _app.Say("tesis", new Kosul { ["tur !="] = null }));
        // Range operators on text: K2 and K3 fall between "K2" and "K3".
        Assert.Equal(2, _app.Say("tesis", new Kosul { ["kod >="] = "K2", ["kod <="] = "K3" }));
        // The first Kosul mixes a keyed pair with a raw SQL string, and + joins two Kosul. aktif=1
        // drops K2 and the raw part drops K1, leaving K3.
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
        // ":kullanici" is expected to stand for the signed-in user's id. The report is assigned to
        // b, so a sees 0 and b sees 1.
        Assert.Equal(0, _app.Say("ihbar", new Kosul { ["atanan_personel"] = ":kullanici" }));
        _app.Kimlik.OturumAc(b);
        Assert.Equal(1, _app.Say("ihbar", new Kosul { ["atanan_personel"] = ":kullanici" }));
    }

    [Fact]
    public void Numaralar_yil_icinde_sirayla_verilir_elle_verilen_korunur()
    {
        long tesis = Tesis("N");
        // Each cage gets a random code so saves do not repeat a code. A null qr_kod leaves the
        // number to be generated.
        long Kafes(string? qr) => _app.Kaydet("kafes", new Kayit { ["kod"] = "N-" + Guid.NewGuid().ToString("N")[..6], ["tesis_id"] = tesis, ["kapasite"] = 1, ["qr_kod"] = qr });
        var yil = Saat.Bugun.Year;
        var k1 = _app.Bul("kafes", Kafes(null))!; var k2 = _app.Bul("kafes", Kafes("ELLE")); var k3 = _app.Bul("kafes", Kafes(null))!;
        // Generated numbers read KF-year-five digits. The manual "ELLE" is kept and does not use
        // up a number, so the third cage gets 00002.
        Assert.Equal($"KF-{yil}-00001", k1["qr_kod"]);
        Assert.Equal("ELLE", k2!["qr_kod"]);
        Assert.Equal($"KF-{yil}-00002", k3["qr_kod"]);
    }

    [Fact]
    public void Soru_isaretleri_sirayla_baglanir_tirnak_icindekiler_degil()
    {
        long id = Tesis("B?");
        // The '?' inside quotes stays literal. The two bare ? bind "B?" and 1 in order, even
        // though the bound value itself contains a ?.
        Assert.Equal(id, _app.Db.DegerTam("SELECT `id` FROM `tesis` WHERE `kod` = ? AND `ad` <> '?' AND `aktif` = ?", "B?", 1));
        // A decimal is bound as SQLite real and a bool as integer. 45.25 survives the round trip.
        Assert.Equal("real", _app.Db.DegerMetin("SELECT typeof(?)", 45.25m));
        Assert.Equal("integer", _app.Db.DegerMetin("SELECT typeof(?)", true));
        Assert.Equal(45.25m, _app.Db.DegerOndalik("SELECT ? * 1.0", 45.25m));
        // A query with no row gives null. More arguments than placeholders throws
        // InvalidOperationException.
        Assert.Null(_app.Db.DegerMetin("SELECT `ad` FROM `tesis` WHERE `id` = ?", -1));
        Assert.Throws<InvalidOperationException>(() => _app.Db.DegerTam("SELECT ?", 1, 2));
    }

    [Fact]
    public void Ic_ice_islem_ic_hatada_yalniz_icini_geri_alir_dis_hatada_hepsini()
    {
        // The inner failure is caught. Only D2 is rolled back and D1 is kept, so the count is 1.
        _app.Db.Islem(() =>
        {
            Tesis("D1");
            try { _app.Db.Islem(() => { Tesis("D2"); throw new Hata("iç"); }); } catch (Hata) { }
        });
        Assert.Equal(1, _app.Say("tesis", new Kosul { ["kod"] = new[] { "D1", "D2" } }));
        // An outer failure rolls back D3 and also D4, even though D4's inner block finished.
        Assert.Throws<Hata>(() => _app.Db.Islem(() => { Tesis("D3"); _app.Db.Islem(() => Tesis("D4")); throw new Hata("dış"); }));
        Assert.Equal(0, _app.Say("tesis", new Kosul { ["kod"] = new[] { "D3", "D4" } }));
    }

    /// <summary>Stock card "Amoksisilin" with lot AM-01 (expiry in 300 days) of 100.</summary>
    long Amoksisilin()
    {
        // Stock starts at 100 in one lot, whose expiry is 300 days ahead.
        long kart = _app.Kaydet("stok_kart", new Kayit { ["kod"] = "AMX", ["ad"] = "Amoksisilin", ["kategori"] = "ilac", ["birim"] = "adet" });
        _app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "satin_alma_giris", ["tarih"] = Tr.Bugun() }, null,
            [new() { ["stok_kart_id"] = kart, ["lot_no"] = "AM-01", ["skt"] = Pp.GunEkle(Tr.Bugun(), 300), ["miktar"] = 100m, ["birim_fiyat"] = 2m }]);
        return kart;
    }

    [Fact]
    public void Onayli_muayene_kaleminin_uygulanan_miktari_plana_karsi_denetlenir()
    {
        long kart = Amoksisilin();
        long hayvan = _app.Kaydet("hayvan", new Kayit { ["ad"] = "Karabaş", ["tur"] = "kopek", ["cinsiyet"] = "erkek" });
        var muayene = new Kayit { ["hayvan_id"] = hayvan, ["tarih_saat"] = Tr.Simdi(), ["muayene_turu"] = "tedavi", ["onay_durumu"] = "hekim_onayli" };
        List<Kayit> Kalem(decimal uygulanan) =>
            [new() { ["stok_kart_id"] = kart, ["doz"] = 1m, ["gunde_kez"] = 2, ["gun_sayisi"] = 5, ["baslangic"] = Tr.Bugun(), ["uygulanan_miktar"] = uygulanan }];
        // Plan: dose 1 × 2 a day × 5 days = 10. Applying 10 is accepted and takes 10 from stock:
        // 100 − 10 = 90.
        long m = _app.Kaydet("muayene", muayene, null, Kalem(10m));
        Assert.Equal(10m, _app.Kalemler("muayene", m)[0].Ondalik("toplam_miktar"));
        Assert.Equal(90m, Pp.Mevcut(_app, kart));
        // Applying 11 exceeds the planned 10, so the approved exam line is refused.
        Assert.Throws<Hata>(() => _app.Kaydet("muayene", muayene, null, Kalem(11m)));
    }

    [Fact]
    public void Skt_vermeyen_yanlis_veren_ya_da_lotsuz_cikis_kalemi_lot_bakiyelerini_stokla_esit_tutar()
    {
        long kart = Amoksisilin();
        void Cikis(string tur, string? lot, decimal miktar, string? skt = null, long? kartId = null) => _app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = tur, ["tarih"] = Tr.Bugun() }, null,
            [new() { ["stok_kart_id"] = kartId ?? kart, ["lot_no"] = lot, ["skt"] = skt, ["miktar"] = miktar }]);
        // The exits are 2 with no lot, 5 from AM-01 with no expiry, and 1 from AM-01 with an
        // expiry that does not match its 300 days. That is 8 in total: 100 − 8 = 92. The lot
        // balances must add up to the same 92.
        Cikis("kullanim_cikis", null, 2m);
        Cikis("fire_imha", "AM-01", 5m);
        Cikis("fire_imha", "AM-01", 1m, Pp.GunEkle(Tr.Bugun(), 10));
        Assert.Equal(92m, Pp.Mevcut(_app, kart));
        Assert.Equal(92m, Pp.Lotlar(_app, kart).Sum(l => l.Kalan));
        // 93 is more than the 92 left, so the exit throws.
        Assert.Throws<Hata>(() => Cikis("fire_imha", "AM-01", 93m));
        // A supply bought with an expiry and no lot: the exit takes that expiry once and is saved.
        long eldiven = _app.Kaydet("stok_kart", new Kayit { ["kod"] = "ELD", ["ad"] = "Eldiven", ["kategori"] = "tibbi_sarf", ["birim"] = "kutu" });
        _app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "satin_alma_giris", ["tarih"] = Tr.Bugun() }, null,
            [new() { ["stok_kart_id"] = eldiven, ["skt"] = Pp.GunEkle(Tr.Bugun(), 200), ["miktar"] = 10m, ["birim_fiyat"] = 3m }]);
        Cikis("kullanim_cikis", null, 4m, null, eldiven);
        Assert.Equal(6m, Pp.Lotlar(_app, eldiven).Single().Kalan);
    }

    [Fact]
    public void Ayni_kartin_iki_kalemi_bir_lotu_iki_kez_dusmez_fisin_turu_kalemleriyle_de_degismez()
    {
        long kart = Amoksisilin();
        Kayit Giris(string lot, int gun) => new() { ["stok_kart_id"] = kart, ["lot_no"] = lot, ["skt"] = Pp.GunEkle(Tr.Bugun(), gun), ["miktar"] = 5m, ["birim_fiyat"] = 2m };
        _app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "satin_alma_giris", ["tarih"] = Tr.Bugun() }, null, [Giris("AM-02", 30)]);
        // Stock is AM-01 100 (300 days) and AM-02 5 (30 days). Two lines of 3 take 6: all 5 from
        // AM-02, then 1 from AM-01. AM-02 is not drawn twice, and an emptied lot no longer appears
        // in the list.
        Pp.StokFisiOlustur(_app, "kullanim_cikis", "elle", 0, "", Tr.Bugun(), [(kart, 3m), (kart, 3m)], "");
        Assert.Equal([("AM-01", 99m)], Pp.Lotlar(_app, kart).Select(l => (l.LotNo, l.Kalan)));
        long fis = _app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "satin_alma_giris", ["tarih"] = Tr.Bugun() }, null, [Giris("AM-01", 300)]);
        // Re-saving the entry slip as an exit, with its own lines, is refused.
        Assert.Throws<Hata>(() => _app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "kullanim_cikis" }, fis, _app.Kalemler("stok_hareket", fis)));
    }

    [Fact]
    public void Formdan_gelen_bakim_kaydi_zamani_ve_oturumdaki_personeli_alir()
    {
        long kullanici = _app.KullaniciOlustur("Yönetici", "y@test.local", "Deneme1234", Kimlik.YoneticiRolu);
        _app.Kimlik.OturumAc(kullanici);
        long kafes = _app.Kaydet("kafes", new Kayit { ["kod"] = "A-01", ["tesis_id"] = Tesis("B"), ["kapasite"] = 1 });
        // The form sends neither kayit_zamani nor personel. The save is expected to fill in a
        // timestamp and the signed-in user's id.
        long id = _app.Kaydet("gunluk_bakim", new Kayit { ["tarih"] = Tr.Bugun(), ["vardiya"] = "sabah", ["kafes_id"] = kafes, ["sorun_var"] = 1, ["sorun_turu"] = "kavga" });
        var bakim = _app.Bul("gunluk_bakim", id)!;
        Assert.NotEmpty(bakim.Metin("kayit_zamani"));
        Assert.Equal(kullanici, bakim.Tam("personel"));
    }
}
