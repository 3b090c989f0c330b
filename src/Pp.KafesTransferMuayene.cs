using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace PatiPusula;

/// <summary>Uygulama geneli türetilmiş sorgular ve iş kuralları — ekranlar ve modüller KULLANIR; kural TEK kaynaktan.</summary>
public static partial class Pp
{
    /// <summary>Son <paramref name="n"/> ayın her biri için kabul / çıkış / kısırlaştırma sayısı (eski→yeni).</summary>
    public static List<(DateTime Ay, long Giris, long Cikis, long Kisir)> AylikSeri(Uygulama app, int n = 12)
    {
        // The first entry of SonAylar is the oldest month, so one lower bound on the date filters
        // all three queries.
        var aylar = SonAylar(n);
        var bas = T(aylar[0]);
        // Rows are grouped on the first seven characters of the stored date text, so this relies
        // on dates being stored as "yyyy-MM..." text; keys must match the format used when reading
        // them back below.
        var g = app.Db.Satirlar("SELECT substr(`tarih_saat`,1,7) AS a, COUNT(*) AS n FROM `kabul` WHERE `tarih_saat` >= ? GROUP BY a", bas).ToDictionary(r => r.Metin("a"), r => r.Tam("n"));
        var c = app.Db.Satirlar("SELECT substr(`tarih_saat`,1,7) AS a, COUNT(*) AS n FROM `cikis` WHERE `tarih_saat` >= ? GROUP BY a", bas).ToDictionary(r => r.Metin("a"), r => r.Tam("n"));
        var k = app.Db.Satirlar("SELECT substr(`tarih`,1,7) AS a, COUNT(*) AS n FROM `kisirlastirma` WHERE `tarih` >= ? GROUP BY a", bas).ToDictionary(r => r.Metin("a"), r => r.Tam("n"));
        // A month with no rows in a table gets 0 rather than being dropped, so the series always
        // has exactly one entry per month in SonAylar order.
        return aylar.Select(a => { var ad = a.ToString("yyyy-MM", Inv); return (a, g.TryGetValue(ad, out var x) ? x : 0L, c.TryGetValue(ad, out var y) ? y : 0L, k.TryGetValue(ad, out var z) ? z : 0L); }).ToList();
    }

    // --------------------- kafes & dezenfeksiyon ------------------------

    /// <summary>Bir kafeste şu an kayıtlı hayvan sayısı (Çıkış yapanlar boşaltılmış sayılır).</summary>
    public static long Doluluk(Uygulama app, long kafesId, long haricHayvan = 0) =>
        kafesId <= 0 ? 0 : app.Db.DegerTam("SELECT COUNT(*) FROM `hayvan` WHERE `mevcut_kafes_id` = ? AND `durum` <> 'cikis_yapti' AND `id` <> ?", kafesId, haricHayvan);

    /// <summary>Tüm kafeslerin tek sorguyla doluluk haritası (kafesId → sayı) — liste ekranları her satır için ayrı sorgu yapmasın diye.</summary>
    public static Dictionary<long, long> Doluluklar(Uygulama app)
    {
        var harita = new Dictionary<long, long>();
        // Animals without a cage are excluded; a cage missing from the map has no animals in it,
        // so callers must treat an absent key as 0.
        foreach (var r in app.Db.Satirlar("SELECT `mevcut_kafes_id` AS k, COUNT(*) AS n FROM `hayvan` WHERE `durum` <> 'cikis_yapti' AND `mevcut_kafes_id` IS NOT NULL GROUP BY `mevcut_kafes_id`")) harita[r.Tam("k")] = r.Tam("n");
        return harita;
    }

