// Pati Pusula — iş mantığı kancaları: aşı takip + stok; kısırlaştırma hakedişi / kota; kuduz gözlem;
// sahiplendirme puanı ve başvuru uyarıları.
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;
namespace PatiPusula;

public static partial class Pp
{
    /// <summary>Aşı uygulaması sonrası sonraki tarih: kuduz, leptospiroz ve iç/dış parazitte ayardaki aralık;
    /// karma aşılarda 3. dozdan sonra ya da 12 aylık ve üstü hayvanda yıllık, öncesinde seri aralığı.
    /// Parametreler ayarlardan. Saf.</summary>
    public static string? AsiSonrakiTarih(Uygulama app, string asiTuru, long dozNo, string tarih, long? yasAy = null)
    {
        // Karma aşılarda 3. doz ve sonrası ya da 12 aylık ve üstü hayvan yıllık aralığa geçer;
        // bilinmeyen yaş (null) tek başına yıllığa geçirmez. Listede olmayan türler null verir ve
        // sonraki tarih boş kalır.
        int? aralik = asiTuru switch
        {
            "kuduz" => AyarGun(app, "kuduz_gun", 365),
            "kopek_karma" => dozNo >= 3 || (yasAy is >= 12) ? AyarGun(app, "karma_yillik_gun", 365) : AyarGun(app, "karma_seri_gun", 21),
            "kedi_karma" => dozNo >= 3 || (yasAy is >= 12) ? AyarGun(app, "karma_yillik_gun", 365) : AyarGun(app, "karma_seri_gun", 21),
            "leptospiroz" => AyarGun(app, "lepto_gun", 365),
            "ic_parazit" => AyarGun(app, "ic_parazit_gun", 90),
            "dis_parazit" => AyarGun(app, "dis_parazit_gun", 30),
            _ => null,
        };
        // Boş tarihte ya da aralığı tanımsız türde hatırlatma tarihi yazılmaz; örnek: kuduz 365
        // gün ile 2024-03-01 girişi bir yıl sonrasını verir.
        return aralik is null || tarih.Length == 0 ? null : GunEkle(tarih, aralik.Value);
    }

