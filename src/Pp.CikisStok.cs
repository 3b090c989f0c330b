/*
 * Validates and applies animal exit records, and derives stock balances per card from movement
 * lines grouped by lot and expiry. CikisOnce rejects or completes an exit record, taking a
 * different path for a new record (eski null) and for a correction. CikisSonra then updates the
 * animal, its vaccine follow-ups, any rabies observation and open adoption applications, while
 * CikisSilOnce and CikisSilSonra guard and partly reverse a deletion. On the stock side, Lotlar
 * and Mevcut sum movements, Fefo allocates a quantity across lots in expiry order, and
 * StokFisiOlustur builds a multi-line slip that StokFisiKaydet writes. StokYenile stores the
 * derived totals back onto the card row.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

using CY.Arayuz;
using CY.Veri;

namespace PatiPusula;

public static partial class Pp
{
    /// <summary>Çıkış kaydı öncesi denetim.</summary>
    public static Kayit CikisOnce(Kayit k, Kayit eski, Uygulama app)
    {
        // The animal row is needed by both paths below for its status, location, neuter, vaccine
        // and microchip checks, so a missing animal stops everything.
        Kayit hayvan = Bul(app, "hayvan", k["hayvan_id"]) ?? throw new Hata("Hayvan bulunamadı.");
        string tur = M(k["cikis_turu"]);
        bool olumVeyaOtanazi = tur is "olum" or "otanazi";

        // A non-null eski means an existing exit is being corrected; the checks in the else branch
        // apply only to new exits.
        if (eski != null)
        {
            // Düzeltme: ölüm / ötanazi ve sahiplendirme çıkışlarının türü değiştirilemez
            string eskiTur = M(eski["cikis_turu"]);
            if (k.Tam("hayvan_id") != eski.Tam("hayvan_id"))
                throw new Hata("Çıkış kaydının hayvanı değiştirilemez.");
            // Example: olum to kacma is rejected, and kacma to sahiplendirme is rejected, but
            // kacma to olum passes here and then still needs Hekim on the next check.
            if (eskiTur != tur && ((eskiTur is "olum" or "otanazi" or "sahiplendirme") || tur == "sahiplendirme"))
                throw new Hata("Bu çıkışın türü değiştirilemez.");
            if (eskiTur != tur && olumVeyaOtanazi && !Ic && !Hekim(app))
                throw new Hata("Ölüm / ötanazi kaydını yalnız veteriner hekim girebilir.");
            // This applies to every correction of a death or euthanasia record, even one that
            // keeps the same type, unless Ic is true.
            if (eskiTur is "olum" or "otanazi" && !Ic && !Yonetici(app))
                throw new Hata("Ölüm ve ötanazi kaydı yalnız yönetici tarafından, hekim onayıyla düzeltilebilir; eski değerler işlem kaydında saklanır.");
        }
        else
        {
            // Blocks a second exit while the animal is already marked as out.
            if (M(hayvan["durum"]) == "cikis_yapti")
                throw new Hata(HayvanAdi(hayvan) + " zaten bakımevinde değil.");
            if (tur == "sahiplendirme" && !Ic)
                throw new Hata("Sahiplendirme çıkışı sözleşme kaydedilince kendiliğinden oluşur.");

            // kabul sonrası zaman
            Kayit son = SonKabul(app, hayvan.Id);
            // This is an ordinal string comparison, so it orders correctly only while both
            // timestamps use the same sortable text format.
            if (son != null && string.CompareOrdinal(M(k["tarih_saat"]), M(son["tarih_saat"])) < 0)
                throw new Hata("Çıkış zamanı son kabulden (" + Tr.TarihSaatBicim(son["tarih_saat"]) + ") önce olamaz.");

            // kuduz gözlemi
            Kayit gozlem = AktifGozlem(app, hayvan.Id);
            // While an observation is active, every other type is refused, including otanazi.
            if (gozlem != null && !(tur is "kacma" or "olum"))
                throw new Hata("Hayvan kuduz gözleminde (bitiş " + Tr.TarihBicim(gozlem["bitis"]) + "): gözlem süresince yalnız ölüm ya da kaçma çıkışı girilebilir.");
            // DogrulamaHatasi ties the message to a single field rather than to the whole record.
            if (gozlem != null && tur == "olum" && M(k["numune_bilgisi"]).Length == 0)
                throw new DogrulamaHatasi("numune_bilgisi", "Kuduz gözlemindeki ölümde numune bilgisi zorunludur.");

            if (olumVeyaOtanazi && !Ic && !Hekim(app))
                throw new Hata("Ölüm / ötanazi kaydını yalnız veteriner hekim girebilir.");
        }

        // Ölüm / ötanazi — karar bilgisi zorunlu
        if (olumVeyaOtanazi)
        {
            // All missing decision fields are collected first so that one error reports every one
            // of them together.
            var yanlis = new Dictionary<string, string>(StringComparer.Ordinal);
            if (M(k["hekim_karar_no"]).Length == 0) yanlis["hekim_karar_no"] = "Hekim karar numarası zorunludur.";
            if (M(k["karar_tarihi"]).Length == 0) yanlis["karar_tarihi"] = "Karar tarihi zorunludur.";
            // A value of zero or below counts as no doctor selected.
            if (Cevir.Tam(k["onaylayan_hekim"]) <= 0) yanlis["onaylayan_hekim"] = "Onaylayan veteriner hekim seçilmelidir.";
            if (tur == "otanazi" && M(k["otanazi_gerekcesi"]).Length == 0) yanlis["otanazi_gerekcesi"] = "Ötanazi gerekçesi zorunludur.";
            if (tur == "olum" && M(k["olum_nedeni"]).Length == 0) yanlis["olum_nedeni"] = "Ölüm nedeni yazılmalıdır.";
            if (yanlis.Count > 0)
                throw new DogrulamaHatasi(yanlis);
            // The role check runs only after the fields pass, and it applies to corrections as
            // well as new exits.
            if (KullaniciRolu(app, Cevir.Tam(k["onaylayan_hekim"])) != "veteriner")
                throw new Hata("Ölüm ve ötanazi kararını yalnız veteriner hekim rolündeki kullanıcı onaylayabilir.");
        }

        // Alındığı yere bırakma
        if (tur == "alindigi_yere_birakma")
        {
            // If the sector setting is absent, the default of true leaves this exit type enabled.
            if (!app.SektorAyarBool("birakma_acik", true))
                throw new Hata("'Alındığı yere bırakma' çıkış türü ayarlardan kapatılmış.");
            if (!hayvan.Bool("kisir"))
                throw new Hata("Alındığı yere bırakılacak hayvan kısırlaştırılmış olmalı.");
            if (!KuduzGecerli(app, hayvan))
                throw new Hata("Alındığı yere bırakılacak hayvanın kuduz aşısı geçerli olmalı.");
            if (M(hayvan["kupe_no"]).Length == 0)
                throw new Hata("Alındığı yere bırakılacak hayvanın küpe numarası olmalı.");

            // Bırakma noktası boşsa alındığı yer varsayılanı
            if (!KonumVar(k["birakma_enlem"], k["birakma_boylam"]) && KonumVar(hayvan["alindigi_enlem"], hayvan["alindigi_boylam"]))
            {
                // Both coordinates are copied only when the exit has no location of its own and
                // the animal has a capture location.
                k["birakma_enlem"] = hayvan["alindigi_enlem"];
                k["birakma_boylam"] = hayvan["alindigi_boylam"];
            }
            if (M(k["birakma_adresi"]).Length == 0)
                k["birakma_adresi"] = M(hayvan["alindigi_mahalle"]).Length > 0 ? hayvan["alindigi_mahalle"] : null;

            // Distance is stored only when both points exist; otherwise it is cleared, as it is
            // for every other exit type.
            if (KonumVar(k["birakma_enlem"], k["birakma_boylam"]) && KonumVar(hayvan["alindigi_enlem"], hayvan["alindigi_boylam"]))
            {
                decimal km = (decimal)MesafeKm(Cevir.Double(hayvan["alindigi_enlem"]), Cevir.Double(hayvan["alindigi_boylam"]), Cevir.Double(k["birakma_enlem"]), Cevir.Double(k["birakma_boylam"]));
                k["birakma_mesafe_km"] = Yuvarla(km, 2);
                // The limit defaults to 1 km. The comparison uses the unrounded distance: 1.004 km
                // is stored as 1.00 but still exceeds the limit and requires a reason.
                decimal sinir = app.SektorAyarOndalik("birakma_max_km", 1m);
                if (km > sinir && M(k["mesafe_gerekcesi"]).Length == 0)
                    throw new DogrulamaHatasi("mesafe_gerekcesi", "Bırakma noktası alındığı yerden " + Tr.SayiKisa(Yuvarla(km, 2), 2) + " km uzakta (sınır " + Tr.SayiKisa(sinir, 2) + " km): gerekçe yazın.");
            }
            else
                k["birakma_mesafe_km"] = null;
        }
        else
            k["birakma_mesafe_km"] = null;

        if (tur == "baska_bakimevine_nakil" && M(k["nakil_yeri"]).Length == 0)
            throw new DogrulamaHatasi("nakil_yeri", "Nakil yeri zorunludur.");
        // Both owner fields are checked together so one error lists every missing field.
        if (tur == "sahibine_iade")
        {
            var yanlis = new Dictionary<string, string>(StringComparer.Ordinal);
            if (M(k["sahip_ad"]).Length == 0) yanlis["sahip_ad"] = "Sahibin adı zorunludur.";
            if (M(k["sahip_tckn"]).Length == 0) yanlis["sahip_tckn"] = "Sahibine iadede TCKN zorunludur.";
            if (yanlis.Count > 0)
                throw new DogrulamaHatasi(yanlis);
            // Only a new return raises this, and it is a warning to the user, not a rejection.
            if (eski == null && !MikrocipGecerli(hayvan["mikrocip_no"]) && !Ic)
                app.Bildir("uyari", "Mikroçipsiz hayvan sahibine iade ediliyor: sahibini PETVET kaydı ve mikroçip için bilgilendirin.");
        }
        // The record is returned with the release location, address and distance fields filled in
        // or cleared.
        return k;
    }

    public static void CikisSonra(Kayit k, Kayit eski, Uygulama app)
    {
        // A correction only writes a log entry; the animal, vaccines and applications are left as
        // they are.
        if (eski != null)
        {
            // Düzeltme: hekim bilgisi işlem kaydına ESKİ değerleriyle düşülür
            string tur = M(eski["cikis_turu"]);
            // The log uses the old type and old values. Both reason fields are appended one after
            // the other, since only one of them is normally filled.
            if (tur is "olum" or "otanazi")
                app.KayitEkle("hekim_karar_duzeltme", "cikis", k.Id, "Eski değerler: karar no " + M(eski["hekim_karar_no"]) + ", tarih " + Tr.TarihBicim(eski["karar_tarihi"]) + ", hekim " + KullaniciAd(app, eski["onaylayan_hekim"]) + ", neden " + M(eski["olum_nedeni"]) + M(eski["otanazi_gerekcesi"]));
            return;
        }
        long hid = k.Tam("hayvan_id");
        // Marks the animal as out, frees its cage and removes it from the showcase. The following
        // query then closes all vaccine follow-ups for the animal.
        IcGuncelle(app, "hayvan", hid, new Kayit { ["durum"] = "cikis_yapti", ["mevcut_kafes_id"] = null, ["vitrinde"] = 0 });
        // aşı takipleri kapanır
        app.Db.Sorgu("UPDATE `asi_uygulama` SET `takip_kapandi` = 1 WHERE `hayvan_id` = ?", hid);
        Kayit gozlem = AktifGozlem(app, hid);
        // CikisOnce allows only olum or kacma during an observation, so an escape leaves the
        // observation open. After this, for every type except sahiplendirme, open applications are
        // cancelled with a note appended, trimmed so an empty earlier note leaves no leading
        // space.
        if (gozlem != null && M(k["cikis_turu"]) == "olum")
            IcGuncelle(app, "kuduz_gozlem", gozlem.Id, new Kayit { ["sonuc"] = "gozlemde_oldu", ["numune_bilgisi"] = k["numune_bilgisi"] });
        // Sahiplendirme dışı çıkışlarda sahiplenme başvuruları iptal
        if (M(k["cikis_turu"]) != "sahiplendirme")
            foreach (Kayit b in app.Listele("sahiplenme_basvuru", new Kosul { ["hayvan_id"] = hid, ["durum"] = AcikBasvuru }))
                IcGuncelle(app, "sahiplenme_basvuru", b.Id, new Kayit { ["durum"] = "iptal", ["degerlendirme_notu"] = (M(b["degerlendirme_notu"]) + " Hayvan bakımevinden çıktı (" + app.Goster("cikis", "cikis_turu", k["cikis_turu"]) + ").").Trim() });
    }

    public static void CikisSilOnce(Kayit k, Uygulama app)
    {
        string tur = M(k["cikis_turu"]);
        // Death, euthanasia and adoption exits can never be deleted through this path.
        if (tur is "olum" or "otanazi")
            throw new Hata("Ölüm ve ötanazi kayıtları silinemez; denetimde kanıt olarak saklanır.");
        if (tur == "sahiplendirme")
            throw new Hata("Sahiplendirme çıkışı silinemez; sözleşmeyi iptal edin.");
        // Counts intakes strictly after the exit time; an intake at exactly the same timestamp
        // does not block deletion.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `kabul` WHERE `hayvan_id` = ? AND `tarih_saat` > ?", k.Tam("hayvan_id"), k["tarih_saat"]) > 0)
            throw new Hata("Bu çıkıştan sonra yeni kabul var; çıkış silinemez.");
    }

    public static void CikisSilSonra(Kayit k, Uygulama app)
    {
        Kayit hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        // Status is restored only if the animal is still marked as out. The cage was cleared on
        // exit and is not restored, which is why the user is warned.
        if (hayvan != null && M(hayvan["durum"]) == "cikis_yapti")
        {
            IcGuncelle(app, "hayvan", hayvan.Id, new Kayit { ["durum"] = "barinakta" });
            app.Bildir("uyari", HayvanAdi(hayvan) + " yeniden bakımevinde sayılıyor: kafes transferiyle kafes atayın.");
        }
    }

    // --- stok ---

    /// <summary>Bir karttaki lot bakiyeleri (giriş − çıkış − fire). FEFO sırası: SKT'li lotlar en yakın SKT'den, SKT'siz lotlar sonda.</summary>
    public static List<Lot> Lotlar(Uygulama app, long kartId, long haricFis = 0, bool sifirlarDahil = false)
    {
        // Null lot and expiry become empty strings, so a null lot and an empty lot merge into one
        // group. Every movement type other than kullanim_cikis and fire_imha adds stock, iade
        // included. Balances of 0.0001 or below, negative ones included, are dropped unless
        // sifirlarDahil is set. Order example: expiry values "A" and "B" with lots X and Y, plus
        // an undated lot Z, sort as A, B, then Z.
        return app.Db.Satirlar(
            "SELECT COALESCE(k.`lot_no`, '') AS lot, COALESCE(k.`skt`, '') AS skt, " +
            "SUM(CASE h.`hareket_turu` WHEN 'kullanim_cikis' THEN -1 WHEN 'fire_imha' THEN -1 ELSE 1 END * k.`miktar`) AS kalan " +
            "FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` " +
            "WHERE k.`stok_kart_id` = ? AND h.`id` <> ? GROUP BY COALESCE(k.`lot_no`, ''), COALESCE(k.`skt`, '')", kartId, haricFis)
            .Select(r => new Lot(r.Metin("lot"), r.Metin("skt"), Yuvarla(Cevir.Ondalik(r["kalan"]), 4)))
            .Where(l => sifirlarDahil || l.Kalan > 0.0001m)
            .OrderBy(l => l.Skt.Length == 0 ? 1 : 0).ThenBy(l => l.Skt, StringComparer.Ordinal).ThenBy(l => l.LotNo, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Sums over all lots, negative ones included. For example, lot A at +5 and lot B at -2 give 3
    /// here, while Lotlar lists only A with 5.
    /// </summary>
    public static decimal Mevcut(Uygulama app, long kartId, long haricFis = 0)
        => Yuvarla(app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(CASE h.`hareket_turu` WHEN 'kullanim_cikis' THEN -1 WHEN 'fire_imha' THEN -1 ELSE 1 END * k.`miktar`), 0) " +
            "FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` WHERE k.`stok_kart_id` = ? AND h.`id` <> ?", kartId, haricFis), 4);

    /// <summary>Satın alma girişlerinin ortalama birim maliyeti (toplam tutar / toplam miktar).</summary>
    public static decimal OrtalamaMaliyet(Uygulama app, long kartId)
    {
        // Only purchase receipts count. Example: 10 units for 50 plus 30 units for 210 give 260 /
        // 40 = 6.50. With no receipts the quantity is 0 and the result is 0.
        var r = app.Db.Satir("SELECT COALESCE(SUM(k.`tutar`),0) AS t, COALESCE(SUM(k.`miktar`),0) AS m FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` WHERE k.`stok_kart_id` = ? AND h.`hareket_turu` = 'satin_alma_giris'", kartId);
        decimal m = Cevir.Ondalik(r?["m"]);
        return m > 0 ? Yuvarla(Cevir.Ondalik(r?["t"]) / m, 2) : 0m;
    }

    /// <summary>FEFO: en yakın SKT'den başlayarak stoktan düşülecek lot kalemlerini döner (lot_no, skt, miktar). SKT'si geçmiş lot kullanım çıkışına girmez.</summary>
    public static List<(string LotNo, string Skt, decimal Miktar)> Fefo(Uygulama app, long kartId, decimal miktar, string tarih, bool kullanim, long haricFis = 0, Dictionary<string, decimal> ayrilan = null)
    {
        var sonuc = new List<(string, string, decimal)>();
        decimal kalan = miktar;
        foreach (Lot l in Lotlar(app, kartId, haricFis))
        {
            // The 0.0001 tolerance absorbs rounding left over from the four-place lot balances.
            if (kalan <= 0.0001m) break;
            // Ordinal comparison against tarih means a lot whose expiry equals tarih can still be
            // used.
            if (kullanim && l.Skt.Length > 0 && string.CompareOrdinal(l.Skt, tarih) < 0)
                continue;                                  // SKT'si geçmiş: kullanım çıkışına kapalı
            string anahtar = l.LotNo + "|" + l.Skt;
            // Subtracts what earlier lines of the same slip already took from this lot. Example:
            // need 8, lot A has 5 with 3 reserved, lot B has 10, so 2 comes from A and 6 from B,
            // leaving A reserved at 5 and B at 6.
            decimal bos = l.Kalan - (ayrilan != null && ayrilan.TryGetValue(anahtar, out decimal onceki) ? onceki : 0m);
            if (bos <= 0.0001m) continue;
            decimal al = Math.Min(bos, kalan);
            sonuc.Add((l.LotNo, l.Skt, al));
            if (ayrilan != null) ayrilan[anahtar] = (ayrilan.TryGetValue(anahtar, out decimal e) ? e : 0m) + al;
            kalan -= al;
        }
        if (kalan > 0.0001m)
        {
            Kayit k = app.Bul("stok_kart", kartId);
            // The shortfall message reports what could be allocated, which is the usable stock
            // after expired lots and reservations are set aside.
            decimal mevcut = miktar - kalan;
            throw new Hata(M(k?["ad"]) + ": kullanılabilir stok " + Tr.SayiKisa(mevcut, 2) + " " + M(k?["birim"]) + ", istenen " + Tr.SayiKisa(miktar, 2) + "." + (kullanim ? " (SKT'si geçmiş lotlar kullanım çıkışında sayılmaz.)" : ""));
        }
        return sonuc;
    }

    /// <summary>FEFO sonucu stok hareket kalemleri (birim fiyat = kart ortalama maliyeti).</summary>
    public static List<Kayit> FefoKalemleri(Uygulama app, long kartId, decimal miktar, string tarih, bool kullanim, Dictionary<string, decimal> ayrilan = null)
    {
        // Every line is priced at the card's average purchase cost, whatever lot it comes from.
        decimal fiyat = OrtalamaMaliyet(app, kartId);
        return Fefo(app, kartId, miktar, tarih, kullanim, 0, ayrilan)
            .Select(x => new Kayit { ["stok_kart_id"] = kartId, ["lot_no"] = x.LotNo.Length > 0 ? x.LotNo : null, ["skt"] = x.Skt.Length > 0 ? x.Skt : null, ["miktar"] = x.Miktar, ["birim_fiyat"] = fiyat })
            .ToList();
    }

    /// <summary>Çoklu kalem stok fişi: iade kaynaktaki kullanım çıkışının lotlarına, diğer hareketler FEFO ile
    /// (yalnız kullanım çıkışında SKT'si geçmiş lotlar atlanır).</summary>
    public static string StokFisiOlustur(Uygulama app, string hareket, string kaynakTuru, long kaynakId, string kaynakNo, string tarih, IEnumerable<(long KartId, decimal Miktar)> kalemler, string aciklama)
    {
        var satirlar = new List<Kayit>();
        // Lots taken by earlier lines of this slip, per card, so two lines for one card never draw the same stock.
        var ayrilan = new Dictionary<long, Dictionary<string, decimal>>();
        foreach (var (kartId, miktar) in kalemler)
        {
            // Each card gets one reservation map shared by all of its lines in this slip.
            if (!ayrilan.ContainsKey(kartId)) ayrilan[kartId] = new Dictionary<string, decimal>();
            // A return line ignores tarih and reservations and instead follows the source's usage
            // lines; only kullanim_cikis makes Fefo skip expired lots.
            if (hareket == "iade")
                satirlar.AddRange(IadeKalemleri(app, kaynakTuru, kaynakId, kartId, miktar));
            else
                satirlar.AddRange(FefoKalemleri(app, kartId, miktar, tarih, hareket == "kullanim_cikis", ayrilan[kartId]));
        }
        return StokFisiKaydet(app, hareket, kaynakTuru, kaynakId, kaynakNo, tarih, satirlar, aciklama);
    }

    /// <summary>Hazır kalem listesiyle tek stok fişi kaydeder ve fiş numarasını döner; kalem yoksa boş döner.</summary>
    public static string StokFisiKaydet(Uygulama app, string hareket, string kaynakTuru, long kaynakId, string kaynakNo, string tarih, List<Kayit> satirlar, string aciklama)
    {
        // No lines means no slip row is written, and the caller receives an empty string.
        if (satirlar.Count == 0)
            return "";
        // The header and its lines are inserted together; the slip number is then read back from
        // the stored row.
        long id = IcEkle(app, "stok_hareket", new Kayit { ["hareket_turu"] = hareket, ["tarih"] = tarih, ["kaynak_turu"] = kaynakTuru, ["kaynak_id"] = kaynakId, ["kaynak_kayit"] = kaynakNo, ["aciklama"] = aciklama }, satirlar);
        return app.Db.DegerMetin("SELECT `fis_no` FROM `stok_hareket` WHERE `id` = ?", id) ?? "";
    }

    /// <remarks>İade, kaynağın kullanım çıkışı kalemlerine sondan başa dağıtılır; artan miktar kart ortalama maliyetiyle eklenir.</remarks>
    private static List<Kayit> IadeKalemleri(Uygulama app, string kaynakTuru, long kaynakId, long kart, decimal miktar)
    {
        var satirlar = new List<Kayit>();
        decimal kalan = miktar;
        foreach (Kayit s in app.Db.Satirlar(
            "SELECT k.`lot_no`, k.`skt`, k.`miktar`, k.`birim_fiyat` FROM `stok_hareket_kalem` k " +
            "JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` WHERE h.`kaynak_turu` = ? AND h.`kaynak_id` = ? AND h.`hareket_turu` = 'kullanim_cikis' AND k.`stok_kart_id` = ? ORDER BY k.`id` DESC", kaynakTuru, kaynakId, kart))
        {
            if (kalan <= 0.0001m) break;
            decimal al = Math.Min(kalan, Cevir.Ondalik(s["miktar"]));
            satirlar.Add(new Kayit { ["stok_kart_id"] = kart, ["lot_no"] = s["lot_no"], ["skt"] = s["skt"], ["miktar"] = al, ["birim_fiyat"] = s["birim_fiyat"] });
            kalan -= al;
        }
        if (kalan > 0.0001m)
            satirlar.Add(new Kayit { ["stok_kart_id"] = kart, ["miktar"] = kalan, ["birim_fiyat"] = OrtalamaMaliyet(app, kart) });
        return satirlar;
    }

    /// <summary>Kaynak kaydın (satış / hizmet uygulaması) kart başına toplam stok kullanımı — iade sınırı.</summary>
    public static Dictionary<long, decimal> KaynakStokToplami(Uygulama app, string kaynakTuru, long kaynakId)
    {
        // Gives net usage per card, usage minus returns: 7 used and 2 returned gives 5.
        var r = new Dictionary<long, decimal>();
        foreach (Kayit s in app.Db.Satirlar(
            "SELECT k.`stok_kart_id` AS kart, SUM(CASE h.`hareket_turu` WHEN 'iade' THEN -k.`miktar` ELSE k.`miktar` END) AS m FROM `stok_hareket_kalem` k " +
            "JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` WHERE h.`kaynak_turu` = ? AND h.`kaynak_id` = ? AND h.`hareket_turu` IN ('kullanim_cikis','iade') GROUP BY k.`stok_kart_id`", kaynakTuru, kaynakId))
            r[s.Tam("kart")] = Cevir.Ondalik(s["m"]);
        return r;
    }

    public static void StokYenile(Uygulama app, long kartId)
    {
        Kayit k = app.Bul("stok_kart", kartId);
        // An unknown card is ignored.
        if (k == null) return;
        decimal mevcut = Mevcut(app, kartId);
        // Lotlar drops empty balances, so the earliest expiry comes only from lots that still hold
        // stock, expired ones included.
        string enSkt = Lotlar(app, kartId)
            .Where(l => l.Skt.Length > 0)
            .Select(l => l.Skt).OrderBy(s => s, StringComparer.Ordinal).FirstOrDefault();
        decimal krit = k.Ondalik("kritik_stok");
        string dusus = null;
        // An existing drop date is kept while stock stays below the threshold; the first drop
        // records today. Above the threshold, or with no threshold, the date is cleared.
        if (krit > 0 && mevcut < krit)
            dusus = M(k["kritik_dusus_tarihi"]).Length > 0 ? M(k["kritik_dusus_tarihi"]) : Tr.Bugun();
        // Quantities are stored as double, and the cache is cleared afterwards so later reads see
        // the new totals.
        app.Db.Guncelle("stok_kart", new Kayit { ["mevcut_stok"] = (double)mevcut, ["ortalama_maliyet"] = (double)OrtalamaMaliyet(app, kartId), ["en_yakin_skt"] = enSkt, ["kritik_dusus_tarihi"] = dusus }, kartId);
        app.Motor.OnbellekTemizle();
    }

    public static void StokYenileHepsi(Uygulama app)
    {
        // Each card triggers several queries and a cache clear, so cost grows with the number of
        // cards.
        foreach (long id in app.Db.KolonTam("SELECT `id` FROM `stok_kart`"))
            StokYenile(app, id);
    }

    public static Kayit StokKartOnce(Kayit k, Kayit eski, Uygulama app)
    {
        string kategori = M(k["kategori"]);
        // Only the two food categories keep a food type; every other category is set to "yok".
        if (kategori is not ("mama_kuru" or "mama_yas"))
            k["mama_tur"] = "yok";
        if (eski != null)
        {
            // An edit recomputes the drop date from the new threshold against the stored stock,
            // with the same keep-or-today rule as StokYenile; new cards are left unchanged.
            decimal krit = k.Ondalik("kritik_stok");
            decimal mevcut = eski.Ondalik("mevcut_stok");
            k["kritik_dusus_tarihi"] = krit > 0 && mevcut < krit
                ? (M(eski["kritik_dusus_tarihi"]).Length > 0 ? eski["kritik_dusus_tarihi"] : Tr.Bugun())
                : null;
        }
        return k;
    }
}