    /// <summary>Aktif tesis doluluğu (doluluk sayfası + ana ekran): toplam aktif kapasite, kafeslerdeki hayvan ve % oran.</summary>
    public static (long Kapasite, long Hayvan, decimal Oran) TesisDoluluk(Uygulama app, long tesisId = 0)
    {
        // The facility filter is built into the text from a long formatted with the invariant
        // culture, so only digits and a possible minus sign can reach the query.
        var filtre = tesisId > 0 ? " AND k.`tesis_id` = " + tesisId.ToString(Inv) : "";
        var kap = app.Db.DegerTam("SELECT COALESCE(SUM(k.`kapasite`),0) FROM `kafes` k WHERE k.`durum` = 'aktif'" + filtre);
        // Only animals in a cage are counted, and the same facility filter applies through the
        // join; an animal in a non-active cage still counts here while that cage's capacity does
        // not.
        var top = app.Db.DegerTam("SELECT COUNT(*) FROM `hayvan` h JOIN `kafes` k ON k.`id` = h.`mevcut_kafes_id` WHERE h.`durum` <> 'cikis_yapti'" + filtre);
        // Example: 45 animals against 60 total capacity gives 75.0 (one decimal); what a capacity
        // of 0 yields depends on Oran.
        return (kap, top, Oran(top, kap, 1));
    }

    /// <summary>Yerleştirme/transfer kuralı: dezenfeksiyondaki/bakımdaki/kapalı kafese kimse konmaz; kafesin uygun türüne uyulur; kuduz gözlem kafesine yalnız aktif kuduz gözlemi olan hayvan; karantinadaki hayvan karantina kafeslerine, kuduz gözlemindeki hayvan kuduz gözlem kafesine. Kapasite aşımına yalnız yönetici gerekçe yazarak onay verir — o hâlde <c>true</c>.</summary>
    public static bool KafesKontrol(Uygulama app, Kayit hayvan, long kafesId, string hayvanDurumu, bool asimOnayi = false, string? gerekce = null)
    {
        var kafes = Bul(app, "kafes", kafesId) ?? throw new Hata("Kafes bulunamadı.");
        var kod = M(kafes["kod"]);
        // Blocked cage states are checked first, so a closed or disinfecting cage rejects the move
        // even when capacity and species would fit.
        if (M(kafes["durum"]) is "dezenfeksiyonda" or "bakimda" or "kapali") throw new Hata(kod + " kafesi " + app.Goster("kafes", "durum", M(kafes["durum"]))!.ToLowerInvariant() + ": yerleşim yapılamaz.");
        var uygun = M(kafes["uygun_tur"]); var hayvanTur = M(hayvan["tur"]);
        // An animal with an empty species passes the species check against any cage.
        if (uygun != "karma" && hayvanTur.Length > 0 && uygun != hayvanTur) throw new Hata(kod + " kafesi yalnız " + app.Goster("kafes", "uygun_tur", uygun)!.ToLowerInvariant() + " için uygundur.");
        var tur = M(kafes["tur"]);
        // Kuduz gözlem kafesine aktif kuduz gözlemi olan ya da kuduz gözlemindeki hayvan yerleşir.
        var hayvanId = hayvan.Id;
        // A new animal (Id ≤ 0) has no observation record yet, so it can only enter an observation
        // cage when the requested status is itself kuduz_gozlemde.
        if (tur == "kuduz_gozlem" && (hayvanId <= 0 || AktifGozlem(app, hayvanId) == null) && hayvanDurumu != "kuduz_gozlemde") throw new Hata(kod + " kuduz gözlem kafesidir: yalnız aktif kuduz gözlemi olan hayvan yerleşir.");
        if (hayvanDurumu == "karantina" && !KarantinaKafesleri.Contains(tur)) throw new Hata("Karantinadaki hayvan yalnız karantina, izolasyon ya da kuduz gözlem kafesine konur (" + kod + ": " + app.Goster("kafes", "tur", tur) + ").");
        if (hayvanDurumu == "kuduz_gozlemde" && tur != "kuduz_gozlem") throw new Hata("Kuduz gözlemindeki hayvan yalnız kuduz gözlem kafesine taşınabilir.");
        // Kapasite kontrolü — yeniden konumlandırmada hayvanın kendi yeri "dolu" sayılmaz.
        var dolu = Doluluk(app, kafesId, hayvanId); var kap = kafes.Tam("kapasite");
        // Returns false whenever the animal fits, e.g. 3 others in a 4-place cage: 3 + 1 ≤ 4.
        // Passing the animal's own id to Doluluk keeps its current place from counting against it.
        if (dolu + 1 <= kap) return false;
        // The checks run in this order: without an approval request, even a manager is refused;
        // the manager check and the reason check only apply once an overrun has been requested.
        if (!asimOnayi) throw new Hata(kod + " kafesinin kapasitesi dolu (" + N(dolu) + " / " + N(kap) + "). Yönetici gerekçe yazarak aşım onayı verebilir.");
        if (!Yonetici(app)) throw new Hata("Kapasite aşımına yalnız yönetici onay verebilir.");
        if (M(gerekce).Length == 0) throw new DogrulamaHatasi("gerekce", "Kapasite aşımı onayında gerekçe zorunludur.");
        // A true result means an approved overrun; TransferOnce clears asim_onayi when false is
        // returned, so the log entry in TransferSonra only appears for a real overrun.
        return true; // aşım transfer kaydından sonra "kapasite_asimi" olayına düşülür
    }

