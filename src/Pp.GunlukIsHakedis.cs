/*
 * Builds the clinic's daily task list and carries out or logs each task. It also validates and
 * settles clinic payment sheets (hakedis), checks microchip numbers, and computes age and
 * length-of-stay figures. GunlukIsler gathers GunlukIs items from treatment, vaccination, surgery,
 * control, quarantine and rabies observation records. Each item carries Tur, Varlik, KaynakId and
 * KalemId, so IsTamamla and IsUygulanamadi can act on the right source row. For payment sheets,
 * HakedisHesapla is the single calculation. HakedisOnce copies its totals onto a new sheet,
 * HakedisSonra reruns it with k.Id known to stamp the matched operations, and HakedisSilOnce
 * releases them again.
 */
using System.Collections.Generic;
using CY.Arayuz;
using CY.Veri;
using System;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
namespace PatiPusula;
public static partial class Pp
{
    private const string IsaretSql =
        "CASE h.`hareket_turu` WHEN 'kullanim_cikis' THEN -1 WHEN 'fire_imha' THEN -1 ELSE 1 END";

    [ThreadStatic]
    private static int _ic;

    public static List<GunlukIs> GunlukIsler(Uygulama app, string tarih)
    {
        List<GunlukIs> isler = new();
        // Animals whose durum is cikis_yapti are left out of this map, and every source loop below
        // skips rows whose animal is missing from it, so records of departed animals produce no
        // task.
        Dictionary<long, Kayit> hayvanlar = app.Listele("hayvan", new Kosul {["durum !="] = "cikis_yapti"})
            .ToDictionary(h => h.Id);
        var kafesler = app.Db.Satirlar("SELECT `id`, `kod` FROM `kafes`")
            .ToDictionary(r => r.Id, r => r.Metin("kod"));
        // A missing or unknown cage id shows as a dash, so sorting by cage code still works.
        string KafesKodu(Kayit h) => kafesler.TryGetValue(h.Tam("mevcut_kafes_id"), out var kod) ? kod : "—";
        // Dates are compared as ordinal strings, so they must share tarih's sortable format: a due
        // date before tarih is late and an equal or later one is to do; every caller here passes
        // false for yapildi.
        string VadeDurumu(string vade, bool yapildi) => yapildi ? "yapildi" : string.CompareOrdinal(vade, tarih) < 0 ? "geciken" : "yapilacak";

        // Devam eden tedaviler
        foreach (Kayit k in app.Db.Satirlar(
                     "SELECT m.`id` AS mid, m.`muayene_no`, m.`hayvan_id`, m.`teshis`, k.`id` AS kid, k.`stok_kart_id`, k.`doz`, k.`birim`, k.`uygulama_yolu`, k.`gunde_kez`, k.`gun_sayisi`, k.`baslangic`, k.`toplam_miktar`, k.`uygulanan_miktar`, s.`ad` AS ilac FROM `muayene_kalem` k JOIN `muayene` m ON m.`id` = k.`muayene_id` LEFT JOIN `stok_kart` s ON s.`id` = k.`stok_kart_id` WHERE m.`onay_durumu` = 'hekim_onayli' AND k.`baslangic` <= ?",
                     tarih))
        {
            if (!hayvanlar.TryGetValue(k.Tam("hayvan_id"), out Kayit h)) { continue; }
            string bas = k.Metin("baslangic");
            long gunSayisi = Math.Max(1, k.Tam("gun_sayisi"));
            // gun counts the start day as day 1; for example, a start one day before tarih gives
            // gun 2.
            int gun = GunFark(bas, tarih) + 1;
            decimal gunluk = k.Ondalik("doz") * Math.Max(1, k.Tam("gunde_kez"));
            decimal uygulanan = k.Ondalik("uygulanan_miktar");
            decimal toplam = k.Ondalik("toplam_miktar");
            // A course whose planned days have passed and whose applied amount has reached the
            // total, within 0.0001, is finished and produces no task.
            if (gun > gunSayisi && uygulanan >= toplam - 0.0001m) { continue; }
            // Example: doz 2 and gunde_kez 3 give gunluk 6; on day 3 of a 5-day course today's due
            // amount is 18 and yesterday's is 12, so uygulanan 18 is yapildi, 14 is yapilacak and
            // 10 is geciken.
            decimal bugunkuHakedis = gunluk * Math.Min(gun, gunSayisi);
            decimal dunkuHakedis = gunluk * Math.Min(gun - 1, gunSayisi);
            string durum = uygulanan >= bugunkuHakedis - 0.0001m ? "yapildi"
                : (uygulanan < dunkuHakedis - 0.0001m ? "geciken" : "yapilacak");
            // Past the planned days but short of the total, the item is always late whatever the
            // amounts above say.
            if (gun > gunSayisi) { durum = "geciken"; }
            string yol = Secim(app, "muayene_kalem", "uygulama_yolu", k["uygulama_yolu"]);
            isler.Add(new GunlukIs("ilac", h, KafesKodu(h),
                M(k["ilac"]),
                Tr.SayiKisa(k["doz"]) + " " + M(k["birim"]) + " · " + yol +
                " · günde " + N(k.Tam("gunde_kez")) + " · " + N(Math.Min(gun, gunSayisi)) + "/" +
                N(gunSayisi) + ". gün · " + M(k["muayene_no"]),
                durum, "muayene", k.Tam("mid"), k.Tam("kid")));
        }
        // Planlanan aşılar
        foreach (Kayit s in app.Listele("asi_uygulama",
                     new Kosul {["sonraki_tarih <="] = tarih, ["takip_kapandi"] = 0}, "sonraki_tarih ASC"))
        {
            if (!hayvanlar.TryGetValue(s.Tam("hayvan_id"), out Kayit h)) { continue; }
            string asiTuru = M(s["asi_turu"]);
            // For the two combination vaccine types the planned dose is doz_no + 1, and the dose
            // number is only shown when it is above 1.
            long doz = s.Tam("doz_no") + ((asiTuru == "kopek_karma" || asiTuru == "kedi_karma") ? 1 : 0);
            isler.Add(new GunlukIs("asi", h, KafesKodu(h), app.Goster("asi_uygulama", "asi_turu", s["asi_turu"]),
                "Planlanan " + Tr.TarihBicim(s["sonraki_tarih"]) +
                (doz > 1 ? " · " + N(doz) + ". doz" : string.Empty),
                VadeDurumu(M(s["sonraki_tarih"]), false), "asi_uygulama", s.Id, 0));
        }
        // Yapilan asılar
        foreach (Kayit b in app.Listele("asi_uygulama", new Kosul {["tarih"] = tarih}, "id ASC"))
        {
            if (!hayvanlar.TryGetValue(b.Tam("hayvan_id"), out Kayit h)) { continue; }
            isler.Add(new GunlukIs("asi", h, KafesKodu(h), app.Goster("asi_uygulama", "asi_turu", b["asi_turu"]),
                "Uygulandı · lot " + (M(b["lot_no"]) is { Length: > 0 } lot ? lot : "—"),
                "yapildi", "asi_uygulama", b.Id, 0));
        }
        // Post-op kontrolleri
        foreach (Kayit c in app.Listele("kisirlastirma",
                     new Kosul {["postop_kontrol_tarihi <="] = tarih, ["postop_yapildi"] = 0, ["komplikasyon !="] = "olum"}))
        {
            if (!hayvanlar.TryGetValue(c.Tam("hayvan_id"), out Kayit h)) { continue; }
            isler.Add(new GunlukIs("postop", h, KafesKodu(h), "Post-op kontrol",
                M(c["operasyon_no"]) + " · " + Tr.TarihBicim(c["tarih"]) + " operasyonu",
                VadeDurumu(M(c["postop_kontrol_tarihi"]), false), "kisirlastirma", c.Id, 0));
        }
        // Dikiş alma
        foreach (Kayit d in app.Listele("kisirlastirma",
                     new Kosul {["dikis_alma_tarihi <="] = tarih, ["dikis_alindi"] = 0, ["komplikasyon !="] = "olum"}))
        {
            if (!hayvanlar.TryGetValue(d.Tam("hayvan_id"), out Kayit h)) { continue; }
            isler.Add(new GunlukIs("dikis", h, KafesKodu(h), "Dikiş alma",
                M(d["operasyon_no"]) + " · " + app.Goster("kisirlastirma", "yontem", d["yontem"]),
                VadeDurumu(M(d["dikis_alma_tarihi"]), false), "kisirlastirma", d.Id, 0));
        }
        // Kontrol muayeneleri
        foreach (Kayit e in app.Listele("muayene",
                     new Kosul {["kontrol_tarihi <="] = tarih, ["kontrol_yapildi"] = 0}))
        {
            if (!hayvanlar.TryGetValue(e.Tam("hayvan_id"), out Kayit h)) { continue; }
            isler.Add(new GunlukIs("kontrol", h, KafesKodu(h), "Kontrol muayenesi",
                M(e["muayene_no"]) + " · " +
                (M(e["teshis"]) is { Length: > 0 } t ? t : app.Goster("muayene", "muayene_turu", e["muayene_turu"])),
                VadeDurumu(M(e["kontrol_tarihi"]), false), "muayene", e.Id, 0));
        }
        // Karantina bitenler
        foreach (Kayit k in hayvanlar.Values.Where(h => (string)h["durum"] == "karantina" &&
                                                        string.CompareOrdinal((string)h["karantina_bitis"], tarih) <= 0))
        {
            isler.Add(new GunlukIs("karantina", k, KafesKodu(k), "Karantina bitti",
                "Bitiş " + Tr.TarihBicim(k["karantina_bitis"]) + " · hekim değerlendirmesi ve kafes transferi",
                VadeDurumu(M(k["karantina_bitis"]), false), "hayvan", k.Id, 0));
        }
        // Kuduz gözlemi bitenler / günleri
        foreach (Kayit g in app.Listele("kuduz_gozlem", new Kosul {["sonuc"] = "devam"}))
        {
            if (!hayvanlar.TryGetValue(g.Tam("hayvan_id"), out Kayit h)) { continue; }
            // Same day count as for treatments: the observation's first day is day 1.
            int gun = GunFark(g["baslangic"], tarih) + 1;
            bool bitiyor = string.CompareOrdinal(M(g["bitis"]), tarih) <= 0;
            isler.Add(new GunlukIs("gozlem", h, KafesKodu(h),
                bitiyor ? "Kuduz gözlemi bitti: sonucu girin" : "Kuduz gözlemi " + N(gun) + ". gün kontrolü",
                M(g["gozlem_no"]) + " · bitiş " + Tr.TarihBicim(g["bitis"]),
                bitiyor ? (string.CompareOrdinal(M(g["bitis"]), tarih) < 0 ? "geciken" : "yapilacak")
                    : (tarih == Tr.Bugun() && GozlemBugunKontrolEdildi(g) ? "yapildi" : "yapilacak"),
                "kuduz_gozlem", g.Id, 0));
        }
        // The final order is cage code, then kayit_no, then task type, all ordinal, so items for
        // one animal appear together.
        return isler.OrderBy(i => i.KafesKod, StringComparer.Ordinal)
            .ThenBy(i => M(i.Hayvan["kayit_no"]), StringComparer.Ordinal)
            .ThenBy(i => i.Tur, StringComparer.Ordinal).ToList();
    }

