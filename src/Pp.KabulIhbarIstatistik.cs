/*
 * Holds the save and delete rules for animal cards, intake records (kabul) and field reports
 * (ihbar), and builds the period statistics and cost reports from the same tables. For each record
 * type, the methods that take k and eski check and fill the incoming record k, and eski is null
 * for a new one. KabulSonra then writes the intake's effects onto the animal card, draft exams,
 * the linked report and adoption contracts. KabulSilOnce undoes those card effects, but only for
 * the latest intake with nothing recorded after it. Konaklamalar pairs intakes with exits into
 * stays, which DonemIstatistik, HayvanGun and Maliyet count.
 */
global using static CY.Veri.Araclar;
global using Kayit = CY.Veri.Kayit;
global using Hata = CY.Veri.Hata;
global using Kosul = CY.Veri.Kosul;
global using Uygulama = CY.Veri.Uygulama;
global using Varlik = CY.Veri.Varlik;
global using Kapi = CY.Veri.Kapi;
global using Alan = CY.Veri.Alan;
global using Denetim = CY.Veri.Denetim;
global using Madde = CY.Veri.Madde;
global using BadgeSinifi = CY.Arayuz.BadgeSinifi;
global using YazdirItem = CY.Arayuz.YazdirItem;

using System.Windows;
using System.Windows.Controls;
using CY.Veri;
using CY.Arayuz;
using CY.Arayuz.Gorunum;

namespace PatiPusula;

public static partial class Pp
{
    // ---- ortak -------------------------------------------------------------

    public static Kayit? SonKabul(Uygulama app, long hayvanId) =>
        app.Listele("kabul", new Kosul { ["hayvan_id"] = hayvanId }, "tarih_saat DESC", 1).FirstOrDefault();