    /// <summary>Aşı uygulaması ön-kancası: hekim onayı yetkisi (onaylıyı yalnız hekim değiştirir, onayı yalnız hekim
    /// verir) + bakımevi durumu + tür uyumu (kedi karma↛köpek, köpek karma↛kedi) + SKT ve lot stoğu + kuduz &lt; 3 ay
    /// uyarısı + sonraki tarih.</summary>
    public static Kayit AsiOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]) ?? throw new Hata("Hayvan bulunamadı.");
        var tur = M(k["asi_turu"]);
        // Onaylı kaydı hekim olmayan kullanıcı değiştiremez; iç güncellemeler (Ic) bu kontrolü
        // atlar, böylece kancaların kendi yazdıkları engellenmez.
        if (!Ic && eski is not null && eski.Bool("hekim_onay") && !Hekim(app)) throw new Hata("Hekim onaylı aşı kaydını yalnız veteriner hekim değiştirebilir.");
        // Onaylayan yalnız onay ilk kez verildiğinde yazılır; zaten onaylı kayıt yeniden
        // kaydedilince onaylayan korunur, onay kaldırılınca aşağıda temizlenir.
        if (k.Bool("hekim_onay") && eski?.Bool("hekim_onay") != true) { if (!Hekim(app)) throw new Hata("Aşı uygulamasını yalnız veteriner hekim onaylayabilir."); k["onaylayan"] = app.Kimlik.KullaniciId; }
        else if (!k.Bool("hekim_onay")) k["onaylayan"] = null;
        // Çıkış yapmış hayvan kontrolü yalnız yeni kayıtta yapılır; çıkıştan önce girilmiş
        // kayıtlar sonradan düzenlenebilir kalır.
        if (eski is null && !Ic && M(hayvan["durum"]) == "cikis_yapti") throw new Hata(HayvanAdi(hayvan) + " bakımevinde değil; uygulama girilemez.");
        if (tur == "kedi_karma" && M(hayvan["tur"]) == "kopek") throw new Hata("Kedi karma aşısı köpeğe uygulanamaz.");
        if (tur == "kopek_karma" && M(hayvan["tur"]) == "kedi") throw new Hata("Köpek karma aşısı kediye uygulanamaz.");
        var gun = Gun(k["tarih"]);
        var skt = M(k["skt"]);
        // Tarihler yyyy-aa-gg metni olarak ordinal karşılaştırılır; bu sıralama yalnız bu biçimde
        // kronolojiktir.
        if (skt != "" && string.CompareOrdinal(skt, gun) < 0) throw new Hata("Son kullanma tarihi (" + Tr.TarihBicim(skt) + ") geçmiş ürün uygulanamaz.");
        // Stok kontrolü yalnız yeni kayıtta yapılır; düzenlemede doz stoktan ikinci kez düşülmez,
        // çünkü çıkış fişi AsiSonra'da yalnız yeni kayıt için yazılır.
        if (eski is null && k.Tam("stok_kart_id") > 0)
        {
            var lot = M(k["lot_no"]);
            if (lot != "")
            {
                var satir = Lotlar(app, k.Tam("stok_kart_id")).FirstOrDefault(x => x.LotNo == lot);
                // Seçilen lotta en az bir birim kalmalıdır; lot listede hiç yoksa da aynı stok yok
                // hatası verilir.
                if (satir is null || satir.Kalan < 1) throw new Hata(Ad(app, "stok_kart", k["stok_kart_id"]) + ": " + lot + " lotunda stok yok.");
                if (satir.Skt != "" && string.CompareOrdinal(satir.Skt, gun) < 0) throw new Hata(lot + " lotunun son kullanma tarihi geçmiş (" + Tr.TarihBicim(satir.Skt) + ").");
                // Kullanıcı SKT girmediyse lotun SKT'si kayda taşınır; lotun da SKT'si yoksa alan
                // null kalır, boş metin yazılmaz.
                if (skt == "") k["skt"] = satir.Skt != "" ? satir.Skt : null;
            }
            else Fefo(app, k.Tam("stok_kart_id"), 1m, gun, true);
        }
        if (tur == "kuduz")
        {
            var yasAy = YasAy(hayvan);
            if (yasAy is < 3 && !Ic) app.Bildir("uyari", HayvanAdi(hayvan) + " 3 aydan küçük: kuduz aşısı için yaş uygun olmayabilir.");
        }
        // Doz numarası 0 ya da boş gelirse 1 sayılır; böylece karma aşının ilk dozu seri aralığını
        // alır.
        k["sonraki_tarih"] = AsiSonrakiTarih(app, tur, Math.Max(1, k.Tam("doz_no")), gun, YasAy(hayvan));
        return k;
    }

    /// <summary>Aşı uygulamasının sonrası: yeni kayıtta aynı türdeki önceki dozların takibi kapanır; stok kartı
    /// varsa tek kalemlik kullanım çıkış fişi yazılır (lot verilmediyse FEFO kalemleri) ve fiş no, lot, SKT kayda
    /// işlenir. Hekim onaylı kuduz aşısı hayvanın son kuduz aşı tarihini günceller.</summary>
    public static void AsiSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var tarih = Gun(k["tarih"]);
        if (eski is null)
        {
            // Yeni doz, aynı türdeki bu tarih ve öncesindeki diğer dozların hatırlatma takibini
            // kapatır; kendi kaydı id ile hariç tutulur. Daha ileri tarihli dozlar açık kalır.
            app.Db.Sorgu("UPDATE `asi_uygulama` SET `takip_kapandi` = 1 WHERE `hayvan_id` = ? AND `asi_turu` = ? AND `id` <> ? AND `tarih` <= ?",
                k.Tam("hayvan_id"), M(k["asi_turu"]), k.Id, tarih);
            if (k.Tam("stok_kart_id") > 0)
            {
                var lot = M(k["lot_no"]);
                // Lot verildiyse tek kalem ortalama maliyetle yazılır; verilmediyse kalemler FEFO
                // ile ön-kancadaki Fefo kontrolüyle aynı miktar ve tarihe göre seçilir.
                var fis = lot != ""
                    ? new List<Kayit> { new() { ["stok_kart_id"] = k.Tam("stok_kart_id"), ["lot_no"] = lot, ["skt"] = M(k["skt"]) != "" ? k["skt"] : null, ["miktar"] = 1m, ["birim_fiyat"] = OrtalamaMaliyet(app, k.Tam("stok_kart_id")) } }
                    : FefoKalemleri(app, k.Tam("stok_kart_id"), 1m, tarih, true);
                var fisNo = StokFisiKaydet(app, "kullanim_cikis", "asi", k.Id, Ad(app, "hayvan", k["hayvan_id"]) + " · " + app.Goster("asi_uygulama", "asi_turu", k["asi_turu"]), tarih, fis, null);
                var guncel = new Kayit { ["stok_fis_no"] = fisNo };
                // FEFO birden çok kalem dönerse kayda yalnız ilk kalemin lotu ve SKT'si işlenir.
                if (lot == "" && fis.Count > 0) { guncel["lot_no"] = fis[0]["lot_no"]; guncel["skt"] = fis[0]["skt"]; }
                app.Db.Guncelle("asi_uygulama", guncel, k.Id);
                // Kayıt kanca dışından doğrudan veritabanında güncellendiği için önbellek
                // temizlenir; yoksa ekran eski fiş no ve lotu gösterebilir.
                app.Motor.OnbellekTemizle();
            }
        }
        if (M(k["asi_turu"]) == "kuduz" && k.Bool("hekim_onay"))
        {
            var h = Bul(app, "hayvan", k["hayvan_id"]);
            // Son kuduz aşı tarihi yalnız ileri alınır; eski tarihli bir onaylı doz girildiğinde
            // daha yeni tarih ezilmez.
            if (h is not null && string.CompareOrdinal(M(h["son_kuduz_asi"]), tarih) < 0) IcGuncelle(app, "hayvan", h.Id, new Kayit { ["son_kuduz_asi"] = tarih });
        }
    }

    /// <summary>Aşı kaydı silme ön-kancası: hekim onaylı kayıt silinmez; stoktan düşülmüş kayıt (stok_fis_no
    /// dolu) silinmez — önce stok fişiyle iade.</summary>
    public static void AsiSilOnce(Kayit k, Uygulama app)
    {
        if (k.Bool("hekim_onay")) throw new Hata("Hekim onaylı aşı kaydı silinemez.");
        // Fiş no doluysa stok düşülmüştür; kaydı silmek stoğu geri vermeyeceği için iade fişi
        // istenir.
        if (M(k["stok_fis_no"]) != "") throw new Hata("Stoktan düşülmüş uygulama silinemez; stok fişiyle iade girin.");
    }

    /// <summary>Toplu aşı/parazit kaydı: seçili hayvanlara aynı tarihli doz kaydı açar — karma aşılarda doz
    /// numarası hayvan bazında +1, diğer türlerde 1. Tek transaction; yazılan sayısını döndürür.</summary>
    public static int TopluAsi(Uygulama app, IEnumerable<long> hayvanlar, string asiTuru, long stokKartId, string lot, string tarih)
    {
        var n = 0;
        // Tüm hayvanlar tek işlemde yazılır; bir hayvanın kaydı hata verirse hiçbir kayıt kalmaz.
        app.Db.Islem(() =>
        {
            foreach (var h in hayvanlar)
            {
                // Doz numarası her hayvan için ayrı hesaplanır; önceki kayıt yoksa 0+1=1 olur.
                // Karma olmayan türlerde bu değer kullanılmaz ve doz 1 yazılır.
                var sonDoz = app.Db.DegerTam("SELECT COALESCE(MAX(`doz_no`),0) FROM `asi_uygulama` WHERE `hayvan_id` = ? AND `asi_turu` = ?", h, asiTuru);
                var karmaMi = asiTuru is "kopek_karma" or "kedi_karma";
                // Her kayıt Kaydet üzerinden gider, bu yüzden AsiOnce/AsiSonra kancaları her
                // hayvan için ayrı çalışır. Hekim onayı kaydı açanın rolünden gelir.
                var taslak = new Kayit { ["hayvan_id"] = h, ["tarih"] = tarih, ["asi_turu"] = asiTuru, ["doz_no"] = karmaMi ? sonDoz + 1 : 1, ["stok_kart_id"] = stokKartId > 0 ? stokKartId : null, ["lot_no"] = M(lot).Length > 0 ? lot : null, ["hekim_onay"] = Hekim(app) ? 1 : 0 };
                app.Kaydet("asi_uygulama", taslak);
                n++;
            }
        });
        return n;
    }

    /// <summary>Klinik tarifesinden tür (kedi/köpek) ve cinsiyete göre operasyon birim bedeli.</summary>
    public static decimal KlinikTarife(Kayit klinik, string tur, string cinsiyet)
    {
        // Kedi dışındaki her tür köpek, erkek dışındaki her cinsiyet dişi tarifesinden
        // ücretlendirilir; örnek: kedi+erkek için erkek_kedi_bedel okunur.
        var hayvanTuru = tur == "kedi" ? "kedi" : "kopek";
        var cins = cinsiyet == "erkek" ? "erkek" : "disi";
        return klinik.Ondalik(cins + "_" + hayvanTuru + "_bedel");
    }

    /// <summary>Klinik operasyon ön-kancası: hakedişe girmiş kayıt değiştirilemez; klinik kullanıcısı kendi
    /// kliniğine bağlanır; yöntem–cinsiyet uyumu; protokollü klinikte sözleşme tarihleri, birim bedel, hakediş
    /// dönemi (ay) ve kota aşımı uyarısı (girişi engellemez); onay yalnız hekim; kontrol ve dikiş tarihleri ayardan.</summary>
    public static Kayit KisirOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Hakedişe girmiş ya da ödenmiş operasyon kilitlidir; yalnız iç güncellemeler bu kilidi
        // aşar.
        if (!Ic && eski is not null && M(eski["hakedis_durumu"]) is "hakedise_girdi" or "odendi") throw new Hata("Hakediş cetveline girmiş operasyon değiştirilemez.");
        if (SafRol(app) == "klinik")
        {
            var klinikler = KullaniciKlinikleri(app);
            if (klinikler.Count == 0) throw new Hata("Kullanıcınız bir protokollü kliniğe bağlı değil.");
            k["yapilan_yer"] = "protokollu_klinik";            // sunucu zorlaması — istemci alanı ezilir.
            // Klinik kullanıcısı başka bir kliniği seçemez; yetkisi olmayan seçim sessizce ilk
            // bağlı kliniğe çevrilir.
            if (!klinikler.Contains(k.Tam("klinik_id"))) k["klinik_id"] = klinikler[0];
        }
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]) ?? throw new Hata("Hayvan bulunamadı.");
        // Kısır, gözlem ve bakımevi kontrolleri yalnız yeni kayıtta yapılır; yoksa operasyonun
        // kendisinin koyduğu kısır damgası düzenlemeyi engellerdi.
        if (eski is null)
        {
            if (hayvan.Bool("kisir")) throw new Hata(HayvanAdi(hayvan) + " zaten kısırlaştırılmış; ikinci operasyon kaydı açılamaz.");
            if (AktifGozlem(app, hayvan.Id) is { } gozlem) throw new Hata("Hayvan kuduz gözleminde (bitiş " + Tr.TarihBicim(gozlem["bitis"]) + "): gözlem süresince operasyon yapılamaz.");
            if (M(hayvan["durum"]) == "cikis_yapti") throw new Hata(HayvanAdi(hayvan) + " bakımevinde değil.");
        }
        var cins = M(hayvan["cinsiyet"]);
        var yontem = M(k["yontem"]);
        // Cinsiyet boş ya da bilinmiyorsa yöntem kontrolü atlanır; yalnız açık çelişki reddedilir.
        if (yontem == "orsiektomi" && cins == "disi") throw new Hata("Orşiektomi yalnız erkek hayvana uygulanır.");
        if ((yontem == "ovariohisterektomi" || yontem == "ovariektomi") && cins == "erkek") throw new Hata("Ovariohisterektomi / ovariektomi yalnız dişi hayvana uygulanır.");
        var tarih = Gun(k["tarih"]);
        if (M(k["yapilan_yer"]) == "protokollu_klinik")
        {
            var klinik = Bul(app, "klinik", k["klinik_id"]) ?? throw new DogrulamaHatasi("klinik_id", "Protokollü klinik operasyonunda klinik seçilmelidir.");
            if (!klinik.Bool("aktif")) throw new Hata(M(klinik["unvan"]) + " aktif değil.");
            var sbit = M(klinik["sozlesme_bitis"]);
            // Sözleşme sınırları dahildir: bitiş ya da başlangıç günündeki operasyon kabul edilir.
            // Boş tarih o yönde sınır yok demektir.
            if (sbit != "" && string.CompareOrdinal(tarih, sbit) > 0) throw new Hata(M(klinik["unvan"]) + " protokolü " + Tr.TarihBicim(sbit) + " tarihinde sona erdi; yeni operasyon girilemez.");
            var sbas = M(klinik["sozlesme_baslangic"]);
            if (sbas != "" && string.CompareOrdinal(tarih, sbas) < 0) throw new Hata(M(klinik["unvan"]) + " protokolü " + Tr.TarihBicim(sbas) + " tarihinde başlıyor.");
            k["birim_bedel"] = KlinikTarife(klinik, M(hayvan["tur"]), cins);
            // Hakediş dönemi tarihin yyyy-aa kısmıdır; örnek: 2024-05-17 için 2024-05.
            k["hakedis_donemi"] = tarih.Length >= 7 ? tarih[..7] : null;
            // Durum yalnız yeni kayıtta ya da önceden kapsam dışıyken bekliyor yapılır; bekleyen
            // durum düzenlemede korunur.
            if (eski is null || M(eski["hakedis_durumu"]) is "kapsam_disi" or "") k["hakedis_durumu"] = "bekliyor";
            var kota = klinik.Tam("aylik_kota");
            // aynı klinik + aynı hakediş dönemindeki operasyon sayısı (kapsam dışı hariç).
            var sayi = app.Db.DegerTam("SELECT COUNT(*) FROM `kisirlastirma` WHERE `klinik_id` = ? AND `hakedis_donemi` = ? AND `id` <> ? AND `hakedis_durumu` <> 'kapsam_disi'", klinik.Id, M(k["hakedis_donemi"]), eski?.Id ?? 0);
            // Kota 0 ya da boşsa sınır yoktur; örnek: kota 20 ve dönemde 20 başka kayıt varsa bu
            // kayıt 21. olur ve aşım işaretlenir.
            k["kota_asimi"] = kota > 0 && sayi + 1 > kota ? 1 : 0;
            if (k.Bool("kota_asimi") && eski is null && !Ic) app.Bildir("uyari", M(klinik["unvan"]) + " için " + M(k["hakedis_donemi"]) + " kotası (" + N(kota) + ") aşıldı.");
        }
        else
        {
            // Kurum içi operasyon hakediş dışıdır; kullanıcının girdiği klinik ve bedel alanları
            // sıfırlanır.
            k["klinik_id"] = null;
            k["birim_bedel"] = 0m;
            k["hakedis_donemi"] = null;
            k["hakedis_durumu"] = "kapsam_disi";
            k["kota_asimi"] = 0;
        }
        if (k.Bool("onay") && eski?.Bool("onay") != true) { if (!Hekim(app)) throw new Hata("Operasyonu yalnız veteriner hekim onaylayabilir."); k["onaylayan"] = app.Kimlik.KullaniciId; }
        if (k.Bool("kupe_takildi") && M(k["kupe_no"]).Length == 0) throw new DogrulamaHatasi("kupe_no", "Küpe takıldıysa küpe numarası yazılmalıdır.");
        // Kontrol ve dikiş tarihleri her kayıtta operasyon tarihinden yeniden hesaplanır; elle
        // girilen değer korunmaz.
        k["postop_kontrol_tarihi"] = GunEkle(tarih, AyarGun(app, "postop_gun", 7));
        k["dikis_alma_tarihi"] = GunEkle(tarih, AyarGun(app, "dikis_gun", 10));
        return k;
    }

    /// <summary>Klinik operasyon kanca SONRASI: kısırlaştırılan hayvana kısır damgası (operasyonda ölüm hariç)
    /// ve küpe numarası; operasyonda ölümde ölüm çıkış kaydı uyarısı.</summary>
    public static void KisirSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        if (hayvan is null) return;
        var guncel = new Kayit();
        // Operasyonda ölen hayvan kısır damgası almaz; damga yalnız eklenir, bu kanca onu hiç
        // kaldırmaz.
        if (!hayvan.Bool("kisir") && M(k["komplikasyon"]) != "olum") guncel["kisir"] = 1;
        if (M(k["kupe_no"]).Length > 0 && M(hayvan["kupe_no"]) != M(k["kupe_no"])) guncel["kupe_no"] = k["kupe_no"];
        if (guncel.Count > 0) IcGuncelle(app, "hayvan", hayvan.Id, guncel);
        if (eski is null && M(k["komplikasyon"]) == "olum") app.Bildir("uyari", "Operasyonda ölüm: " + HayvanAdi(hayvan) + " için hekim kararlı ölüm çıkış kaydını girin.");
    }

    public static void KisirSilOnce(Kayit k, Uygulama app)
    {
        if (M(k["hakedis_durumu"]) is "hakedise_girdi" or "odendi") throw new Hata("Hakedişe girmiş operasyon silinemez.");
        // Silmede hayvanın kısır damgası koşulsuz kaldırılır.
        IcGuncelle(app, "hayvan", k.Tam("hayvan_id"), new Kayit { ["kisir"] = 0 });
    }

    /// <summary>Klinik kullanıcısı yalnız kendi kliniklerinin operasyon kayıtlarını görür; diğer roller süzülmez.</summary>
    public static Kosul? KisirListeKosul(Uygulama app)
    {
        if (SafRol(app) != "klinik") return null;
        var kosul = new Kosul();
        // Kullanıcının kliniği yoksa koşul boş listeyle kurulur.
        kosul.Add(IdKosulu("klinik_id", KullaniciKlinikleri(app)));
        return kosul;
    }

    /// <summary>Hayvanlar ekranı: klinik kullanıcısı yalnız kendi kliniklerinde operasyon kaydı olan hayvanları görür.</summary>
    public static Kosul? HayvanListeKosul(Uygulama app)
    {
        if (SafRol(app) != "klinik") return null;
        var klinikler = KullaniciKlinikleri(app);
        // Kliniği olmayan klinik kullanıcısı için sorgu hiç çalıştırılmaz ve boş id listesiyle
        // süzülür.
        var hayvanlar = klinikler.Count == 0 ? new List<long>() : app.Db.KolonTam("SELECT DISTINCT `hayvan_id` FROM `kisirlastirma` WHERE " + IdKosulu("klinik_id", klinikler));
        var kosul = new Kosul();
        kosul.Add(IdKosulu("id", hayvanlar));
        return kosul;
    }

    /// <summary>
    /// Sonuçlanmış ya da bitişi olmayan gözlemde kalan gün 0'dır; bitiş geçmişse negatif değer 0'a
    /// kırpılır.
    /// </summary>
    public static long KalanGun(Kayit g) => M(g["sonuc"]) != "devam" || M(g["bitis"]).Length == 0 ? 0 : Math.Max(0, GunFark(Tr.Bugun(), g["bitis"]));

    /// <summary>Gözlemin kaçıncı günü olduğu (başlangıç günü 1).</summary>
    public static long GozlemGunu(Kayit g) => GunFark(g["baslangic"], Tr.Bugun()) + 1;

    /// <summary>Gözlem kayıt kancası: bitiş <c>kuduz_gozlem_gun</c> ayarından eklenir; bakımevinde olmayan ya da
    /// açık gözlemi olan hayvana gözlem açılmaz, gözlemin hayvanı değiştirilemez. "Sağlıklı tamamlandı" bitiş
    /// tarihi dolmadan, şüpheli sonuç / gözlemde ölüm numune bilgisi olmadan girilemez.</summary>
    public static Kayit GozlemOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]) ?? throw new Hata("Hayvan bulunamadı.");
        // Bitiş her kayıtta başlangıçtan yeniden hesaplanır; başlangıç düzenlenirse bitiş de
        // kayar. Örnek: 10 gün ile 1'inde başlayan gözlem 11'inde biter.
        k["bitis"] = GunEkle(k["baslangic"], AyarGun(app, "kuduz_gozlem_gun", 10));
        if (eski is null)
        {
            if (M(hayvan["durum"]) == "cikis_yapti") throw new Hata(HayvanAdi(hayvan) + " bakımevinde değil; gözlem açılamaz.");
            if (AktifGozlem(app, hayvan.Id) is { } acik) throw new Hata("Bu hayvanın açık bir kuduz gözlemi var: " + M(acik["gozlem_no"]) + ".");
        }
        else if (k.Tam("hayvan_id") != eski.Tam("hayvan_id")) throw new Hata("Gözlemin hayvanı değiştirilemez.");
        var sonuc = M(k["sonuc"]);
        // Sağlıklı tamamlandı sonucu bitiş gününün kendisinde girilebilir; karşılaştırma bitişten
        // önceki günleri reddeder.
        if (sonuc == "saglikli_tamamlandi" && string.CompareOrdinal(Tr.Bugun(), M(k["bitis"])) < 0) throw new Hata("Gözlem süresi " + Tr.TarihBicim(k["bitis"]) + " tarihinde doluyor; 'sağlıklı tamamlandı' sonucu süre dolmadan girilemez.");
        if ((sonuc == "supheli_numune_gonderildi" || sonuc == "gozlemde_oldu") && M(k["numune_bilgisi"]).Length == 0) throw new DogrulamaHatasi("numune_bilgisi", "Şüpheli sonuçta ve gözlemde ölümde numune bilgisi zorunludur.");
        return k;
    }

    /// <summary>Gözlem kancası SONRASI: gözlem sürerken hayvan durumu "kuduz_gozlemde" yapılır ve mevcut kafes
    /// kuduz gözlem tipinde değilse boş bir gözlem kafesine transfer yazılır (boş yoksa uyarı). Gözlem
    /// sonuçlanınca sağlıklı hayvan barınakta'ya döner; ölüm ve şüpheli sonuçta uyarı verilir.</summary>
    public static void GozlemSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        // Çıkış yapmış hayvanın durumu ve kafesi gözlem kaydıyla değiştirilmez.
        if (hayvan is null || M(hayvan["durum"]) == "cikis_yapti") return;
        var sonuc = M(k["sonuc"]);
        if (sonuc == "devam")
        {
            if (M(hayvan["durum"]) != "kuduz_gozlemde") IcGuncelle(app, "hayvan", hayvan.Id, new Kayit { ["durum"] = "kuduz_gozlemde" });
            var kafes = Bul(app, "kafes", hayvan["mevcut_kafes_id"]);
            if (kafes is null || M(kafes["tur"]) != "kuduz_gozlem")
            {
                var bos = UygunKafesler(app, M(hayvan["tur"]), "kuduz_gozlemde", null, 0).FirstOrDefault();
                if (bos is not null)
                {
                    // Transfer iç bağlamda ve sessiz seçenekle kaydedilir; böylece transfer
                    // kaydının kendi kontrolleri ve bildirimleri bu akışı kesmez.
                    IcIcinde(() => app.Kaydet("kafes_transfer", new Kayit { ["hayvan_id"] = hayvan.Id, ["yeni_kafes_id"] = bos.Id, ["tarih_saat"] = Tr.Simdi(), ["neden"] = "kuduz_gozlem", ["gerekce"] = M(k["gozlem_no"]) }, null, null, KaydetSecenek.SessizSecenek));
                    app.Bildir("bilgi", HayvanAdi(hayvan) + " kuduz gözlem kafesine (" + M(bos["kod"]) + ") taşındı.");
                }
                else app.Bildir("uyari", "Boş kuduz gözlem kafesi yok: " + HayvanAdi(hayvan) + " gözlem kafesine taşınmalı.");
            }
        }
        if (sonuc != "devam")
        {
            // Sonuç bildirimleri ve durum dönüşü yalnız devamdan sonuca geçişte ya da doğrudan
            // sonuçlu yeni kayıtta bir kez yapılır; sonuçlu kaydın düzenlenmesi tekrar tetiklemez.
            if (M(eski?["sonuc"]) == "devam" || eski is null)
            {
                // Hayvan yalnız hâlâ gözlem durumundaysa barınakta'ya döner; başka bir duruma
                // geçmişse ezilmez.
                if (sonuc == "saglikli_tamamlandi" && M(hayvan["durum"]) == "kuduz_gozlemde") IcGuncelle(app, "hayvan", hayvan.Id, new Kayit { ["durum"] = "barinakta" });
                if (sonuc == "gozlemde_oldu") app.Bildir("uyari", "Gözlemde ölüm: hekim kararlı ölüm çıkış kaydını numune bilgisiyle girin.");
                if (sonuc == "supheli_numune_gonderildi") app.Bildir("uyari", "Şüpheli sonuç: sağlık kuruluşu ve il / ilçe tarım müdürlüğü bildirimlerini işaretleyin.");
            }
        }
    }

    /// <summary>Gözlem silme ön-kancası: sonuçlanmış kayıt silinmez; açık gözlemi silerken hayvan
    /// kuduz gözlem durumundaysa barınakta'ya döner.</summary>
    public static void GozlemSilOnce(Kayit k, Uygulama app)
    {
        if (M(k["sonuc"]) != "devam") throw new Hata("Sonuçlanmış kuduz gözlem kaydı silinemez.");
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        if (hayvan is not null && M(hayvan["durum"]) == "kuduz_gozlemde") IcGuncelle(app, "hayvan", hayvan.Id, new Kayit { ["durum"] = "barinakta" });
    }

    /// <summary>Günlük kontrol: gözlemin kontrol notuna bugünün tarihli, gün numaralı satırını ekler.</summary>
    public static void GozlemKontrolEkle(Uygulama app, long gozlemId, string? @not)
    {
        var g = Bul(app, "kuduz_gozlem", gozlemId) ?? throw new Hata("Gözlem bulunamadı.");
        // Gün numarası başlangıç günü 1 sayılarak hesaplanır; not boşsa varsayılan kontrol metni
        // yazılır.
        var satir = Tr.TarihBicim(Tr.Bugun()) + " (" + N(GozlemGunu(g)) + ". gün): " + (M(@not).Length > 0 ? M(@not) : "Kontrol edildi, kuduz belirtisi yok.");
        var mevcut = M(g["gunluk_kontrol_notu"]);
        app.Kaydet("kuduz_gozlem", new Kayit { ["gunluk_kontrol_notu"] = mevcut == "" ? satir : mevcut + "\n" + satir }, gozlemId);
    }

    /// <summary>
    /// Bugünün kontrolü, notta bugünün biçimlenmiş tarihinin geçmesine bakılarak anlaşılır; bu
    /// yüzden bu tarihi içeren elle yazılmış bir metin de kontrol sayılır.
    /// </summary>
    public static bool GozlemBugunKontrolEdildi(Kayit g) => M(g["gunluk_kontrol_notu"]).Contains(Tr.TarihBicim(Tr.Bugun()), StringComparison.Ordinal);

    /// <summary>Başvuru puan kuralı (p_* ayarları): kendi evi/izinli kira 20, kısırlaştırma 15, veteriner 10,
    /// deneyim 15, günlük yalnız ≤ eşik saat 15, taşınma yok 10, müstakil konut ya da küçük hayvan 10,
    /// çocuk uyumu 5; en çok 100. ≥70 uygun, ≥50 görüşme, altı dikkat; izinsiz kira ayrıca işaretlenir. Saf.</summary>
    public static Puan BasvuruPuani(Uygulama app, Kayit b, Kayit? hayvan = null)
    {
        var dokum = new List<(string Ad, int Puan, int Maks)>();
        int A(string anahtar, int varsayilan) => (int)app.SektorAyarTam(anahtar, varsayilan);
        void Ekle(string ad, bool kosul, int agirlik) => dokum.Add((ad, kosul ? agirlik : 0, agirlik));
        Ekle("Kendi evi ya da ev sahibi izinli", M(b["ev_durumu"]) is "kendi_evi" or "kirada_izin_var", A("p_ev", 20));
        Ekle("Kısırlaştırmayı kabul ediyor", b.Bool("kisirlastirma_kabul"), A("p_kisir", 15));
        Ekle("Veteriner takibini kabul ediyor", b.Bool("veteriner_takip_kabul"), A("p_veteriner", 10));
        Ekle("Hayvan deneyimi var", M(b["deneyim"]) != "" && M(b["deneyim"]) != "yok", A("p_deneyim", 15));
        // Eşik dahildir; yalnız kalma saati boşsa 0 okunup puan verileceği varsayılır.
        Ekle("Günlük yalnız kalma ≤ " + N(A("yalniz_saat_esik", 6)) + " saat", b.Tam("gunluk_yalniz_saat") <= A("yalniz_saat_esik", 6), A("p_yalniz", 15));
        Ekle("Yakında taşınma planı yok", !b.Bool("tasinma_plani"), A("p_tasinma", 10));
        // Ağırlığı 0 ya da bilinmeyen hayvan küçük sayılmaz; yalnız 0 ile 15 kg arası puan alır.
        Ekle("Müstakil konut ya da küçük hayvan (<15 kg)", M(b["konut_tipi"]) is "mustakil" or "bahceli_mustakil" || (hayvan is not null && hayvan.Ondalik("agirlik_kg") is > 0 and < 15), A("p_konut", 10));
        Ekle("Çocuk yok ya da hayvan çocukla uyumlu", !b.Bool("cocuk_var") || (hayvan?.Bool("cocukla_uyumlu") ?? false), A("p_cocuk", 5));
        // Ayarlarla ağırlıklar artırılsa da toplam 100'de kırpılır; döküm ise kırpılmamış kalem
        // puanlarını taşır.
        var toplam = Math.Min(100, dokum.Sum(d => d.Puan));
        var band = toplam >= 70 ? "uygun" : toplam >= 50 ? "gorusme" : "dikkat";
        return new Puan(toplam, band, M(b["ev_durumu"]) == "kirada_izin_yok", dokum);
    }

    /// <summary>Son 1 yıl (365 gün) aynı TCKN'li aktif sahiplenme adedi (haric = düzenlenen kayıt).</summary>
    public static long SonYilSahiplenme(Uygulama app, object? tckn, long haric = 0)
        => M(tckn).Length == 0 ? 0 : app.Db.DegerTam("SELECT COUNT(*) FROM `sahiplendirme` WHERE `sahiplenen_tckn` = ? AND `tarih` >= ? AND `durum` <> 'iptal' AND `id` <> ?", M(tckn), GunOnce(365), haric);

    /// <summary>Başvuru uyarıları (karar, ret DEĞİL): kara listede · yaş &lt; 18 · yasaklı ırk (5199/14) ·
    /// 12 ayda ≥ eşik sahiplenme · ev sahibi izni yok (ret önerisi).</summary>
    public static List<string> BasvuruUyarilari(Uygulama app, Kayit b, Kayit? hayvan)
    {
        var u = new List<string>();
        if (KaraListede(app, b["tckn"])) u.Add("Kara listede");
        if (Yas(b["dogum_tarihi"]) is < 18) u.Add("18 yaşından küçük");
        if (hayvan is not null && YasakliIrk(app, hayvan["irk"])) u.Add("Yasaklı ırk (5199/14)");
        var esik = app.SektorAyarTam("coklu_sahiplenme_esik", 2L);
        // Düzenlenen kayıt dışlanmaz, bu yüzden kayıtlı bir sahiplenme kendi sayısına dahil
        // olabilir.
        var sayi = SonYilSahiplenme(app, b["tckn"]);
        if (sayi >= esik) u.Add("12 ayda " + N(sayi) + " sahiplenme");
        if (M(b["ev_durumu"]) == "kirada_izin_yok") u.Add("Ev sahibi izni yok (ret önerisi)");
        return u;
    }
}