    public static void IsTamamla(Uygulama app, GunlukIs i, string not = null)
    {
        // Types without a case, such as karantina, fall through and change nothing.
        switch (i.Tur)
        {
            case "ilac":
                KalemUygula(app, i.KaynakId, i.KalemId);
                break;
            case "asi":
                Kayit asi = Bul(app, "asi_uygulama", i.KaynakId) ?? throw new Hata("Uygulama bulunamadı.");
                string tur = M(asi["asi_turu"]);
                // Completing a planned vaccine inserts a new asi_uygulama row instead of editing
                // the planned one: combination vaccines get doz_no + 1, others dose 1, and
                // stok_kart_id is copied only when positive.
                app.Kaydet("asi_uygulama", new Kayit
                {
                    ["hayvan_id"] = asi["hayvan_id"],
                    ["tarih"] = Tr.Bugun(),
                    ["asi_turu"] = tur,
                    ["doz_no"] = (tur == "kopek_karma" || tur == "kedi_karma")
                        ? asi.Tam("doz_no") + 1 : 1,
                    ["stok_kart_id"] = asi.Tam("stok_kart_id") > 0 ? asi["stok_kart_id"] : null,
                    ["hekim_onay"] = Hekim(app) ? 1 : 0,
                    ["aciklama"] = not
                });
                break;
            case "postop":
                IcGuncelle(app, "kisirlastirma", i.KaynakId, new Kayit {["postop_yapildi"] = 1});
                break;
            case "dikis":
                IcGuncelle(app, "kisirlastirma", i.KaynakId, new Kayit {["dikis_alindi"] = 1});
                break;
            case "kontrol":
                IcGuncelle(app, "muayene", i.KaynakId, new Kayit {["kontrol_yapildi"] = 1});
                break;
            case "gozlem":
                // A null note is passed as an empty string.
                GozlemKontrolEkle(app, i.KaynakId, not ?? string.Empty);
                break;
        }
    }

