/*
 * Runs the adoption workflow as before-save and after-save hooks for adoption applications,
 * adoption contracts, follow-up visits and blacklist entries. The …Once hooks validate the record
 * being saved, fill in derived fields and return it. The …Sonra hooks act on status changes: they
 * reserve or release the animal, write an exit record, cancel competing applications, plan visits
 * or add a blacklist entry. Closed applications get an anonymisation date.
 * AnonimlestirilecekBasvurular lists the ones that are due, and Anonimlestir wipes their personal
 * fields. Contract preconditions in SozlesmeOnKosullari run only when a contract is first saved.
 */
using CY.Belge;
using CY.Veri;
namespace PatiPusula;

public static partial class Pp
{
    /// <summary>
    /// SozlesmeOnKosullari fills {0} with the formatted last rabies vaccination date, or "yok" when
    /// none is recorded.
    /// </summary>
    const string MsgKuduzGecerliDegil =
        "Kuduz aşısı geçerli değil (son aşı: {0}); sahiplendirme öncesi aşılayın.";
    /// <summary>
    /// {0} is the animal's breed text.
    /// </summary>
    const string MsgIrkYasakli =
        "{0} 5199 sayılı Kanun'un 14. maddesindeki yasaklı ırklardandır; sahiplendirilemez.";

    /// <summary>
    /// Record type names passed to Bul, Listele, Kaydet, IcGuncelle and Say.
    /// </summary>
    const string TpSahip = "sahiplendirme";
    const string TpCikis = "cikis";
    const string TpBasvuru = "sahiplenme_basvuru";

    // ---- Başvuru ----

