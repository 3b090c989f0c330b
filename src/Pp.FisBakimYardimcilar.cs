/*
 * Checks and reshapes stock voucher lines by lot, keeps daily cage-care records consistent, turns
 * a day's feed use into one stock exit, and provides shared text, date, role and masking helpers.
 * The static `_ic` counter marks internal saves. `IcIcinde`, `IcGuncelle` and `IcEkle` raise it,
 * and the voucher triggers read it through `Ic` to skip manual-source checks. `FisOnce` validates
 * lines before a voucher is saved and tallies quantities drawn per lot. `FisSonra` then rereads
 * the saved lines, splits lotless exit lines across lots through `Fefo`, rewrites them inside
 * `IcIcinde`, and refreshes stock. `MamaGunSonu` groups unprocessed care rows by feed card and
 * creates a usage-exit voucher in one database transaction, then marks those rows processed.
 */
using CY.Veri;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PatiPusula;

/// <summary>
/// Pati Pusulası yardımcıları: hesaplar, iş kuralı kenetleri (trigger'lar), iç güncellemeler ve
/// diğer modüller tarafından da kullanılan paylaşılan iş mantığı.
/// </summary>
public static partial class Pp
{
    /// <summary>
    /// A counter rather than a flag allows nested internal calls, and the decrement in finally
    /// keeps it balanced even when the action throws. Without that, a failed internal save would
    /// leave later user saves treated as internal.
    /// </summary>
    public static bool Ic => _ic > 0;
    public static void IcIcinde(Action islem)
    { _ic++; try { islem(); } finally { _ic--; } }
    public static T IcIcinde<T>(Func<T> islem)
    { _ic++; try { return islem(); } finally { _ic--; } }

    /// <summary>
    /// The save runs inside `IcIcinde` with `Sessiz` set and `Denetim` cleared, so triggers that
    /// read `Ic` during it see an internal write.
    /// </summary>
    public static void IcGuncelle(Uygulama app, string varlik, long id, Kayit veri)
        => IcIcinde(() => app.Kaydet(varlik, veri, id, null, new KaydetSecenek { Sessiz = true, Denetim = false }));
    /// <summary>
    /// A null id means a new record. Lines are copied into a new list only when given, otherwise
    /// null is passed, and the call returns whatever `Kaydet` returns.
    /// </summary>
    public static long IcEkle(Uygulama app, string varlik, Kayit veri, IEnumerable<Kayit> kalemler = null)
        => IcIcinde(() => app.Kaydet(varlik, veri, null, kalemler == null ? null : new List<Kayit>(kalemler), KaydetSecenek.SessizSecenek));

    // ---- stok fişi kenetleri ---------------------------------------------