    public static void IsUygulanamadi(Uygulama app, GunlukIs i, string neden)
    {
        // A reason is required, so no note or log entry is written without one.
        if (M(neden).Length == 0) { throw new Hata("Uygulanamama nedenini yazın."); }
        string ozet = Tr.TarihBicim(Tr.Bugun()) + " · " + IsTurAdlari[i.Tur] + " uygulanamadı (" + i.Baslik +
                      "): " + neden;
        // The same summary is written as a note on the source record and as a log entry prefixed
        // with the animal's name.
        app.Notlar.Ekle(i.Varlik, i.KaynakId, ozet);
        app.KayitEkle("tedavi_uygulanamadi", i.Varlik, i.KaynakId, HayvanAdi(i.Hayvan) + " · " + ozet);
    }

    // KLİNİK
    public static Kayit KlinikOnce(Kayit k, Kayit eski, Uygulama app)
    {
        string bas = M(k["sozlesme_baslangic"]);
        string bit = M(k["sozlesme_bitis"]);
        // The order check runs only when both dates are filled in, and compares them as ordinal
        // strings.
        if (bas.Length > 0 && bit.Length > 0 && string.CompareOrdinal(bit, bas) < 0)
        {
            throw new DogrulamaHatasi("sozlesme_bitis", "Sözleşme bitişi başlangıçtan önce olamaz.");
        }
        long kul = k.Tam("kullanici_id");
        if (kul > 0 && KullaniciRolu(app, kul) != "klinik")
        {
            throw new DogrulamaHatasi("kullanici_id",
                "Bağlanan kullanıcının rolü 'Protokollü klinik kullanıcısı' olmalı.");
        }
        // The record's own id is excluded so an update does not conflict with itself; a new record
        // passes 0.
        if (kul > 0 && app.Db.DegerTam(
                "SELECT COUNT(*) FROM `klinik` WHERE `kullanici_id` = ? AND `id` <> ?", kul, eski?.Id ?? 0) > 0)
        {
            throw new DogrulamaHatasi("kullanici_id", "Bu kullanıcı başka bir kliniğe bağlı.");
        }
        return k;
    }

