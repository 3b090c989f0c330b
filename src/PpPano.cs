/*
 * Builds dashboard panels, each from one public method that takes the running `Uygulama`, reads
 * counts and rows through `app.Db`, `app.Listele` and `app.Say`, and returns a composed UI
 * element. No state is shared between calls, so each panel is rebuilt from the database every time
 * it is called. `Pp` formats numbers, names and dates, and most stat cards and rows navigate
 * through `Gezgin` when clicked.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace PatiPusula;

/// <summary>Panodaki uyari ve ozet paneller.</summary>
public static class PpPano
{
    /// <summary>
    /// Converts a row value to its string form; text comparisons such as aciliyet == "acil" are
    /// made on this result.
    /// </summary>
    static string M(object? x) => Pp.M(x);

    /// <summary>
    /// Shared list row builder; when no color is given the row uses "ana", and the click action is
    /// optional.
    /// </summary>
    static UIElement Satir(string sol, string sag, string? renk = null, Action? tikla = null)
        => Ui.ListeOgesi(sol, sag: sag, renk: renk ?? "ana", tikla: tikla);

    /// <summary>Hayvan turune gore mevcut sayilar ve tesis doluluklari.</summary>
    public static object MevcutDoluluk(Uygulama app)
    {
        // GROUP BY gives one row per tur, so the dictionary keys are unique; species with no
        // present animals simply have no key.
        var sayim = app.Db.Satirlar("SELECT `tur`, COUNT(*) AS n FROM `hayvan` WHERE `durum` <> 'cikis_yapti' GROUP BY `tur`")
            .ToDictionary(r => r.Metin("tur"), r => r.Tam("n"));
        // Missing species read as 0, e.g. no kedi rows gives a "Kedi" card showing 0.
        long S(string t) => sayim.TryGetValue(t, out var n) ? n : 0;
        var (toplam, dolu, oran) = Pp.TesisDoluluk(app);
        // Percentage bands: 90 and above is red, 75 up to 90 is yellow, below 75 is green; e.g.
        // oran 80 gives "sari". The per-facility bars below repeat the same bands.
        var renk = oran >= 90 ? "kirmizi" : oran >= 75 ? "sari" : "yesil";
        // Only active facilities are listed, ordered by kod.
        var tesisler = app.Listele("tesis", new() { ["aktif"] = 1 }, "kod ASC");
        // The four summary cards come first, then one name-plus-bar block per facility, all
        // flattened into one vertical stack.
        return Ui.Dikey(12, [.. new List<UIElement>
        {
            Ui.DengeliIzgara([
                Ui.Istatistik("Köpek", Pp.N(S("kopek")), "pati", "turuncu"),
                Ui.Istatistik("Kedi", Pp.N(S("kedi")), "pati", "mor"),
                Ui.Istatistik("Diğer", Pp.N(S("diger")), "pati", "gri"),
                Ui.Istatistik("Doluluk", "%" + Tr.SayiKisa(oran, 0), "izgara", renk, $"{Pp.N(dolu)} / {Pp.N(toplam)}", () => Gezgin.Sayfa("kafes-haritasi"))
            ], 4, 12, 150)
        }.Concat(tesisler.Select(tesis =>
        {
            var (tt, td, tor) = Pp.TesisDoluluk(app, tesis.Id);
            // The bar value is the percentage divided by 100 and capped at 1, so an over-full
            // facility at 120 still draws a full bar.
            return Ui.Dikey(4,
                Ui.ZenginYazi((M(tesis["ad"]), true), $"  {Pp.N(td)} / {Pp.N(tt)} · %{Tr.SayiKisa(tor, 0)}"),
                Ui.IlerlemeCubugu((double)Math.Min(1m, tor / 100m), tor >= 90 ? "kirmizi" : tor >= 75 ? "sari" : "yesil"));
        }))]);
    }

    /// <summary>Bugunun kabul ve cikis sayilari.</summary>
    public static object BugunGirisCikis(Uygulama app)
    {
        // Start of today; because the query uses only a lower bound, any record dated later than
        // today is also counted.
        var gun = Tr.Bugun() + " 00:00:00";
        var giris = app.Db.DegerTam("SELECT COUNT(*) FROM `kabul` WHERE `tarih_saat` >= ?", gun);
        // The grouped counts are summed, so this equals all exits since midnight; the grouping
        // itself is not shown.
        var cikis = app.Db.Satirlar("SELECT `cikis_turu`, COUNT(*) AS n FROM `cikis` WHERE `tarih_saat` >= ? GROUP BY `cikis_turu`", gun).Sum(r => r.Tam("n"));
        // A separate 30-day window, largest exit type first, feeds the donut chart; the chart is
        // replaced by a hint when it has no rows.
        var turler = app.Db.Satirlar("SELECT `cikis_turu`, COUNT(*) AS n FROM `cikis` WHERE `tarih_saat` >= ? GROUP BY `cikis_turu` ORDER BY n DESC", Pp.GunOnce(30));
        return Ui.Dikey(12,
            Ui.Izgara([
                Ui.Istatistik("Bugün giriş", Pp.N(giris), "giris", "mavi", tikla: () => Gezgin.Liste("kabul")),
                Ui.Istatistik("Bugün çıkış", Pp.N(cikis), "cikis", "yesil", tikla: () => Gezgin.Liste("cikis"))
            ], 2, 12, 0),
            turler.Count > 0
                ? Ui.HalkaGrafik(turler.Select(r => (app.Goster("cikis", "cikis_turu", r["cikis_turu"]), (double)r.Tam("n"))), Pp.N(turler.Sum(r => r.Tam("n"))), "son 30 gün çıkış")
                : Ui.Ipucu("Son 30 günde çıkış yok."));
    }

    /// <summary>Karantinadaki hayvanlar ve karantina bitis tarihleri.</summary>
    public static object Karantina(Uygulama app)
    {
        // At most 8 animals, earliest quarantine end first.
        var liste = app.Listele("hayvan", new() { ["durum"] = "karantina" }, "karantina_bitis ASC", 8);
        // When nothing is in quarantine the empty state returns before either count query runs.
        if (liste.Count == 0) return Ui.Bos("Karantinada hayvan yok.", "kalkan");
        var bugun = Tr.Bugun();
        // This count and the total in the header cover all quarantined animals, not only the 8
        // listed.
        var biten = app.Say("hayvan", new() { ["durum"] = "karantina", ["karantina_bitis <="] = bugun });
        return Ui.Dikey(8,
            Ui.ZenginYazi("Toplam ", (Pp.N(app.Say("hayvan", new() { ["durum"] = "karantina" })), true), " hayvan · bugün ya da önce biten ", (Pp.N(biten), true)),
            Ui.Dikey(4, [.. liste.Select(h =>
            {
                var bt = M(h["karantina_bitis"]);
                // Dates are compared as ordinal strings, so this relies on karantina_bitis and
                // Tr.Bugun sharing a sortable format; an empty end date is never treated as
                // finished.
                var doldu = bt.Length > 0 && string.CompareOrdinal(bt, bugun) <= 0;
                // Finished quarantines are shown as "Bitti" in green and the rest as remaining
                // days in purple; clicking opens the animal.
                return Satir($"{Pp.HayvanAdi(h)} · {Pp.Ad(app, "kafes", h["mevcut_kafes_id"])}",
                    doldu ? "Bitti" : $"{Pp.N(Pp.GunFark(bugun, bt))} gün", doldu ? "yesil" : "mor", () => Gezgin.Ac("hayvan", h.Id));
            })]));
    }

    /// <summary>Devam eden kuduz gozlemleri ve kalan gunler.</summary>
    public static object KuduzGozlemleri(Uygulama app)
    {
        // Every ongoing observation is listed with no row limit, earliest end first.
        var liste = app.Listele("kuduz_gozlem", new() { ["sonuc"] = "devam" }, "bitis ASC");
        if (liste.Count == 0) return Ui.Bos("Aktif kuduz gözlemi yok.", "uyari");
        // Full observation length comes from the setting, 10 days by default, and is the
        // denominator of each progress bar.
        var toplam = Pp.AyarGun(app, "kuduz_gozlem_gun", 10);
        return Ui.Dikey(10, [.. liste.Select(g =>
        {
            var kalan = Pp.KalanGun(g);
            // A strict less-than means an observation ending today is still shown as running;
            // Karantina uses less-or-equal instead.
            var doldu = string.CompareOrdinal(M(g["bitis"]), Tr.Bugun()) < 0;
            var yazi = Ui.ZenginYazi((Pp.Ad(app, "hayvan", g["hayvan_id"]), true), $"  {(doldu ? "süre doldu, sonuç girilmedi" : $"{Pp.N(kalan)} gün kaldı")}");
            // Progress is elapsed over total, e.g. toplam 10 and kalan 3 give 0.7, capped at 1;
            // Math.Max keeps a setting of 0 from dividing by zero.
            return Ui.Dikey(4, yazi, Ui.IlerlemeCubugu(Math.Min(1d, (double)(toplam - kalan) / Math.Max(1, toplam)), doldu ? "kirmizi" : "turuncu"));
        })]);
    }

    /// <summary>Gunluk tedavi — yapilacak, yapilan ve geciken.</summary>
    public static object TedaviIsleri(Uygulama app)
    {
        var bugun = Tr.Bugun();
        var isler = Pp.GunlukIsler(app, bugun);
        // The three counts come from the same in-memory list, so they add up to all of today's
        // tasks.
        var yapilacak = isler.Count(i => i.Durum == "yapilacak");
        var yapilan = isler.Count(i => i.Durum == "yapildi");
        var gecikti = isler.Count(i => i.Durum == "geciken");
        // Undone tasks only; overdue ones sort first and OrderBy is stable, so each group keeps
        // the order GunlukIsler returned. Only 5 are shown.
        var liste = isler.Where(i => i.Durum != "yapildi").OrderBy(i => i.Durum == "geciken" ? 0 : 1).Take(5).ToList();
        return Ui.Dikey(10,
            Ui.Izgara([
                Ui.Istatistik("Yapılacak", Pp.N(yapilacak), "liste", "mavi", tikla: () => Gezgin.Sayfa("gunluk-tedavi")),
                Ui.Istatistik("Yapılan", Pp.N(yapilan), "onay", "yesil"),
                Ui.Istatistik("Geciken", Pp.N(gecikti), "uyari", gecikti > 0 ? "kirmizi" : "gri", tikla: () => Gezgin.Sayfa("gunluk-tedavi"))
            ], 3, 10, 120),
            liste.Count > 0
                ? Ui.Dikey(4, [.. liste.Select(i => Satir($"{i.KafesKod} · {Pp.HayvanAdi(i.Hayvan)} — {i.Baslik}", Pp.IsTurAdlari[i.Tur], i.Durum == "geciken" ? "kirmizi" : "mavi", () => Gezgin.Sayfa("gunluk-tedavi")))])
                : Ui.Ipucu("Bugün bekleyen tedavi işi yok."));
    }

    /// <summary>Acik ihbarlar — aciliyete ve tarihe gore sirali.</summary>
    public static object AcikIhbarlar(Uygulama app)
    {
        var filtre = new Kosul { ["durum"] = Pp.AcikIhbar };
        // The extra list condition is appended only when IhbarListeKosul returns one; the header
        // count below uses the same kosul, so both agree.
        var kosul = Pp.IhbarListeKosul(app) is { } x ? filtre + x : filtre;
        // The 30 oldest open reports are fetched, then reordered in memory by urgency (acil,
        // yuksek, rest) and by timestamp; the ordering applies only to those 30 rows.
        var acik = app.Listele("ihbar", kosul, "tarih_saat ASC", 30).OrderBy(i => M(i["aciliyet"]) == "acil" ? 0 : M(i["aciliyet"]) == "yuksek" ? 1 : 2).ThenBy(i => M(i["tarih_saat"]), StringComparer.Ordinal).ToList();
        // Average response minutes for reports completed since midnight; COALESCE returns 0 when
        // there are none, and the header then shows a dash.
        var ortYanit = app.Db.DegerOndalik("SELECT COALESCE(AVG(`yanit_suresi_dk`),0) FROM `ihbar` WHERE `tamamlanma` >= ? AND `yanit_suresi_dk` IS NOT NULL", Tr.Bugun() + " 00:00:00");
        var baslik = Ui.ZenginYazi("Açık ", (Pp.N(app.Say("ihbar", kosul)), true), " ihbar · bugün tamamlananlarda ortalama yanıt ", (ortYanit > 0 ? Tr.SayiKisa(Pp.Yuvarla(ortYanit, 0), 0) + " dk" : "—", true));
        // The header with counts stays visible even when the list is empty.
        if (acik.Count == 0) return Ui.Dikey(8, baslik, Ui.Bos("Açık ihbar yok.", "telefon"));
        return Ui.Dikey(8, baslik, Ui.Dikey(4, [.. acik.Take(6).Select(i =>
        {
            // A row is red when it is overdue or acil, orange when yuksek, otherwise gray.
            var kritik = Pp.IhbarGecikti(i) || M(i["aciliyet"]) == "acil";
            // The formatted timestamp is cut to at most 16 characters; Math.Min guards strings
            // shorter than that.
            return Satir($"{M(i["ihbar_no"])} · {app.Goster("ihbar", "konu", i["konu"])} · {M(i["mahalle"])}",
                $"{app.Goster("ihbar", "aciliyet", i["aciliyet"])} · {Tr.TarihSaatBicim(i["tarih_saat"]).Substring(0, Math.Min(16, Tr.TarihSaatBicim(i["tarih_saat"]).Length))}",
                kritik ? "kirmizi" : M(i["aciliyet"]) == "yuksek" ? "turuncu" : "gri", () => Gezgin.Ac("ihbar", i.Id));
        })]));
    }

    /// <summary>Sahiplendirmeler bolumunde acik basvurular ve bu ay sahiplenilenler.</summary>
    public static object Basvurular(Uygulama app)
    {
        // The card order follows this array, and the SQL IN list repeats the same four states, so
        // the two must change together.
        var acik = new[] { "yeni", "on_gorusme", "ev_ziyareti", "onaylandi" };
        // Applications already linked to a sahiplendirme are left out, so each one is counted only
        // while it is still open.
        var say = app.Db.Satirlar("SELECT `durum`, COUNT(*) AS n FROM `sahiplenme_basvuru` WHERE `durum` IN ('yeni','on_gorusme','ev_ziyareti','onaylandi') AND `id` NOT IN (SELECT `basvuru_id` FROM `sahiplendirme` WHERE `basvuru_id` IS NOT NULL) GROUP BY `durum`")
            .ToDictionary(r => r.Metin("durum"), r => r.Tam("n"));
        // Counts non-cancelled adoptions dated from the ":ay_basi" value onward.
        var buAy = app.Say("sahiplendirme", new() { ["tarih >="] = ":ay_basi", ["durum !="] = "iptal" });
        var kartlar = acik.Select(a =>
        {
            // States with no applications show 0; onaylandi is green, yeni is yellow, and the
            // others are blue.
            var n = say.TryGetValue(a, out var v) ? v : 0;
            return Ui.Istatistik(app.Goster("sahiplenme_basvuru", "durum", a), Pp.N(n), "kalp", a == "onaylandi" ? "yesil" : a == "yeni" ? "sari" : "mavi", tikla: () => Gezgin.Sayfa("sahiplendirme-masasi", new { sekme = "basvurular" }));
        }).ToList();
        return Ui.Dikey(10,
            Ui.DengeliIzgara(kartlar, 4, 10, 120),
            Ui.ZenginYazi("Bu ay sahiplendirilen: ", (Pp.N(buAy), true), " hayvan"));
    }

    /// <summary>Geciken takip ziyaretleri ve PETVET aktarilmamis sahiplendirmeler.</summary>
    public static object TakipPetvet(Uygulama app)
    {
        // All pending visits planned before today, oldest first; visits planned for today are
        // counted separately for the card subtitle.
        var gecikenler = app.Listele("takip_ziyaret", new() { ["sonuc"] = "bekliyor", ["plan_tarihi <"] = Tr.Bugun() }, "plan_tarihi ASC");
        var bugunPlanli = app.Say("takip_ziyaret", new() { ["sonuc"] = "bekliyor", ["plan_tarihi"] = Tr.Bugun() });
        // Non-cancelled adoptions not yet marked as sent to PETVET.
        var petvetBekleyen = app.Listele("sahiplendirme", new() { ["petvet_islendi"] = 0, ["durum !="] = "iptal" }, "tarih ASC");
        var kartlar = new List<UIElement>
        {
            Ui.Izgara([
                Ui.Istatistik("Geciken takip", Pp.N(gecikenler.Count), "takvim", gecikenler.Count > 0 ? "kirmizi" : "gri", $"Bugün: {Pp.N(bugunPlanli)}", () => Gezgin.Sayfa("sahiplendirme-masasi", new { sekme = "takip" })),
                Ui.Istatistik("PETVET bekleyen", Pp.N(petvetBekleyen.Count), "veri", petvetBekleyen.Count > 0 ? "turuncu" : "gri", tikla: () => Gezgin.Sayfa("sahiplendirme-masasi", new { sekme = "takip" }))
            ], 2, 10, 0)
        };
        // Only the first 4 overdue visits get a row; the card shows the full count.
        kartlar.AddRange(gecikenler.Take(4).Select(t => Satir($"{Pp.Ad(app, "sahiplendirme", t["sahiplendirme_id"])} · {Pp.N(t.Tam("sira"))}. takip", Tr.TarihBicim(t["plan_tarihi"]), "kirmizi", () => Gezgin.Ac("takip_ziyaret", t.Id))));
        return Ui.Dikey(6, [.. kartlar]);
    }

    /// <summary>Stok uyarilari — kritik altta ve SKT yaklasan kalemler ile mama yeterliligi.</summary>
    public static object StokUyarilari(Uygulama app)
    {
        // Mixes a key/value condition with a raw SQL fragment: items with a kritik_stok of 0 or
        // less never qualify, and a null stock counts as 0.
        var kritikKosul = new Kosul { { "aktif", 1 }, "`kritik_stok` > 0 AND COALESCE(`mevcut_stok`,0) < `kritik_stok`" };
        var kritik = app.Listele("stok_kart", kritikKosul, "ad ASC");
        // Expiry warning cutoff is today plus skt_uyari_gun days, 60 by default.
        var uyariSinir = Pp.GunEkle(Tr.Bugun(), Pp.AyarGun(app, "skt_uyari_gun", 60));
        // Items with no stock left are skipped even if their expiry date is near.
        var sktYakin = app.Listele("stok_kart", new() { ["aktif"] = 1, ["en_yakin_skt <="] = uyariSinir, ["mevcut_stok >"] = 0 }, "en_yakin_skt ASC");
        var ihtiyac = Pp.GunlukMamaIhtiyaci(app);
        var kopekYeter = Pp.MamaYeterlilik(app, "kopek", ihtiyac);
        var kediYeter = Pp.MamaYeterlilik(app, "kedi", ihtiyac);
        // Days-of-supply threshold from the sector setting, 7 by default.
        var esik = app.SektorAyarTam("mama_uyari_gun", 7);
        // A food card turns red when supply is below the threshold, e.g. 5 days against 7; a null
        // value shows a dash and stays green. ihtiyac must hold the "kopek" and "kedi" keys.
        UIElement YeterKart(string tur, decimal? yeter, string kategori) => Ui.Istatistik(tur,
            yeter is { } y ? Tr.SayiKisa(y, 0) + " gün" : "—",
            "yemek",
            yeter is { } v && v < esik ? "kirmizi" : "yesil",
            $"{Pp.Kg(ihtiyac[kategori], 1)} / gün");
        var kartlar = new List<UIElement>
        {
            Ui.DengeliIzgara([
                Ui.Istatistik("Kritik stok", Pp.N(kritik.Count), "kutu", kritik.Count > 0 ? "kirmizi" : "gri", tikla: () => Gezgin.Liste("stok_kart")),
                Ui.Istatistik($"SKT ≤ {Pp.N(Pp.AyarGun(app, "skt_uyari_gun", 60))} gün", Pp.N(sktYakin.Count), "takvim", sktYakin.Count > 0 ? "sari" : "gri"),
                YeterKart("Köpek maması", kopekYeter, "kopek"),
                YeterKart("Kedi maması", kediYeter, "kedi")
            ], 4, 10, 140)
        };
        // At most three critical items and then three expiring items follow the cards, each
        // opening its stock card.
        kartlar.AddRange(kritik.Take(3).Select(k => Satir(M(k["ad"]), $"{Tr.SayiKisa(k["mevcut_stok"], 1)} / {Tr.SayiKisa(k["kritik_stok"], 1)} {M(k["birim"])}", "kirmizi", () => Gezgin.Ac("stok_kart", k.Id))));
        kartlar.AddRange(sktYakin.Take(3).Select(k => Satir(M(k["ad"]), $"SKT {Tr.TarihBicim(k["en_yakin_skt"])}", "sari", () => Gezgin.Ac("stok_kart", k.Id))));
        return Ui.Dikey(6, [.. kartlar]);
    }

    /// <summary>Bakici sorunlari — bugun ve dun gunluk bakimda isaretlenen sorunlar, veteriner gorus durumu ile.</summary>
    public static object BakiciSorunlari(Uygulama app)
    {
        // Problem entries dated from one day ago onward; at most 8 are shown, newest entry first.
        var kosul = new Kosul { ["sorun_var"] = 1, ["tarih >="] = Pp.GunOnce(1) };
        var liste = app.Listele("gunluk_bakim", kosul, "kayit_zamani DESC", 8);
        if (liste.Count == 0) return Ui.Bos("Bugün ve dün bildirilen sorun yok.", "onay");
        // Notes are shortened to 50 characters, and a row stays red until veteriner_goruldu is
        // set.
        return Ui.Dikey(4, [.. liste.Select(b => Satir(
            $"{Pp.Ad(app, "kafes", b["kafes_id"])} · {app.Goster("gunluk_bakim", "sorun_turu", b["sorun_turu"])}{(M(b["gozlem_notu"]).Length > 0 ? " — " + Tr.Kisalt(M(b["gozlem_notu"]), 50) : "")}",
            $"{(b.Bool("veteriner_goruldu") ? "Görüldü · " : "")}{Tr.TarihBicim(b["tarih"])}",
            b.Bool("veteriner_goruldu") ? "gri" : "kirmizi", () => Gezgin.Ac("gunluk_bakim", b.Id)))]);
    }

    /// <summary>Son 12 ay giris, cikis ve kisirlastirma grafigi.</summary>
    public static object AylikGrafik(Uygulama app)
    {
        // One 12-month series feeds all three charts, so they share the same month labels.
        var seri = Pp.AylikSeri(app, 12);
        return Ui.Dikey(10,
            Ui.UstBaslik("Aylık giriş (kabul)"),
            Ui.CubukGrafik(seri.Select(s => (Pp.AyEtiketi(s.Ay), (double)s.Giris)), "sayi", renk: "mavi"),
            Ui.UstBaslik("Aylık çıkış"),
            Ui.CubukGrafik(seri.Select(s => (Pp.AyEtiketi(s.Ay), (double)s.Cikis)), "sayi", renk: "yesil"),
            Ui.UstBaslik("Aylık kısırlaştırma"),
            Ui.CubukGrafik(seri.Select(s => (Pp.AyEtiketi(s.Ay), (double)s.Kisir)), "sayi", renk: "mor"));
    }

    /// <summary>Esik gunu asan uzun kalanlar ve tanitim onerisi.</summary>
    public static object UzunKalanlar(Uygulama app)
    {
        var esik = Pp.AyarGun(app, "uzun_kalis_gun", 90);
        // Animals still present whose entry date is at least esik days ago, longest stay first;
        // the header counts all of them, but only 6 rows are listed.
        var liste = app.Listele("hayvan", new() { ["durum !="] = "cikis_yapti", ["giris_tarihi <="] = Pp.GunOnce(esik) }, "giris_tarihi ASC");
        if (liste.Count == 0) return Ui.Bos($"{Pp.N(esik)} günden uzun kalan hayvan yok.", "pati");
        return Ui.Dikey(6, Ui.ZenginYazi((Pp.N(liste.Count), true), $" hayvan {Pp.N(esik)} günü aştı: vitrinde öne çıkarın, tanıtım yapın."),
            Ui.Dikey(4, [.. liste.Take(6).Select(h => Satir($"{Pp.HayvanAdi(h)} · {Pp.Secim(app, "hayvan", "tur", h["tur"])}", $"{Pp.N(Pp.BarinaktaGun(app, h) ?? 0)} gün{(h.Bool("vitrinde") ? " · vitrinde" : "")}", h.Bool("vitrinde") ? "yesil" : "sari", () => Gezgin.Ac("hayvan", h.Id)))]));
    }

    /// <summary>Aktif klinikler icin aylik operasyon ve kota — klinik rolunde yalniz kullanicinin klinikleri.</summary>
    public static object KlinikKota(Uygulama app)
    {
        var kosul = new Kosul { ["aktif"] = 1 };
        // For the klinik role the list is narrowed to the user's own clinics; other roles see
        // every active clinic.
        if (Pp.SafRol(app) == "klinik") kosul += new Kosul { Pp.IdKosulu("id", Pp.KullaniciKlinikleri(app)) };
        var liste = app.Listele("klinik", kosul, "unvan ASC");
        if (liste.Count == 0) return Ui.Bos("Aktif protokollü klinik yok.", "saglik");
        return Ui.Dikey(10, [.. liste.Select(k =>
        {
            var n = Pp.KlinikAyOperasyon(app, k.Id);
            // A kota of 0 means no quota: the text drops the " / kota" part and the bar stays
            // empty. Above the quota the bar turns red, e.g. 12 of 10 is full and red.
            var kota = k.Tam("aylik_kota");
            return Ui.Dikey(4,
                Ui.ZenginYazi((M(k["unvan"]), true), $"  {Pp.N(n)}{(kota > 0 ? " / " + Pp.N(kota) : "")} operasyon"),
                Ui.IlerlemeCubugu(kota > 0 ? Math.Min(1d, (double)n / kota) : 0d, kota > 0 && n > kota ? "kirmizi" : "mor"));
        })]);
    }
}