    public static Kayit FisOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler)
    {
        // For user saves, a new voucher is stamped as manual, and an existing voucher whose source
        // is non-empty and not manual cannot be edited. Internal saves skip both checks.
        if (!Ic)
        {
            if (eski == null) k["kaynak_turu"] = "elle";
            else
            {
                var kaynak = M(eski["kaynak_turu"]);
                if (kaynak.Length > 0 && kaynak != "elle")
                    throw new Hata("Otomatik oluşan stok fişi elle değiştirilemez; kaynağından (" + M(eski["kaynak_kayit"]) + ") düzeltin.");
            }
        }
        var tur = M(k["hareket_turu"]);
        // A change of movement type is refused on every update, with or without lines.
        if (eski != null && tur != M(eski["hareket_turu"]))
            throw new Hata("Hareket türü değiştirilemez; fişi silip yeniden girin.");
        // A save without lines only gets the header checks above and returns the record unchanged.
        if (kalemler == null) return k;

        var tarih = Gun(k["tarih"]);
        var sira = 0;
        // Maps card id to a "lot|expiry" key to the quantity earlier lines of this voucher already
        // draw. Two lines on one lot are checked together: with 5 left, a first line of 3 passes,
        // and a second of 3 fails because 3 + 3 > 5.0001.
        var lotKullanim = new Dictionary<long, Dictionary<string, decimal>>();
        foreach (var s in kalemler)
        {
            // `sira` is the 1-based line number shown in messages.
            sira++;
            var kartId = s.Tam("stok_kart_id");
            var kart = app.Bul("stok_kart", kartId);
            var ad = M(kart?["ad"]);
            var miktar = s.Ondalik("miktar");
            // A count difference may be negative (a shortage) but never zero. Every other type
            // needs a positive quantity.
            if (tur == "sayim_farki")
            {
                if (miktar == 0) throw new Hata(N(sira) + ". satır (" + ad + "): sayım farkı sıfır olamaz.");
            }
            else if (miktar <= 0) throw new Hata(N(sira) + ". satır (" + ad + "): miktar sıfırdan büyük olmalı.");

            // Medicine and vaccine entries need both lot and expiry, and purchase entries need a
            // positive unit price.
            if (GirisHareketleri.Contains(tur))
            {
                var kategori = M(kart?["kategori"]);
                if ((kategori == "ilac" || kategori == "asi") && (M(s["lot_no"]).Length == 0 || M(s["skt"]).Length == 0))
                    throw new Hata(ad + ": ilaç ve aşı girişinde lot no ve SKT zorunludur.");
                if (tur == "satin_alma_giris" && s.Ondalik("birim_fiyat") <= 0)
                    throw new Hata(ad + ": satın alma girişinde birim fiyat girin.");
            }

            // Only exits and negative count differences draw stock, and `cikan` is the drawn
            // amount without sign.
            if (!CikisHareketleri.Contains(tur) && !(tur == "sayim_farki" && miktar < 0)) continue;
            var cikan = Math.Abs(miktar);
            // The per-card tally is created even for lines without a lot, because the second loop
            // indexes `lotKullanim` by card for them.
            if (!lotKullanim.ContainsKey(kartId)) lotKullanim[kartId] = new Dictionary<string, decimal>();
            var lot = M(s["lot_no"]);
            if (lot.Length == 0) continue;

            var skt = M(s["skt"]);
            // The voucher's own id (0 when new) is passed along with the card, and only lots with
            // the line's lot number are kept.
            var lotlar = Lotlar(app, kartId, eski?.Id ?? 0, false).Where(x => x.LotNo == lot).ToList();
            // The lot whose expiry matches is preferred. When the line gives no expiry, or none
            // matches, the first lot with that number is taken and the line gets its expiry.
            var secilen = lotlar.FirstOrDefault(x => skt.Length == 0 || x.Skt == skt) ?? lotlar.FirstOrDefault();
            if (secilen == null) throw new Hata(ad + ": " + lot + " lotu stokta yok.");
            // The chosen lot's expiry is written back to the line, as null when the lot has none.
            if (secilen.Skt != skt) s["skt"] = secilen.Skt.Length > 0 ? secilen.Skt : null;
            // Dates are compared as ordinal strings, which orders them correctly in yyyy-MM-dd
            // form. An expired lot is refused only for usage exits, while waste exits may still
            // take it.
            if (tur == "kullanim_cikis" && secilen.Skt.Length > 0 && string.CompareOrdinal(secilen.Skt, tarih) < 0)
                throw new Hata(ad + " " + lot + " lotunun SKT'si geçmiş (" + Tr.TarihBicim(secilen.Skt) + "); kullanım çıkışında kullanılamaz, fire / imha ile çıkın.");

            var anahtar = secilen.LotNo + "|" + secilen.Skt;
            var onceki = lotKullanim[kartId].TryGetValue(anahtar, out var kullanilan) ? kullanilan : 0;
            // The 0.0001 margin absorbs decimal remainders, and the message shows what is left
            // after earlier lines.
            if (onceki + cikan > secilen.Kalan + 0.0001m)
                throw new Hata(ad + ": " + lot + " lotunda " + Tr.SayiKisa(secilen.Kalan - onceki, 2) + " " + M(kart?["birim"]) + " var, istenen " + Tr.SayiKisa(cikan, 2) + ".");
            lotKullanim[kartId][anahtar] = onceki + cikan;
        }

        // Lot belirtilmemiş çıkışlar için FEFO ile yeterlilik denetimi.
        foreach (var s in kalemler)
        {
            // Lotless exit lines go through `Fefo` only for its checks here, and its result is not
            // kept. The tally passed in carries what explicitly lotted lines of the same card
            // already took.
            var miktar = s.Ondalik("miktar");
            if ((CikisHareketleri.Contains(tur) || tur == "sayim_farki" && miktar < 0) && M(s["lot_no"]).Length == 0)
                Fefo(app, s.Tam("stok_kart_id"), Math.Abs(miktar), tarih, tur == "kullanim_cikis", eski?.Id ?? 0, lotKullanim[s.Tam("stok_kart_id")]);
        }
        return k;
    }

    public static void FisSonra(Kayit k, Kayit eski, Uygulama app)
    {
        // Works on the lines as saved, reread through `app.Kalemler`, rather than on the list
        // `FisOnce` saw.
        var tur = M(k["hareket_turu"]);
        var kalemler = app.Kalemler("stok_hareket", k.Id);
        var tarih = Gun(k["tarih"]);
        var bolundu = false;
        var yeni = new List<Kayit>();
        var lotKullanim = new Dictionary<long, Dictionary<string, decimal>>();
        // Explicit lots of exits and negative count differences are tallied before splitting so that
        // FEFO leaves out quantities those lines already took.
        foreach (var s in kalemler.Where(x => M(x["lot_no"]).Length > 0))
        {
            var kartId = s.Tam("stok_kart_id");
            if (!lotKullanim.ContainsKey(kartId)) lotKullanim[kartId] = new Dictionary<string, decimal>();
            var anahtar = M(s["lot_no"]) + "|" + M(s["skt"]);
            // Only exit-type lines add to the tally. Lotted entry lines just leave an empty
            // per-card dictionary.
            if (CikisHareketleri.Contains(tur) || tur == "sayim_farki" && s.Ondalik("miktar") < 0)
                lotKullanim[kartId][anahtar] = (lotKullanim[kartId].TryGetValue(anahtar, out var onceki) ? onceki : 0) + Math.Abs(s.Ondalik("miktar"));
        }

        // Lotsuz çıkış satırları FEFO'ya göre lotlara bölünür.
        foreach (var s in kalemler)
        {
            var miktar = s.Ondalik("miktar");
            var cikis = CikisHareketleri.Contains(tur) || tur == "sayim_farki" && miktar < 0;
            // Entries and lines that already name a lot are carried into `yeni` unchanged.
            if (!cikis || M(s["lot_no"]).Length > 0) { yeni.Add(s); continue; }

            var kartId = s.Tam("stok_kart_id");
            if (!lotKullanim.ContainsKey(kartId)) lotKullanim[kartId] = new Dictionary<string, decimal>();
            // Here the saved voucher's id is passed, whereas `FisOnce` passed the old record's id
            // or 0.
            var parcalar = Fefo(app, kartId, Math.Abs(miktar), tarih, tur == "kullanim_cikis", k.Id, lotKullanim[kartId]);
            // A single part with empty lot and the line's own expiry means the card has nothing to
            // split into, so the line is kept as it is.
            if (parcalar.Count == 1 && parcalar[0].LotNo.Length == 0 && parcalar[0].Skt == M(s["skt"])) { yeni.Add(s); continue; }

            bolundu = true;
            // The sign is kept so count shortages stay negative after splitting: -7 split into
            // parts of 4 and 3 gives lines of -4 and -3.
            var isaret = miktar < 0 ? -1m : 1m;
            for (var i = 0; i < parcalar.Count; i++)
            {
                Kayit satir;
                // The first part copies the original line with all its fields. Later parts carry
                // only card, unit price, lot, expiry and quantity.
                if (i == 0) satir = s.Kopya();
                else
                {
                    satir = new Kayit();
                    satir["stok_kart_id"] = kartId;
                    satir["birim_fiyat"] = s["birim_fiyat"];
                }
                satir["lot_no"] = parcalar[i].LotNo.Length > 0 ? parcalar[i].LotNo : null;
                satir["skt"] = parcalar[i].Skt.Length > 0 ? parcalar[i].Skt : null;
                satir["miktar"] = isaret * parcalar[i].Miktar;
                yeni.Add(satir);
            }
        }
        // The line set is rewritten only when something was split, with an empty header record,
        // inside `IcIcinde` so checks that read `Ic` treat it as internal.
        if (bolundu)
            IcIcinde(() => app.Kaydet("stok_hareket", new Kayit(), k.Id, yeni, new KaydetSecenek { Sessiz = true, Denetim = false }));

        // Each distinct card on the voucher's saved lines is refreshed, and edits made outside
        // internal saves also refresh all stock.
        foreach (var kartId in kalemler.Select(x => x.Tam("stok_kart_id")).Distinct())
            StokYenile(app, kartId);
        if (eski != null && !Ic) StokYenileHepsi(app);
    }

    public static void FisSilOnce(Kayit k, Uygulama app)
    {
        // The same manual-source rule as in `FisOnce` applies to deletion by users.
        if (!Ic)
        {
            var kaynak = M(k["kaynak_turu"]);
            if (kaynak.Length > 0 && kaynak != "elle")
                throw new Hata("Otomatik oluşan stok fişi silinemez; kaynağından (" + M(k["kaynak_kayit"]) + ") düzeltin.");
        }
        // An entry voucher cannot be deleted while any of its cards, computed by `Mevcut` with
        // this voucher's id passed, falls below -0.0001.
        if (GirisHareketleri.Contains(M(k["hareket_turu"])))
        {
            foreach (var s in app.Kalemler("stok_hareket", k.Id))
                if (Mevcut(app, s.Tam("stok_kart_id"), k.Id) < -0.0001m)
                    throw new Hata(Ad(app, "stok_kart", s["stok_kart_id"]) + ": bu girişten sonra yapılan çıkışlar var; fiş silinirse stok eksiye düşer.");
        }
    }

    public static void FisSilSonra(Kayit k, Uygulama app) => StokYenileHepsi(app);

    // ---- mama ------------------------------------------------------------

    /// <summary>Barınaktaki köpek ve kedilerin günlük kuru mama ihtiyacı (kg). Ağırlığı girilmemiş
    /// hayvanlar için türün ortalama kilosu kullanılır; oranlar kilo başına gramdır.</summary>
    public static Dictionary<string, decimal> GunlukMamaIhtiyaci(Uygulama app)
    {
        // These are site settings with defaults: 25 g/kg for dogs, 20 g/kg for cats, and average
        // weights of 18 kg and 4 kg.
        var oranKopek = app.SektorAyarOndalik("mama_oran_kopek", 25m);
        var oranKedi = app.SektorAyarOndalik("mama_oran_kedi", 20m);
        var kiloKopek = app.SektorAyarOndalik("ort_kilo_kopek", 18m);
        var kiloKedi = app.SektorAyarOndalik("ort_kilo_kedi", 4m);
        // Both keys are preset, and the query only returns these two species, so the += below
        // always finds its key.
        var ihtiyac = new Dictionary<string, decimal>(StringComparer.Ordinal) { ["kopek"] = 0, ["kedi"] = 0 };
        foreach (var s in app.Db.Satirlar("SELECT `tur`, `agirlik_kg` FROM `hayvan` WHERE `durum` <> 'cikis_yapti' AND `tur` IN ('kopek','kedi')"))
        {
            var tur = s.Metin("tur");
            var kilo = Cevir.Ondalik(s["agirlik_kg"]);
            // A dog with no weight uses 18 kg: 18 × 25 / 1000 = 0.45 kg a day. A 3 kg cat gives 3
            // × 20 / 1000 = 0.06 kg.
            if (kilo <= 0) kilo = tur == "kedi" ? kiloKedi : kiloKopek;
            ihtiyac[tur] += kilo * (tur == "kedi" ? oranKedi : oranKopek) / 1000m;
        }
        ihtiyac["kopek"] = Yuvarla(ihtiyac["kopek"], 2);
        ihtiyac["kedi"] = Yuvarla(ihtiyac["kedi"], 2);
        return ihtiyac;
    }

    /// <summary>Aktif kuru mama stoğunun kaç gün yeteceği; ihtiyaç yoksa null.</summary>
    public static decimal? MamaYeterlilik(Uygulama app, string tur, Dictionary<string, decimal> ihtiyac = null)
    {
        ihtiyac ??= GunlukMamaIhtiyaci(app);
        // Returns null for an unknown species or zero need. Otherwise it gives active dry-feed
        // stock of that species divided by daily need: 90 kg over 4.5 kg/day gives 20.0 days.
        if (!ihtiyac.TryGetValue(tur, out var gunluk) || gunluk <= 0) return null;
        return Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(`mevcut_stok`),0) FROM `stok_kart` WHERE `kategori` = 'mama_kuru' AND `mama_tur` = ? AND `aktif` = 1", tur) / gunluk, 1);
    }

    /// <summary>Günün işlenmemiş bakım kayıtlarındaki mamayı tek bir kullanım çıkış fişiyle stoktan düşer.</summary>
    public static (int, string) MamaGunSonu(Uygulama app, string tarih)
    {
        // Takes only rows of that date that are not yet processed, with positive kg and a feed
        // card set.
        var satirlar = app.Db.Satirlar("SELECT `id`, `mama_stok_kart_id` AS kart, `mama_kg` FROM `gunluk_bakim` WHERE `tarih` = ? AND `stok_islendi` = 0 AND `mama_kg` > 0 AND `mama_stok_kart_id` IS NOT NULL", tarih);
        if (satirlar.Count == 0) return (0, string.Empty);
        var no = string.Empty;
        // Voucher creation and the processed flag run in one `Db.Islem` call, so a failure in
        // either affects both together. Rows are summed per card and rounded to 2 decimals.
        app.Db.Islem(() =>
        {
            var fisKalemleri = satirlar.GroupBy(s => s.Tam("kart"))
                .Select(g => (g.Key, Yuvarla(g.Sum(s => Cevir.Ondalik(s["mama_kg"])), 2)))
                .ToList();
            no = StokFisiOlustur(app, "kullanim_cikis", "gunluk_bakim", 0, "Bakım " + Tr.TarihBicim(tarih), tarih, fisKalemleri,
                "Günlük bakım mama tüketimi (" + N(satirlar.Count) + " kayıt)");
            // The flag is set with direct SQL rather than through `Kaydet`, and the engine cache
            // is cleared afterwards.
            app.Db.Sorgu("UPDATE `gunluk_bakim` SET `stok_islendi` = 1 WHERE " + IdKosulu("id", satirlar.Select(s => s.Id)));
            app.Motor.OnbellekTemizle();
        });
        // Returns the processed row count and the voucher number, or (0, empty) when there was
        // nothing to process.
        return (satirlar.Count, no);
    }

    // ---- günlük bakım ----------------------------------------------------

    public static Kayit BakimOnce(Kayit k, Kayit eski, Uygulama app)
    {
        // Only one record is allowed per cage, date and shift. On edits the record's own id is
        // left out of the count.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `gunluk_bakim` WHERE `kafes_id` = ? AND `tarih` = ? AND `vardiya` = ? AND `id` <> ?",
                k.Tam("kafes_id"), Gun(k["tarih"]), M(k["vardiya"]), eski?.Id ?? 0) > 0)
            throw new Hata(Ad(app, "kafes", k["kafes_id"]) + " kafesi için " + Tr.TarihBicim(k["tarih"]) + " "
                + app.Goster("gunluk_bakim", "vardiya", k["vardiya"]).ToLowerInvariant() + " vardiyası bakım kaydı zaten var.");
        if (k.Bool("sorun_var") && M(k["sorun_turu"]).Length == 0)
            throw new DogrulamaHatasi("sorun_turu", "Sorun işaretlendiyse sorun türünü seçin.");
        // Without a reported problem, the problem type and vet-seen flag are cleared.
        if (!k.Bool("sorun_var"))
        {
            k["sorun_turu"] = null;
            k["veteriner_goruldu"] = 0;
        }
        // Any fed quantity requires a feed card and forces `beslendi` on.
        if (k.Ondalik("mama_kg") > 0)
        {
            if (Cevir.Tam(k["mama_stok_kart_id"]) <= 0)
                throw new DogrulamaHatasi("mama_stok_kart_id", "Verilen mama için mama stok kartını seçin.");
            k["beslendi"] = 1;
        }
        // Once feed was deducted from stock, its quantity and card are locked.
        if (eski != null && eski.Bool("stok_islendi")
            && (k.Ondalik("mama_kg") != eski.Ondalik("mama_kg") || Cevir.Tam(k["mama_stok_kart_id"]) != Cevir.Tam(eski["mama_stok_kart_id"])))
            throw new Hata("Stoktan düşülmüş mama miktarı değiştirilemez.");
        return k;
    }

    public static void BakimSonra(Kayit k, Kayit eski, Uygulama app)
    {
        // Acts only when disinfection turns on: for a new record, or when the old value was false.
        if (k.Bool("dezenfekte_edildi") && eski?.Bool("dezenfekte_edildi") != true)
        {
            var kafes = Bul(app, "kafes", k["kafes_id"]);
            if (kafes != null)
            {
                var degisen = new Kayit();
                // The last-disinfection date only moves forward, and an empty stored value sorts
                // before any date.
                if (string.CompareOrdinal(M(kafes["son_dezenfeksiyon"]), Gun(k["tarih"])) < 0)
                    degisen["son_dezenfeksiyon"] = Gun(k["tarih"]);
                if (M(kafes["durum"]) == "dezenfeksiyonda")
                    degisen["durum"] = "aktif";
                // The cage is updated internally only when at least one field changed.
                if (degisen.Count > 0) IcGuncelle(app, "kafes", kafes.Id, degisen);
            }
        }
        // The warning is raised only when a problem is first flagged, not on every later save.
        if (k.Bool("sorun_var") && eski?.Bool("sorun_var") != true)
            app.Bildir("uyari", Ad(app, "kafes", k["kafes_id"]) + " kafesinde sorun bildirildi ("
                + app.Goster("gunluk_bakim", "sorun_turu", k["sorun_turu"]) + "): veteriner panosuna düştü.");
    }

    public static void BakimSilOnce(Kayit k, Uygulama app)
    {
        if (k.Bool("stok_islendi"))
            throw new Hata("Maması stoktan düşülmüş bakım kaydı silinemez.");
    }

    // ---- metin/sayı/tarih ------------------------------------------------

    public static string M(object x) => x == null ? string.Empty : Cevir.Metin(x).Trim();
    public static decimal Yuvarla(decimal x, int n = 2) => Math.Round(x, n, MidpointRounding.AwayFromZero);
    public static double Yuvarla(double x, int n) => Math.Round(x, n, MidpointRounding.AwayFromZero);
    public static string T(DateTime t) => t.ToString("yyyy-MM-dd", Inv);
    public static string TS(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    /// <summary>
    /// Keeps the first 10 characters, which is the date part of a "yyyy-MM-dd HH:mm:ss" value.
    /// </summary>
    public static string Gun(object ts) { var s = M(ts); return s.Length >= 10 ? s[..10] : s; }
    public static string GunEkle(object tarih, int gun) => Gun(tarih).TarihEkle(gun, "day");
    public static string GunOnce(int gun) => T(Saat.Bugun.AddDays(-gun));
    /// <summary>
    /// Returns 0 when either side is empty.
    /// </summary>
    public static int GunFark(object a, object b) => M(a).Length == 0 || M(b).Length == 0 ? 0 : Gun(a).GunFarki(Gun(b));
    public static long? DakikaFark(object a, object b)
    {
        var x = Cevir.Tarih(M(a)); var y = Cevir.Tarih(M(b));
        // Returns null when either value does not parse, otherwise whole minutes rounded away from
        // zero.
        return x == null || y == null ? null : (long)Math.Round((y.Value - x.Value).TotalMinutes, MidpointRounding.AwayFromZero);
    }
    public static string DakikaEkle(object ts, long dk)
    { var x = Cevir.Tarih(M(ts)); return x == null ? string.Empty : TS(x.Value.AddMinutes(dk)); }
    public static string N(long x) => x.ToString(Inv);
    public static string N(int x) => x.ToString(Inv);
    /// <summary>"%12,3" biçiminde yüzde; payda sıfır ya da eksiyse %0.</summary>
    public static string Yuzde(decimal pay, decimal payda, int basamak = 1)
        => "%" + (payda > 0 ? Yuvarla(pay / payda * 100m, basamak) : 0).SayiKisa(basamak);
    public static decimal Oran(decimal pay, decimal payda, int basamak = 1) => payda <= 0 ? 0 : Yuvarla(pay / payda * 100m, basamak);
    public static string Kg(object x, int basamak = 1) => Cevir.Ondalik(x).SayiKisa(basamak) + " kg";

    /// <summary>
    /// Ids of zero or below yield null without a lookup, and `Ad` below returns "—" in that case.
    /// </summary>
    public static Kayit Bul(Uygulama app, string varlik, object id) { var kayitId = Cevir.Tam(id); return kayitId > 0 ? app.Bul(varlik, kayitId) : null; }
    public static string Ad(Uygulama app, string varlik, object id) { var kayitId = Cevir.Tam(id); return kayitId > 0 ? app.GorunumAdi(varlik, kayitId) : "—"; }
    public static string HayvanAdi(Kayit h) => h == null ? "—" : (M(h["kayit_no"]) + " " + M(h["ad"])).Trim();
    public static string KullaniciAd(Uygulama app, object id) => Cevir.Tam(id) > 0 ? app.KullaniciAdi(Cevir.Tam(id)) ?? "—" : "—";
    public static string Secim(Uygulama app, string varlik, string alan, object deger) => M(deger).Length == 0 ? "—" : app.Goster(varlik, alan, deger);

    // ---- oturum ----------------------------------------------------------

    /// <summary>Oturum açılmamışsa (denetim kapalıyken) ya da kullanıcı yöneticiyse yönetici sayılır.</summary>
    public static bool Yonetici(Uygulama app) => app.Kimlik.Kullanici == null || app.Kimlik.Yonetici;
    /// <summary>
    /// Administrators, and sessions with no user, pass every role check.
    /// </summary>
    public static bool Rol(Uygulama app, params string[] roller) => Yonetici(app) || roller.Contains(app.Kimlik.Rol);
    public static bool Hekim(Uygulama app) => Rol(app, "veteriner"); // yönetici hekim de sayılır
    /// <summary>WHERE birleştireceği rol koşulu için saf rol adı; yöneticide ve kapalı denetimde boş
    /// ("tüm kayıtlar").</summary>
    public static string SafRol(Uygulama app)
        => app.Kimlik.Kullanici != null && !app.Kimlik.Yonetici ? app.Kimlik.Rol ?? string.Empty : string.Empty;
    public static bool KisiselVeriGorur(Uygulama app) => Rol(app, "sahiplendirme");
    public static bool MaliyetGorur(Uygulama app) => Rol(app, "veteriner", "izleyici", "klinik", "tekniker");
    /// <summary>Kullanıcının kayıtlı rolü; geçersiz id için boş.</summary>
    public static string KullaniciRolu(Uygulama app, long kullaniciId)
        => kullaniciId <= 0 ? string.Empty : app.Db.DegerMetin("SELECT `rol` FROM `sistem_kullanici` WHERE `id` = ?", kullaniciId) ?? string.Empty;
    /// <summary>Oturumdaki kullanıcıya bağlı kliniklerin idleri; oturum yoksa boş.</summary>
    public static List<long> KullaniciKlinikleri(Uygulama app)
    { var kullaniciId = app.Kimlik.KullaniciId; return kullaniciId == null ? new List<long>() : app.Db.KolonTam("SELECT `id` FROM `klinik` WHERE `kullanici_id` = ?", kullaniciId.Value); }

    /// <summary>WHERE koşulu; idler boşsa hiçbir kayıt eşleşmez. İçerik sayısal → enjeksiyon yok.</summary>
    public static string IdKosulu(string kolon, IEnumerable<long> idler)
    { var liste = idler.Distinct().ToList(); return liste.Count == 0 ? "1=0" : $"`{kolon}` IN (" + string.Join(",", liste.Select(x => x.ToString(Inv))) + ")"; }

    /// <summary>
    /// Keeps the first two and last two characters: 11 characters give 2 + 7 stars + 2, and values
    /// under 5 characters become all stars.
    /// </summary>
    public static string Maskele(object tckn) { var s = M(tckn); return s.Length == 0 ? string.Empty : s.Length < 5 ? new string('*', s.Length) : $"{s[..2]}{new string('*', s.Length - 4)}{s[^2..]}"; }
    public static string TcknGoster(Uygulama app, object tckn) => KisiselVeriGorur(app) ? M(tckn) : Maskele(tckn);
    /// <summary>
    /// Each word keeps its first two letters, and words of two letters or fewer stay whole.
    /// </summary>
    public static string AdMaskele(object ad)
        => string.Join(" ", M(ad).Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Length <= 2 ? p : p[..2] + new string('*', p.Length - 2)));
    public static string AdGoster(Uygulama app, object ad) => KisiselVeriGorur(app) ? M(ad) : AdMaskele(ad);
    /// <summary>Kara liste karşılaştırması için TCKN'nin SHA-256 özeti; düz TCKN saklanmaz.</summary>
    public static string TcknOzeti(string tckn)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("PatiPusula|kara-liste|" + tckn.Trim())));
    /// <summary>
    /// Only 11-character values are looked up. Anything else returns false without a query.
    /// </summary>
    public static bool KaraListede(Uygulama app, object tckn)
    { var t = M(tckn); return t.Length == 11 && app.Db.DegerTam("SELECT COUNT(*) FROM `kara_liste` WHERE `tckn_ozeti` = ?", TcknOzeti(t)) > 0; }
}