    /// <summary>
    /// Users with the klinik role are filtered by kullanici_id using the ":kullanici" value as
    /// given; for other roles null means no filter.
    /// </summary>
    public static Kosul KlinikListeKosul(Uygulama app) =>
        SafRol(app) == "klinik" ? new Kosul { ["kullanici_id"] = ":kullanici" } : null;

    /// <summary>İçinde bulunulan takvim ayında kliniğe kaydedilmiş operasyon sayısı (kota izleme).</summary>
    public static long KlinikAyOperasyon(Uygulama app, long klinikId, string donem = null) =>
        app.Db.DegerTam(
            "SELECT COUNT(*) FROM `kisirlastirma` WHERE `klinik_id` = ? AND `hakedis_donemi` = ? " +
            "AND `hakedis_durumu` <> 'kapsam_disi'", klinikId, donem ?? Tr.Bugun()[..7]);

    public static HakedisOnizleme HakedisHesapla(Uygulama app, long klinikId, string donem, long hakedisId = 0)
    {
        Kayit klinik = Bul(app, "klinik", klinikId) ?? throw new Hata("Klinik bulunamadı.");
        // With a sheet id, this lists the operations already attached to it; otherwise it lists
        // approved, waiting protocol-clinic operations for the clinic and period.
        Kosul kosul = hakedisId > 0
            ? new Kosul { ["hakedis_id"] = hakedisId }
            : new Kosul
            {
                ["klinik_id"] = klinikId, ["hakedis_donemi"] = donem,
                ["yapilan_yer"] = "protokollu_klinik", ["onay"] = 1, ["hakedis_durumu"] = "bekliyor"
            };
        List<Kayit> adaylar = app.Listele("kisirlastirma", kosul, "tarih ASC");
        bool olumHakedisi = app.SektorAyarBool("olumde_bedel");
        long kota = klinik.Tam("aylik_kota");
        HashSet<long> hayvanlar = new();
        List<HakedisSatiri> satirlar = new();
        int sayac = 0;
        foreach (Kayit o in adaylar)
        {
            long hayvanId = o.Tam("hayvan_id");
            // An operation is a duplicate if its animal already appeared earlier in this
            // date-ordered list, so the earliest wins. It is also a duplicate if another operation
            // of the animal is already on a sheet or paid.
            bool mukerrer = !hayvanlar.Add(hayvanId) || app.Db.DegerTam(
                "SELECT COUNT(*) FROM `kisirlastirma` WHERE `hayvan_id` = ? AND `id` <> ? " +
                "AND `hakedis_durumu` IN ('hakedise_girdi','odendi')", hayvanId, o.Id) > 0;
            bool olum = M(o["komplikasyon"]) == "olum";
            // An operation with komplikasyon olum is included only when the olumde_bedel sector
            // setting is on.
            bool dahil = !mukerrer && (!olum || olumHakedisi);
            if (dahil) { sayac++; }
            // sayac counts included rows only, so with kota 10 the 11th and later included rows
            // are marked over quota; kota 0 disables the mark. Marked rows stay included and are
            // still summed.
            satirlar.Add(new HakedisSatiri(o, Bul(app, "hayvan", hayvanId),
                dahil && kota > 0 && sayac > kota, mukerrer, olum, dahil));
        }
        // Example: three included operations at birim_bedel 500 with kdv_orani 20 give ara toplam
        // 1500, kdv 300 and genel toplam 1800.
        decimal araToplam = satirlar.Where(s => s.Dahil).Sum(s => s.Operasyon.Ondalik("birim_bedel"));
        decimal oran = klinik.Ondalik("kdv_orani");
        decimal kdv = Yuvarla(araToplam * oran / 100, 2);
        return new HakedisOnizleme(klinik, donem, satirlar, Yuvarla(araToplam, 2), oran, kdv,
            Yuvarla(araToplam + kdv, 2), satirlar.Count(s => s.KotaAsimi), satirlar.Count(s => s.Olum && !s.Dahil));
    }

