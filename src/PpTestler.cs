/*
 * Registers scenario checks on a Davranis runner for the shelter rules: intake, quarantine and
 * cages, vaccination, rabies observation, neutering and clinic payment sheets, stock, adoption,
 * exits, reports and role permissions. Each scenario receives an Uygulama. Small builder helpers
 * save ready-made records through app.Kaydet and take unique codes from the two static counters,
 * so each scenario only sets the fields it is about. A rule is probed by wrapping a save in
 * Engellendi, which reports whether the call was rejected with Hata, and the outcome goes to
 * app.Dogrula with a message. Scenarios that change a setting or the session user put it back in a
 * finally block, so the change does not outlast the scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;
namespace PatiPusula;
/// <summary>Sektör davranış testleri: kabul, sağlık, stok, sahiplendirme, rapor ve yetki kuralları.</summary>
public static class PpTestler
{
    /// <summary>
    /// Shared counter behind No(). It only grows, so codes, names and e-mail addresses built from
    /// it differ from each other within one run of the process. It starts at 0, so the first No()
    /// returns "1".
    /// </summary>
    static int _n;
    /// <summary>
    /// Counter for Cip(). It is advanced through Interlocked so that each call gets a new chip
    /// number.
    /// </summary>
    static int _cip;
    /// <summary>
    /// Increments before formatting, so consecutive calls give "1", "2" and so on in the invariant
    /// culture. StokKart and Kullanici read _n right after calling No() to reuse the same number.
    /// </summary>
    static string No() => (++_n).ToString(Pp.Inv);

    /// <summary>İşlem doğrulama hatasıyla reddedildiyse true.</summary>
    static bool Engellendi(Action fn)
    {
        // Only Hata counts as a rejection. Any other exception type is not caught here and goes up
        // to the runner. When fn succeeds, the record it saved stays in the database, so a wrongly
        // accepted call also changes the data that later steps see.
        try { fn(); }
        catch (Hata) { return true; }
        // Reached only when fn returned normally, which the callers treat as the rule not being
        // enforced.
        return false;
    }

    /// <summary>
    /// Shorthand for Pp.M. Callers compare its result with string literals and read its Length, so
    /// it must yield a string for any field value passed in.
    /// </summary>
    static string M(object? x) => Pp.M(x);

    // --- ortak kurucular -------------------------------------------------

    /// <summary>Test kafesi: ilk tesise eklenir; tur ve uygun tür verilir.</summary>
    static long Kafes(Uygulama app, string tur = "karantina", string uygun = "kopek", int kapasite = 2,
                     string durum = "aktif")
    {
        // Tesis her testte yeniden oluşmaz; hiç tesis yoksa bir test tesisi açılır.
        long tesis = app.Db.DegerTam("SELECT `id` FROM `tesis` ORDER BY `id` LIMIT 1");
        // A DegerTam result of 0 is treated as "no facility row yet". Only then is a test facility
        // saved, so repeated calls reuse the facility with the lowest id instead of opening a new
        // one each time.
        if (tesis == 0)
        {
            // Kaydet returns the new row id, which becomes the facility id for the cage saved
            // below.
            tesis = app.Kaydet("tesis", new Kayit { ["kod"] = "TST", ["ad"] = "Test tesisi", ["tur"] = "gecici_bakimevi", ["aktif"] = 1 });
        }
        // The cage code is "TST-" plus the next counter value (for example "TST-7"), so several
        // cages in one scenario never clash. The default capacity of 2 is what lets two animals
        // share one quarantine cage in the intake scenario.
        return app.Kaydet("kafes", new Kayit
        {
            ["kod"] = "TST-" + No(), ["tesis_id"] = tesis, ["blok"] = "Test", ["tur"] = tur,
            ["uygun_tur"] = uygun, ["kapasite"] = kapasite, ["durum"] = durum
        }, null, null, KaydetSecenek.SessizSecenek);
    }

    /// <summary>Mikroçip no: 900 + sayaçtan 12 hane; toplam 15 hane.</summary>
    static string Cip()
    {
        // Interlocked.Increment returns the value after incrementing, so the first chip uses 1.
        long x = Interlocked.Increment(ref _cip);
        // Adds the counter to a fixed base, pads the sum to 12 digits and prefixes "900". Counter
        // 1 gives 555000000001 and the chip "900555000000001", 15 digits in all, which the first
        // scenario's length check accepts.
        return "900" + (555_000_000_000L + x).ToString("000000000000", Pp.Inv);
    }

    /// <summary>Test hayvanı; mikroçip verilirse karta işlenir.</summary>
    static long Hayvan(Uygulama app, string tur = "kopek", string cins = "disi", int yasAy = 24, string? cip = null,
                      decimal? kilo = 15, string irk = "Melez")
    {
        // The birth date is estimated as yasAy × 30 + 5 days back, so the default of 24 months
        // passes 725 to Pp.GunOnce. A null chip is written as null into mikrocip_no, and the
        // contract scenario relies on this to reach its no-chip rejection.
        return app.Kaydet("hayvan", new Kayit
        {
            ["ad"] = "Test " + No(), ["tur"] = tur, ["cinsiyet"] = cins, ["irk"] = irk,
            ["tahmini_dogum"] = Pp.GunOnce(yasAy * 30 + 5), ["agirlik_kg"] = kilo, ["mikrocip_no"] = cip
        }, null, null, KaydetSecenek.SessizSecenek);
    }

    /// <summary>Kabul kaydı. saglik: saglikli|yarali</summary>
    static long Kabul(Uygulama app, long hayvan, long kafes, string tarih, string saglik = "saglikli",
                     string tur = "saha_toplama", decimal? enlem = null, decimal? boylam = null)
    {
        // The cage id goes in as atanan_kafes_id. The scenarios expect this save to place the
        // animal in that cage, put it into quarantine state, and refuse cages that are full, under
        // disinfection or of the wrong kind. Coordinates are optional, and only the release
        // scenario supplies them.
        return app.Kaydet("kabul", new Kayit
        {
            ["hayvan_id"] = hayvan, ["tarih_saat"] = tarih, ["giris_turu"] = tur,
            ["atanan_kafes_id"] = kafes, ["ilk_saglik_durumu"] = saglik,
            ["enlem"] = enlem, ["boylam"] = boylam, ["mahalle"] = "Test"
        }, null, null, KaydetSecenek.SessizSecenek);
    }

    /// <summary>"yyyy-aa-gg SS:dd:ss" — gün önceki.</summary>
    static string Simdi(int gunOnce = 0) => Pp.TS(Saat.Simdi.AddDays(-gunOnce));

    /// <summary>
    /// kod and ad are built in order inside one initializer, so ad reads _n after No() has raised
    /// it and both carry the same number (for example kod "TST-5" and ad "Test ürünü 5").
    /// </summary>
    static long StokKart(Uygulama app, string kategori = "ilac", string birim = "adet") => app.Kaydet("stok_kart",
        new Kayit { ["kod"] = "TST-" + No(), ["ad"] = "Test ürünü " + _n, ["kategori"] = kategori, ["birim"] = birim, ["aktif"] = 1 },
        null, null, KaydetSecenek.SessizSecenek);

    /// <summary>Kaynaksız satın alma girişi (özet hareket + kalemler).</summary>
    static long Giris(Uygulama app, long kart, params (string lot, int gun, decimal miktar)[] lotlar) => app.Kaydet("stok_hareket",
        new Kayit { ["hareket_turu"] = "satin_alma_giris", ["tarih"] = Pp.GunOnce(30), ["tedarikci"] = "Test deposu" },
        null, lotlar.Select(l => new Kayit { ["stok_kart_id"] = kart, ["lot_no"] = l.lot,
            ["skt"] = Pp.GunEkle(Tr.Bugun(), l.gun), ["miktar"] = l.miktar, ["birim_fiyat"] = 10m }).ToList());

    /// <summary>Test kullanıcısı; verilen rolle açılır.</summary>
    static long Kullanici(Uygulama app, string rol) =>
        app.KullaniciOlustur("Test " + rol + " " + No(), "t" + rol + _n + "@test.local", "Deneme1234", rol, null, null);

    /// <summary>Sahiplendirmeye hazır test hayvanı: çipli, 24 aylık, hekim onaylı kuduz aşılı.</summary>
    static long HazirHayvan(Uygulama app, string tur = "kopek")
    {
        // A fresh chip is given up front because the contract checks refuse an animal without a
        // chip.
        long h = Hayvan(app, tur, "disi", 24, Cip());
        // The intake is dated 15 days back, into a quarantine cage suited to the same species. The
        // readiness scenario shows that a one-day-old intake cannot yet be marked ready, so these
        // extra days let the status change at the end go through.
        Kabul(app, h, Kafes(app, "karantina", tur), Simdi(15));
        // A doctor-approved rabies dose 13 days back, after the intake, meets the rabies condition
        // that the contract scenarios check.
        app.Kaydet("asi_uygulama", new Kayit
        {
            ["hayvan_id"] = h, ["tarih"] = Pp.GunOnce(13), ["asi_turu"] = "kuduz", ["hekim_onay"] = 1
        }, null, null, KaydetSecenek.SessizSecenek);
        // The status is set last, as an update of the saved card (id h), once the chip, the
        // quarantine time and the vaccine are in place.
        app.Kaydet("hayvan", new Kayit { ["durum"] = "sahiplendirmeye_hazir" }, h, null, KaydetSecenek.SessizSecenek);
        // No neutering record is made, so the animal stays unneutered. The contract scenario
        // expects a neutering pledge date for such an animal.
        return h;
    }

    /// <summary>Sahiplenme başvurusu; verilmeyen alanlar varsayılan değerlerle doldurulur.</summary>
    static long Basvuru(Uygulama app, long? hayvan, string durum = "onaylandi", string? tckn = null, int yas = 35,
                        string ev = "kendi_evi", bool kvkk = true, string? tarih = null) => app.Kaydet(
        "sahiplenme_basvuru", new Kayit
        {
            ["tarih"] = tarih ?? Simdi(), ["kanal"] = "yuz_yuze", ["hayvan_id"] = hayvan,
            ["ad_soyad"] = "Test Başvuran " + No(), ["tckn"] = tckn ?? Demo.Tckn(), ["dogum_tarihi"] = Pp.GunOnce(yas * 366),
            ["telefon"] = "05321234567", ["konut_tipi"] = "apartman", ["ev_durumu"] = ev, ["hane_kisi"] = 2,
            ["cocuk_var"] = 0, ["deneyim"] = "gecmiste_var", ["gunluk_yalniz_saat"] = 4, ["tasinma_plani"] = 0,
            ["kisirlastirma_kabul"] = 1, ["veteriner_takip_kabul"] = 1, ["kvkk_onay"] = kvkk ? 1 : 0,
            ["durum"] = durum, ["red_nedeni"] = durum == "reddedildi" ? "Test" : null
        }, null, null, KaydetSecenek.SessizSecenek);

    /// <summary>Protokollü klinik — hakediş ve kota testlerinde. kota 0 sınırsız.</summary>
    static long Klinik(Uygulama app, int kota = 0, string bas = "2025-01-01", string bit = "2027-12-31") => app.Kaydet(
        "klinik", new Kayit
        {
            ["unvan"] = "Test Kliniği " + No(), ["sozlesme_baslangic"] = bas, ["sozlesme_bitis"] = bit,
            ["disi_kopek_bedel"] = 1000m, ["erkek_kopek_bedel"] = 800m, ["disi_kedi_bedel"] = 700m,
            ["erkek_kedi_bedel"] = 500m, ["kdv_orani"] = 20m, ["aylik_kota"] = kota, ["aktif"] = 1
        }, null, null, KaydetSecenek.SessizSecenek);

    /// <summary>Operasyon kaydı. klinik null ise bakımevinde.</summary>
    static long Operasyon(Uygulama app, long hayvan, string tarih, long? klinik, string yontem = "ovariohisterektomi",
        bool onay = true, string komplikasyon = "yok") => app.Kaydet("kisirlastirma", new Kayit
        {
            ["hayvan_id"] = hayvan, ["tarih"] = tarih, ["yapilan_yer"] = klinik is null ? "bakimevi" : "protokollu_klinik",
            ["klinik_id"] = klinik, ["yontem"] = yontem, ["komplikasyon"] = komplikasyon,
            ["kupe_takildi"] = 1, ["kupe_no"] = "TK-" + No(), ["onay"] = onay ? 1 : 0
        }, null, null, KaydetSecenek.SessizSecenek);

    // ---------------------------------------------------------------------
    public static void Kaydet(Davranis d)
    {
        // --- mikroçip ----------------------------------------------------
        d.Test("Mikroçip 15 hane doğrulanır; kayıtlı çip yeni kart açtırmaz, kabul tekrar giriş sayılır",
            (Uygulama app) =>
        {
            // "12345" is too short, and "90012345678901A" has 15 characters including a letter.
            // Each call builds an otherwise complete animal, so only the chip value can cause the
            // rejection.
            app.Dogrula(Engellendi(() => Hayvan(app, cip: "12345")), "Kısa mikroçip reddedilmeli.");
            app.Dogrula(Engellendi(() => Hayvan(app, cip: "90012345678901A")), "Harfli mikroçip reddedilmeli.");
            // One chip, reused for the card, the duplicate attempt, the lookup and the final
            // count.
            string cip = Cip();
            long h = Hayvan(app, cip: cip);
            // A second card with the same chip is refused. The count at the end confirms that only
            // one card holds this chip.
            app.Dogrula(Engellendi(() => Hayvan(app, cip: cip)), "Aynı mikroçiple ikinci kart açılmamalı.");
            // The lookup must resolve the chip to the card saved just above.
            app.Dogrula(Pp.MikrocipSorgula(app, cip).Hayvan?.Id == h, "Sorgu kayıtlı kartı bulmalı.");
            long kafes = Kafes(app, "karantina");
            // First intake, 20 days back, into a new quarantine cage.
            Kabul(app, h, kafes, Simdi(20));
            // Reads the latest intake for h through MAX(id). At this point there is only one
            // intake, and it must not be flagged as a re-entry.
            app.Dogrula(app.Bul("kabul", app.Db.DegerTam(
                "SELECT MAX(`id`) FROM `kabul` WHERE `hayvan_id` = ?", h))?.Tam("tekrar_giris") == 0,
                "İlk kabul tekrar giriş sayılmamalı.");
            // Rejected because h is still held after the first intake and no exit exists yet.
            app.Dogrula(Engellendi(() => Kabul(app, h, kafes, Simdi(10))),
                "Bakımevindeki hayvana ikinci kabul açılmamalı.");
            // Exit by escape dated 12 days back, after the first intake and before the next one.
            // It is saved without SessizSecenek, unlike the helper saves.
            app.Kaydet("cikis", new Kayit
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Simdi(12), ["cikis_turu"] = "kacma"
            });
            // With the exit in place, a new intake 2 days back is accepted and must be flagged as
            // a re-entry.
            long ikinci = Kabul(app, h, kafes, Simdi(2));
            app.Dogrula(app.Bul("kabul", ikinci)?.Tam("tekrar_giris") == 1, "İkinci kabul tekrar giriş olmalı.");
            // The card keeps a running re-entry count: one exit followed by one new intake gives
            // 1.
            app.Dogrula(app.Bul("hayvan", h)?.Tam("tekrar_giris_sayisi") == 1,
                "Hayvan kartında tekrar giriş sayısı 1 olmalı.");
            // After both intakes, still exactly one card carries this chip.
            app.Dogrula(app.Say("hayvan", new() { ["mikrocip_no"] = cip }) == 1, "Tek kart olmalı.");
        });

        // --- PETVET uyarısı + 792 tespiti --------------------------------
        d.Test("792 ülke kodlu ve kayıtsız çip için PETVET'te sorgula uyarısı verilir", (Uygulama app) =>
        {
            // A 792-prefixed number written with spaces is expected to be valid, to match no card,
            // and to carry a warning that mentions PETVET. The message includes the actual warning
            // text.
            var yerli = Pp.MikrocipSorgula(app, "792 999 888 777 666");
            app.Dogrula(yerli.Gecerli && yerli.Hayvan is null && (yerli.Uyari ?? "").Contains("PETVET", StringComparison.Ordinal),
                "792 kodlu kayıtsız çipte PETVET uyarısı beklenir: " + yerli.Uyari);
            // The same length with a 900 prefix must be valid and unmatched, and Uyari must be
            // null.
            var yb = Pp.MikrocipSorgula(app, "900999888777666");
            app.Dogrula(yb.Gecerli && yb.Hayvan is null && yb.Uyari is null,
                "Yabancı kodlu kayıtsız çipte uyarı olmamalı.");
            // Letters and a short length make the number invalid.
            app.Dogrula(!Pp.MikrocipSorgula(app, "79212AB").Gecerli, "Geçersiz numara geçersiz sayılmalı.");
        });

        // --- kabul, karantina, giriş muayenesi --------------------------
        d.Test("Kabul hayvanı karantinaya ve kafese alır, karantina bitişini ayardan hesaplar; yaralı hayvana muayene taslağı açılır",
            (Uygulama app) =>
        {
            // Pins the quarantine length to 14 days so the end date below does not depend on the
            // stored setting. Writing null in the finally block clears it again even when a check
            // throws.
            app.AyarYaz("sektor_karantina_gun", "14");
            try
            {
                long kafes = Kafes(app, "karantina");
                long h = Hayvan(app);
                // Intake on 2026-03-01 08:00 in the injured state. The quarantine end becomes
                // 2026-03-15 (1 March + 14 days), and a draft entry examination must be opened.
                long kabul = Kabul(app, h, kafes, "2026-03-01 08:00:00", "yarali");
                app.Dogrula(M(app.Bul("kabul", kabul)!["karantina_bitis"]) == "2026-03-15",
                    "Karantina bitişi 14 gün sonra olmalı.");
                // The card must show quarantine state, the assigned cage, and the intake date
                // without the time.
                var x = app.Bul("hayvan", h)!;
                app.Dogrula(M(x["durum"]) == "karantina" && x.Tam("mevcut_kafes_id") == kafes
                    && M(x["giris_tarihi"]) == "2026-03-01", "Hayvan karantinada ve atanan kafeste olmalı.");
                // Exactly one draft entry examination is expected for the injured animal.
                app.Dogrula(app.Say("muayene", new() { ["hayvan_id"] = h, ["onay_durumu"] = "taslak",
                    ["muayene_turu"] = "giris_muayenesi" }) == 1, "Yaralı hayvana giriş muayenesi taslağı açılmalı.");
                // Sağlıklı hayvan için taslak açılmaz.
                long h2 = Hayvan(app);
                // A second, healthy animal goes into the same cage; the default capacity of 2 lets
                // it in.
                Kabul(app, h2, kafes, "2026-03-01 09:00:00");
                // The healthy intake must open no examination of any kind.
                app.Dogrula(app.Say("muayene", new() { ["hayvan_id"] = h2 }) == 0,
                    "Sağlıklı kabulde muayene taslağı açılmamalı.");
            }
            finally { app.AyarYaz("sektor_karantina_gun", null); }
        });

        // --- kafes kapasitesi, dezenfeksiyon, tür denetimi ---------------
        d.Test("Kafes kuralları: kapasite, dezenfeksiyon, tür ve karantina kafesi denetlenir; yönetici gerekçeyle aşımı onaylar",
            (Uygulama app) =>
        {
            // Four cages: a one-place quarantine cage, a general dog cage under disinfection, a
            // two-place cat room, and a one-place general dog cage.
            long kar = Kafes(app, "karantina", kapasite: 1);
            long dez = Kafes(app, "genel_kopek", durum: "dezenfeksiyonda");
            long kedi = Kafes(app, "kedi_odasi", "kedi", 2);
            long genel = Kafes(app, "genel_kopek", kapasite: 1);
            long h1 = Hayvan(app);
            // h1 fills the quarantine cage.
            Kabul(app, h1, kar, Simdi(12));
            long h2 = Hayvan(app);
            // h2 is refused the full quarantine cage, then refused the general cage because a
            // newly admitted animal belongs in quarantine. h2 is never admitted.
            app.Dogrula(Engellendi(() => Kabul(app, h2, kar, Simdi(11))), "Dolu karantina kafesine kabul reddedilmeli.");
            app.Dogrula(Engellendi(() => Kabul(app, h2, genel, Simdi(11))),
                "Karantinadaki hayvan genel kafese konmamalı.");
            // Karantina süresi dolmuş hayvan genele taşınır.
            app.Kaydet("hayvan", new Kayit { ["durum"] = "barinakta" }, h1);
            // h1 has been set to barinakta just above. Moves to a cage under disinfection and to a
            // cat-only room are both refused. Pp.Tasi takes the animal, the target cage,
            // "kapasite", an overrun approval flag and an optional reason.
            app.Dogrula(Engellendi(() => Pp.Tasi(app, h1, dez, "kapasite", false)), "Dezenfeksiyondaki kafese yerleşim reddedilmeli.");
            app.Dogrula(Engellendi(() => Pp.Tasi(app, h1, kedi, "kapasite", false)), "Köpek kedi odasına konmamalı.");
            // This valid move leaves the quarantine cage empty, which is what lets h3 be admitted
            // there next.
            Pp.Tasi(app, h1, genel, "kapasite", false);
            app.Dogrula(app.Bul("hayvan", h1)!.Tam("mevcut_kafes_id") == genel, "Uygun transfer yapılmalı.");
            // Dolu kafes: onaysız olmaz, gerekçesiz aşım olmaz, gerekçeli aşım işaretlenir.
            long h3 = Hayvan(app);
            Kabul(app, h3, kar, Simdi(11));                                       // karantinaya konar
            // h3 must leave quarantine state before it may go to a general cage.
            app.Kaydet("hayvan", new Kayit { ["durum"] = "barinakta" }, h3);
            // genel already holds h1 at capacity 1. A move without approval fails, approval
            // without a reason fails, and only approval with a reason succeeds.
            app.Dogrula(Engellendi(() => Pp.Tasi(app, h3, genel, "kapasite", false)), "Dolu kafese onaysız transfer reddedilmeli.");
            app.Dogrula(Engellendi(() => Pp.Tasi(app, h3, genel, "kapasite", true)), "Gerekçesiz aşım onayı reddedilmeli.");
            Pp.Tasi(app, h3, genel, "kapasite", true, "Kısa süreli, karantina boşaltılıyor");
            // Two animals in a one-place cage confirm the approved overrun.
            app.Dogrula(Pp.Doluluk(app, genel) == 2, "Onaylı aşımla kafeste 2 hayvan olmalı.");
            // Uses > 0 rather than == 1, so earlier log entries of the same kind do not break the
            // check.
            app.Dogrula(app.Db.DegerTam("SELECT COUNT(*) FROM `sistem_kayit` WHERE `islem` = 'kapasite_asimi'") > 0,
                "Aşım onayı işlem kaydına yazılmalı.");
        });

        // --- aşı protokolü ve kuduz → hayvan kartı -----------------------
        d.Test("Aşı sonraki dozu protokolden hesaplanır; onaylı kuduz aşısı karta işlenir ve stoktan bir doz düşer", (Uygulama app) =>
        {
            // Vaccine stock counted in doses: one lot, TAS1, of 5 doses, expiring in 200 days.
            long akart = StokKart(app, "asi", "doz");
            Giris(app, akart, ("TAS1", 200, 5m));
            long h = Hayvan(app);
            Kabul(app, h, Kafes(app, "karantina"), Simdi(5));
            string bugun = Tr.Bugun();
            // The vaccination names the stock card but no lot. The save is expected to pick the
            // lot itself, write back the lot number and stock slip number, and use up one dose.
            long asiId = app.Kaydet("asi_uygulama", new Kayit
            {
                ["hayvan_id"] = h, ["tarih"] = bugun, ["asi_turu"] = "kuduz", ["stok_kart_id"] = akart, ["hekim_onay"] = 1
            });
            // Re-read from the database, because the fields checked below are filled in by the
            // save, not by the record that was sent.
            var asi = app.Bul("asi_uygulama", asiId)!;
            // Rabies repeats after 365 days, counted from the dose date.
            app.Dogrula(M(asi["sonraki_tarih"]) == Pp.GunEkle(bugun, 365), "Kuduz sonraki doz +365 gün olmalı.");
            app.Dogrula(M(app.Bul("hayvan", h)!["son_kuduz_asi"]) == bugun,
                "Onaylı kuduz aşısı hayvan kartına işlenmeli.");
            // 5 − 1 = 4 doses left. The message prints the actual balance.
            app.Dogrula(Pp.Mevcut(app, akart) == 4 && M(asi["lot_no"]) == "TAS1" && M(asi["stok_fis_no"]).Length > 0,
                "Stoktan bir doz FEFO lotundan düşmeli: " + Pp.Mevcut(app, akart));
            // Worked protocol: combined dose 1 on 2026-03-01 plus 21 days is 2026-03-22; dose 3
            // plus 365 days is 2027-03-01.
            app.Dogrula(Pp.AsiSonrakiTarih(app, "kopek_karma", 1, "2026-03-01") == "2026-03-22", "Karma 1. doz +21 gün olmalı.");
            app.Dogrula(Pp.AsiSonrakiTarih(app, "kopek_karma", 3, "2026-03-01") == "2027-03-01", "Karma 3. doz +365 gün olmalı.");
            // Internal parasites take +90 days: 1 March + 30 = 31 March, + 30 = 30 April, + 30 =
            // 30 May. External parasites take +30 days, which gives 31 March.
            app.Dogrula(Pp.AsiSonrakiTarih(app, "ic_parazit", 1, "2026-03-01") == "2026-05-30"
                && Pp.AsiSonrakiTarih(app, "dis_parazit", 1, "2026-03-01") == "2026-03-31",
                "Parazit protokolü +90 / +30 gün olmalı.");
            // Tür uyumluluğu: kedi karması köpeğe.
            app.Dogrula(Engellendi(() => app.Kaydet("asi_uygulama", new Kayit
            { ["hayvan_id"] = h, ["tarih"] = bugun, ["asi_turu"] = "kedi_karma" })),
                "Kedi karma aşısı köpeğe uygulanmamalı.");
            // Yeni doz önceki dozun takibini kapatır; kayıt silinemez.
            long ikinci = app.Kaydet("asi_uygulama", new Kayit
            {
                ["hayvan_id"] = h, ["tarih"] = Pp.GunEkle(bugun, 1), ["asi_turu"] = "kuduz", ["hekim_onay"] = 1
            });
            // The second rabies dose, a day later and without a stock card, closes follow-up on
            // the first dose and leaves its own follow-up open.
            app.Dogrula(app.Bul("asi_uygulama", asiId)!.Bool("takip_kapandi") &&
                !app.Bul("asi_uygulama", ikinci)!.Bool("takip_kapandi"), "Yeni doz önceki dozun takibini kapatmalı.");
            // Deleting a doctor-approved dose is refused.
            app.Dogrula(Engellendi(() => app.Sil("asi_uygulama", ikinci)), "Hekim onaylı aşı silinmemeli.");
        });

        // --- kuduz gözlemi -----------------------------------------------
        d.Test("Kuduz gözleminde çıkış, sahiplendirme ve operasyon engellenir; bitiş 10 gün sonradır", (Uygulama app) =>
        {
            // Intake 15 days back. The observation then starts today and changes the animal's
            // state, and possibly its cage.
            long h = Hayvan(app);
            Kabul(app, h, Kafes(app, "karantina"), Simdi(15));
            // bitis is not sent; the save derives it from baslangic.
            long g = app.Kaydet("kuduz_gozlem", new Kayit { ["hayvan_id"] = h, ["baslangic"] = Tr.Bugun(), ["isirilan_ad"] = "Test Kişi" });
            var x = app.Bul("kuduz_gozlem", g)!;
            // The end date is today + 10 days, and KalanGun reports 10 on the first day.
            app.Dogrula(M(x["bitis"]) == Pp.GunEkle(Tr.Bugun(), 10) && Pp.KalanGun(x) == 10, "Bitiş 10 gün sonra, kalan 10 gün olmalı.");
            var h2 = app.Bul("hayvan", h)!;
            app.Dogrula(M(h2["durum"]) == "kuduz_gozlemde", "Hayvan kuduz gözleminde olmalı.");
            // Passes when the animal sits in a kuduz_gozlem cage, or when no cage suits a dog
            // under observation, so the check holds whatever cages exist.
            app.Dogrula(M(Pp.Bul(app, "kafes", h2["mevcut_kafes_id"])?["tur"]) == "kuduz_gozlem" || Pp.UygunKafesler(app, "kopek", "kuduz_gozlemde").Count == 0,
                "Boş gözlem kafesi varsa hayvan oraya taşınmalı.");
            // While the observation is open, a transfer exit, an operation and the readiness mark
            // are each refused. So is closing the observation as healthy before its end date.
            app.Dogrula(Engellendi(() => app.Kaydet("cikis", new Kayit
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["cikis_turu"] = "baska_bakimevine_nakil", ["nakil_yeri"] = "Test"
            })), "Gözlemde nakil çıkışı engellenmeli.");
            app.Dogrula(Engellendi(() => Operasyon(app, h, Tr.Bugun(), null)), "Gözlemde operasyon engellenmeli.");
            app.Dogrula(Engellendi(() => app.Kaydet("hayvan", new Kayit { ["durum"] = "sahiplendirmeye_hazir" }, h)),
                "Gözlemde sahiplendirmeye hazır işaretlenmemeli.");
            app.Dogrula(Engellendi(() => app.Kaydet("kuduz_gozlem", new Kayit { ["sonuc"] = "saglikli_tamamlandi" }, g)),
                "Süre dolmadan sağlıklı tamamlandı girilmemeli.");
            // Only one open observation is allowed per animal. The first observation is left open
            // at the end of the scenario.
            app.Dogrula(Engellendi(() => app.Kaydet("kuduz_gozlem", new Kayit { ["hayvan_id"] = h, ["baslangic"] = Tr.Bugun() })),
                "İkinci açık gözlem açılmamalı.");
        });

        // --- operasyon tarifesi + kısır + hakediş ------------------------
        d.Test("Kısır hayvana ikinci operasyon reddedilir; tarife, post-op ve dikiş tarihleri hesaplanır",
            (Uygulama app) =>
        {
            // A clinic with the default tariffs (female dog 1000, male dog 800) and a contract
            // from 2025-01-01 to 2027-12-31, which covers the 2026 operation dates.
            long kl = Klinik(app);
            long h = Hayvan(app);
            Kabul(app, h, Kafes(app, "karantina"), Simdi(20));
            // An operation at the clinic on 2026-03-10 for the default female dog.
            long op = Operasyon(app, h, "2026-03-10", kl);
            var k = app.Bul("kisirlastirma", op)!;
            // The tariff is 1000, the payment period is taken from the operation month (2026-03),
            // and the operation is waiting for a payment sheet.
            app.Dogrula(k.Ondalik("birim_bedel") == 1000 && M(k["hakedis_donemi"]) == "2026-03" && M(k["hakedis_durumu"]) == "bekliyor",
                "Dişi köpek tarifesi 1.000 TL ve dönem 2026-03 olmalı.");
            // 10 March + 7 gives the 17 March check; + 10 gives the 20 March stitch removal.
            app.Dogrula(M(k["postop_kontrol_tarihi"]) == "2026-03-17" && M(k["dikis_alma_tarihi"]) == "2026-03-20",
                "Post-op +7, dikiş +10 gün olmalı.");
            var hx = app.Bul("hayvan", h)!;
            // The card's ear tag must equal the operation's tag, which the helper made unique
            // through No().
            app.Dogrula(hx.Bool("kisir") && M(hx["kupe_no"]) == M(k["kupe_no"]), "Hayvan kısır işaretlenmeli ve küpe işlenmeli.");
            // The animal is already neutered, so a second operation, even at the shelter, is
            // refused.
            app.Dogrula(Engellendi(() => Operasyon(app, h, "2026-03-11", null)), "Kısır hayvana ikinci operasyon reddedilmeli.");
            // Dişiye orşiektomi olmaz; sözleşmesi bitmiş kliniğe operasyon girilmez; erkeğe erkek tarifesi.
            long d2 = Hayvan(app);
            Kabul(app, d2, Kafes(app, "karantina"), Simdi(20));
            // d2 is female by default, so orchiectomy is refused.
            app.Dogrula(Engellendi(() => Operasyon(app, d2, "2026-03-11", null, yontem: "orsiektomi")),
                "Dişiye orşiektomi reddedilmeli.");
            // This clinic's contract ended on 2025-12-31, before the 2026-03-11 operation date.
            long eskiKl = Klinik(app, bas: "2024-01-01", bit: "2025-12-31");
            app.Dogrula(Engellendi(() => Operasyon(app, d2, "2026-03-11", eskiKl)), "Sözleşmesi bitmiş kliniğe operasyon girilmemeli.");
            long erkek = Hayvan(app, "kopek", "erkek");
            Kabul(app, erkek, Kafes(app, "karantina"), Simdi(20));
            // A male dog at the same clinic is charged 800.
            app.Dogrula(app.Bul("kisirlastirma", Operasyon(app, erkek, "2026-03-12", kl, yontem: "orsiektomi"))!
                .Ondalik("birim_bedel") == 800, "Erkek köpek tarifesi 800 TL olmalı.");
        });

        // Builds a payment sheet for one clinic and period, then checks the totals, the quota
        // marking, and the lock chain from waiting to paid.
        d.Test("Hakediş cetveli onaylı bekleyen operasyonlardan KDV'li toplamı hesaplar, kota aşımını işaretler",
            (Uygulama app) =>
        {
            // Monthly quota of 2 operations.
            long kl = Klinik(app, 2);          // aylık kota 2
            // Üç dişi + bir erkek; birinin onayı yok.
            var ops = new List<long>();
            // Four operations in January 2026, on days 5, 9, 14 and 18. The male on the 14th is
            // the third approved operation, and the one on the 18th is unapproved.
            foreach (var (cins, gun, onay) in new[] { ("disi", 5, true), ("disi", 9, true), ("erkek", 14, true), ("disi", 18, false) })
            {
                long h = Hayvan(app, "kopek", cins);
                // Intake 30 days back for each animal, each into its own new cage.
                Kabul(app, h, Kafes(app, "karantina"), Simdi(30));
                // The day is padded to two digits (5 gives "2026-01-05"), and the method follows
                // the animal's sex.
                ops.Add(Operasyon(app, h, "2026-01-" + gun.ToString("00", Pp.Inv), kl, cins == "erkek" ? "orsiektomi" : "ovariohisterektomi", onay));
            }
            // Only the clinic and the period are sent; the sheet's counts and amounts are computed
            // on save.
            long hak = app.Kaydet("hakedis", new Kayit { ["klinik_id"] = kl, ["donem"] = "2026-01", ["tarih"] = Tr.Bugun() });
            var c = app.Bul("hakedis", hak)!;
            // 2 × 1.000 + 1 × 800 = 2.800; KDV %20 = 560; genel 3.360; onaysız operasyon girmez.
            app.Dogrula(c.Tam("operasyon_sayisi") == 3 && c.Ondalik("ara_toplam") == 2800 && c.Ondalik("kdv") == 560
                && c.Ondalik("genel_toplam") == 3360, "Cetvel 3 operasyon, 2.800 + 560 = 3.360 TL olmalı: " + c.Ondalik("genel_toplam"));
            // With a quota of 2, the third approved operation (ops[2], the male on 14 January) is
            // over quota and is the only one flagged.
            app.Dogrula(c.Tam("kota_asim_sayisi") == 1 && app.Bul("kisirlastirma", ops[2])!.Bool("kota_asimi"),
                "Aylık kota 2'yi aşan 3. operasyon işaretlenmeli.");
            // ops[0] has joined the sheet, while the unapproved ops[3] is still waiting.
            app.Dogrula(M(app.Bul("kisirlastirma", ops[0])!["hakedis_durumu"]) == "hakedise_girdi"
                && M(app.Bul("kisirlastirma", ops[3])!["hakedis_durumu"]) == "bekliyor",
                "Onaylılar hakedişe girmeli, onaysız beklemeli.");
            // Aynı operasyon ikinci cetvele ve düzenlemeye giremez; cetvel ödenince kilitlenir.
            app.Dogrula(Engellendi(() => app.Kaydet("hakedis", new Kayit { ["klinik_id"] = kl, ["donem"] = "2026-01", ["tarih"] = Tr.Bugun() })),
                "Aynı operasyonlar ikinci cetvele girmemeli.");
            // An operation already on a sheet cannot be edited, not even in a free-text field.
            app.Dogrula(Engellendi(() => app.Kaydet("kisirlastirma", new Kayit { ["aciklama"] = "değişiklik" }, ops[0])),
                "Hakedişe girmiş operasyon değiştirilmemeli.");
            // Setting the sheet to paid passes the paid state on to its operations and stamps a
            // payment date.
            app.Kaydet("hakedis", new Kayit { ["durum"] = "odendi" }, hak);
            app.Dogrula(M(app.Bul("kisirlastirma", ops[1])!["hakedis_durumu"]) == "odendi"
                && M(app.Bul("hakedis", hak)!["odeme_tarihi"]).Length > 0, "Ödenince operasyonlar ödendi olmalı.");
            // A paid sheet cannot be deleted.
            app.Dogrula(Engellendi(() => app.Sil("hakedis", hak)), "Ödenmiş cetvel silinmemeli.");
        });

        // --- stok düşüşü -------------------------------------------------
        d.Test("Stok FEFO ile düşer; SKT'si geçmiş lot kullanılamaz, yetersiz stokta çıkış reddedilir",
            (Uygulama app) =>
        {
            // Default card: category ilac, unit adet.
            long kart = StokKart(app);
            // Three lots of 5 through Giris: A expires in 100 days, B in 20, and C expired 5 days
            // ago because of the negative offset. Mevcut counts all three lots, 15 in total,
            // including the expired one.
            Giris(app, kart, ("A", 100, 5m), ("B", 20, 5m), ("C", -5, 5m));
            app.Dogrula(Pp.Mevcut(app, kart) == 15, "Giriş sonrası stok 15 olmalı.");
            // 7 adet çıkışta önce süresi yakın B (20) tüketilmeli.
            long f = app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "kullanim_cikis", ["tarih"] = Tr.Bugun() },
                null, new List<Kayit> { new() { ["stok_kart_id"] = kart, ["miktar"] = 7m, ["birim_fiyat"] = 10m } });
            // The line items this exit was split into, one per lot used.
            var kalemler = app.Kalemler("stok_hareket", f);
            decimal b = kalemler.Where(x => M(x["lot_no"]) == "B").Sum(x => x.Ondalik("miktar"));
            decimal a = kalemler.Where(x => M(x["lot_no"]) == "A").Sum(x => x.Ondalik("miktar"));
            // 7 is taken as 5 from B, the earliest valid expiry, then 2 from A. C is skipped even
            // though it expires first.
            app.Dogrula(b == 5 && a == 2 && kalemler.All(x => M(x["lot_no"]) != "C"),
                "FEFO: önce B (5), sonra A (2); süresi geçmiş C kullanılmamalı.");
            // A has 3 and C has 5 left, 8 in all. The card's stored balance must agree with
            // Pp.Mevcut.
            app.Dogrula(Pp.Mevcut(app, kart) == 8 && app.Bul("stok_kart", kart)!.Ondalik("mevcut_stok") == 8,
                "Kalan stok 8 olmalı.");
            // Naming the expired lot in a usage exit is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "kullanim_cikis", ["tarih"] = Tr.Bugun() },
                null, new List<Kayit> { new() { ["stok_kart_id"] = kart, ["lot_no"] = "C", ["miktar"] = 1m } })),
                "SKT'si geçmiş lot kullanım çıkışında reddedilmeli.");
            // Fire/imha süresi geçmiş lottan düşülebilir (yok etme).
            app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "fire_imha", ["tarih"] = Tr.Bugun() },
                null, new List<Kayit> { new() { ["stok_kart_id"] = kart, ["lot_no"] = "C", ["miktar"] = 5m } });
            // After C's 5 are written off above, only A's 3 remain, so an exit of 10 is refused
            // and the final balance is 3.
            app.Dogrula(Engellendi(() => app.Kaydet("stok_hareket", new Kayit { ["hareket_turu"] = "kullanim_cikis", ["tarih"] = Tr.Bugun() },
                null, new List<Kayit> { new() { ["stok_kart_id"] = kart, ["miktar"] = 10m } })),
                "Yetersiz stokta çıkış reddedilmeli.");
            app.Dogrula(Pp.Mevcut(app, kart) == 3, "Fire sonrası stok 3 olmalı.");
        });

        // --- tedavi kalemi → stok → günlük çizelge -----------------------
        d.Test("Muayene kalemi uygulandıkça stok çıkış fişi oluşur; onaysız muayene çizelgeye girmez",
            (Uygulama app) =>
        {
            // 20 units in lot M1.
            long akart = StokKart(app);
            Giris(app, akart, ("M1", 200, 20m));
            long h = Hayvan(app);
            Kabul(app, h, Kafes(app, "karantina"), Simdi(3));
            // The examination is saved already doctor-approved, with one treatment line.
            long muayene = app.Kaydet("muayene", new Kayit
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["muayene_turu"] = "tedavi", ["onay_durumu"] = "hekim_onayli"
            }, null, new List<Kayit> { new()
            {
                // Dose 1, twice a day, for 3 days: the total is 1 × 2 × 3 = 6, and one day's
                // application uses 2.
                ["stok_kart_id"] = akart, ["doz"] = 1m, ["gunde_kez"] = 2, ["gun_sayisi"] = 3,
                ["baslangic"] = Tr.Bugun(), ["birim_maliyet"] = 10m
            } });
            // Planning a treatment moves no stock; only applying it does.
            app.Dogrula(app.Say("stok_hareket", new() { ["kaynak_turu"] = "muayene", ["kaynak_id"] = muayene }) == 0,
                "Uygulama yokken stok fişi olmamalı.");
            // Id of the single line, needed to apply it.
            long kalem = app.Kalemler("muayene", muayene)[0].Id;
            app.Dogrula(app.Kalemler("muayene", muayene)[0].Ondalik("toplam_miktar") == 6, "Toplam miktar doz × günde × gün = 6 olmalı.");
            // The approved line appears as to-do in today's schedule.
            app.Dogrula(Pp.GunlukIsler(app, Tr.Bugun()).Any(i => i.Tur == "ilac" && i.KaynakId == muayene && i.Durum == "yapilacak"),
                "Onaylı kalem bugünkü çizelgede yapılacak olmalı.");
            // One application takes the daily dose: 20 − 2 = 18 is left, recorded on one usage
            // exit slip linked to the examination.
            Pp.KalemUygula(app, muayene, kalem);
            app.Dogrula(app.Kalemler("muayene", muayene)[0].Ondalik("uygulanan_miktar") == 2
                && Pp.Mevcut(app, akart) == 18, "Uygulandı günlük doz (2) kadar stoktan düşmeli.");
            app.Dogrula(app.Say("stok_hareket", new() { ["kaynak_turu"] = "muayene", ["kaynak_id"] = muayene, ["hareket_turu"] = "kullanim_cikis" }) == 1,
                "Kullanım çıkışı fişi oluşmalı.");
            app.Dogrula(Pp.GunlukIsler(app, Tr.Bugun()).Any(i => i.Tur == "ilac" && i.KaynakId == muayene && i.Durum == "yapildi"),
                "Bugünkü doz yapıldı görünmeli.");
            // Taslak muayene çizelgeye girmez ve uygulanamaz.
            long t = app.Kaydet("muayene", new Kayit
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["muayene_turu"] = "kontrol", ["onay_durumu"] = "taslak"
            }, null, new List<Kayit> { new() { ["stok_kart_id"] = akart, ["doz"] = 1m, ["gunde_kez"] = 1, ["gun_sayisi"] = 2, ["baslangic"] = Tr.Bugun() } });
            // A draft line stays off the schedule and cannot be applied.
            app.Dogrula(!Pp.GunlukIsler(app, Tr.Bugun()).Any(i => i.Tur == "ilac" && i.KaynakId == t), "Taslak muayene kalemi çizelgeye girmemeli.");
            app.Dogrula(Engellendi(() => Pp.KalemUygula(app, t, app.Kalemler("muayene", t)[0].Id)), "Onaysız tedavi uygulanmamalı.");
        });

        // --- yetki: tekniker onaylayamaz ---------------------------------
        d.Test("Tekniker hekim onayı veremez; onaylı muayeneyi tekniker değiştiremez", (Uygulama app) =>
        {
            // The session user at the start is kept as hekim and restored after each switch. Its
            // id is expected later as the approver.
            var hekim = app.Kimlik.Kullanici!;
            long tek = Kullanici(app, "tekniker");
            long h = Hayvan(app);
            Kabul(app, h, Kafes(app, "karantina"), Simdi(3));
            // Declared before the try so that the approval after the finally block can use the
            // draft's id.
            long m = 0;
            // Switches to the technician for the checks below.
            app.Kimlik.OturumAc(tek);
            try
            {
                // Tekniker hekim onaylı kayıt açamaz; taslak açabilir.
                app.Dogrula(Engellendi(() => app.Kaydet("muayene", new Kayit
                {
                    ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["muayene_turu"] = "kontrol", ["onay_durumu"] = "hekim_onayli"
                })), "Tekniker hekim onaylı muayene açamamalı.");
                // A draft saved by the technician, approved later by hekim.
                m = app.Kaydet("muayene", new Kayit
                {
                    ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["muayene_turu"] = "kontrol", ["onay_durumu"] = "taslak",
                    ["teshis"] = "Tekniker ön değerlendirme"
                });
                // The technician cannot record a vaccine as doctor-approved either.
                app.Dogrula(Engellendi(() => app.Kaydet("asi_uygulama", new Kayit
                {
                    ["hayvan_id"] = h, ["tarih"] = Tr.Bugun(), ["asi_turu"] = "ic_parazit", ["hekim_onay"] = 1
                })), "Tekniker aşıyı hekim onaylı giremez.");
            }
            finally { app.Kimlik.OturumAc(hekim); }
            // Hekim onaylar.
            app.Kaydet("muayene", new Kayit { ["onay_durumu"] = "hekim_onayli" }, m);
            // Approval writes the approving user into onaylayan.
            app.Dogrula(app.Bul("muayene", m)!.Tam("onaylayan") == hekim.Id, "Onaylayan hekim yazılmalı.");
            // Tekniker onaylı muayeneyi değiştiremez.
            app.Kimlik.OturumAc(tek);
            try
            {
                // Once the examination is approved, the technician cannot change the diagnosis.
                app.Dogrula(Engellendi(() => app.Kaydet("muayene", new Kayit { ["teshis"] = "Değiştirildi" }, m)),
                    "Tekniker onaylı muayeneyi değiştirememeli.");
            }
            finally { app.Kimlik.OturumAc(hekim); }
        });

        // --- başvuru puanı + KVKK -----------------------------------------
        d.Test("Başvuru puanı ağırlıklardan hesaplanır; KVKK onayı olmadan başvuru kaydedilemez", (Uygulama app) =>
        {
            // Tüm kriterleri sağlayan başvuru: 100 puan.
            var tam = new Kayit { ["ev_durumu"] = "kendi_evi", ["kisirlastirma_kabul"] = 1, ["veteriner_takip_kabul"] = 1,
                ["deneyim"] = "halen_var", ["gunluk_yalniz_saat"] = 4, ["tasinma_plani"] = 0, ["konut_tipi"] = "mustakil", ["cocuk_var"] = 0 };
            // Worked case: every criterion at its best gives Toplam 100, class uygun, and no
            // rejection advice.
            var p = Pp.BasvuruPuani(app, tam);
            app.Dogrula(p.Toplam == 100 && p.Sinif == "uygun" && !p.RetOnerisi, "Tüm kriterler sağlanınca puan 100 olmalı: " + p.Toplam);
            // Kirada izinsiz: 40 puan; ret önerisi.
            var k = new Kayit { ["ev_durumu"] = "kirada_izin_yok", ["kisirlastirma_kabul"] = 1, ["veteriner_takip_kabul"] = 1,
                ["deneyim"] = "yok", ["gunluk_yalniz_saat"] = 8, ["tasinma_plani"] = 0, ["konut_tipi"] = "apartman", ["cocuk_var"] = 0 };
            // Renting without landlord permission, no experience and 8 hours alone give Toplam 40,
            // class dikkat, and rejection advice.
            var pk = Pp.BasvuruPuani(app, k);
            app.Dogrula(pk.Toplam == 40 && pk.Sinif == "dikkat" && pk.RetOnerisi,
                "Kirada izinsiz başvuruda puan 40, ret önerisi beklenir: " + pk.Toplam);
            // 15 kg altı hayvan: konut puanı da eklenir (40 → 50).
            var hayvan = new Kayit { ["agirlik_kg"] = 8m, ["cocukla_uyumlu"] = 0 };
            // With an 8 kg animal, below the 15 kg line, the housing points also count, and the
            // same application reaches 50.
            app.Dogrula(Pp.BasvuruPuani(app, k, hayvan).Toplam == 50, "15 kg altı hayvanda konut puanı eklenmeli.");
            // KVKK onayı olmadan kayıt reddedilir.
            app.Dogrula(Engellendi(() => Basvuru(app, null, "yeni", null, 35, "kendi_evi", kvkk: false)),
                "KVKK onayı olmayan başvuru kaydedilmemeli.");
            // Kirada izinsiz başvuru ret önerisiyle kaydedilir.
            long id = Basvuru(app, null, "yeni", null, 35, "kirada_izin_yok");
            // Re-read to check the fields the save adds: ret_onerisi, and the landlord warning in
            // uyarilar. The application is saved with status yeni, so the rejection advice does
            // not stop the save.
            var kayit = app.Bul("sahiplenme_basvuru", id)!;
            app.Dogrula(kayit.Bool("ret_onerisi") && M(kayit["uyarilar"]).Contains("Ev sahibi izni yok", StringComparison.Ordinal),
                "Kirada izinsizde ret önerisi ve uyarı yazılmalı.");
        });

        // --- sözleşme ön koşulları ----------------------------------------
        d.Test("Sahiplendirme ön koşulları: hazır durum, mikroçip, kuduz aşısı, yasaklı ırk, kara liste ve 18 yaş",
            (Uygulama app) =>
        {
            // Hazır olmayan hayvan sahiplendirilemez.
            long h = Hayvan(app);
            // Each step below removes one obstacle at a time, so every rejection comes from the
            // condition it names. Reordering the steps would let a check pass or fail for another
            // reason.
            Kabul(app, h, Kafes(app, "karantina"), Simdi(15));
            // An approved application (the helper default) for h, reused for every contract
            // attempt.
            long b = Basvuru(app, h);
            // Pp.SozlesmeOlustur takes the application, the animal and a date. The last two
            // arguments are passed as false and null throughout.
            app.Dogrula(Engellendi(() => Pp.SozlesmeOlustur(app, b, h, Tr.Bugun(), false, null)), "Hazır olmayan hayvan sahiplendirilmemeli.");
            // Accepted because the intake is 15 days old.
            app.Kaydet("hayvan", new Kayit { ["durum"] = "sahiplendirmeye_hazir" }, h);
            // Mikroçipsiz hayvan sahiplendirilemez.
            app.Dogrula(Engellendi(() => Pp.SozlesmeOlustur(app, b, h, Tr.Bugun(), false, null)), "Mikroçipsiz hayvan sahiplendirilmemeli.");
            // A new chip removes the second obstacle.
            app.Kaydet("hayvan", new Kayit { ["mikrocip_no"] = Cip() }, h);
            // Kuduz aşısı yok.
            app.Dogrula(Engellendi(() => Pp.SozlesmeOlustur(app, b, h, Tr.Bugun(), false, null)), "Kuduz aşısı geçersizken sahiplendirilmemeli.");
            // A rabies dose 2 days back makes the vaccine valid.
            app.Kaydet("asi_uygulama", new Kayit
            {
                ["hayvan_id"] = h, ["tarih"] = Pp.GunOnce(2), ["asi_turu"] = "kuduz", ["hekim_onay"] = 1
            });
            // Yasaklı ırk.
            app.Kaydet("hayvan", new Kayit { ["irk"] = "Pit Bull Terrier" }, h);
            // The breed is set to a banned one here, then set back to Melez.
            app.Dogrula(Engellendi(() => Pp.SozlesmeOlustur(app, b, h, Tr.Bugun(), false, null)), "Yasaklı ırk sahiplendirilmemeli.");
            app.Kaydet("hayvan", new Kayit { ["irk"] = "Melez" }, h);
            // Kara liste — TCKN düz metin tutulmaz; kayıt sırasında özetlenir.
            string kara = Demo.Tckn();
            // Blacklist entry for a generated ID number.
            app.Kaydet("kara_liste", new Kayit { ["tckn"] = kara, ["neden"] = "satis" });
            // Applications saved as approved (the default) are refused for a blacklisted ID, and
            // for a 17-year-old, whose birth date is 17 × 366 = 6222 days back.
            app.Dogrula(Engellendi(() => Basvuru(app, h, tckn: kara)), "Kara listedeki kişinin başvurusu onaylanmamalı.");
            app.Dogrula(Engellendi(() => Basvuru(app, h, yas: 17)), "18 yaşından küçük başvuru onaylanmamalı.");
            // With every condition met, the same application b succeeds and the animal leaves.
            long s = Pp.SozlesmeOlustur(app, b, h, Tr.Bugun(), false, null);
            app.Dogrula(s > 0 && M(app.Bul("hayvan", h)!["durum"]) == "cikis_yapti",
                "Koşullar sağlanınca sözleşme yapılmalı.");
        });

        // --- sözleşme, takip planı, PETVET kuyruğu -----------------------
        d.Test("Sözleşme hayvanı çıkışa alır, dört takip ziyareti ve PETVET bekleyen kaydı oluşturur", (Uygulama app) =>
        {
            // HazirHayvan already meets every precondition.
            long h = HazirHayvan(app);
            long bsv = Basvuru(app, h);
            // A second open application for the same animal, left at on_gorusme, to check that it
            // gets cancelled.
            long diger = Basvuru(app, h, "on_gorusme");
            string bugun = Tr.Bugun();
            long s = Pp.SozlesmeOlustur(app, bsv, h, bugun, false, null);
            var hayvan = app.Bul("hayvan", h)!;
            // Leaving clears the cage (0), takes the animal off display, and marks PETVET as ready
            // to report.
            app.Dogrula(M(hayvan["durum"]) == "cikis_yapti" && hayvan.Tam("mevcut_kafes_id") == 0 && !hayvan.Bool("vitrinde")
                && M(hayvan["petvet_durumu"]) == "bildirime_hazir", "Hayvan çıkışa alınmalı, PETVET bildirime hazır olmalı.");
            // One exit row of type adoption, linked to the contract.
            app.Dogrula(app.Say("cikis", new() { ["hayvan_id"] = h, ["cikis_turu"] = "sahiplendirme", ["sahiplendirme_id"] = s }) == 1,
                "Sahiplendirme çıkış kaydı oluşmalı.");
            var takip = app.Listele("takip_ziyaret", new() { ["sahiplendirme_id"] = s }, "sira ASC");
            // The plan dates as day differences from today, in visit order: 7, 30, 90 and 180.
            app.Dogrula(takip.Count == 4 && string.Join(",", takip.Select(x => Pp.GunFark(bugun, x["plan_tarihi"]).ToString(Pp.Inv))) == "7,30,90,180",
                "Takip planı 7/30/90/180. gün olmalı.");
            // The third visit (index 2, day 90) is a home visit.
            app.Dogrula(M(takip[2]["ziyaret_turu"]) == "ev_ziyareti", "90. gün ev ziyareti olmalı.");
            var sz = app.Bul("sahiplendirme", s)!;
            // The report is due on today + 3 and is not yet processed.
            app.Dogrula(M(sz["petvet_son_tarih"]) == Pp.GunEkle(bugun, 3) && !sz.Bool("petvet_islendi"),
                "PETVET son tarihi +3 gün, işlenmemiş olmalı.");
            app.Dogrula(M(app.Bul("sahiplenme_basvuru", diger)!["durum"]) == "iptal",
                "Aynı hayvanın diğer açık başvurusu iptal olmalı.");
            // The animal is unneutered, so a neutering pledge date is set.
            app.Dogrula(M(sz["kisirlastirma_taahhut_tarihi"]).Length > 0, "Kısır olmayan hayvanda kısırlaştırma taahhüt tarihi atanmalı.");
            // PETVET kuyruğu — işlenince kartta görünür.
            app.Kaydet("sahiplendirme", new Kayit { ["petvet_islendi"] = 1 }, s);
            // Marking the report processed copies the state to the card and stamps today's date.
            app.Dogrula(M(app.Bul("hayvan", h)!["petvet_durumu"]) == "islendi"
                && M(app.Bul("sahiplendirme", s)!["petvet_islem_tarihi"]) == bugun, "PETVET işlendi kartta görünmeli.");
            // Contracts cannot be deleted.
            app.Dogrula(Engellendi(() => app.Sil("sahiplendirme", s)), "Sözleşme silinmemeli.");
        });

        // --- ölüm / ötanazi kararı ---------------------------------------
        d.Test("Ölüm ve ötanazide hekim kararı zorunludur ve kayıt silinemez", (Uygulama app) =>
        {
            // A technician and a vet; the vet's id is used as the approving doctor.
            long tek = Kullanici(app, "tekniker");
            long v = Kullanici(app, "veteriner");
            long h = Hayvan(app);
            Kabul(app, h, Kafes(app, "karantina"), Simdi(5));
            // Hekim kararı olmayan ölüm kaydı reddedilir.
            app.Dogrula(Engellendi(() => app.Kaydet("cikis", new Kayit
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["cikis_turu"] = "olum", ["olum_nedeni"] = "Test"
            })), "Karar no ve hekimsiz ölüm kaydı reddedilmeli.");
            // Tekniker onaylayan hekim olarak yazılamaz.
            Kayit ot(long hekim) => new()
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["cikis_turu"] = "otanazi", ["hekim_karar_no"] = "HK-T1",
                ["karar_tarihi"] = Tr.Bugun(), ["onaylayan_hekim"] = hekim, ["otanazi_gerekcesi"] = "agir_yaralanma",
                ["olum_nedeni"] = "Test"
            };
            // The local function ot builds a complete euthanasia exit with decision number, date
            // and reason; only the approving doctor varies. With the technician as doctor, the
            // save is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("cikis", ot(tek))),
                "Tekniker ötanazi kararını onaylayamamalı.");
            // The same record from the vet, with the reason removed, is refused.
            var veri = ot(v);
            veri["otanazi_gerekcesi"] = null;
            app.Dogrula(Engellendi(() => app.Kaydet("cikis", veri)), "Ötanazide gerekçe zorunlu olmalı.");
            // The complete record with the vet is accepted, and the animal leaves.
            long c = app.Kaydet("cikis", ot(v));
            app.Dogrula(M(app.Bul("hayvan", h)!["durum"]) == "cikis_yapti", "Hayvan çıkış yapmalı.");
            // Sonradan silinemez; düzeltme yalnız yöneticiden, eski değer işlem kaydına yazılarak.
            app.Dogrula(Engellendi(() => app.Sil("cikis", c)), "Ötanazi kaydı silinmemeli.");
            // Deleting was refused above. Now an edit made as the vet is also refused, because
            // only a manager may correct this record.
            var orj = app.Kimlik.Kullanici!;
            app.Kimlik.OturumAc(v);
            try { app.Dogrula(Engellendi(() => app.Kaydet("cikis", new Kayit { ["aciklama"] = "Düzeltme" }, c)),
                "Ötanazi kaydını yalnız yönetici düzeltebilmeli."); }
            finally { app.Kimlik.OturumAc(orj); }
            // Back on the starting session user, this correction is accepted and must log exactly
            // one hekim_karar_duzeltme entry for this exit.
            app.Kaydet("cikis", new Kayit { ["hekim_karar_no"] = "HK-T1/D" }, c);
            app.Dogrula(app.Db.DegerTam(
                "SELECT COUNT(*) FROM `sistem_kayit` WHERE `islem` = 'hekim_karar_duzeltme' AND `kayit_id` = ?", c) == 1,
                "Düzeltmede eski değer işlem kaydına yazılmalı.");
        });

        // --- alındığı yere bırakma ---------------------------------------
        d.Test("Alındığı yere bırakma kısırlık, kuduz aşısı, küpe ve mesafe gerekçesi ister", (Uygulama app) =>
        {
            // A male dog with its intake at 40.2, 29.06, the point that release distances are
            // measured from.
            long h = Hayvan(app, "kopek", "erkek");
            Kabul(app, h, Kafes(app, "karantina"), Simdi(20), "saglikli", "saha_toplama", 40.2m, 29.06m);
            // Builds a release exit to the given point; the distance reason is optional.
            Kayit birakma(decimal en, decimal boy, string? gerekce = null) => new()
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["cikis_turu"] = "alindigi_yere_birakma",
                ["birakma_enlem"] = en, ["birakma_boylam"] = boy, ["mesafe_gerekcesi"] = gerekce
            };
            // Kısır olmayan hayvan bırakılamaz.
            app.Dogrula(Engellendi(() => app.Kaydet("cikis", birakma(40.2m, 29.06m))), "Kısır olmayan hayvan bırakılmamalı.");
            // A shelter operation without an ear tag. The animal is now neutered but is still
            // refused for lacking a tag.
            app.Kaydet("kisirlastirma", new Kayit
            {
                ["hayvan_id"] = h, ["tarih"] = Pp.GunOnce(10), ["yapilan_yer"] = "bakimevi",
                ["yontem"] = "orsiektomi", ["komplikasyon"] = "yok", ["kupe_takildi"] = 0, ["onay"] = 1
            });
            app.Dogrula(Engellendi(() => app.Kaydet("cikis", birakma(40.2m, 29.06m))), "Küpesiz hayvan bırakılmamalı.");
            // The tag is written straight onto the card.
            app.Kaydet("hayvan", new Kayit { ["kupe_no"] = "TK-B1" }, h);
            // Kuduz aşısı yok.
            app.Dogrula(Engellendi(() => app.Kaydet("cikis", birakma(40.2m, 29.06m))), "Kuduz aşısı geçersiz hayvan bırakılmamalı.");
            // The vaccine removes the last obstacle that is not about distance.
            app.Kaydet("asi_uygulama", new Kayit
            {
                ["hayvan_id"] = h, ["tarih"] = Pp.GunOnce(8), ["asi_turu"] = "kuduz", ["hekim_onay"] = 1
            });
            // 0.05° further north, about 5.6 km away, is refused without a distance reason.
            app.Dogrula(Engellendi(() => app.Kaydet("cikis", birakma(40.25m, 29.06m))), "5,6 km uzağa gerekçesiz bırakma reddedilmeli.");
            // Haversine: 0,05 derece enlem ≈ 5,56 km; yakın bırakma gerekçesiz kaydedilir ve mesafe tutulur.
            app.Dogrula(Math.Abs(Pp.MesafeKm(40.20, 29.06, 40.25, 29.06) - 5.56) < 0.02, "Haversine mesafesi yaklaşık 5,56 km olmalı.");
            // 40.2018, 29.0612 lies about 0.20 km north and 0.10 km east of the intake point,
            // roughly 0.22 km in all. So it goes through without a reason, and the stored distance
            // falls between 0 and 1 km.
            long bir = app.Kaydet("cikis", birakma(40.2018m, 29.0612m));
            var c = app.Bul("cikis", bir)!;
            app.Dogrula(c.Ondalik("birakma_mesafe_km") > 0 && c.Ondalik("birakma_mesafe_km") < 1,
                "Yakın bırakmada mesafe 1 km altında hesaplanmalı: " + c["birakma_mesafe_km"]);
        });

        // --- Mama tüketimi: tür bazlı stok ve kilogram ihtiyacı ----------
        d.Test("Mama ihtiyacı ve yeterlilik günü hayvan kilosundan hesaplanır", (Uygulama app) =>
        {
            // Baseline taken before adding animals, so only the change is checked.
            var once = Pp.GunlukMamaIhtiyaci(app);
            long h = Hayvan(app, "kopek", kilo: 20);          // 0,50 kg
            Kabul(app, h, Kafes(app, "karantina"), Simdi(1));
            long h2 = Hayvan(app, "kopek", kilo: null);       // kilosuz: 18 kg × 25 g = 0,45 kg
            Kabul(app, h2, Kafes(app, "karantina"), Simdi(1));
            // Need after both intakes.
            var sonra = Pp.GunlukMamaIhtiyaci(app);
            // 20 kg × 25 g = 0.50 kg, plus 0.45 kg for the animal with no weight, compared as an
            // exact decimal.
            app.Dogrula(sonra["kopek"] - once["kopek"] == 0.95m,
                "20 kg (0,50) + kilosuz köpek (18 kg × 25 g = 0,45) = 0,95 kg artmalı: " + (sonra["kopek"] - once["kopek"]));
            // Yeterlilik = tür stoğu / günlük ihtiyaç.
            decimal stok = app.Db.DegerOndalik("SELECT COALESCE(SUM(`mevcut_stok`),0) FROM `stok_kart` WHERE `kategori` = 'mama_kuru' AND `mama_tur` = 'kopek' AND `aktif` = 1");
            // Pp.MamaYeterlilik must equal the stock sum fetched above divided by the dog need,
            // rounded to one decimal.
            var gun = Pp.MamaYeterlilik(app, "kopek", sonra);
            app.Dogrula(gun == Pp.Yuvarla(stok / sonra["kopek"], 1), "Yeterlilik günü stok / günlük ihtiyaç olmalı.");
        });

        // --- ihbar zamanları ve eskalasyon --------------------------------
        d.Test("İhbar yanıt süresi dakika olarak hesaplanır; acil ihbarın eskalasyon zamanı ayardan gelir", (Uygulama app) =>
        {
            // An urgent report at 08:00, completed at 09:30.
            long a = app.Kaydet("ihbar", new Kayit
            {
                ["tarih_saat"] = "2026-03-01 08:00:00", ["kaynak"] = "alo_153", ["konu"] = "yarali", ["aciliyet"] = "acil",
                ["durum"] = "tamamlandi", ["tamamlanma"] = "2026-03-01 09:30:00", ["mahalle"] = "Test"
            });
            var x = app.Bul("ihbar", a)!;
            // 90 minutes to completion; escalation at 08:00 + 120 min = 10:00 under the stored
            // default.
            app.Dogrula(x.Tam("yanit_suresi_dk") == 90 && M(x["eskalasyon_zamani"]) == "2026-03-01 10:00:00",
                "Yanıt 90 dk, eskalasyon 120 dk sonra olmalı.");
            // Ayar değişince yeni kayıtta hedef süre uygulanır; acil + tamamlanmamış + gecikmiş.
            app.AyarYaz("sektor_acil_hedef_dk", "60");
            try
            {
                // A new record saved after the setting changes.
                long e = app.Kaydet("ihbar", new Kayit
                {
                    ["tarih_saat"] = "2026-03-01 08:00:00", ["kaynak"] = "telefon", ["konu"] = "isirma_vakasi",
                    ["aciliyet"] = "acil", ["durum"] = "yeni", ["mahalle"] = "Test"
                });
                var acil = app.Bul("ihbar", e)!;
                // 08:00 + 60 min = 09:00, and IhbarGecikti must report the record as late because
                // it is urgent and still open.
                app.Dogrula(M(acil["eskalasyon_zamani"]) == "2026-03-01 09:00:00" && Pp.IhbarGecikti(acil),
                    "Ayarla eskalasyon 60 dk olmalı ve gecikmiş sayılmalı.");
            }
            finally { app.AyarYaz("sektor_acil_hedef_dk", null); }
            // A completion at 07:00, before the 08:00 report, is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("ihbar", new Kayit
            {
                ["tarih_saat"] = "2026-03-01 08:00:00", ["kaynak"] = "telefon", ["konu"] = "hasta",
                ["aciliyet"] = "normal", ["durum"] = "tamamlandi", ["tamamlanma"] = "2026-03-01 07:00:00"
            })), "Tamamlanma ihbardan önce olamaz.");
            // Assigned state without a staff member is refused; AtanmisIhbar fills atanan_personel
            // for this same state.
            app.Dogrula(Engellendi(() => app.Kaydet("ihbar", new Kayit
            {
                ["tarih_saat"] = "2026-03-01 08:00:00", ["kaynak"] = "telefon", ["konu"] = "hasta",
                ["aciliyet"] = "normal", ["durum"] = "atandi"
            })), "Personelsiz atama reddedilmeli.");
        });

        // --- hazır işareti yetki kapısı -----------------------------------
        d.Test("Sahiplendirmeye hazır işaretini yalnız veteriner verir; karantina bitmiş olmalı", (Uygulama app) =>
        {
            // The session user is kept so it can be restored after the role switches.
            var orj = app.Kimlik.Kullanici!;
            // Karantinası bitmemiş hayvan hazır işaretlenmez.
            long yeni = Hayvan(app);
            Kabul(app, yeni, Kafes(app, "karantina"), Simdi(1));
            // One day after intake the quarantine is not over, so even the starting user is
            // refused.
            app.Dogrula(Engellendi(() => app.Kaydet("hayvan", new Kayit { ["durum"] = "sahiplendirmeye_hazir" }, yeni)),
                "Karantinası bitmeyen hayvan hazır işaretlenmemeli.");
            long h = Hayvan(app);
            // Intake 15 days back, past quarantine, so the remaining refusals come from the role
            // and the pending examination.
            Kabul(app, h, Kafes(app, "karantina"), Simdi(15));
            // Sahiplendirme sorumlusu (hekim olmayan) hazır işaretini veremez.
            long ss = Kullanici(app, "sahiplendirme");
            long hekim = Kullanici(app, "veteriner");
            // The sahiplendirme role is not a vet and is refused.
            app.Kimlik.OturumAc(ss);
            try { app.Dogrula(Engellendi(() => app.Kaydet("hayvan", new Kayit { ["durum"] = "sahiplendirmeye_hazir" }, h)),
                "Sahiplendirme sorumlusu hazır işaretini verememeli."); }
            finally { app.Kimlik.OturumAc(orj); }
            // Onay bekleyen muayene varken hazır işareti verilmez.
            app.Kaydet("muayene", new Kayit
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Tr.Simdi(), ["muayene_turu"] = "kontrol", ["onay_durumu"] = "taslak"
            });
            app.Kimlik.OturumAc(hekim);
            try
            {
                // The vet is still refused while a draft examination exists for the animal.
                app.Dogrula(Engellendi(() => app.Kaydet("hayvan", new Kayit { ["durum"] = "sahiplendirmeye_hazir" }, h)),
                    "Onay bekleyen tedavi varken hazır işaretlenmemeli.");
                // The draft saved just above is the only draft for h.
                long m = app.Listele("muayene", new() { ["hayvan_id"] = h, ["onay_durumu"] = "taslak" })[0].Id;
                app.Kaydet("muayene", new Kayit { ["onay_durumu"] = "hekim_onayli" }, m);
                // After approval the vet's mark succeeds. vitrinde 0 keeps the animal off display
                // in the same save.
                app.Kaydet("hayvan", new Kayit { ["durum"] = "sahiplendirmeye_hazir", ["vitrinde"] = 0 }, h);
            }
            finally { app.Kimlik.OturumAc(orj); }
            app.Dogrula(M(app.Bul("hayvan", h)!["durum"]) == "sahiplendirmeye_hazir", "Veteriner hazır işaretini verebilmeli.");
            // Fotoğrafsız hayvan vitrine konulamaz.
            app.Dogrula(Engellendi(() => app.Kaydet("hayvan", new Kayit { ["vitrinde"] = 1 }, h)),
                "Fotoğrafsız hayvan vitrine konmamalı.");
        });

        // --- mama tek stok fişine toplanır; dezenfeksiyon kafes tarihini günceller ----
        d.Test("Günlük bakım mamayı gün sonunda tek stok fişine toplar; dezenfeksiyon kafes tarihini günceller",
            (Uygulama app) =>
        {
            // A dry food card measured in kg, with 50 kg in lot TM1.
            long mama = StokKart(app, "mama_kuru", "kg");
            Giris(app, mama, ("TM1", 200, 50m));
            long k1 = Kafes(app, "genel_kopek", kapasite: 4);
            long k2 = Kafes(app, "genel_kopek", kapasite: 4);
            // Local builder for one care record on 2026-03-01, for a cage and a shift, fed with
            // the given kg and optionally disinfected.
            Kayit b(long kafes, string vardiya, decimal kg, bool dez = false) => new()
            {
                ["tarih"] = "2026-03-01", ["vardiya"] = vardiya, ["kafes_id"] = kafes, ["beslendi"] = 1,
                ["mama_stok_kart_id"] = mama, ["mama_kg"] = kg, ["dezenfekte_edildi"] = dez ? 1 : 0
            };
            // Three records: k1 morning 1.5 kg with disinfection, k2 morning 2 kg, k1 evening 1.25
            // kg, 4.75 kg in total.
            long b1 = app.Kaydet("gunluk_bakim", b(k1, "sabah", 1.5m, true));
            app.Kaydet("gunluk_bakim", b(k2, "sabah", 2m));
            app.Kaydet("gunluk_bakim", b(k1, "aksam", 1.25m));
            // Only one record is allowed per cage, shift and day.
            app.Dogrula(Engellendi(() => app.Kaydet("gunluk_bakim", b(k1, "sabah", 1m))), "Aynı kafes ve vardiyaya ikinci kayıt reddedilmeli.");
            // A problem flag without a problem type is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("gunluk_bakim", new Kayit
            {
                ["tarih"] = "2026-03-01", ["vardiya"] = "ogle", ["kafes_id"] = k1, ["sorun_var"] = 1
            })), "Sorun türü seçilmeden sorun kaydı reddedilmeli.");
            // The disinfected record sets the cage's last disinfection date.
            app.Dogrula(M(app.Bul("kafes", k1)!["son_dezenfeksiyon"]) == "2026-03-01", "Dezenfeksiyon kafes tarihini güncellemeli.");
            // Gün sonu: 3 kayıt (4,75 kg) tek fişle stoktan düşer.
            var (kalem, fis) = Pp.MamaGunSonu(app, "2026-03-01");
            // Day end collects the three records onto one slip, leaving 50 − 4.75 = 45.25 kg.
            app.Dogrula(kalem == 3 && fis.Length > 0 && Pp.Mevcut(app, mama) == 45.25m,
                "3 kayıt (4,75 kg) tek fişle stoktan düşmeli: " + Pp.Mevcut(app, mama));
            // One stock slip covers the day's care records.
            app.Dogrula(app.Say("stok_hareket", new() { ["kaynak_turu"] = "gunluk_bakim", ["tarih"] = "2026-03-01" }) == 1,
                "Tek stok fişi olmalı.");
            // A second run finds nothing left to process.
            app.Dogrula(Pp.MamaGunSonu(app, "2026-03-01").Item1 == 0, "İşlenmiş kayıtlar tekrar düşülmemeli.");
            // A record whose food has been deducted cannot be deleted.
            app.Dogrula(Engellendi(() => app.Sil("gunluk_bakim", b1)), "Maması düşülmüş kayıt silinmemeli.");
        });

        // --- takip ziyaretleri / iade kabulü → tekrar giriş --------------
        d.Test("Takip ziyaretleri tamamlanınca sözleşme kapanır; iade kabulü sözleşmeyi iade edildi yapar",
            (Uygulama app) =>
        {
            // A contract dated yesterday.
            long h = HazirHayvan(app);
            long s = Pp.SozlesmeOlustur(app, Basvuru(app, h), h, Pp.GunOnce(1), false, null);
            var takip = app.Listele("takip_ziyaret", new() { ["sahiplendirme_id"] = s }, "sira ASC");
            for (int i = 0; i < takip.Count; i++)
            {
                // Visit index 1 records a minor problem and the others good; all are dated today.
                app.Kaydet("takip_ziyaret", new Kayit { ["sonuc"] = i == 1 ? "kucuk_sorun" : "iyi", ["gerceklesen_tarih"] = Tr.Bugun() },
                    takip[i].Id);
                // The contract must stay active through the first three visits; only the fourth
                // closes it.
                if (i < 3)
                {
                    app.Dogrula(M(app.Bul("sahiplendirme", s)!["durum"]) == "aktif", "Takip bitmeden sözleşme aktif kalmalı.");
                }
            }
            // Four completed visits with good or minor results close the contract.
            app.Dogrula(M(app.Bul("sahiplendirme", s)!["durum"]) == "takip_tamamlandi",
                "Dört takip iyi / küçük sorunla bitince sözleşme kapanmalı.");
            // A date 30 days back, before the contract, is refused even on a visit that is already
            // completed.
            app.Dogrula(Engellendi(() => app.Kaydet("takip_ziyaret", new Kayit { ["sonuc"] = "iyi", ["gerceklesen_tarih"] = Pp.GunOnce(30) },
                takip[0].Id)), "Sözleşmeden önceki ziyaret tarihi reddedilmeli.");
            // İade edilen: iade kabulü sözleşmeyi sonuçlandırır, hayvan tekrar kabule alınır.
            long h2 = HazirHayvan(app);
            // A second animal and contract for the return path.
            long s2 = Pp.SozlesmeOlustur(app, Basvuru(app, h2), h2, Pp.GunOnce(1), false, null);
            var t2 = app.Listele("takip_ziyaret", new() { ["sahiplendirme_id"] = s2 }, "sira ASC");
            // The first visit says a return is needed.
            app.Kaydet("takip_ziyaret", new Kayit { ["sonuc"] = "iade_gerekli", ["gerceklesen_tarih"] = Tr.Bugun() },
                t2[0].Id);
            // An intake of the adoption-return type, into a new quarantine cage.
            long iade = Kabul(app, h2, Kafes(app, "karantina"), Tr.Simdi(), tur: "sahiplendirme_iadesi");
            // The return intake closes the contract as returned and counts as a re-entry.
            app.Dogrula(M(app.Bul("sahiplendirme", s2)!["durum"]) == "iade_edildi"
                && app.Bul("kabul", iade)!.Bool("tekrar_giris"), "İade kabulü sözleşmeyi iade edildi yapmalı ve tekrar giriş sayılmalı.");
            app.Dogrula(M(app.Bul("hayvan", h2)!["durum"]) == "karantina", "İade edilen hayvan karantinaya alınmalı.");
        });

        // --- hayvan başı günlük maliyet ----------------------------------
        d.Test("Hayvan başı günlük maliyet stok tüketimi ve hakedişten hesaplanır", (Uygulama app) =>
        {
            // Hayvan-gün sayımı tarih aralığıyla sınırlanır.
            var liste = new List<Pp.Konaklama>
            {
                new(1, "kopek", "disi", "2026-03-01 10:00:00", "2026-03-11 12:00:00", "ihbar", "kacma", 0, false),
                new(2, "kopek", "erkek", "2026-02-20 10:00:00", null, "ihbar", null, 0, false),
                new(3, "kedi", "disi", "2026-04-02 10:00:00", null, "ihbar", null, 0, false)
            };
            // 11 (01.03–11.03) + 31 (mart) = 42 köpek-gün; nisandaki kedi aralık dışında.
            app.Dogrula(Pp.HayvanGun(liste, "2026-03-01", "2026-03-31") == 42,
                "Hayvan-gün 11 + 31 = 42 olmalı: " + Pp.HayvanGun(liste, "2026-03-01", "2026-03-31"));
            // Günlük maliyet = (stok tüketimi + hakediş) / hayvan-gün.
            var rapor = Pp.Maliyet(app, Pp.GunOnce(30), Tr.Bugun());
            // Daily cost over the last 30 days is (stock + payment) / animal-days, rounded to two
            // decimals. HayvanGun above counts both end days, so 1–11 March gives 11.
            app.Dogrula(rapor.HayvanGun > 0 && rapor.Gunluk == Pp.Yuvarla((rapor.StokToplam + rapor.Hakedis) / rapor.HayvanGun, 2),
                "Günlük maliyet (stok + hakediş) / hayvan-gün olmalı.");
            // The per-category breakdown must add up to the stock total.
            app.Dogrula(rapor.StokToplam == rapor.Kategori.Values.Sum(), "Kategori kırılımı toplamı stok tüketimine eşit olmalı.");
        });

        // --- KVKK saklama ve kara liste TCKN özeti ------------------------
        d.Test("Kara listede yalnız TCKN özeti saklanır; eşleşen başvuru onaylanamaz ve süresi dolan başvuru anonimleşir",
            (Uygulama app) =>
        {
            // A generated ID number.
            string tckn = Demo.Tckn();
            long id = app.Kaydet("kara_liste", new Kayit { ["tckn"] = tckn, ["neden"] = "iade_terk" });
            var k = app.Bul("kara_liste", id)!;
            // The raw number is not kept, only a digest and a mask that match Pp.TcknOzeti and
            // Pp.Maskele.
            app.Dogrula(M(k["tckn"]).Length == 0 && M(k["tckn_ozeti"]) == Pp.TcknOzeti(tckn) && M(k["tckn_maskeli"]) == Pp.Maskele(tckn),
                "TCKN saklanmamalı, yalnız özeti ve maskesi tutulmalı.");
            // The lookup is called with the raw number and must find the entry.
            app.Dogrula(Pp.KaraListede(app, tckn), "Kara liste eşleşmesi bulunmalı.");
            // Adding the same number twice is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("kara_liste", new Kayit { ["tckn"] = tckn, ["neden"] = "satis" })),
                "Aynı TCKN ikinci kez eklenmemeli.");
            // An application with status yeni is saved despite the match and carries a warning.
            // Approving it afterwards is refused.
            long bsv = Basvuru(app, null, "yeni", tckn);
            app.Dogrula(M(app.Bul("sahiplenme_basvuru", bsv)!["uyarilar"]).Contains("Kara listede", StringComparison.Ordinal),
                "Başvuruda kara liste uyarısı görünmeli.");
            app.Dogrula(Engellendi(() => app.Kaydet("sahiplenme_basvuru", new Kayit { ["durum"] = "onaylandi" }, bsv)),
                "Kara listedeki başvuru onaylanmamalı.");
            // Saklama süresi dolan başvuru anonimleşir; sonra değiştirilemez.
            long eski = Basvuru(app, null, "reddedildi", null, tarih: Pp.TS(Saat.Simdi.AddMonths(-30)));
            // A rejected application dated 30 months back is listed for anonymizing.
            app.Dogrula(Pp.AnonimlestirilecekBasvurular(app).Any(x => x.Id == eski), "Saklama süresi dolan başvuru listelenmeli.");
            // Anonymizing replaces the name and empties the ID and phone fields.
            Pp.Anonimlestir(app, eski);
            var anonim = app.Bul("sahiplenme_basvuru", eski)!;
            app.Dogrula(anonim.Bool("anonim") && M(anonim["ad_soyad"]) == "Anonim başvuru" && M(anonim["tckn"]).Length == 0
                && M(anonim["telefon"]).Length == 0, "Kişisel veriler silinmeli.");
            // An anonymized application is read-only.
            app.Dogrula(Engellendi(() => app.Kaydet("sahiplenme_basvuru", new Kayit { ["degerlendirme_notu"] = "x" }, eski)),
                "Anonim başvuru değiştirilmemeli.");
            // 11 digits become the first 2, then 7 stars, then the last 2.
            app.Dogrula(Pp.Maskele("12345678901") == "12*******01", "TCKN maskesi ilk 2 ve son 2 hane açık olmalı.");
        });

        // --- veri sahipliği -----------------------------------------------
        d.Test("Saha ekibi yalnız kendine atanan ihbarları, klinik yalnız kendi operasyonlarını görür",
            (Uygulama app) =>
        {
            var orj = app.Kimlik.Kullanici!;
            // Two field-team users, each given one report through AtanmisIhbar.
            long s1 = Kullanici(app, "saha_ekibi");
            long s2 = Kullanici(app, "saha_ekibi");
            // Her saha ekibine birer ihbar atanır.
            long a = app.Kaydet("ihbar", AtanmisIhbar(s1));
            long b = app.Kaydet("ihbar", AtanmisIhbar(s2));
            // A clinic user, linked to a new clinic through kullanici_id.
            long kl = Kullanici(app, "klinik");
            long akl = Klinik(app, 0, "2025-01-01", "2027-12-31");
            app.Kaydet("klinik", new Kayit { ["kullanici_id"] = kl }, akl);
            long h = Hayvan(app);
            Kabul(app, h, Kafes(app, "karantina"), Simdi(20));
            long h2 = Hayvan(app);
            Kabul(app, h2, Kafes(app, "karantina"), Simdi(20));
            // Klinik yalnız kendi operasyonundaki hayvanı görür.
            long kOp = Operasyon(app, h, Tr.Bugun(), akl);
            // h's operation is at that clinic; h2's is at the shelter.
            long opBak = Operasyon(app, h2, Tr.Bugun(), null);
            app.Kimlik.OturumAc(s1);
            try
            {
                // ErisimVar is checked per record: s1 reaches its own report only.
                app.Dogrula(app.Motor.ErisimVar("ihbar", a) && !app.Motor.ErisimVar("ihbar", b),
                    "Saha ekibi yalnız kendi ihbarını görmeli.");
                // Updating the other team's report is refused, while updating its own is accepted.
                app.Dogrula(Engellendi(() => app.Kaydet("ihbar", new Kayit { ["durum"] = "yolda" }, b)),
                    "Başkasının ihbarını güncelleyememeli.");
                app.Kaydet("ihbar", new Kayit { ["durum"] = "yolda" }, a);
            }
            finally { app.Kimlik.OturumAc(orj); }
            app.Kimlik.OturumAc(kl);
            try
            {
                // The clinic user reaches only its own operation and the animal on it.
                app.Dogrula(app.Motor.ErisimVar("kisirlastirma", kOp) && !app.Motor.ErisimVar("kisirlastirma", opBak),
                    "Klinik yalnız kendi operasyonunu görmeli.");
                app.Dogrula(app.Motor.ErisimVar("hayvan", h) && !app.Motor.ErisimVar("hayvan", h2),
                    "Klinik yalnız kendi operasyonundaki hayvanı görmeli.");
                // The clinic user sees its own clinic card but has no read permission on
                // applications.
                app.Dogrula(app.Motor.ErisimVar("klinik", akl) && !app.Kimlik.Izin("sahiplenme_basvuru", "oku"),
                    "Klinik kendi kartını görmeli, başvuruları görmemeli.");
            }
            finally { app.Kimlik.OturumAc(orj); }
        });

        // --- resmi istatistik ---------------------------------------------
        d.Test("Resmi istatistikte dönem başı + giriş - çıkış dönem sonuna eşittir", (Uygulama app) =>
        {
            // Baseline for January 2025, so only this scenario's rows are measured.
            var once = Pp.DonemIstatistik(app, "2025-01-01", "2025-01-31", 0);
            long erk = Hayvan(app, "kopek", "erkek");
            Kabul(app, erk, Kafes(app, "karantina"), "2024-12-20 10:00:00");           // dönem başında bakımda
            long disi = Hayvan(app, "kopek", "disi");
            // The female enters on 10 January and leaves on 20 January: one entry and one exit
            // within the period.
            Kabul(app, disi, Kafes(app, "karantina"), "2025-01-10 10:00:00");
            app.Kaydet("cikis", new Kayit { ["hayvan_id"] = disi, ["tarih_saat"] = "2025-01-20 12:00:00", ["cikis_turu"] = "kacma" });
            long kedi = Hayvan(app, "kedi", "disi");
            // A cat room for the cat, which enters on 25 January.
            Kabul(app, kedi, Kafes(app, "karantina", "kedi"), "2025-01-25 10:00:00");
            var sonra = Pp.DonemIstatistik(app, "2025-01-01", "2025-01-31", 0);
            // Period start +1 (the male), entries +2 (the female and the cat), exits +1 (the
            // female).
            app.Dogrula(sonra.Toplam(sonra.BasMevcut) - once.Toplam(once.BasMevcut) == 1
                && sonra.Toplam(sonra.Giris) - once.Toplam(once.Giris) == 2
                && sonra.Toplam(sonra.Cikis) - once.Toplam(once.Cikis) == 1, "Dönem başı +1, giriş +2, çıkış +1 olmalı.");
            // Period end +2, because the male and the cat are still in care: 1 + 2 − 1 = 2.
            app.Dogrula(sonra.Toplam(sonra.SonMevcut) - once.Toplam(once.SonMevcut) == 2 && sonra.Tutarli,
                "Dönem sonu +2 ve tablo tutarlı olmalı.");
            // Entries are keyed by (species, sex) and exits by exit type.
            app.Dogrula(sonra.Giris.TryGetValue(("kedi", "disi"), out var g) && g >= 1 && sonra.CikisTurleri.TryGetValue("kacma", out var ct) && ct >= 1,
                "Tür / cinsiyet ve çıkış türü kırılımı sayılmalı.");
            // Son 90 gün aralığı da tutarlı olmalı.
            var son = Pp.DonemIstatistik(app, Pp.GunOnce(90), Tr.Bugun(), 0);
            // The same balance must also hold for the last 90 days.
            app.Dogrula(son.Tutarli, "Son 90 günün istatistiği tutarlı olmalı.");
        });
    }

    // --- otomatik testlerin yardımcıları -----------------------------------

    /// <summary>Verilen personele atanmış ihbar kaydı.</summary>
    internal static Kayit AtanmisIhbar(long kim) => new()
    {
        ["tarih_saat"] = Tr.Simdi(), ["kaynak"] = "telefon", ["konu"] = "hasta", ["aciliyet"] = "normal",
        ["durum"] = "atandi", ["atanan_personel"] = kim, ["mahalle"] = "Test"
    };
}