    public static Kayit BasvuruOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // An application already stored as anonymous cannot be edited unless Ic is set; Ic also
        // skips the approval checks below.
        if (!Ic && eski is not null && eski.Bool("anonim"))
            throw new Hata("Anonimleştirilmiş başvuru değiştirilemez.");
        // Consent is only waived for anonymous records, so anonymised rows stay saveable by Ic
        // paths.
        if (!k.Bool("kvkk_onay") && !k.Bool("anonim"))
            throw new Hata("KVKK aydınlatma metni okunup açık rıza verilmeden başvuru kaydedilemez.");
        // Puan, öneri ve uyarılar her kayıtta yeniden hesaplanır.
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        // The score is recalculated from the current record and animal on every save, so stored
        // values never go stale.
        var puan = BasvuruPuani(app, k, hayvan);
        k["puan"] = puan.Toplam;
        k["puan_sinifi"] = puan.Sinif;
        // The rejection suggestion is stored as 1/0.
        k["ret_onerisi"] = puan.RetOnerisi ? 1 : 0;
        var uyarilar = BasvuruUyarilari(app, k, hayvan);
        // Warnings are joined with " · ". An empty list stores null rather than an empty string.
        k["uyarilar"] = uyarilar.Count > 0 ? string.Join(" · ", uyarilar) : null;
        var durum = M(k["durum"]);
        var eskiDurum = M(eski?["durum"]);
        // Approval checks run only on the transition into "onaylandi". Re-saving an already
        // approved application does not re-check TCKN, age, blacklist or breed.
        if (durum == "onaylandi" && eskiDurum != "onaylandi" && !Ic)
        {
            if (M(k["tckn"]) is "") throw new DogrulamaHatasi("tckn", "Onay için başvuranın TCKN'si girilmeli.");
            // Birth date is required here so that the age check on the next lines always has
            // input.
            if (M(k["dogum_tarihi"]) is "") throw new DogrulamaHatasi("dogum_tarihi", "Onay için doğum tarihi girilmeli (18 yaş kontrolü).");
            if (KaraListede(app, k["tckn"])) throw new Hata("Başvuran kara listede; başvuru onaylanamaz.");
            var yas = Yas(k["dogum_tarihi"]);
            // Only ages under 18 match this pattern.
            if (yas is < 18) throw new Hata("18 yaşından küçük başvuru onaylanamaz.");
            if (hayvan is not null && YasakliIrk(app, hayvan["irk"]))
                throw new Hata(M(hayvan["irk"]) + " 5199 sayılı Kanun'un 14. maddesindeki yasaklı ırklardandır; başvuru onaylanamaz.");
        }
        // Rejection needs a reason. The anonymisation date set next is kept only while the status
        // is unchanged and a date exists; otherwise it becomes tarih plus saklama_ay months
        // (default 24). Open statuses clear the date.
        if (durum == "reddedildi" && M(k["red_nedeni"]) is "")
            throw new DogrulamaHatasi("red_nedeni", "Red nedeni yazılmalıdır.");
        // 24 ay süreyle saklanır, sonra otomatik anonimleştirilir
        if (durum is "reddedildi" or "iptal" or "kara_liste")
            k["anonim_tarihi"] = M(k["anonim_tarihi"]) is not "" && durum == eskiDurum
                ? k["anonim_tarihi"]
                : Tr.TarihEkle(Gun(k["tarih"]), (int)app.SektorAyarTam("saklama_ay", 24), "month");
        else k["anonim_tarihi"] = null;
        // The evaluator is stamped once, on the first status change away from "yeni". An evaluator
        // already set is never overwritten.
        if (durum != eskiDurum && durum != "yeni" && app.Kimlik.KullaniciId is { } u
            && Cevir.Tam(k["degerlendiren"]) <= 0)
            k["degerlendiren"] = u;
        return k;
    }

    /// <summary>
    /// After-save reactions depend only on a status change. A save that keeps the same status does
    /// nothing here.
    /// </summary>
    public static void BasvuruSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var durum = M(k["durum"]);
        var eskiDurum = M(eski?["durum"]);
        if (durum == eskiDurum) return;
        // The animal may be missing. Each branch below checks for null before touching it.
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        // Onaylanan başvuruyla hayvan rezerve olsun
        if (durum == "onaylandi" && hayvan is not null && M(hayvan["durum"]) == "sahiplendirmeye_hazir")
            IcGuncelle(app, "hayvan", hayvan.Id, new() { ["durum"] = "rezerve" });
        // Onaylı başvuru kalmadıysa rezerve hayvan serbest bırakılır
        if (eskiDurum == "onaylandi" && durum is "reddedildi" or "iptal" or "kara_liste" && hayvan is not null
            && M(hayvan["durum"]) == "rezerve"
            && app.Say(TpBasvuru, new() { ["hayvan_id"] = hayvan.Id, ["durum"] = "onaylandi", ["id !="] = k.Id }) == 0)
            IcGuncelle(app, "hayvan", hayvan.Id, new() { ["durum"] = "sahiplendirmeye_hazir" });
        // A blacklist entry is added only for an 11-character TCKN not already listed, so repeated
        // saves do not create duplicates.
        if (durum == "kara_liste" && M(k["tckn"]).Length == 11 && !KaraListede(app, k["tckn"]))
            IcEkle(app, "kara_liste", new()
            {
                ["tckn"] = k["tckn"],
                ["neden"] = "diger",
                ["aciklama"] = "Başvuru " + M(k["basvuru_no"]) + " değerlendirmesinden",
            });
    }

    /// <summary>Saklama süresi dolan, henüz anonimleştirilmemiş başvurular.</summary>
    public static List<Kayit> AnonimlestirilecekBasvurular(Uygulama app) =>
        app.Listele(TpBasvuru,
            new() { ["durum"] = new[] { "reddedildi", "iptal", "kara_liste" }, ["anonim"] = 0, ["anonim_tarihi <="] = Tr.Bugun() },
            "anonim_tarihi ASC");

    /// <summary>Başvuru satırındaki kişisel verileri siler; sayılar istatistik için kalır.</summary>
    public static void Anonimlestir(Uygulama app, long basvuruId)
    {
        // A missing application throws.
        var b = Bul(app, TpBasvuru, basvuruId) ?? throw new Hata("Başvuru bulunamadı.");
        // An already anonymised application returns silently, so repeated runs over
        // AnonimlestirilecekBasvurular are harmless.
        if (b.Bool("anonim")) return;
        // Only closed applications may be wiped, matching the statuses that receive an
        // anonim_tarihi in BasvuruOnce.
        if (M(b["durum"]) is not ("reddedildi" or "iptal" or "kara_liste"))
            throw new Hata("Yalnız reddedilmiş ya da iptal edilmiş başvuru anonimleştirilir.");
        // Written directly with app.Db.Guncelle, not IcGuncelle. Fields not listed, such as ilce,
        // puan and durum, are kept for statistics.
        app.Db.Guncelle(TpBasvuru, new Kayit
        {
            ["ad_soyad"] = "Anonim başvuru",
            ["tckn"] = null, ["dogum_tarihi"] = null,
            ["telefon"] = null, ["eposta"] = null, ["adres"] = null, ["diger_hayvan"] = null,
            ["degerlendirme_notu"] = null, ["anonim"] = 1, ["guncelleme"] = Tr.Simdi(),
        }, basvuruId);
        // The engine cache is cleared right after the direct write.
        app.Motor.OnbellekTemizle();
        // An audit entry records which application number was wiped.
        app.KayitEkle("kvkk_anonim", TpBasvuru, basvuruId,
            M(b["basvuru_no"]) + " saklama süresi doldu, kişisel veriler silindi");
    }

    /// <summary>Sahiplendirme sözleşmesinin onay koşulları.</summary>
    public static void SozlesmeOnKosullari(Uygulama app, Kayit k, Kayit h, Kayit b)
    {
        // Contracts are only drawn up from an approved application.
        if (M(b["durum"]) != "onaylandi") throw new Hata("Sözleşme yalnız onaylanmış başvurudan düzenlenir.");
        // An application with no hayvan_id (0 or less) is accepted for any animal.
        if (Cevir.Tam(b["hayvan_id"]) > 0 && Cevir.Tam(b["hayvan_id"]) != h.Id)
            throw new Hata("Başvuru başka bir hayvan için onaylandı.");
        // "rezerve" is allowed because BasvuruSonra moves a ready animal to that state when its
        // application is approved.
        if (M(h["durum"]) is not ("sahiplendirmeye_hazir" or "rezerve"))
            throw new Hata(HayvanAdi(h) + " sahiplendirmeye hazır değil (durum: " + app.Goster("hayvan", "durum", h["durum"]) + ").");
        // An active rabies observation blocks adoption and reports its end date.
        if (AktifGozlem(app, h.Id) is { } gz)
            throw new Hata("Hayvan kuduz gözleminde (bitiş " + Tr.TarihBicim(gz["bitis"]) + "); sahiplendirilemez.");
        // A valid microchip is required.
        if (!MikrocipGecerli(h["mikrocip_no"]))
            throw new Hata("Mikroçipsiz hayvan sahiplendirilemez; önce mikroçip uygulayıp karta işleyin.");
        // Animals under 3 months need a rabies commitment date instead of a valid vaccination. An
        // animal with unknown age falls through to the vaccination check.
        var hayvanYasAy = YasAy(h);
        if (hayvanYasAy.HasValue && hayvanYasAy.Value < 3)
        {
            if (M(k["kuduz_taahhut_tarihi"]) is "")
                throw new DogrulamaHatasi("kuduz_taahhut_tarihi", "3 aydan küçük yavruda kuduz aşısı taahhüt tarihi zorunludur.");
        }
        else if (!KuduzGecerli(app, h)) throw new Hata(string.Format(Inv, MsgKuduzGecerliDegil,
            M(h["son_kuduz_asi"]) is not "" ? Tr.TarihBicim(h["son_kuduz_asi"]) : "yok"));
        // Banned breeds are rejected again here, independently of the check at application
        // approval.
        if (YasakliIrk(app, h["irk"])) throw new Hata(string.Format(Inv, MsgIrkYasakli, M(h["irk"])));
        // The adopter's age comes from the application, not the contract; only an age of 18 or
        // more passes.
        if (Yas(b["dogum_tarihi"]) is not >= 18)
            throw new Hata("Sahiplenen 18 yaşından küçük olamaz (başvuruda doğum tarihi olmalı).");
        // A valid adopter TCKN is required.
        if (!Tr.TcknGecerli(M(k["sahiplenen_tckn"]))) throw new DogrulamaHatasi("sahiplenen_tckn", "Geçerli bir TCKN girin.");
        // An adopter on the blacklist cannot sign a contract.
        if (KaraListede(app, k["sahiplenen_tckn"])) throw new Hata("Sahiplenen kara listede; sözleşme düzenlenemez.");
        // Example with the default threshold of 2: an adopter with 2 adoptions in the last 12
        // months needs coklu_onay set and Yonetici to pass; with 1 adoption, no approval is
        // needed.
        var esik = app.SektorAyarTam("coklu_sahiplenme_esik", 2);
        var sayi = SonYilSahiplenme(app, k["sahiplenen_tckn"]);
        if (sayi >= esik && (!k.Bool("coklu_onay") || !Yonetici(app)))
            throw new Hata("Sahiplenenin son 12 ayda " + N(sayi) + " sahiplendirmesi var: yönetici onayı (çoklu sahiplenme onayı) gerekir.");
    }

    /// <summary>
    /// Validates and fills a contract before saving.
    /// </summary>
    public static Kayit SozlesmeOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // The animal must exist on every save, including edits.
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]) ?? throw new Hata("Hayvan bulunamadı.");
        // Copying, preconditions and snapshots happen only on creation. Afterwards the animal and
        // application are frozen.
        if (eski is null)
        {
            // The linked application must exist.
            var b = Bul(app, TpBasvuru, k["basvuru_id"]) ?? throw new DogrulamaHatasi("basvuru_id", "Onaylı başvuruyu seçin.");
            // Boş sahiplenen bilgileri başvurudan alınır
            foreach (var (sAlan, bAlan) in new[] {
                ("sahiplenen_ad", "ad_soyad"), ("sahiplenen_tckn", "tckn"), ("sahiplenen_tel", "telefon"),
                ("sahiplenen_eposta", "eposta"), ("adres", "adres"), ("ilce", "ilce") })
                if (M(k[sAlan]) is "") k[sAlan] = b[bAlan];
            // Preconditions run after blank adopter fields are copied from the application, so the
            // TCKN checks see the copied number.
            SozlesmeOnKosullari(app, k, hayvan, b);
            // The microchip, neuter flag and last rabies date are snapshotted from the animal at
            // signing.
            k["mikrocip_no"] = hayvan["mikrocip_no"];
            k["kisir_mi"] = hayvan.Bool("kisir") ? 1 : 0;
            k["son_kuduz_asi"] = M(hayvan["son_kuduz_asi"]) is not "" ? hayvan["son_kuduz_asi"] : null;
            // Kısırlaştırma taahhüdü: teslimden 30 gün sonra; tahmini doğum
            // girilmişse doğumdan 6 ay sonra — hangisi daha geçse.
            if (!hayvan.Bool("kisir") && M(k["kisirlastirma_taahhut_tarihi"]) is "")
            {
                // The later of delivery + 30 days and estimated birth + 6 months wins. For an
                // animal born 2 months ago, birth + 6 months is about 4 months ahead, so it beats
                // 30 days. For a year-old animal, delivery + 30 days wins.
                var teslimdenSonra = GunEkle(k["tarih"], 30);
                var dogum = M(hayvan["tahmini_dogum"]);
                var tahmin = dogum is not "" ? Tr.TarihEkle(dogum, 6, "month") : teslimdenSonra;
                // Dates are compared with CompareOrdinal, which orders correctly only for
                // fixed-width, year-first date strings.
                k["kisirlastirma_taahhut_tarihi"] = string.CompareOrdinal(tahmin, teslimdenSonra) > 0 ? tahmin : teslimdenSonra;
            }
            // A neutered animal never keeps a commitment date, even one typed in by the user.
            if (hayvan.Bool("kisir")) k["kisirlastirma_taahhut_tarihi"] = null;
            // The PetVet deadline defaults to 3 days after delivery.
            k["petvet_son_tarih"] = GunEkle(k["tarih"], AyarGun(app, "petvet_gun", 3));
        }
        else if (k.Tam("hayvan_id") != eski.Tam("hayvan_id") || k.Tam("basvuru_id") != eski.Tam("basvuru_id"))
            throw new Hata("Sözleşmenin hayvanı ve başvurusu değiştirilemez.");

        // A returned contract needs its return date.
        if (M(k["durum"]) == "iade_edildi" && M(k["iade_tarihi"]) is "")
            throw new DogrulamaHatasi("iade_tarihi", "İade tarihini girin.");
        // The processing date is set to today when the flag is first ticked and cleared when it is
        // unticked.
        if (k.Bool("petvet_islendi") && M(k["petvet_islem_tarihi"]) is "")
            k["petvet_islem_tarihi"] = Tr.Bugun();
        if (!k.Bool("petvet_islendi"))
            k["petvet_islem_tarihi"] = null;
        return k;
    }

    /// <summary>
    /// Runs the follow-up steps after a contract is saved.
    /// </summary>
    public static void SozlesmeSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        if (eski is null)
        {
            // Teslim: çıkış kaydı; aynı hayvana açık diğer başvurular iptal edilir
            if (hayvan is not null)
            {
                // The exit timestamp is the contract day plus the current clock time. If that
                // would precede the last intake's time, it is moved to 60 minutes after the intake
                // so the exit never comes before the entry.
                var son = SonKabul(app, hayvan.Id);
                var tsaat = Gun(k["tarih"]) + " " + Saat.Simdi.ToString("HH:mm:ss", Inv);
                if (son is not null && string.CompareOrdinal(tsaat, M(son["tarih_saat"])) < 0)
                    tsaat = DakikaEkle(son["tarih_saat"], 60);
                IcEkle(app, TpCikis, new()
                {
                    ["hayvan_id"] = hayvan.Id,
                    ["tarih_saat"] = tsaat,
                    ["cikis_turu"] = "sahiplendirme",
                    ["sahiplendirme_id"] = k.Id,
                    ["sahip_ad"] = k["sahiplenen_ad"],
                    ["sahip_tckn"] = k["sahiplenen_tckn"],
                    ["aciklama"] = "Sözleşme " + M(k["sozlesme_no"]),
                });
                // PetVet status becomes "islendi" if already processed, otherwise
                // "bildirime_hazir".
                IcGuncelle(app, "hayvan", hayvan.Id, new()
                {
                    ["petvet_durumu"] = k.Bool("petvet_islendi") ? "islendi" : "bildirime_hazir",
                });
                // All vaccination follow-ups for the animal are closed with raw SQL.
                app.Db.Sorgu("UPDATE `asi_uygulama` SET `takip_kapandi` = 1 WHERE `hayvan_id` = ?", hayvan.Id);
            }
            // Other open applications for the same animal are cancelled, except the contract's own
            // application. Trim avoids a leading space when the old note was empty.
            foreach (var b in app.Listele(TpBasvuru,
                new() { ["hayvan_id"] = k.Tam("hayvan_id"), ["durum"] = AcikBasvuru, ["id !="] = k.Tam("basvuru_id") }))
                IcGuncelle(app, TpBasvuru, b.Id, new()
                {
                    ["durum"] = "iptal",
                    ["degerlendirme_notu"] = (M(b["degerlendirme_notu"]) + " Hayvan sahiplendirildi (" + M(k["sozlesme_no"]) + ").").Trim(),
                });
            // Takip planı sözleşme anında oluşur
            var plan = new[] { (7, "telefon"), (30, "foto_video_talebi"), (90, "ev_ziyareti"), (180, "telefon") };
            // Four visits are planned at 7, 30, 90 and 180 days after delivery, numbered 1 to 4.
            for (var i = 0; i < plan.Length; i++)
                IcEkle(app, "takip_ziyaret", new()
                {
                    ["sahiplendirme_id"] = k.Id,
                    ["sira"] = i + 1,
                    ["plan_tarihi"] = GunEkle(k["tarih"], plan[i].Item1),
                    ["ziyaret_turu"] = plan[i].Item2,
                    ["sonuc"] = "bekliyor",
                });
            // Creation ends here; the checks below apply only to later saves.
            return;
        }
        // PetVet status is promoted only on the false-to-true change of the flag.
        if (k.Bool("petvet_islendi") && !eski.Bool("petvet_islendi") && hayvan is not null)
            IcGuncelle(app, "hayvan", hayvan.Id, new() { ["petvet_durumu"] = "islendi" });
        // İadede hareket otomatik üretilmez; kullanıcı kabul ekranına yönlendirilir.
        if (M(k["durum"]) == "iade_edildi" && M(eski["durum"]) != "iade_edildi" && hayvan is not null
            && M(hayvan["durum"]) == "cikis_yapti")
            app.Bildir("uyari", "Hayvan geri geldiyse kabul ekranında 'Sahiplendirme iadesi' giriş türüyle kabul girin.");
    }

    /// <summary>
    /// Deletion is always refused; cancelling is done through the status instead.
    /// </summary>
    public static void SozlesmeSilOnce(Kayit k, Uygulama app)
    {
        throw new Hata("Sahiplendirme sözleşmesi silinemez; gerekirse durumunu 'İptal' yapın.");
    }

    /// <summary>Onaylanmış başvurudan sözleşme.</summary>
    public static long SozlesmeOlustur(
        Uygulama app, long basvuruId, long hayvanId, string tarih,
        bool cokluOnay = false, string? kuduzTaahhut = null)
    {
        // Builds an "aktif" contract with the adopter fields copied from the application and saves
        // it through app.Kaydet.
        var b = Bul(app, TpBasvuru, basvuruId) ?? throw new Hata("Başvuru bulunamadı.");
        return app.Kaydet(TpSahip, new Kayit
        {
            ["tarih"] = tarih,
            ["hayvan_id"] = hayvanId,
            ["basvuru_id"] = basvuruId,
            ["durum"] = "aktif",
            ["sahiplenen_ad"] = b["ad_soyad"],
            ["sahiplenen_tckn"] = b["tckn"],
            ["sahiplenen_tel"] = b["telefon"],
            ["sahiplenen_eposta"] = b["eposta"],
            ["adres"] = b["adres"],
            ["ilce"] = b["ilce"],
            ["coklu_onay"] = cokluOnay ? 1 : 0,
            ["kuduz_taahhut_tarihi"] = kuduzTaahhut,
        });
    }

    // ---- Sahiplenme takip (4 ziyaret) ----

    public static Kayit TakipOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Once a result other than "bekliyor" is set, the actual date and visitor are defaulted
        // and the date may not precede the contract date.
        if (M(k["sonuc"]) != "bekliyor")
        {
            if (M(k["gerceklesen_tarih"]) is "") k["gerceklesen_tarih"] = Tr.Bugun();
            if (Cevir.Tam(k["yapan"]) <= 0 && app.Kimlik.KullaniciId is { } u) k["yapan"] = u;
            if (Bul(app, TpSahip, k["sahiplendirme_id"]) is { } s
                && string.CompareOrdinal(Gun(k["gerceklesen_tarih"]), Gun(s["tarih"])) < 0)
                throw new DogrulamaHatasi("gerceklesen_tarih", "Ziyaret sözleşme tarihinden önce olamaz.");
        }
        // A missing visit number becomes the highest existing number plus one, excluding this
        // record. For example, with visits 1 to 4, a new visit gets 5.
        if (Cevir.Tam(k["sira"]) <= 0)
            k["sira"] = app.Db.DegerTam("SELECT COALESCE(MAX(`sira`),0) FROM `takip_ziyaret` WHERE `sahiplendirme_id` = ? AND `id` <> ?",
                k.Tam("sahiplendirme_id"), eski?.Id ?? 0) + 1;
        return k;
    }

    public static void TakipSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Visits whose contract cannot be found are ignored.
        var s = Bul(app, TpSahip, k["sahiplendirme_id"]);
        if (s is null) return;
        var sonuc = M(k["sonuc"]);
        // Neutering confirmation is copied to the contract one way only and is never reset. It
        // runs before the result-change check, so it applies even when the result is unchanged.
        if (k.Bool("kisirlastirma_teyit") && !s.Bool("kisirlastirma_teyit"))
            IcGuncelle(app, TpSahip, s.Id, new() { ["kisirlastirma_teyit"] = 1 });
        // The alerts below fire only when the result changes.
        if (sonuc == M(eski?["sonuc"])) return;
        if (sonuc == "iade_gerekli")
            app.Bildir("uyari", M(s["sozlesme_no"]) + ": iade gerekli. Hayvan geri alınınca kabul ekranında 'Sahiplendirme iadesi' girin ve sözleşmeyi 'İade edildi' yapın.");
        // Reads the two latest completed visits by sira, so "twice unreachable" means two
        // consecutive recorded visits.
        var sonIki = app.Listele("takip_ziyaret", new() { ["sahiplendirme_id"] = s.Id, ["sonuc !="] = "bekliyor" }, "sira DESC", 2);
        var ikiKezUlasilamadi = sonIki.Count == 2 && sonIki.All(x => M(x["sonuc"]) == "ulasilamadi");
        if (sonuc == "ciddi_sorun" || (sonuc == "ulasilamadi" && ikiKezUlasilamadi))
        {
            app.KayitEkle("takip_uyari", "sahiplendirme", s.Id,
                M(s["sozlesme_no"]) + " · " + (sonuc == "ciddi_sorun" ? "ciddi sorun" : "üst üste iki kez ulaşılamadı"));
            app.Bildir("uyari", M(s["sozlesme_no"]) + ": "
                + (sonuc == "ciddi_sorun" ? "takipte ciddi sorun" : "üst üste iki kez ulaşılamadı")
                + " — yönetici bilgilendirildi.");
        }
        // Dört ziyaretin tümü olumlu ise takip 'tamamlandı' olur
        var ziyaretler = app.Listele("takip_ziyaret", new() { ["sahiplendirme_id"] = s.Id }, "sira ASC");
        // Completion needs the contract still "aktif" and at least 4 visits, all rated "iyi" or
        // "kucuk_sorun". A pending extra visit blocks it.
        if (M(s["durum"]) == "aktif" && ziyaretler.Count >= 4
            && ziyaretler.All(x => M(x["sonuc"]) is "iyi" or "kucuk_sorun"))
        {
            // The contract moves to "takip_tamamlandi" and a success notice is shown.
            IcGuncelle(app, TpSahip, s.Id, new() { ["durum"] = "takip_tamamlandi" });
            app.Bildir("basari", M(s["sozlesme_no"]) + " takip planı tamamlandı.");
        }
    }

    // ---- Kara liste ----

    public static Kayit KaraListeOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Only a digest and a masked form of the TCKN are stored; the raw number is nulled before
        // saving.
        var tc = M(k["tckn"]);
        if (tc.Length > 0)
        {
            if (!Tr.TcknGecerli(tc)) throw new DogrulamaHatasi("tckn", "Geçerli bir TCKN girin.");
            var ozet = TcknOzeti(tc);
            // The duplicate check uses the digest and excludes the record itself, so re-saving an
            // entry is allowed.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `kara_liste` WHERE `tckn_ozeti` = ? AND `id` <> ?", ozet, eski?.Id ?? 0) > 0)
                throw new Hata("Bu TCKN zaten kara listede.");
            k["tckn_ozeti"] = ozet;
            k["tckn_maskeli"] = Maskele(tc);
        }
        else if (eski is null || M(eski["tckn_ozeti"]).Length == 0)
            throw new DogrulamaHatasi("tckn", "Kara liste kaydı için TCKN girin (numara saklanmaz, yalnız özeti tutulur).");
        k["tckn"] = null;
        return k;
    }
}