    public static Kayit HakedisOnce(Kayit k, Kayit eski, Uygulama app)
    {
        // A null eski means the sheet is being created, so its totals are filled from a fresh
        // calculation.
        if (eski == null)
        {
            string donem = M(k["donem"]);
            // The existing sheet number for the same clinic and period is only used to enrich the
            // error message.
            string cetvelNo = app.Db.DegerMetin(
                "SELECT `cetvel_no` FROM `hakedis` WHERE `klinik_id` = ? AND `donem` = ?",
                k.Tam("klinik_id"), donem);
            HakedisOnizleme o = HakedisHesapla(app, k.Tam("klinik_id"), donem);
            if (o.Satirlar.Count(s => s.Dahil) == 0)
            {
                throw new Hata(M(o.Klinik["unvan"]) + " için " + donem +
                               " döneminde hakedişe girecek onaylı operasyon yok." +
                               (cetvelNo != null ? " (" + cetvelNo + " cetveli hazırlanmış.)" : string.Empty));
            }
            // Totals are copied from the preview, so the stored sheet matches what HakedisSonra
            // will stamp.
            k["operasyon_sayisi"] = o.Satirlar.Count(s => s.Dahil);
            k["ara_toplam"] = o.AraToplam;
            k["kdv_orani"] = o.KdvOrani;
            k["kdv"] = o.Kdv;
            k["genel_toplam"] = o.GenelToplam;
            k["kota_asim_sayisi"] = o.KotaAsimi;
            k["olum_haric_sayisi"] = o.OlumHaric;
        }
        else
        {
            // Once created, a sheet's clinic and period are fixed, because its operations were
            // selected by them.
            if (k.Tam("klinik_id") != eski.Tam("klinik_id") || M(k["donem"]) != M(eski["donem"]))
            {
                throw new Hata("Cetvelin kliniği ve dönemi değiştirilemez.");
            }
            // A paid sheet can still be changed by users for whom Yonetici returns true.
            if (M(eski["durum"]) == "odendi" && !Yonetici(app))
            {
                throw new Hata("Ödenmiş hakediş cetveli değiştirilemez.");
            }
        }
        // Marking a sheet paid without a payment date fills it with Tr.Bugun().
        if (M(k["durum"]) == "odendi" && M(k["odeme_tarihi"]).Length == 0) { k["odeme_tarihi"] = Tr.Bugun(); }
        return k;
    }