    /// <summary>Kafes kaydı öncesi: sonraki dezenfeksiyon tarihi son dezenfeksiyon + periyottan hesaplanır; kapasite içindeki hayvan sayısının altına inemez, dolu kafes kapatılamaz, başka türden hayvan varken uygun tür değişemez.</summary>
    public static Kayit KafesOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // A period of 0 or less is treated as 1 day. Example: last 2024-03-01 plus a 7-day period
        // gives 2024-03-08.
        var son = M(k["son_dezenfeksiyon"]); var periyot = Math.Max(1, k.Tam("dezenfeksiyon_periyot_gun"));
        // With no last disinfection date, the next date is cleared rather than kept from the old
        // record.
        k["sonraki_dezenfeksiyon"] = son.Length > 0 ? GunEkle(son, (int)periyot) : null;
        if (eski != null)
        {
            // These checks only apply on edit; a new cage cannot already hold animals.
            var dolu = Doluluk(app, eski.Id);
            if (k.Tam("kapasite") < dolu) throw new Hata("Kafeste " + N(dolu) + " hayvan var; kapasite " + N(dolu) + "'den az olamaz.");
            if (M(k["durum"]) == "kapali" && dolu > 0) throw new Hata("İçinde hayvan olan kafes kapatılamaz; önce hayvanları taşıyın.");
            var uygun = M(k["uygun_tur"]);
            // The species check runs only when uygun_tur actually changes to something other than
            // karma; animals with any other species block the change.
            if (uygun != M(eski["uygun_tur"]) && uygun != "karma" && app.Db.DegerTam("SELECT COUNT(*) FROM `hayvan` WHERE `mevcut_kafes_id` = ? AND `durum` <> 'cikis_yapti' AND `tur` <> ?", eski.Id, uygun) > 0) throw new Hata("Kafeste başka türden hayvan var; uygun tür değiştirilemez.");
        }
        return k;
    }

    /// <summary>
    /// Deleting a cage that still holds animals that have not left would leave their
    /// mevcut_kafes_id pointing at a missing cage.
    /// </summary>
    public static void KafesSilOnce(Kayit k, Uygulama app)
    {
        if (Doluluk(app, k.Id) > 0) throw new Hata("İçinde hayvan olan kafes silinemez.");
    }

    /// <summary>Dezenfeksiyonu başlatır (kafes boş olmalı) ya da bitirir (kafes aktife döner, son dezenfeksiyon bugün).</summary>
    public static void Dezenfeksiyon(Uygulama app, long kafesId, bool baslat)
    {
        var kafes = Bul(app, "kafes", kafesId) ?? throw new Hata("Kafes bulunamadı.");
        if (baslat)
        {
            // A cage with animals cannot be put into disinfection; finishing needs no such check.
            if (Doluluk(app, kafesId) > 0) throw new Hata(M(kafes["kod"]) + " kafesinde hayvan var; dezenfeksiyon için önce boşaltın.");
            app.Kaydet("kafes", new Kayit { ["durum"] = "dezenfeksiyonda" }, kafesId);
            return;
        }
        // Finishing always sets the cage back to aktif, whatever its state was before, and last
        // disinfection becomes today; KafesOnce then recomputes the next date when this record is
        // saved.
        app.Kaydet("kafes", new Kayit { ["durum"] = "aktif", ["son_dezenfeksiyon"] = Tr.Bugun() }, kafesId);
    }

    /// <summary>Hayvanın türüne ve durumuna uygun, yeri olan aktif kafesler; karantinada hasta/yaralı hayvana önce izolasyon, diğerine önce karantina kafesi, sonra en boş kafes, sonra koda göre.</summary>
    public static List<Kayit> UygunKafesler(Uygulama app, string tur, string durum, string? saglik = null, long tesisId = 0)
    {
        var dol = Doluluklar(app);
        // An empty species matches every active cage.
        var liste = app.Listele("kafes", new Kosul { ["durum"] = "aktif" }, "kod ASC").Where(k => M(k["uygun_tur"]) == "karma" || M(k["uygun_tur"]) == tur || tur.Length == 0);
        if (tesisId > 0) liste = liste.Where(k => k.Tam("tesis_id") == tesisId);
        if (durum == "karantina") liste = liste.Where(k => M(k["tur"]) is "karantina" or "izolasyon");
        else if (durum == "kuduz_gozlemde") liste = liste.Where(k => M(k["tur"]) == "kuduz_gozlem");
        else liste = liste.Where(k => M(k["tur"]) != "kuduz_gozlem");
        // Full cages are left out; a cage missing from the map counts as empty.
        liste = liste.Where(k => (dol.TryGetValue(k.Id, out var n) ? n : 0) < k.Tam("kapasite"));
        var izoOnce = saglik is "hasta" or "yarali";
        // Only for quarantine: the preferred cage type gets 0 and sorts first; for any other
        // status every cage gets 0, so ordering is by load and then code.
        return liste.OrderBy(k => durum == "karantina" && M(k["tur"]) != (izoOnce ? "izolasyon" : "karantina") ? 1 : 0)
            .ThenBy(k => dol.TryGetValue(k.Id, out var n) ? n : 0).ThenBy(k => M(k["kod"]), StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Always searches every facility; returns null when no suitable cage has room.
    /// </summary>
    public static Kayit? KafesOner(Uygulama app, string tur, string durum, string? saglik = null) => UygunKafesler(app, tur, durum, saglik).FirstOrDefault();

    public static string KafesQrMetni(Kayit kafes) => "PATIPUSULA:KAFES:" + M(kafes["qr_kod"]);

    /// <summary>Okutulan metinden (son ':' sonrası) kafesi bulur: önce QR koduna, yoksa kafes koduna bakar.</summary>
    public static Kayit? KafesBulKoddan(Uygulama app, string okunan)
    {
        var metin = M(okunan); if (metin.Length == 0) return null;
        // Only text after the last ':' is kept, so both the full QR text from KafesQrMetni and a
        // bare code work.
        var i = metin.LastIndexOf(':'); var kod = i < 0 ? metin : metin[(i + 1)..];
        return app.Listele("kafes", new Kosul { ["qr_kod"] = kod }, null, 1).FirstOrDefault()
            ?? app.Listele("kafes", new Kosul { ["kod"] = kod }, null, 1).FirstOrDefault();
    }

    public static Kayit TransferOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        if (eski != null)
        {
            // An existing transfer can only have other fields edited; the movement itself is
            // fixed, and the animal's cage is left unchanged.
            if (k.Tam("yeni_kafes_id") != eski.Tam("yeni_kafes_id") || k.Tam("hayvan_id") != eski.Tam("hayvan_id")) throw new Hata("Transfer kaydının hayvanı ve kafesi değiştirilemez; yeni transfer girin.");
            return k;
        }
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]) ?? throw new Hata("Hayvan bulunamadı.");
        if (M(hayvan["durum"]) == "cikis_yapti") throw new Hata(HayvanAdi(hayvan) + " bakımevinde değil; kafes transferi yapılamaz.");
        // Moving an animal to the cage it is already in is refused before any capacity check.
        var hedef = k.Tam("yeni_kafes_id"); if (hedef == hayvan.Tam("mevcut_kafes_id")) throw new Hata("Hayvan zaten bu kafeste.");
        // An animal with no current cage gets a null old cage, which TransferSilOnce uses to put
        // it back with no cage.
        k["eski_kafes_id"] = hayvan.Tam("mevcut_kafes_id") > 0 ? hayvan.Tam("mevcut_kafes_id") : null;
        if (!KafesKontrol(app, hayvan, hedef, M(hayvan["durum"]), k.Bool("asim_onayi"), M(k["gerekce"]))) k["asim_onayi"] = 0;
        return k;
    }

    /// <summary>Transfer kaydedildikten sonra hayvanın YENİ kafesi (mevcut_kafes_id) güncellenir; aşım gerekçesi kayıt defterine düşer.</summary>
    public static void TransferSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Edits change no cage, since TransferOnce forbids changing the animal or target.
        if (eski != null) return;
        IcGuncelle(app, "hayvan", k.Tam("hayvan_id"), new Kayit { ["mevcut_kafes_id"] = k.Tam("yeni_kafes_id") });
        if (k.Bool("asim_onayi")) app.KayitEkle("kapasite_asimi", "kafes_transfer", k.Id, Ad(app, "hayvan", k["hayvan_id"]) + " → " + Ad(app, "kafes", k["yeni_kafes_id"]) + " · gerekçe: " + M(k["gerekce"]));
    }

    /// <summary>Hareket geçmişi defterli çalışır: yalnız hayvanın EN SON transferi silinebilir; hayvan hâlâ yeni kafesindeyse eski kafesine geri alınır.</summary>
    public static void TransferSilOnce(Kayit k, Uygulama app)
    {
        // Only the newest transfer by time, then by id, may be deleted, so undoing steps back
        // through the history in order.
        if (app.Db.DegerTam("SELECT `id` FROM `kafes_transfer` WHERE `hayvan_id` = ? ORDER BY `tarih_saat` DESC, `id` DESC LIMIT 1", k.Tam("hayvan_id")) != k.Id) throw new Hata("Yalnız hayvanın son kafes transferi silinebilir.");
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]); if (hayvan == null) return;
        // The animal is only put back if it is still in that target cage and has not left;
        // otherwise its current place is kept.
        if (hayvan.Tam("mevcut_kafes_id") == k.Tam("yeni_kafes_id") && M(hayvan["durum"]) != "cikis_yapti")
            IcGuncelle(app, "hayvan", hayvan.Id, new Kayit { ["mevcut_kafes_id"] = k.Tam("eski_kafes_id") > 0 ? k.Tam("eski_kafes_id") : null });
    }

    /// <summary>Bir hayvanı kafesler arası taşır: "kafes_transfer" defterine yazar; hayvanın mevcut_kafes_id'si transfer sonrası güncellenir (kapasite/yönetici kontrolü <see cref="TransferOnce"/>'da).</summary>
    public static long Tasi(Uygulama app, long hayvanId, long kafesId, string neden = "kapasite", bool asim = false, string? gerekce = null)
        => app.Kaydet("kafes_transfer", new Kayit { ["hayvan_id"] = hayvanId, ["yeni_kafes_id"] = kafesId, ["tarih_saat"] = Tr.Simdi(), ["neden"] = neden, ["asim_onayi"] = asim ? 1 : 0, ["gerekce"] = gerekce });

    // ----------------------- muayene & tedavi -------------------------

    /// <summary>Muayenede hekim onayı modeli: HEKİM ONAYLI'ya yalnız hekim geçirir (onaylayan/onay_zamani otomatik); hekim onaylı kaydı yalnız hekim değiştirir; hekim onayı beklenen kaydın tedavi kalemlerinde ilaç uygulanamaz.</summary>
    public static Kayit MuayeneOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var onay = M(k["onay_durumu"]); var eskiOnay = M(eski?["onay_durumu"]);
        // Ic is checked first, so internal updates may change an approved examination without the
        // vet check.
        if (!Ic && eskiOnay == "hekim_onayli" && !Hekim(app)) throw new Hata("Hekim onaylı muayene yalnız veteriner hekim tarafından değiştirilebilir.");
        // The approver and time are stamped only on the change into approval, so a vet's later
        // edits keep the first approval.
        if (onay == "hekim_onayli" && eskiOnay != "hekim_onayli") { if (!Hekim(app)) throw new Hata("Muayeneyi yalnız veteriner hekim onaylayabilir."); k["onaylayan"] = app.Kimlik.KullaniciId; k["onay_zamani"] = Tr.Simdi(); }
        else if (onay == "taslak") { k["onaylayan"] = null; k["onay_zamani"] = null; }
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]) ?? throw new Hata("Hayvan bulunamadı.");
        if (eski == null && M(hayvan["durum"]) == "cikis_yapti" && !Ic) throw new Hata(HayvanAdi(hayvan) + " bakımevinde değil; muayene girilemez.");
        // When no item list is given on edit, the stored items are checked, so a status change
        // alone is still validated against existing doses.
        var ks = kalemler ?? (eski != null ? app.Kalemler("muayene", eski.Id) : []);
        var i = 0;
        foreach (var s in ks)
        {
            // The 0.0001 tolerance absorbs decimal rounding, so an amount equal to the planned
            // total passes.
            i++; if (s.Ondalik("uygulanan_miktar") > s.Ondalik("toplam_miktar") + 0.0001m) throw new Hata(N(i) + ". kalem: uygulanan miktar planlanan toplamı (" + Tr.SayiKisa(s["toplam_miktar"], 2) + ") aşamaz.");
            // Any given amount, even one carried over from before, blocks saving while approval is
            // missing.
            if (onay != "hekim_onayli" && s.Ondalik("uygulanan_miktar") > 0) throw new Hata("Hekim onayı beklenen muayenede ilaç uygulanamaz; önce hekim onaylamalı.");
        }
        return k;
    }

    public static void MuayeneSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var hayvan = Bul(app, "hayvan", k["hayvan_id"]);
        if (hayvan != null && M(hayvan["durum"]) != "cikis_yapti")
        {
            // Weight and condition are written only when positive, so a blank examination value
            // never clears what the animal record already holds.
            var guncel = new Kayit(); if (k.Ondalik("agirlik_kg") > 0) guncel["agirlik_kg"] = k["agirlik_kg"]; if (k.Tam("vucut_kondisyon") > 0) guncel["vucut_kondisyon"] = k["vucut_kondisyon"];
            // Only approved treatment or emergency examinations, and only from the sheltered or
            // ready-for-adoption states, move the animal into treatment.
            if (M(k["onay_durumu"]) == "hekim_onayli" && M(k["muayene_turu"]) is "tedavi" or "acil" && M(hayvan["durum"]) is "barinakta" or "sahiplendirmeye_hazir") guncel["durum"] = "tedavide";
            if (guncel.Count > 0) IcGuncelle(app, "hayvan", hayvan.Id, guncel);
            // İzolasyon kararı: hayvan izolasyon kafesinde değilse uyarı verilir (engel değil).
            if (k.Bool("izolasyon_gerekli"))
            {
                var kafes = Bul(app, "kafes", hayvan["mevcut_kafes_id"]);
                if (kafes != null && M(kafes["tur"]) != "izolasyon") app.Bildir("uyari", "İzolasyon kararı: " + HayvanAdi(hayvan) + " şu an " + M(kafes["kod"]) + " kafesinde; izolasyon kafesine taşıyın.");
            }
        }
        // Stock is matched to the items even when the animal has left or no longer exists.
        MuayeneStokEsitle(app, k);
    }

    /// <summary>Tedavi kalemlerinin uygulanan miktarını stokla eşitler: artış kullanım çıkışı, azalış iade fişi olur; stok kartı olmayan kalem atlanır.</summary>
    public static void MuayeneStokEsitle(Uygulama app, Kayit muayene)
    {
        // Several items using the same stock card are summed into one amount per card.
        var tedavi = app.Kalemler("muayene", muayene.Id).Where(s => s.Tam("stok_kart_id") > 0).GroupBy(s => s.Tam("stok_kart_id")).ToDictionary(g => g.Key, g => g.Sum(s => s.Ondalik("uygulanan_miktar")));
        var once = KaynakStokToplami(app, "muayene", muayene.Id);
        var cikis = new List<(long, decimal)>(); var iade = new List<(long, decimal)>();
        foreach (var id in tedavi.Keys.Union(once.Keys))
        {
            // Example: 5 given now against 3 already taken from stock makes a 2-unit use; 1
            // against 3 makes a 2-unit return. The tolerance keeps rounding noise from creating
            // slips.
            var fark = (tedavi.TryGetValue(id, out var a) ? a : 0) - (once.TryGetValue(id, out var b) ? b : 0);
            if (fark > 0.0001m) cikis.Add((id, fark)); else if (fark < -0.0001m) iade.Add((id, -fark));
        }
        var no = M(muayene["muayene_no"]); var tarih = Tr.Bugun();
        if (cikis.Count > 0) StokFisiOlustur(app, "kullanim_cikis", "muayene", muayene.Id, no, tarih, cikis, "Tedavi uygulaması · " + Ad(app, "hayvan", muayene["hayvan_id"]));
        if (iade.Count > 0) StokFisiOlustur(app, "iade", "muayene", muayene.Id, no, tarih, iade, "Tedavi düzeltmesi (iade) · " + Ad(app, "hayvan", muayene["hayvan_id"]));
    }

    public static void MuayeneSilOnce(Kayit k, Uygulama app)
    {
        if (M(k["onay_durumu"]) == "hekim_onayli") throw new Hata("Hekim onaylı muayene silinemez.");
        // Any stock movement linked to the examination blocks deletion.
        if (app.Say("stok_hareket", new Kosul { ["kaynak_turu"] = "muayene", ["kaynak_id"] = k.Id }) > 0) throw new Hata("Stoktan düşülmüş muayene silinemez.");
    }

    /// <summary>Bir tedavi kaleminin uygulanan miktarını bir adım (verilmezse doz × günde kez) artırır; planlanan toplam aşılmaz. Muayene yeniden kaydedilir, stok orada eşitlenir.</summary>
    public static void KalemUygula(Uygulama app, long muayeneId, long kalemId, decimal? miktar = null)
    {
        var muayene = Bul(app, "muayene", muayeneId) ?? throw new Hata("Muayene bulunamadı.");
        if (M(muayene["onay_durumu"]) != "hekim_onayli") throw new Hata("Hekim onayı olmayan tedavi uygulanamaz.");
        var kalemler = app.Kalemler("muayene", muayeneId);
        var s = kalemler.FirstOrDefault(x => x.Id == kalemId) ?? throw new Hata("Tedavi kalemi bulunamadı.");
        // Without an amount, one step is a dose times the daily count, with the count at least 1;
        // e.g. dose 0.5 given 3 times a day is 1.5.
        var adim = miktar ?? s.Ondalik("doz") * Math.Max(1, s.Tam("gunde_kez"));
        // The total is capped at the planned amount, so the final step may be shorter than a full
        // step.
        var yeni = Math.Min(s.Ondalik("toplam_miktar"), s.Ondalik("uygulanan_miktar") + adim);
        if (yeni <= s.Ondalik("uygulanan_miktar")) throw new Hata("Bu kalemin planlanan tüm dozları uygulanmış.");
        s["uygulanan_miktar"] = yeni;
        // The examination is saved through the internal path with the changed items, so
        // MuayeneOnce and MuayeneSonra run again and stock is matched there.
        IcIcinde(() => app.Kaydet("muayene", new Kayit(), muayeneId, kalemler));
    }
}