    /// <summary>Hayvan kaydı öncesi: mikroçip denetimi + kuduz gözlemi/vitrin/sahiplendirmeye hazır kuralları.</summary>
    public static Kayit HayvanOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // An empty cleaned chip number is stored as null rather than an empty string, and the
        // uniqueness check below is skipped for it.
        var cip = CipTemizle(k["mikrocip_no"]);
        k["mikrocip_no"] = cip.Length > 0 ? cip : null;
        if (cip.Length > 0)
        {
            // The error is tied to the mikrocip_no field, so it is reported against that input
            // rather than as a general error.
            if (!MikrocipGecerli(cip))
                throw new DogrulamaHatasi("mikrocip_no", "Mikroçip numarası 15 haneli olmalı ve yalnız rakam içermeli (ISO 11784/11785).");
            // The card's own row is excluded so re-saving an unchanged chip passes. For a new card
            // eski is null and 0 is passed, so no row is excluded unless one has id 0.
            var diger = app.Db.Satir("SELECT `id`, `kayit_no`, `ad` FROM `hayvan` WHERE `mikrocip_no` = ? AND `id` <> ?", cip, eski?.Id ?? 0L);
            if (diger is not null)
                throw new Hata($"Bu mikroçip ({cip}) {(M(diger["kayit_no"]) + " " + M(diger["ad"])).Trim()} kartında kayıtlı. Yeni kart açılmaz; tekrar girişi o kartın kabulüyle yapın.");
        }
        var durum = M(k["durum"]); var eskiDurum = M(eski?["durum"]); var hayvanId = eski?.Id ?? 0L;
        // Status rules apply only when an existing card's status actually changes and Ic is false.
        // The exit checks come first, so leaving or entering cikis_yapti by hand is refused before
        // any other rule.
        if (!Ic && eski is not null && durum != eskiDurum)
        {
            if (durum == "cikis_yapti") throw new Hata("Çıkış durumu yalnız çıkış kaydıyla verilir.");
            if (eskiDurum == "cikis_yapti") throw new Hata("Çıkış yapmış hayvan için yeni kabul girin; durum elle değiştirilemez.");
            // kuduz_gozlemde can be left by hand only once AktifGozlem finds no active observation
            // for this animal.
            if (eskiDurum == "kuduz_gozlemde" && AktifGozlem(app, hayvanId) is not null)
                throw new Hata("Hayvan kuduz gözleminde: durum gözlem sonucuyla değişir.");
            if (durum == "kuduz_gozlemde") throw new Hata("Kuduz gözlemi durumu gözlem kaydı açılınca verilir.");
            if (durum == "sahiplendirmeye_hazir") SahiplendirmeyeHazirDenetle(app, k, hayvanId);
        }
        // Any status other than sahiplendirmeye_hazir or rezerve forces vitrinde to 0. The notice
        // is shown only when the stored card was already on display and the form still had the
        // flag set.
        if (durum is not ("sahiplendirmeye_hazir" or "rezerve")) // uygun değil durumlarında vitrin işaretlenemez
        {
            if (k.Bool("vitrinde") && !Ic && eski is not null && eski.Bool("vitrinde"))
                app.Bildir("bilgi", "Durum değiştiği için hayvan vitrinden kaldırıldı.");
            k["vitrinde"] = 0;
        }
        else if (k.Bool("vitrinde") && M(k["foto"]).Length == 0) throw new Hata("Vitrine yalnız fotoğrafı olan hayvan konur; önce fotoğraf ekleyin.");
        // Uzun kalış takibi: giriş tarihinden kurum ayarındaki gün sayısı sonrası
        var giris = M(k["giris_tarihi"]);
        // Recomputed on every save from giris_tarihi. With the uzun_kalis_gun setting at its
        // default, the date is 90 days after entry, and a card with no entry date gets null.
        k["uzun_kalis_tarihi"] = giris.Length > 0 ? GunEkle(giris, AyarGun(app, "uzun_kalis_gun", 90)) : null;
        var kondisyon = k.Tam("vucut_kondisyon");
        // Values 0 through 9 pass; anything negative or above 9 is rejected on the vucut_kondisyon
        // field.
        if (kondisyon < 0 || kondisyon > 9) throw new DogrulamaHatasi("vucut_kondisyon", "Vücut kondisyon skoru 1–9 arasında olmalı.");
        return k;
    }

    /// <summary>Sahiplendirmeye hazır: yalnız hekim işaretler + karantina/gözlem/tedavi denetimi.</summary>
    public static void SahiplendirmeyeHazirDenetle(Uygulama app, Kayit k, long hayvanId)
    {
        // The role check runs before the quarantine, observation and draft checks, so a non-vet
        // always gets this message first.
        if (!Hekim(app)) throw new Hata("Sahiplendirmeye hazır işaretini yalnız veteriner hekim verebilir.");
        var karantinaBitis = M(k["karantina_bitis"]);
        // Ordinal string comparison with Tr.Bugun(): a quarantine ending today passes, and only an
        // end date after today blocks.
        if (karantinaBitis.Length > 0 && string.CompareOrdinal(karantinaBitis, Tr.Bugun()) > 0)
            throw new Hata($"Karantina {Tr.TarihBicim(karantinaBitis)} tarihinde bitiyor; hayvan henüz sahiplendirmeye hazır işaretlenemez.");
        if (AktifGozlem(app, hayvanId) is not null)
            throw new Hata("Aktif kuduz gözlemi olan hayvan sahiplendirmeye hazır işaretlenemez.");
        // A draft exam blocks the status. This includes the giris_muayenesi draft that KabulSonra
        // opens for an injured or sick intake, so it must be approved first.
        if (hayvanId > 0 && app.Say("muayene", new Kosul { ["hayvan_id"] = hayvanId, ["onay_durumu"] = "taslak" }) > 0)
            throw new Hata("Hekim onayı bekleyen tedavi kaydı var; önce muayeneyi onaylayın.");
    }

    public static void HayvanSilOnce(Kayit k, Uygulama app)
    {
        // Any intake row at all blocks deleting the card, whatever the animal's status.
        if (app.Say("kabul", new Kosul { ["hayvan_id"] = k.Id }) > 0)
            throw new Hata("Kabul kaydı olan hayvan kartı silinemez; geçmiş korunur.");
    }

    /// <summary>Kabul tutanağı: tekrar giriş ve kafes denetimi, giriş türünün zorunlu alanları,
    /// KVKK aydınlatması, karantina bitiş tarihi.</summary>
    public static Kayit KabulOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Runs for both new and edited intakes, so an intake pointing at a missing animal is never
        // saved.
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]) ?? throw new Hata("Hayvan bulunamadı.");
        var tur = M(k["giris_turu"]);

        if (eski is null)
        {
            // Counts earlier intakes for a new record only. Any earlier intake makes this one a
            // repeat entry, which KabulSonra later adds to the card's counter.
            var tekrar = app.Db.DegerTam("SELECT COUNT(*) FROM `kabul` WHERE `hayvan_id` = ?", hayvan.Id);
            k["tekrar_giris"] = tekrar > 0 ? 1 : 0;
            // A first intake is allowed in any card status, but a repeat entry needs the animal to
            // be in cikis_yapti.
            if (tekrar > 0 && M(hayvan["durum"]) != "cikis_yapti")
                throw new Hata($"{HayvanAdi(hayvan)} zaten bakımevinde ({app.Goster("hayvan", "durum", hayvan["durum"])}); tekrar giriş için önce çıkış kaydı olmalı.");
            // The assigned cage is checked for an animal entering quarantine before the intake is
            // stored.
            KafesKontrol(app, hayvan, k.Tam("atanan_kafes_id"), "karantina", false);
        }
        else if (k.Tam("atanan_kafes_id") != eski.Tam("atanan_kafes_id"))
        {
            // Kabul kartından kafes yalnız karantinadaki hayvanın son kabulünde değişir; diğer durumlarda kafes değişikliği transferdir.
            if (SonKabul(app, hayvan.Id)?.Id != eski.Id || M(hayvan["durum"]) != "karantina")
                throw new Hata("Kafes değişikliği için kafes transferi girin.");
            // Same cage check as for a new intake, applied to the newly chosen cage.
            KafesKontrol(app, hayvan, k.Tam("atanan_kafes_id"), "karantina", false);
        }
        if (tur == "sahip_teslimi")
        {
            // Both missing fields are collected before throwing, so the user sees every error at
            // once instead of one per save.
            var hatalar = new Dictionary<string, string>(StringComparer.Ordinal);
            if (M(k["getiren_ad"]).Length == 0) hatalar["getiren_ad"] = "Sahip tesliminde teslim edenin adı zorunludur.";
            if (M(k["teslim_nedeni"]).Length == 0) hatalar["teslim_nedeni"] = "Sahip tesliminde vazgeçme nedeni yazılmalıdır.";
            if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);
        }
        // Either a national ID or a phone number is enough to require the KVKK disclosure flag.
        if (M(k["getiren_tckn"]).Length > 0 || M(k["getiren_tel"]).Length > 0)
            if (!k.Bool("kvkk_bilgilendirildi")) throw new Hata("Kişisel veri alınan kabulde KVKK aydınlatması yapıldı işaretlenmelidir.");
        // Always recomputed from tarih_saat, so a typed quarantine end is overwritten. With the
        // karantina_gun setting at its default of 10, it falls 10 days after the intake time.
        k["karantina_bitis"] = GunEkle(k["tarih_saat"], AyarGun(app, "karantina_gun", 10));
        return k;
    }

    /// <summary>Kabul kaydedilince hayvan kartı otomatik güncellenir:
    /// yeni kabul → karantina/kafes/giriş; yaralı ya da hasta kabul → giriş muayenesi taslağı;
    /// ihbardan açılmışsa → ihbar tamamlanır (ısırma vakası → gözlem kartı uyarısı);
    /// sahiplendirme iadesi → sözleşmesi iade edildi.</summary>
    public static void KabulSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        // Without the animal there is nothing to update, so the hook returns silently instead of
        // throwing.
        if (hayvan is null) return;
        // On an edit only the cage is copied to the card. Status, dates and counters keep their
        // values from the original intake.
        if (eski is not null)
        {
            if (k.Tam("atanan_kafes_id") != eski.Tam("atanan_kafes_id"))
                IcGuncelle(app, "hayvan", hayvan.Id, new Kayit { ["mevcut_kafes_id"] = k.Tam("atanan_kafes_id") });
            return;
        }
        // A new intake resets the card to quarantine and off display. The repeat counter rises by
        // one only for repeat entries, so a card at 2 becomes 3.
        var guncel = new Kayit
        {
            ["durum"] = "karantina",
            ["giris_tarihi"] = Gun(k["tarih_saat"]),
            ["mevcut_kafes_id"] = k.Tam("atanan_kafes_id"),
            ["karantina_bitis"] = k["karantina_bitis"],
            ["vitrinde"] = 0,
            ["tekrar_giris_sayisi"] = hayvan.Tam("tekrar_giris_sayisi") + (k.Bool("tekrar_giris") ? 1 : 0)
        };
        // Pickup neighbourhood and coordinates are copied only when present, so earlier values on
        // the card are not erased by an intake that lacks them.
        if (M(k["mahalle"]).Length > 0) guncel["alindigi_mahalle"] = k["mahalle"];
        if (KonumVar(k["enlem"], k["boylam"]))
        {
            guncel["alindigi_enlem"] = k["enlem"];
            guncel["alindigi_boylam"] = k["boylam"];
        }
        // petvet_durumu is filled only when empty, so a status already on the card is kept.
        if (k.Bool("mikrocip_okundu") && M(hayvan["petvet_durumu"]).Length == 0)
            guncel["petvet_durumu"] = "kayitsiz";
        IcGuncelle(app, "hayvan", hayvan.Id, guncel);
        var saglik = M(k["ilk_saglik_durumu"]);
        if (saglik is "yarali" or "hasta")
        {
            // The draft is stamped with the intake's own tarih_saat. KabulSilOnce counts only
            // exams strictly after that time, so this draft does not block deleting the intake.
            IcEkle(app, "muayene", new Kayit
            {
                ["hayvan_id"] = hayvan.Id, ["tarih_saat"] = k["tarih_saat"], ["muayene_turu"] = "giris_muayenesi",
                ["onay_durumu"] = "taslak", ["sikayet"] = $"Kabulde {app.Goster("kabul", "ilk_saglik_durumu", saglik).ToLowerInvariant()}. {M(k["ilk_bulgular"])}"
            });
            // Shown only for yarali or hasta, using the same displayed label as the exam
            // complaint.
            app.Bildir("uyari", $"Hayvan {app.Goster("kabul", "ilk_saglik_durumu", saglik).ToLowerInvariant()} olarak kabul edildi: giriş muayenesi taslağı açıldı.");
        }
        var ihbari = Bul(app, "ihbar", k["ihbar_id"]);
        if (ihbari is not null)
        {
            // An already completed report is left untouched. Otherwise an existing tamamlanma is
            // kept and only an empty one takes the intake time.
            if (M(ihbari["durum"]) != "tamamlandi")
                IcGuncelle(app, "ihbar", ihbari.Id, new Kayit { ["durum"] = "tamamlandi", ["tamamlanma"] = M(ihbari["tamamlanma"]).Length > 0 ? ihbari["tamamlanma"] : k["tarih_saat"] });
            // The bite warning is raised only when no observation is already active for the
            // animal.
            if (M(ihbari["konu"]) == "isirma_vakasi" && AktifGozlem(app, hayvan.Id) is null)
                app.Bildir("uyari", $"İhbar bir ısırma vakası: {HayvanAdi(hayvan)} için 10 günlük kuduz gözlemi açın (ihbar ve olay adresi hazır gelir).");
        }
        if (M(k["giris_turu"]) == "sahiplendirme_iadesi")
        {
            // Only the newest contract in aktif or takip_tamamlandi is marked returned. If none
            // exists, nothing happens and no notice is shown.
            var sozlesme = app.Listele("sahiplendirme", new Kosul { ["hayvan_id"] = hayvan.Id, ["durum"] = new[] { "aktif", "takip_tamamlandi" } }, "tarih DESC", 1).FirstOrDefault();
            if (sozlesme is not null)
            {
                // An existing iade_nedeni wins; otherwise the intake's teslim_nedeni becomes the
                // return reason.
                IcGuncelle(app, "sahiplendirme", sozlesme.Id, new Kayit { ["durum"] = "iade_edildi", ["iade_tarihi"] = Gun(k["tarih_saat"]), ["iade_nedeni"] = M(sozlesme["iade_nedeni"]).Length > 0 ? sozlesme["iade_nedeni"] : k["teslim_nedeni"] });
                app.Bildir("bilgi", $"{M(sozlesme["sozlesme_no"])} sözleşmesi iade edildi olarak işaretlendi.");
            }
        }
        // The count comes from guncel, the value just written to the card, so the message matches
        // the stored counter.
        if (k.Bool("tekrar_giris")) app.Bildir("bilgi", $"{HayvanAdi(hayvan)} daha önce bakımevine girmişti: tekrar giriş kaydedildi ({N(guncel.Tam("tekrar_giris_sayisi"))}. kez).");
    }

    public static void KabulSilOnce(Kayit k, Uygulama app)
    {
        // Only the animal's most recent intake may be deleted; any older one fails the identity
        // check below.
        var sonKabul = SonKabul(app, k.Tam("hayvan_id"));
        // Exits count from the intake time itself (>=), exams and transfers only strictly after
        // it, and vaccinations by date part. Strict comparisons let the auto-created entry exam
        // through.
        var dokunan = app.Db.DegerTam(
            "SELECT (SELECT COUNT(*) FROM `cikis` WHERE `hayvan_id` = ? AND `tarih_saat` >= ?) + (SELECT COUNT(*) FROM `muayene` WHERE `hayvan_id` = ? AND `tarih_saat` > ?) + (SELECT COUNT(*) FROM `asi_uygulama` WHERE `hayvan_id` = ? AND `tarih` > ?) + (SELECT COUNT(*) FROM `kafes_transfer` WHERE `hayvan_id` = ? AND `tarih_saat` > ?)",
            k.Tam("hayvan_id"), k["tarih_saat"], k.Tam("hayvan_id"), k["tarih_saat"], k.Tam("hayvan_id"), Gun(k["tarih_saat"]), k.Tam("hayvan_id"), k["tarih_saat"]);
        // A null sonKabul also fails this check, since its Id cannot equal k.Id.
        if (sonKabul?.Id != k.Id || dokunan > 0)
            throw new Hata("Kabulden sonra işlem görmüş kabul tutanağı silinemez; hatalıysa düzenleyin.");
        // Önceki kabul yoksa kartın giriş bilgileri temizlenir; varsa hayvan çıkış yapmış duruma döner.
        var oncekiKabul = app.Db.DegerTam("SELECT COUNT(*) FROM `kabul` WHERE `hayvan_id` = ? AND `id` <> ?", k.Tam("hayvan_id"), k.Id);
        // With no other intake, only cage, entry date and quarantine end are cleared and durum is
        // left as is. Otherwise the card falls back to cikis_yapti and the cage is cleared.
        IcGuncelle(app, "hayvan", k.Tam("hayvan_id"), oncekiKabul <= 0
            ? new Kayit { ["mevcut_kafes_id"] = null, ["giris_tarihi"] = null, ["karantina_bitis"] = null }
            : new Kayit { ["durum"] = "cikis_yapti", ["mevcut_kafes_id"] = null });
    }

    // ---- İhbar/şikâyet -------------------------------------------
    public static Kayit IhbarOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        var durum = M(k["durum"]);
        // Closing as tamamlandi or bulunamadi stamps the current time only when no completion time
        // was entered.
        if (durum is "tamamlandi" or "bulunamadi" && M(k["tamamlanma"]).Length == 0)
            k["tamamlanma"] = Tr.Simdi();
        if (durum is "atandi" or "yolda" && k.Tam("atanan_personel") <= 0)
            throw new DogrulamaHatasi("atanan_personel", "Ekibe atamak için personel seçin.");
        // The response time is the minutes between report time and completion, for example 09:00
        // to 09:45 gives 45. It stays null while the report is open.
        long? yanit = M(k["tamamlanma"]).Length > 0 ? DakikaFark(k["tarih_saat"], k["tamamlanma"]) : null;
        if (yanit is < 0) throw new DogrulamaHatasi("tamamlanma", "Tamamlanma ihbar zamanından önce olamaz.");
        k["yanit_suresi_dk"] = yanit;
        // The deadline is recomputed on every save from the report time plus HedefDakika for the
        // current urgency, so changing aciliyet moves it.
        k["eskalasyon_zamani"] = DakikaEkle(k["tarih_saat"], HedefDakika(app, M(k["aciliyet"])));
        // The rule covers only edits. A missing user id counts as 0, which matches no positive
        // assigned staff id.
        if (eski is not null && !Ic && SafRol(app) == "saha_ekibi" && Cevir.Tam(eski["atanan_personel"]) != (app.Kimlik.KullaniciId ?? 0))
            throw new Hata("Saha ekibi yalnız kendisine atanan ihbarı güncelleyebilir.");
        return k;
    }

    /// <summary>
    /// A report is late only while its status is in AcikIhbar and its deadline string sorts before
    /// Tr.Simdi(); an empty deadline is never late.
    /// </summary>
    public static bool IhbarGecikti(Kayit k) =>
        AcikIhbar.Contains(M(k["durum"])) && M(k["eskalasyon_zamani"]).Length > 0
        && string.CompareOrdinal(M(k["eskalasyon_zamani"]), Tr.Simdi()) < 0;

    /// <summary>
    /// saha_ekibi users get a condition on atanan_personel with the ":kullanici" value; any other
    /// role gets null.
    /// </summary>
    public static Kosul? IhbarListeKosul(Uygulama app) =>
        SafRol(app) == "saha_ekibi" ? new Kosul { ["atanan_personel"] = ":kullanici" } : null;

    // ---- raporlar ---------------------------------------------------------------

    /// <summary>Kabul→çıkış eşleştirmesi: her hayvanın ardışık konaklamaları (açık konaklama çıkışsız).</summary>
    public static List<Konaklama> Konaklamalar(Uygulama app)
    {
        // Sorted by animal, time and then id, so each animal's intakes are consecutive and in
        // order, and equal times keep their insertion order.
        var kabuller = app.Db.Satirlar(
            "SELECT k.`hayvan_id`, k.`tarih_saat`, k.`giris_turu`, k.`atanan_kafes_id`, k.`tekrar_giris`, h.`tur`, h.`cinsiyet` FROM `kabul` k JOIN `hayvan` h ON h.`id` = k.`hayvan_id` ORDER BY k.`hayvan_id`, k.`tarih_saat`, k.`id`");
        // Exits are grouped per animal in the same time order, so the search below meets the
        // earliest candidate first.
        var hayvanCikislari = app.Db.Satirlar("SELECT `hayvan_id`, `tarih_saat`, `cikis_turu` FROM `cikis` ORDER BY `hayvan_id`, `tarih_saat`, `id`")
            .GroupBy(c => c.Tam("hayvan_id")).ToDictionary(g => g.Key, g => g.ToList());
        var sonuc = new List<Konaklama>();
        foreach (var hayvanKabul in kabuller.GroupBy(k => k.Tam("hayvan_id")))
        {
            var liste = hayvanKabul.ToList();
            var cikislar = hayvanCikislari.TryGetValue(hayvanKabul.Key, out var c) ? c : new List<Kayit>();
            // Indexes of exits already paired, so one exit never closes two stays.
            var kullanildi = new HashSet<int>();
            for (var i = 0; i < liste.Count; i++)
            {
                var giris = M(liste[i]["tarih_saat"]);
                var sonrakiGiris = i + 1 < liste.Count ? M(liste[i + 1]["tarih_saat"]) : null;
                string? cikisZ = null; string? cikisTur = null;
                for (var j = 0; j < cikislar.Count; j++)
                {
                    if (kullanildi.Contains(j)) continue;
                    var z = M(cikislar[j]["tarih_saat"]);
                    // Exits before this intake are skipped. An exit later than the next intake
                    // belongs to a later stay, so this stay stays open with a null exit.
                    if (string.CompareOrdinal(z, giris) < 0) continue;
                    // An exit at exactly the next intake's time still pairs here, because only a
                    // strictly later time stops the search.
                    if (sonrakiGiris is not null && string.CompareOrdinal(z, sonrakiGiris) > 0) break; // bu konaklamanın çıkışı değil
                    cikisZ = z; cikisTur = M(cikislar[j]["cikis_turu"]); kullanildi.Add(j); break;
                }
                // For intakes T1 and T3 with a single exit T2, this yields T1–T2 and an open stay
                // from T3.
                sonuc.Add(new Konaklama(hayvanKabul.Key, M(liste[i]["tur"]), M(liste[i]["cinsiyet"]), giris, cikisZ,
                    M(liste[i]["giris_turu"]), cikisTur, liste[i].Tam("atanan_kafes_id"), liste[i].Bool("tekrar_giris")));
            }
        }
        return sonuc;
    }

    /// <summary>Döneme düşen hayvan-gün: dönemle kesişen her konaklama için (çıkış−giriş) günü, dönemle kırpılır.</summary>
    public static long HayvanGun(IEnumerable<Konaklama> konaklamalar, string bas, string bit)
    {
        long toplam = 0;
        foreach (var k in konaklamalar)
        {
            // Open stays are counted up to the period end.
            var g = Gun(k.Giris); var z = k.Cikis is null ? bit : Gun(k.Cikis);
            var b = string.CompareOrdinal(g, bas) > 0 ? g : bas;
            var e = string.CompareOrdinal(z, bit) < 0 ? z : bit;
            // Both ends are counted: a stay from the 5th to the 12th in a period from the 1st to
            // the 10th is clipped to 5–10 and gives 6. A same-day entry and exit gives 1, and
            // stays outside the period give zero or less and are skipped.
            var n = GunFark(b, e) + 1;
            if (n > 0) toplam += n;
        }
        return toplam;
    }

    /// <summary>
    /// Adds n to the key's count, starting a missing key at 0.
    /// </summary>
    private static void Arttir<TK>(Dictionary<TK, long> d, TK k, long n = 1) { d[k] = (d.TryGetValue(k, out var v) ? v : 0) + n; }

    /// <summary>Dönem istatistiği: mevcut/giriş/çıkış, kısırlaştırma, aşı dozları, ihbarlar.
    /// tesisId > 0: yalnız kafesi o tesise ait konaklamalar sayılır.</summary>
    public static DonemIstatistigi DonemIstatistik(Uygulama app, string bas, string bit, long tesisId = 0)
    {
        var r = new DonemIstatistigi { Bas = bas, Bit = bit, TesisId = tesisId };
        // Widens the date-only bounds to full-day timestamps so tarih_saat strings compare
        // correctly at both ends of the period.
        var b = bas + " 00:00:00"; var e = bit + " 23:59:59";
        // Built only when filtering. Stays whose cage is not in this map are dropped.
        var kafesTesisi = tesisId > 0 ? app.Db.Satirlar("SELECT `id`, `tesis_id` FROM `kafes`").ToDictionary(g => g.Id, g => g.Tam("tesis_id")) : null;
        foreach (var k in Konaklamalar(app))
        {
            if (kafesTesisi is not null && !(kafesTesisi.TryGetValue(k.KafesId, out var ktesis) && ktesis == tesisId)) continue; // kafesi seçili tesise ait konaklama
            // Species and sex outside TurSirasi and CinsiyetSirasi are grouped as diger and
            // bilinmiyor.
            var anahtar = (Array.IndexOf(TurSirasi, k.Tur) >= 0 ? k.Tur : "diger", Array.IndexOf(CinsiyetSirasi, k.Cinsiyet) >= 0 ? k.Cinsiyet : "bilinmiyor");
            var g = k.Giris; var z = k.Cikis;
            // Present at the start means the stay began before the period and had not ended before
            // it; an exit on the first day still counts.
            if (string.CompareOrdinal(g, b) < 0)
            {
                if (z is null || string.CompareOrdinal(z, b) >= 0) Arttir(r.BasMevcut, anahtar);
            }
            if (string.CompareOrdinal(g, b) >= 0 && string.CompareOrdinal(g, e) <= 0)
            {
                Arttir(r.Giris, anahtar); Arttir(r.GirisTurleri, k.GirisTuru);
                if (k.Tekrar) r.TekrarGiris++;
                // A death or euthanasia within 30 days of entry is counted with the period's
                // entries, even if the exit falls after the period.
                if (z is not null && k.CikisTuru is "olum" or "otanazi" && GunFark(g, z) <= 30) r.Ilk30Olum++;
            }
            // An exit is counted when its time falls inside the period, whenever the stay began.
            if (z is not null && string.CompareOrdinal(z, b) >= 0 && string.CompareOrdinal(z, e) <= 0)
            {
                Arttir(r.Cikis, anahtar); Arttir(r.CikisTurleri, k.CikisTuru ?? "");
                if (k.CikisTuru == "olum") r.Olum++;
                if (k.CikisTuru == "otanazi") r.Otanazi++;
                if (k.CikisTuru == "sahiplendirme") r.Sahiplendirme++;
            }
            // Present at the end means the stay began by the period end and had no exit by then.
            if (string.CompareOrdinal(g, e) <= 0 && (z is null || string.CompareOrdinal(z, e) > 0)) Arttir(r.SonMevcut, anahtar);
        }
        // Sterilizations, vaccine doses and reports below are not filtered by tesisId, and
        // sterilization keys use raw species and sex without the diger or bilinmiyor grouping.
        foreach (var s in app.Db.Satirlar(
            "SELECT h.`tur`, h.`cinsiyet`, COUNT(*) AS n FROM `kisirlastirma` o JOIN `hayvan` h ON h.`id` = o.`hayvan_id` WHERE o.`tarih` BETWEEN ? AND ? AND o.`komplikasyon` <> 'olum' GROUP BY h.`tur`, h.`cinsiyet`", bas, bit))
            Arttir(r.Kisirlastirma, (s.Metin("tur"), s.Metin("cinsiyet")), s.Tam("n"));
        foreach (var s in app.Db.Satirlar("SELECT `asi_turu`, COUNT(*) AS n FROM `asi_uygulama` WHERE `tarih` BETWEEN ? AND ? GROUP BY `asi_turu`", bas, bit))
            r.AsiDozlari[s.Metin("asi_turu")] = s.Tam("n");
        // Reports are counted by report time within the period, and completed ones only when their
        // current status is tamamlandi.
        r.IhbarSayisi = app.Db.DegerTam("SELECT COUNT(*) FROM `ihbar` WHERE `tarih_saat` BETWEEN ? AND ?", b, e);
        r.IhbarTamamlanan = app.Db.DegerTam("SELECT COUNT(*) FROM `ihbar` WHERE `tarih_saat` BETWEEN ? AND ? AND `durum` = 'tamamlandi'", b, e);
        return r;
    }

    /// <summary>Aylık maliyet özeti: kategori bazında stok kullanım gideri + dönemin hak edişleri + bağışlanan stok değeri,
    /// hayvan-gün başına maliyet. konaklamalar verilirse Konaklamalar() yeniden hesaplanmaz.</summary>
    public static MaliyetOzeti Maliyet(Uygulama app, string bas, string bit, List<Konaklama>? konaklamalar = null)
    {
        var altToplam = new Dictionary<string, decimal>(StringComparer.Ordinal);
        // Usage cost per stock category, with each category rounded to two decimals before they
        // are summed.
        foreach (var s in app.Db.Satirlar(
            "SELECT s.`kategori`, SUM(k.`tutar`) AS t FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` JOIN `stok_kart` s ON s.`id` = k.`stok_kart_id` WHERE h.`hareket_turu` = 'kullanim_cikis' AND h.`tarih` BETWEEN ? AND ? GROUP BY s.`kategori`", bas, bit))
            altToplam[s.Metin("kategori")] = Yuvarla(Cevir.Ondalik(s["t"]), 2);
        var stokGider = altToplam.Values.Sum();
        // Progress payments are matched on their donem against the first seven characters of bas
        // and bit.
        var hakedis = app.Db.DegerOndalik("SELECT COALESCE(SUM(`genel_toplam`),0) FROM `hakedis` WHERE `donem` BETWEEN ? AND ?", bas.Substring(0, 7), bit.Substring(0, 7));
        // Donated stock is valued at quantity times average cost, and a missing average cost
        // counts as 0.
        var bagislanan = app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(k.`miktar` * COALESCE(s.`ortalama_maliyet`,0)),0) FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` JOIN `stok_kart` s ON s.`id` = k.`stok_kart_id` WHERE h.`hareket_turu` = 'bagis_giris' AND h.`tarih` BETWEEN ? AND ?", bas, bit);
        var gun = HayvanGun(konaklamalar ?? Konaklamalar(app), bas, bit);
        // Cost per animal-day divides stock cost plus payments by animal-days, for example 6000
        // over 300 gives 20.00. With no animal-days it is 0 instead of dividing by zero.
        return new MaliyetOzeti(altToplam, stokGider, hakedis, gun, gun > 0 ? Yuvarla((stokGider + hakedis) / gun, 2) : 0, Yuvarla(bagislanan, 2));
    }

    /// <summary>Son n ayın 1'leri (eskiden yeniye) — aylık trend tabloları için.</summary>
    public static List<DateTime> SonAylar(int n)
    {
        // Counts back from the first of the current month. n=3 gives two months ago, last month
        // and this month, oldest first, and n=0 gives an empty list.
        var ilk = new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1);
        return Enumerable.Range(0, n).Select(i => ilk.AddMonths(i - n + 1)).ToList();
    }

    /// <summary>Tabloda görünen ay etiketi: "Kas 25".</summary>
    public static string AyEtiketi(DateTime ay) => $"{Tr.AyAdi(ay.Month)[..3]} {ay.Year % 100:00}";
}