    public static void HakedisSonra(Kayit k, Kayit eski, Uygulama app)
    {
        if (eski == null)
        {
            // This reruns the candidate calculation after saving, when k.Id exists; the operations
            // are still bekliyor, so it finds the set HakedisOnce counted unless data changed in
            // between.
            HakedisOnizleme o = HakedisHesapla(app, k.Tam("klinik_id"), M(k["donem"]));
            List<long> dahil = o.Satirlar.Where(s => s.Dahil).Select(s => s.Operasyon.Id).ToList();
            List<long> disaridakiOlumler = o.Satirlar.Where(s => !s.Dahil && s.Olum)
                .Select(s => s.Operasyon.Id).ToList();
            if (dahil.Count > 0)
            {
                app.Db.Sorgu(
                    "UPDATE `kisirlastirma` SET `hakedis_id` = ?, `hakedis_durumu` = 'hakedise_girdi' WHERE " +
                    IdKosulu("id", dahil), k.Id);
            }
            if (disaridakiOlumler.Count > 0)
            {
                // Excluded death operations become kapsam_disi, which keeps them out of later
                // candidate lists and out of KlinikAyOperasyon's count.
                app.Db.Sorgu("UPDATE `kisirlastirma` SET `hakedis_durumu` = 'kapsam_disi' WHERE " +
                             IdKosulu("id", disaridakiOlumler));
            }
            foreach (HakedisSatiri s in o.Satirlar.Where(s => s.KotaAsimi))
            {
                app.Db.Sorgu("UPDATE `kisirlastirma` SET `kota_asimi` = 1 WHERE `id` = ?", s.Operasyon.Id);
            }
            // The cache is cleared after the direct SQL updates above.
            app.Motor.OnbellekTemizle();
        }
        else if (M(k["durum"]) == "odendi" && M(eski["durum"]) != "odendi")
        {
            app.Db.Sorgu(
                "UPDATE `kisirlastirma` SET `hakedis_durumu` = 'odendi' WHERE `hakedis_id` = ?", k.Id);
            app.Motor.OnbellekTemizle();
        }
        else if (M(k["durum"]) != "odendi" && M(eski["durum"]) == "odendi")
        {
            app.Db.Sorgu(
                "UPDATE `kisirlastirma` SET `hakedis_durumu` = 'hakedise_girdi' WHERE `hakedis_id` = ?", k.Id);
            app.Motor.OnbellekTemizle();
        }
    }

    public static void HakedisSilOnce(Kayit k, Uygulama app)
    {
        if (M(k["durum"]) == "odendi") { throw new Hata("Ödenmiş hakediş cetveli silinemez."); }
        // Deleting an unpaid sheet returns its operations to bekliyor with no sheet id, so a new
        // sheet for the period can pick them up.
        app.Db.Sorgu(
            "UPDATE `kisirlastirma` SET `hakedis_id` = NULL, `hakedis_durumu` = 'bekliyor' WHERE `hakedis_id` = ?",
            k.Id);
        app.Motor.OnbellekTemizle();
    }

    /// <summary>
    /// Klinik-role users see only sheets of the clinics returned by KullaniciKlinikleri; other
    /// roles get no filter.
    /// </summary>
    public static Kosul HakedisListeKosul(Uygulama app) =>
        SafRol(app) == "klinik"
            ? new Kosul { IdKosulu("klinik_id", KullaniciKlinikleri(app)) }
            : null;

    // MİKROÇİP
    public static string CipTemizle(object no) =>
        new(M(no).Where(c => !char.IsWhiteSpace(c) && c != '-').ToArray());

    public static bool MikrocipGecerli(object no)
    {
        string n = CipTemizle(no);
        // Valid means exactly 15 characters, all ASCII digits 0 to 9.
        return n.Length == 15 && n.All(c => c >= '0' && c <= '9');
    }

    public static CipSorgusu MikrocipSorgula(Uygulama app, object no)
    {
        string n = CipTemizle(no);
        // The first CipSorgusu value is false only for a malformed number; the cleaned number is
        // returned either way.
        if (!MikrocipGecerli(n)) { return new CipSorgusu(false, n, null, "Mikroçip numarası 15 haneli olmalı ve yalnız rakam içermeli (ISO 11784/11785)."); }
        Kayit dahili = app.Listele("hayvan", new Kosul { ["mikrocip_no"] = n }, "id ASC", 1).FirstOrDefault();
        if (dahili != null) { return new CipSorgusu(true, n, dahili, null); }
        // A valid number with no shelter record gets a warning only when it starts with 792;
        // otherwise no message is returned.
        return n.StartsWith("792", StringComparison.Ordinal)
            ? new CipSorgusu(true, n, null,
                "Bu çip Türkiye (792) ülke kodlu ve bakımevinde kaydı yok: hayvan sahipli olabilir, PETVET'te sorgulayın.")
            : new CipSorgusu(true, n, null, null);
    }

    // GENEL EŞLER
    public static long? YasAy(Kayit h) =>
        M(h["tahmini_dogum"]).Length == 0 ? null
            : Math.Max(0, (long)Math.Floor(GunFark(M(h["tahmini_dogum"]), Tr.Bugun()) / 30.44));

    public static string YasMetni(Kayit h)
    {
        long? ay = YasAy(h);
        // Below 12 months only months are shown; 27 months gives 2 years and 3 months, and 24
        // months omits the month part.
        return !ay.HasValue ? "—" : ay.Value < 12 ? N(ay.Value) + " ay"
            : N(ay.Value / 12) + " yaş" + (ay.Value % 12 > 0 ? " " + N(ay.Value % 12) + " ay" : string.Empty);
    }

    /// <summary>
    /// A rabies vaccine counts while its date plus kuduz_gun days, 365 by default, is on or after
    /// Tr.Bugun().
    /// </summary>
    public static bool KuduzGecerli(Uygulama app, Kayit h) =>
        M(h["son_kuduz_asi"]) is { Length: > 0 } kuduz &&
        string.CompareOrdinal(GunEkle(kuduz, AyarGun(app, "kuduz_gun", 365)), Tr.Bugun()) >= 0;

    public static long? BarinaktaGun(Uygulama app, Kayit h)
    {
        string giris = M(h["giris_tarihi"]);
        if (giris.Length == 0) { return null; }
        string bitis = Tr.Bugun();
        if (M(h["durum"]) == "cikis_yapti")
        {
            // For departed animals the stay ends at the latest exit record; without one it runs to
            // Tr.Bugun().
            string son = app.Db.DegerMetin("SELECT MAX(`tarih_saat`) FROM `cikis` WHERE `hayvan_id` = ?", h.Id);
            if (!string.IsNullOrEmpty(son)) { bitis = Gun(son); }
        }
        return Math.Max(0, GunFark(giris, bitis));
    }

    /// <summary>
    /// Returns the most recently started ongoing observation; a non-positive id returns null
    /// without a query.
    /// </summary>
    public static Kayit AktifGozlem(Uygulama app, long hayvanId) =>
        hayvanId > 0 ? app.Listele("kuduz_gozlem", new Kosul { ["hayvan_id"] = hayvanId, ["sonuc"] = "devam" },
            "baslangic DESC", 1).FirstOrDefault() : null;
}
