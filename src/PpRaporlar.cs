/*
 * Builds the manager report pages. Each public report method reads records through app.Listele,
 * app.Db or Pp, counts and sums them with LINQ, and returns a vertical stack of stat cards, tables
 * and bar charts from Ui. Aralik reads the reporting period from the page parameters. Suzgec
 * writes a new period back into those parameters and calls Yenile, so the same report method runs
 * again and Aralik picks up the new dates. Dagilim turns any sequence of name–count pairs into a
 * table with a share column. The class keeps no state of its own; everything a report needs is
 * loaded again each time it is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace PatiPusula;

/// <summary>
/// Yönetici raporları: rakam kartları, dağılım tabloları, grafikler ve
/// Excel / PDF çıktısı. Hesaplamalar Pp sınıfında; raporlar bu veriyi görünüme çevirir.
/// </summary>
public static class PpRaporlar
{
    // ================================================================
    // Ortak yapı taşları
    // ================================================================

    private static string M(object? x) => Pp.M(x);
    /// <summary>
    /// N, and the M alias above it, only forward to Pp's formatters, so numbers and texts in these
    /// reports are formatted the same way Pp formats them.
    /// </summary>
    private static string N(long x) => Pp.N(x);

    /// <summary>Seçim alanının görünen adı; boş değer için "—".</summary>
    private static string Etiket(Uygulama app, string tablo, string alan, string deger)
        => deger.Length != 0 ? app.Goster(tablo, alan, deger) : "—";

    /// <summary>Yanıt süresi olan ihbarların ortalama dakikası.</summary>
    internal static decimal OrtYanit(IEnumerable<Kayit> x)
    {
        // The emptiness check comes first because LINQ's Average throws on an empty sequence. An
        // empty input gives 0, which SureMetni shows as a dash. No filtering happens here, so
        // callers pass only records with a positive yanit_suresi_dk; a zero duration would pull
        // the mean down.
        if (!x.Any()) return 0;
        // The mean is rounded to whole minutes. For example, durations of 30, 45 and 50 average
        // 41.67, which becomes 42.
        return Pp.Yuvarla((decimal)x.Average(i => i.Tam("yanit_suresi_dk")), 0);
    }

    /// <summary>Dakikayı "dk" ya da 120 dakikadan itibaren "sa" olarak yazar.</summary>
    internal static string SureMetni(decimal dk)
    {
        // Zero or less means there is nothing to show. This covers the 0 that OrtYanit returns for
        // an empty set and the 0 that Kirilim passes when no record has a duration.
        if (dk <= 0) return "—";
        // Values below two hours stay in minutes with no decimals, so 95 is shown as "95 dk".
        if (dk < 120) return Tr.SayiKisa(dk, 0) + " dk";
        // From 120 minutes up, the value is converted to hours and rounded to one decimal. For
        // example, 150 minutes becomes 2.5 with the "sa" suffix.
        return Tr.SayiKisa(Pp.Yuvarla(dk / 60, 1), 1) + " sa";
    }

    /// <summary>Dönem aralığı (varsayılan: son 90 gün).</summary>
    public static (string Bas, string Bit) Aralik(SayfaBaglami b, int gunGeri = 90)
    {
        // The start comes from the "bas" page parameter. If the parameter is missing or cannot be
        // parsed, it falls back to gunGeri days before today, so each report picks its own default
        // window (90, 365 or 30 days).
        var bas = Alan.TarihCoz(M(b.Al("bas"))) ?? Pp.GunOnce(gunGeri);
        // A missing or unparseable "bit" parameter defaults to today.
        var bit = Alan.TarihCoz(M(b.Al("bit"))) ?? Tr.Bugun();
        // The two date strings are compared ordinally, which relies on them sorting in date order.
        // A reversed pair is swapped instead of rejected, so every report can assume Bas is not
        // after Bit.
        return string.CompareOrdinal(bit, bas) >= 0 ? (bas, bit) : (bit, bas);
    }

    /// <summary>Dönem süzgeci (tarih aralığı + Göster); ekleri yanına dizer.</summary>
    public static UIElement Suzgec(SayfaBaglami b, string bas, string bit, params UIElement[] ekler)
    {
        // The pickers start from the period already in effect. That way, clicking Göster without
        // touching them leaves the period unchanged.
        var basG = Ui.Tarih(null, Cevir.Tarih(bas))!;
        basG.Width = 150;
        var bitG = Ui.Tarih(null, Cevir.Tarih(bit))!;
        bitG.Width = 150;
        // Nothing is recalculated here. The click only stores the chosen dates in the page
        // parameters and asks the page to rebuild, and the report method reads them back through
        // Aralik.
        var tamam = Ui.Buton("Göster", "ikincil", "filtre", () =>
        {
            // If a picker holds no DateTime (for example, because it was cleared), the current
            // value is written back, so a parameter is never lost.
            b.Parametreler["bas"] = basG.Deger is DateTime yeniBas ? Pp.T(yeniBas) : bas;
            b.Parametreler["bit"] = bitG.Deger is DateTime yeniBit ? Pp.T(yeniBit) : bit;
            // Yenile is called after both parameters are set. Calling it earlier would rebuild the
            // report with a half-updated period.
            b.Yenile();
        });
        // A WrapPanel lets the period controls and any extra buttons flow onto a new row when the
        // page is narrow.
        var sira = new WrapPanel();
        var etiket = Ui.Yazi("Dönem", false, size: 13, muted: true);
        etiket.VerticalAlignment = VerticalAlignment.Center;
        // The extras passed by the caller come after the four fixed controls, in the order given.
        foreach (var e in new UIElement[] { etiket, basG, bitG, tamam }.Concat(ekler))
        {
            // params arrays can contain null entries; these are skipped instead of being added to
            // the panel.
            if (e is null) continue;
            // Only FrameworkElement has a Margin, so other UIElements are added without spacing.
            if (e is FrameworkElement fe) fe.Margin = new Thickness(0, 4, 10, 4);
            sira.Children.Add(e);
        }
        return sira;
    }

    /// <summary>Ad–sayı–pay dağılım tablosu (toplam alt satırda).</summary>
    public static UIElement Dagilim(string baslik, string sutun,
        IEnumerable<(string Ad, long Sayi)> veri, string bos = "Kayıt yok.")
    {
        // Rows with zero or negative counts are dropped and the rest are ordered largest first.
        // ToList makes the total and the rows come from the same snapshot of a possibly lazy
        // input.
        var satirlar = veri.Where(x => x.Sayi > 0).OrderByDescending(x => x.Sayi).ToList();
        // The total is taken over the kept rows only, so the shares add up to about 100 percent.
        // For example, counts 6, 3 and 1 give a total of 10 and shares of 60, 30 and 10.
        var toplam = satirlar.Sum(x => x.Sayi);
        // The footer row, with its fixed "%100" text, appears only when there is at least one row.
        // Otherwise the table shows the bos message.
        var gorunum = Ui.Tablo(
            new[] { new TabloSutunu(sutun), new TabloSutunu("Sayı", Sag: true), new TabloSutunu("Pay", Sag: true) },
            satirlar.Select(x => (IEnumerable<object?>)new object?[] { x.Ad, N(x.Sayi), Pp.Yuzde(x.Sayi, toplam, 1) }).ToList(),
            satirlar.Count > 0 ? new object?[] { "Toplam", N(toplam), "%100" } : null,
            bos: bos);
        // The table is wrapped in a titled card so that it can sit inside Ui.Kolonlar next to
        // another distribution.
        return Ui.Kart(gorunum, baslik);
    }

    /// <summary>Tabloyu Excel'e aktaran düğme.</summary>
    public static Button ExcelDugmesi(Uygulama app, string dosya, string sayfa,
        string[] basliklar, Func<IEnumerable<IReadOnlyList<object?>>> satirlar)
        => Ui.Buton("Excel", "ikincil", "excel", () => DisaAktar.Tablo(app, dosya, sayfa, basliklar, satirlar()));

    // ================================================================
    // 1) Bakımevi envanteri
    // ================================================================

    public static object Envanter(Uygulama app, SayfaBaglami b)
    {
        // Only animals whose durum is not cikis_yapti count as being in the shelter. This list is
        // the base for every figure on this page.
        var hayvanlar = app.Listele("hayvan", new Kosul { ["durum !="] = "cikis_yapti" }, "kayit_no ASC");
        // Cage codes are loaded once into an id-to-code map, so each row looks up its cage in
        // memory instead of querying the database.
        var kafesler = app.Db.Satirlar("SELECT `id`, `kod` FROM `kafes`")
            .ToDictionary(r => r.Id, r => r.Metin("kod"));
        // The long-stay threshold comes from a setting and defaults to 90 days.
        var esik = Pp.AyarGun(app, "uzun_kalis_gun", 90);
        // Kalış gün sayılarını bir kez hesapla.
        var gunler = hayvanlar.ToDictionary(h => h.Id, h => Pp.BarinaktaGun(app, h) ?? 0L);

        // The sterilised, microchipped and rabies-valid counts are taken over the same list, so
        // each percentage below uses hayvanlar.Count as its denominator.
        var kisir = hayvanlar.Count(h => h.Bool("kisir"));
        // A chip counts only when Pp.MikrocipGecerli accepts the stored number, so a filled but
        // invalid value is counted as missing.
        var cip = hayvanlar.Count(h => Pp.MikrocipGecerli(h["mikrocip_no"]));
        // Rabies validity is checked through Pp.KuduzGecerli for each animal. The same check is
        // repeated for the table rows and the export.
        var kuduz = hayvanlar.Count(h => Pp.KuduzGecerli(app, h));
        // The comparison is strictly greater than the threshold, so with the default of 90 an
        // animal with exactly 90 days is left out. The longest stays come first.
        var uzun = hayvanlar.Where(h => gunler[h.Id] > esik)
            .OrderByDescending(h => gunler[h.Id]).ToList();

        // These are the screen rows. The animal name is a link that opens its record. A cage id
        // that is missing or unknown shows as a dash.
        var satirlar = hayvanlar.Select(h => (IReadOnlyList<object?>)new object?[]
        {
            Ui.Baglanti(Pp.HayvanAdi(h), () => Gezgin.Ac("hayvan", h.Id)),
            Pp.Secim(app, "hayvan", "tur", h["tur"]),
            Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]),
            Ui.SecimRozeti(app, "hayvan", "durum", h["durum"]),
            kafesler.TryGetValue(h.Tam("mevcut_kafes_id"), out var kod) ? kod : "—",
            N(gunler[h.Id]),
            h.Bool("kisir") ? "Evet" : "Hayır",
            Pp.MikrocipGecerli(h["mikrocip_no"]) ? "Var" : "Yok",
            Pp.KuduzGecerli(app, h) ? "Geçerli" : "Geçersiz"
        }).ToList();
        // The export rows are built inside a lambda, so they are produced only when the Excel
        // button is clicked. They hold plain values (the day count as a number, an empty cage
        // cell, the raw chip number) instead of links and badges. The lambda captures the animal
        // list loaded when the page was built.
        var excel = ExcelDugmesi(app, "hayvan-envanteri-" + Tr.Bugun(), "Envanter",
            new[] { "Hayvan", "Tür", "Cinsiyet", "Durum", "Kafes", "Kalış (gün)", "Kısır", "Mikroçip", "Kuduz aşısı" },
            () => hayvanlar.Select(h => (IReadOnlyList<object?>)new object?[]
            {
                Pp.HayvanAdi(h), Pp.Secim(app, "hayvan", "tur", h["tur"]),
                Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]),
                Pp.Secim(app, "hayvan", "durum", h["durum"]),
                kafesler.TryGetValue(h.Tam("mevcut_kafes_id"), out var k) ? k : "",
                gunler[h.Id], h.Bool("kisir") ? "Evet" : "Hayır",
                Pp.M(h["mikrocip_no"]), Pp.KuduzGecerli(app, h) ? "Geçerli" : "Geçersiz"
            }));

        // The page is laid out as stat cards, two distributions side by side, the long-stay table
        // and the full list with its Excel button. The rabies card turns yellow as soon as at
        // least one animal lacks a valid vaccination. The species and sex distribution groups by
        // the displayed labels, with the sex label lowercased.
        return Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Bakımevinde", N(hayvanlar.Count), "pati", "mavi",
                    "Köpek " + N(hayvanlar.Count(h => Pp.M(h["tur"]) == "kopek")) +
                    " · kedi " + N(hayvanlar.Count(h => Pp.M(h["tur"]) == "kedi"))),
                Ui.Istatistik("Kısır", Pp.Yuzde(kisir, hayvanlar.Count, 0), "makas", "mor", N(kisir) + " hayvan"),
                Ui.Istatistik("Mikroçipli", Pp.Yuzde(cip, hayvanlar.Count, 0), "veri", "turkuaz", N(cip) + " hayvan"),
                Ui.Istatistik("Kuduz aşısı geçerli", Pp.Yuzde(kuduz, hayvanlar.Count, 0), "kalkan",
                    kuduz < hayvanlar.Count ? "sari" : "yesil", N(kuduz) + " hayvan")
            }),
            Ui.Kolonlar(
                (Dagilim("Duruma göre", "Durum", hayvanlar.GroupBy(h => Pp.M(h["durum"])).Select(g =>
                    (Etiket(app, "hayvan", "durum", g.Key), (long)g.Count()))), 1),
                (Dagilim("Tür ve cinsiyete göre", "Tür / cinsiyet",
                    hayvanlar.GroupBy(h => Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " +
                        Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]).ToLowerInvariant())
                    .Select(g => (g.Key, (long)g.Count()))), 1)),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Hayvan"), new TabloSutunu("Tür"), new TabloSutunu("Kalış", Sag: true),
                    new TabloSutunu("Vitrin")
                },
                uzun.Select(h => (IEnumerable<object?>)new object?[]
                {
                    Ui.Baglanti(Pp.HayvanAdi(h), () => Gezgin.Ac("hayvan", h.Id)),
                    Pp.Secim(app, "hayvan", "tur", h["tur"]),
                    N(gunler[h.Id]) + " gün",
                    h.Bool("vitrinde") ? Ui.Rozet("Vitrinde", "yesil") : Ui.Rozet("Vitrinde değil", "sari")
                }).ToList(), bos: N(esik) + " günü aşan kalış yok."),
                N(esik) + " günden uzun kalanlar (" + N(uzun.Count) + ")"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Hayvan", false, "1.5*"), new TabloSutunu("Tür"), new TabloSutunu("Cinsiyet"),
                    new TabloSutunu("Durum"), new TabloSutunu("Kafes"), new TabloSutunu("Kalış", Sag: true),
                    new TabloSutunu("Kısır"), new TabloSutunu("Çip"), new TabloSutunu("Kuduz")
                }, satirlar, null, null, "Bakımevinde hayvan yok.", true, null, true),
                "Hayvan listesi", excel));
    }

    // ================================================================
    // 2) Aylık giriş-çıkış
    // ================================================================

    public static object GirisCikis(Uygulama app, SayfaBaglami b)
    {
        // With no period parameters, the last 90 days are used.
        var (bas, bit) = Aralik(b);
        // Pp.DonemIstatistik supplies the period figures. Its Giris and Cikis maps are keyed by
        // species and sex, and their values are counts.
        var ist = Pp.DonemIstatistik(app, bas, bit);
        // Totals for the stat cards are taken through ist.Toplam over those maps.
        var giris = ist.Toplam(ist.Giris); var cikis = ist.Toplam(ist.Cikis);
        // The twelve-month series is independent of the chosen period, so the charts at the bottom
        // do not change with the filter.
        var seri = Pp.AylikSeri(app, 12);
        // There is one row for each species in Pp.TurSirasi, including species with no movement,
        // which then show zeros. Only intakes are split by sex, and any cinsiyet other than "disi"
        // or "erkek" is counted in the Giriş column but in neither split column.
        var satirlar = Pp.TurSirasi.Select(t => (IReadOnlyList<object?>)new object?[]
        {
            Pp.TurAdlari[t],
            N(ist.Giris.Where(x => x.Key.Tur == t).Sum(x => x.Value)),
            N(ist.Cikis.Where(x => x.Key.Tur == t).Sum(x => x.Value)),
            N(ist.Giris.Where(x => x.Key.Tur == t && x.Key.Cinsiyet == "disi").Sum(x => x.Value)),
            N(ist.Giris.Where(x => x.Key.Tur == t && x.Key.Cinsiyet == "erkek").Sum(x => x.Value))
        }).ToList();
        // A non-negative net change gets a "+" sign; for example, 40 intakes and 32 exits show +8.
        // The card is orange whenever intakes are at least as many as exits, and green when more
        // animals left than arrived.
        return Ui.Dikey(16, Suzgec(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Giriş", N(giris), "giris", "mavi"),
                Ui.Istatistik("Çıkış", N(cikis), "cikis", "yesil"),
                Ui.Istatistik("Net değişim", (giris - cikis >= 0 ? "+" : "") + N(giris - cikis), "artis",
                    giris >= cikis ? "turuncu" : "yesil"),
                Ui.Istatistik("Tekrar giriş oranı", Pp.Yuzde(ist.TekrarGiris, giris, 1), "yenile", "mor",
                    N(ist.TekrarGiris) + " / " + N(giris))
            }),
            Ui.Kolonlar(
                (Dagilim("Giriş türleri", "Giriş türü",
                    ist.GirisTurleri.Select(kv => (Etiket(app, "kabul", "giris_turu", kv.Key), kv.Value))), 1),
                (Dagilim("Çıkış türleri", "Çıkış türü",
                    ist.CikisTurleri.Select(kv => (Etiket(app, "cikis", "cikis_turu", kv.Key), kv.Value))), 1)),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Tür"), new TabloSutunu("Giriş", Sag: true), new TabloSutunu("Çıkış", Sag: true),
                    new TabloSutunu("Giriş · dişi", Sag: true), new TabloSutunu("Giriş · erkek", Sag: true)
                }, satirlar, bos: "Kayıt bulunamadı."),
                "Tür ve cinsiyet kırılımı"),
            Ui.Kart(Ui.Dikey(10,
                Ui.UstBaslik("Giriş"),
                Ui.CubukGrafik(seri.Select(x => (Pp.AyEtiketi(x.Ay), (double)x.Giris)), "sayi", 150, "mavi"),
                Ui.UstBaslik("Çıkış"),
                Ui.CubukGrafik(seri.Select(x => (Pp.AyEtiketi(x.Ay), (double)x.Cikis)), "sayi", 150, "yesil")),
                "Son 12 ay"));
    }

    // ================================================================
    // 3) Kısırlaştırma ve aşılama performansı
    // ================================================================

    public static object KisirlastirmaAsi(Uygulama app, SayfaBaglami b)
    {
        // The default period is 90 days. The operations, the dose counts and the clinic breakdown
        // use this period, but the coverage cards below do not.
        var (bas, bit) = Aralik(b);
        // Each operation is joined to its animal, so that species and sex are available as htur
        // and hcins for the counts and the species–sex grouping.
        var ops = app.Db.Satirlar("SELECT o.*, h.`tur` AS htur, h.`cinsiyet` AS hcins FROM `kisirlastirma` o " +
            "JOIN `hayvan` h ON h.`id` = o.`hayvan_id` WHERE o.`tarih` BETWEEN ? AND ?", bas, bit);
        // Every value other than "yok" counts as a complication, so an empty komplikasyon field is
        // counted too.
        var komp = ops.Count(o => o.Metin("komplikasyon") != "yok");
        // Coverage uses the animals present now, not those operated on in the period. The same
        // filter is used as in the inventory report.
        var hayvanlar = app.Listele("hayvan", new Kosul { ["durum !="] = "cikis_yapti" });
        var kisirKap = hayvanlar.Count(h => h.Bool("kisir"));
        var kuduzKap = hayvanlar.Count(h => Pp.KuduzGecerli(app, h));
        // Dose counts are grouped in SQL, so each result row already holds one vaccine type and
        // its count in n.
        var asilar = app.Db.Satirlar("SELECT `asi_turu`, COUNT(*) AS n FROM `asi_uygulama` " +
            "WHERE `tarih` BETWEEN ? AND ? GROUP BY `asi_turu`", bas, bit);
        // Clinic names are loaded once so that the per-clinic grouping can label its rows without
        // further queries.
        var klinikler = app.Db.Satirlar("SELECT `id`, `unvan` FROM `klinik`")
            .ToDictionary(r => r.Id, r => r.Metin("unvan"));
        // The clinic distribution leaves out operations with no positive klinik_id, and an unknown
        // id is labelled with a dash. The complications distribution uses the same "not yok" rule
        // as the rate card, so the two agree.
        return Ui.Dikey(16, Suzgec(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Operasyon", N(ops.Count), "makas", "mor",
                    "Dişi " + N(ops.Count(o => o.Metin("hcins") == "disi")) +
                    " · erkek " + N(ops.Count(o => o.Metin("hcins") == "erkek"))),
                Ui.Istatistik("Komplikasyon oranı", Pp.Yuzde(komp, ops.Count, 1), "uyari",
                    komp > 0 ? "turuncu" : "yesil", N(komp) + " operasyon"),
                Ui.Istatistik("Kısırlaştırma kapsamı", Pp.Yuzde(kisirKap, hayvanlar.Count, 0), "pati", "mavi",
                    "Mevcut " + N(hayvanlar.Count) + " hayvanda"),
                Ui.Istatistik("Kuduz aşısı kapsamı", Pp.Yuzde(kuduzKap, hayvanlar.Count, 0), "kalkan", "yesil",
                    N(kuduzKap) + " hayvan")
            }),
            Ui.Kolonlar(
                (Dagilim("Yapılan yere göre", "Yer",
                    ops.GroupBy(o => o.Metin("yapilan_yer")).Select(g =>
                        (Etiket(app, "kisirlastirma", "yapilan_yer", g.Key), (long)g.Count()))), 1),
                (Dagilim("Kliniğe göre", "Klinik", ops.Where(o => o.Tam("klinik_id") > 0)
                    .GroupBy(o => o.Tam("klinik_id")).Select(g =>
                        (klinikler.TryGetValue(g.Key, out var u) ? u : "—", (long)g.Count())),
                    "Klinik operasyonu yok."), 1)),
            Ui.Kolonlar(
                (Dagilim("Yönteme göre", "Yöntem", ops.GroupBy(o => o.Metin("yontem")).Select(g =>
                    (Etiket(app, "kisirlastirma", "yontem", g.Key), (long)g.Count()))), 1),
                (Dagilim("Tür ve cinsiyete göre", "Tür / cinsiyet",
                    ops.GroupBy(o => Etiket(app, "hayvan", "tur", o.Metin("htur")) + " · " +
                        Etiket(app, "hayvan", "cinsiyet", o.Metin("hcins")).ToLowerInvariant())
                    .Select(g => (g.Key, (long)g.Count()))), 1)),
            Ui.Kolonlar(
                (Dagilim("Komplikasyonlar", "Komplikasyon",
                    ops.Where(o => o.Metin("komplikasyon") != "yok")
                       .GroupBy(o => o.Metin("komplikasyon")).Select(g =>
                           (Etiket(app, "kisirlastirma", "komplikasyon", g.Key), (long)g.Count())),
                    "Komplikasyon yok."), 1),
                (Dagilim("Aşı / parazit dozları", "Uygulama", asilar.Select(r =>
                    (Etiket(app, "asi_uygulama", "asi_turu", r.Metin("asi_turu")), r.Tam("n"))),
                    "Dönemde uygulama yok."), 1)));
    }

    // ================================================================
    // 4) Ölüm ve ötanazi raporu
    // ================================================================

    public static object OlumOtanazi(Uygulama app, SayfaBaglami b)
    {
        // Deaths are reported over a year by default.
        var (bas, bit) = Aralik(b, 365);
        // Only exits of type olum or otanazi are read, newest first. The bounds are widened to the
        // start and end of day because tarih_saat carries a time. Without that, exits on the last
        // day would be cut off.
        var cikislar = app.Listele("cikis", new Kosul
        {
            ["cikis_turu"] = new[] { "olum", "otanazi" },
            ["tarih_saat >="] = bas + " 00:00:00",
            ["tarih_saat <="] = bit + " 23:59:59"
        }, "tarih_saat DESC");
        // The period statistics supply the first-30-day mortality rate and the period intake count
        // shown on the cards.
        var ist = Pp.DonemIstatistik(app, bas, bit);
        // Kabuldeki giriş zamanı, barınakta geçirilen gün için.
        var satirlar = cikislar.Select(c =>
        {
            // Each exit is matched to the most recent admission at or before its time. For an
            // animal admitted more than once, the day count therefore runs from the stay that
            // ended with this exit. This makes one query per row.
            var giris = app.Db.DegerMetin(
                "SELECT MAX(`tarih_saat`) FROM `kabul` WHERE `hayvan_id` = ? AND `tarih_saat` <= ?",
                c.Tam("hayvan_id"), c["tarih_saat"]);
            // The reason column shows the chosen euthanasia reason for otanazi and the free-text
            // cause of death otherwise.
            return (IReadOnlyList<object?>)new object?[]
            {
                Tr.TarihBicim(c["tarih_saat"]), Ui.Baglanti(Pp.Ad(app, "hayvan", c["hayvan_id"]), () => Gezgin.Ac("cikis", c.Id)),
                Ui.SecimRozeti(app, "cikis", "cikis_turu", c["cikis_turu"]),
                Pp.M(c["cikis_turu"]) == "otanazi" ? Pp.Secim(app, "cikis", "otanazi_gerekcesi", c["otanazi_gerekcesi"])
                    : Pp.M(c["olum_nedeni"]),
                Pp.M(c["hekim_karar_no"]), Pp.KullaniciAd(app, c["onaylayan_hekim"]),
                giris == null ? "—" : N(Pp.GunFark(giris, c["tarih_saat"])),
                Pp.Secim(app, "cikis", "imha_sekli", c["imha_sekli"])
            };
        }).ToList();
        // The PDF is built only when the button is clicked. Its rows repeat the on-screen data as
        // plain strings, and the admission query runs again for each exit.
        var pdf = Ui.Buton("Denetim çıktısı (PDF)", "ikincil", "pdf", () =>
        {
            // The document is titled with the formatted period as its subtitle.
            var yazici = BelgeServisi.Yazici(app, "Ölüm ve ötanazi raporu",
                Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit), null, DateTime.Today, true);
            // Free-text and user-entered values go through BelgeBicim.Kacis before being written
            // into the document table. Values that come from selection labels and date formatting
            // are written as they are.
            BelgeServisi.TabloYaz(yazici,
                new[] { "Tarih", "Hayvan", "Tür", "Neden / gerekçe", "Karar no", "Onaylayan hekim", "Kabulden gün", "İmha" },
                cikislar.Select(c => (IReadOnlyList<string>)new[]
                {
                    Tr.TarihBicim(c["tarih_saat"]), BelgeBicim.Kacis(Pp.Ad(app, "hayvan", c["hayvan_id"])),
                    app.Goster("cikis", "cikis_turu", c["cikis_turu"]),
                    BelgeBicim.Kacis(Pp.M(c["cikis_turu"]) == "otanazi"
                        ? Pp.Secim(app, "cikis", "otanazi_gerekcesi", c["otanazi_gerekcesi"])
                        : Pp.M(c["olum_nedeni"])),
                    BelgeBicim.Kacis(Pp.M(c["hekim_karar_no"])),
                    BelgeBicim.Kacis(Pp.KullaniciAd(app, c["onaylayan_hekim"])),
                    app.Db.DegerMetin(
                        "SELECT MAX(`tarih_saat`) FROM `kabul` WHERE `hayvan_id` = ? AND `tarih_saat` <= ?",
                        c.Tam("hayvan_id"), c["tarih_saat"]) is { } giris ? N(Pp.GunFark(giris, c["tarih_saat"])) : "—",
                    Pp.Secim(app, "cikis", "imha_sekli", c["imha_sekli"])
                }).ToList(), Array.Empty<int>(), null);
            // The printed note explains how these records are treated by the program. It is shown
            // to readers of the PDF and is not checked by this code.
            yazici.Not("Ölüm ve ötanazi kayıtları hekim kararlıdır, programda silinemez; düzeltmeler işlem kaydında " +
                "eski değerleriyle saklanır. Program karar vermez, yalnız kaydı tutar.");
            // Two signature blocks are added after the table and the note.
            yazici.Imzalar(new[] { "Sorumlu veteriner hekim", "Müdür" });
            // The file name includes the period start and end, so exports of different periods do
            // not share a name.
            DisaAktar.Pdf(app, yazici, "olum-otanazi-" + bas + "-" + bit);
        });
        // The two count cards are computed from the loaded exits. The mortality rate and intake
        // cards come from ist, which is computed for the same period.
        return Ui.Dikey(16, Suzgec(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Ölüm", N(cikislar.Count(c => Pp.M(c["cikis_turu"]) == "olum")), "kalkan", "kirmizi"),
                Ui.Istatistik("Ötanazi", N(cikislar.Count(c => Pp.M(c["cikis_turu"]) == "otanazi")), "kalkan", "kirmizi"),
                Ui.Istatistik("İlk 30 gün ölüm oranı", "%" + Tr.SayiKisa(ist.Ilk30OlumOrani, 1), "yuzde", "turuncu",
                    "Dönem girişlerine göre"),
                Ui.Istatistik("Dönem girişi", N(ist.Toplam(ist.Giris)), "giris", "mavi")
            }),
            Dagilim("İmha şekli", "İmha", cikislar.GroupBy(c => Pp.M(c["imha_sekli"])).Select(g =>
                (Etiket(app, "cikis", "imha_sekli", g.Key), (long)g.Count()))),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Tarih"), new TabloSutunu("Hayvan"), new TabloSutunu("Tür"),
                    new TabloSutunu("Neden / gerekçe", false, "1.6*"), new TabloSutunu("Karar no"),
                    new TabloSutunu("Hekim"), new TabloSutunu("Gün", Sag: true), new TabloSutunu("İmha")
                }, satirlar, null, null, "Dönemde ölüm ya da ötanazi kaydı yok.", true, null, true),
                "Kayıtlar", pdf));
    }

    // ================================================================
    // 5) Kuduz şüpheli gözlem takibi
    // ================================================================

    public static object KuduzGozlem(Uygulama app, SayfaBaglami b)
    {
        // Observation cases are reported over a year by default.
        var (bas, bit) = Aralik(b, 365);
        // Cases are selected by their start date within the period, newest first, so a case that
        // began earlier but is still running is not included.
        var gozlemler = app.Listele("kuduz_gozlem", new Kosul { ["baslangic >="] = bas, ["baslangic <="] = bit },
            "baslangic DESC");
        // Bildirim başlangıçtan en çok 1 gün sonra yapıldıysa zamanında sayılır.
        bool Zamanli(object? bildirim, object? baslangic) =>
            Pp.M(bildirim).Length > 0 && Pp.GunFark(baslangic, bildirim) <= 1;
        // A notification counts as timely when it exists and falls at most one day after the
        // start. For example, a start on one day and a notification the next day gives 1, which is
        // timely; two days later is late.
        var saglikZam = gozlemler.Count(g => Zamanli(g["saglik_kurulusu_bildirim"], g["baslangic"]));
        // The agriculture-directorate count uses the same rule on its own notification field.
        var tarimZam = gozlemler.Count(g => Zamanli(g["tarim_mudurlugu_bildirim"], g["baslangic"]));
        // Each notification cell has three states: an empty field shows "Yok" in gray, a timely
        // one green and a late one red. Because Zamanli checks the length first, no day difference
        // is taken on an empty value.
        var satirlar = gozlemler.Select(g => (IReadOnlyList<object?>)new object?[]
        {
            Ui.Baglanti(Pp.M(g["gozlem_no"]), () => Gezgin.Ac("kuduz_gozlem", g.Id)),
            Pp.Ad(app, "hayvan", g["hayvan_id"]),
            Tr.TarihBicim(g["baslangic"]) + " – " + Tr.TarihBicim(g["bitis"]),
            Pp.Secim(app, "kuduz_gozlem", "bildiren_kurum", g["bildiren_kurum"]),
            Ui.SecimRozeti(app, "kuduz_gozlem", "sonuc", g["sonuc"]),
            Ui.Rozet(Pp.M(g["saglik_kurulusu_bildirim"]).Length == 0 ? "Yok"
                : Zamanli(g["saglik_kurulusu_bildirim"], g["baslangic"]) ? "Zamanında" : "Gecikti",
                Pp.M(g["saglik_kurulusu_bildirim"]).Length == 0 ? "gri"
                : Zamanli(g["saglik_kurulusu_bildirim"], g["baslangic"]) ? "yesil" : "kirmizi"),
            Ui.Rozet(Pp.M(g["tarim_mudurlugu_bildirim"]).Length == 0 ? "Yok"
                : Zamanli(g["tarim_mudurlugu_bildirim"], g["baslangic"]) ? "Zamanında" : "Gecikti",
                Pp.M(g["tarim_mudurlugu_bildirim"]).Length == 0 ? "gri"
                : Zamanli(g["tarim_mudurlugu_bildirim"], g["baslangic"]) ? "yesil" : "kirmizi")
        }).ToList();
        // The timely percentages are taken over all cases, so a case with no notification lowers
        // the rate just as a late one does. The ongoing-case card counts sonuc equal to "devam".
        return Ui.Dikey(16, Suzgec(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Isırma vakası", N(gozlemler.Count), "uyari", "kirmizi"),
                Ui.Istatistik("Süren gözlem", N(gozlemler.Count(g => Pp.M(g["sonuc"]) == "devam")), "saat", "turuncu"),
                Ui.Istatistik("Sağlık kuruluşuna zamanında", Pp.Yuzde(saglikZam, gozlemler.Count, 0), "onay", "yesil",
                    "1 gün içinde"),
                Ui.Istatistik("Tarım müdürlüğüne zamanında", Pp.Yuzde(tarimZam, gozlemler.Count, 0), "onay", "mavi",
                    "1 gün içinde")
            }),
            Ui.Kolonlar(
                (Dagilim("Sonuç dağılımı", "Sonuç", gozlemler.GroupBy(g => Pp.M(g["sonuc"])).Select(g =>
                    (Etiket(app, "kuduz_gozlem", "sonuc", g.Key), (long)g.Count()))), 1),
                (Dagilim("Bildiren kurum", "Kurum", gozlemler.GroupBy(g => Pp.M(g["bildiren_kurum"])).Select(g =>
                    (Etiket(app, "kuduz_gozlem", "bildiren_kurum", g.Key), (long)g.Count()))), 1)),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Gözlem"), new TabloSutunu("Hayvan"), new TabloSutunu("Süre"),
                    new TabloSutunu("Bildiren"), new TabloSutunu("Sonuç"), new TabloSutunu("Sağlık bild."),
                    new TabloSutunu("Tarım bild.")
                }, satirlar, null, null, "Dönemde ısırma vakası yok.", true, null, true),
                "Vakalar"));
    }

    // ================================================================
    // 6) Anlaşmalı klinik hakediş özeti
    // ================================================================

    public static object HakedisOzeti(Uygulama app, SayfaBaglami b)
    {
        // A null scope condition from Pp.KlinikListeKosul means all clinics are listed, through an
        // empty Kosul.
        var klinikler = app.Listele("klinik", Pp.KlinikListeKosul(app) ?? new Kosul(), "unvan ASC");
        // Each row is one clinic and one settlement period.
        var satirlar = new List<object?[]>();
        // These running totals add up every clinic and period in the table and feed both the
        // footer row and the stat cards.
        decimal toplam = 0, kdvToplam = 0, hakedise = 0, odenen = 0, bekleyen = 0;
        foreach (var k in klinikler)
        {
            // Each clinic contributes at most its six latest distinct periods, taken in descending
            // order of the stored period value. Operations with no period are left out.
            var donemler = app.Db.Kolon("SELECT DISTINCT `hakedis_donemi` FROM `kisirlastirma` " +
                "WHERE `klinik_id` = ? AND `hakedis_donemi` IS NOT NULL ORDER BY `hakedis_donemi` DESC LIMIT 6", k.Id)
                .Select(Cevir.Metin);
            // The queries run once per clinic and period, so the number of database calls grows
            // with the number of clinics times six.
            foreach (var donem in donemler)
            {
                // Operations marked kapsam_disi are excluded from every amount and count in the
                // row.
                var kal = app.Listele("kisirlastirma", new Kosul
                {
                    ["klinik_id"] = k.Id, ["hakedis_donemi"] = donem, ["hakedis_durumu !="] = "kapsam_disi"
                });
                // The amount is the sum of unit prices in the period, before VAT.
                var bedel = kal.Sum(o => o.Ondalik("birim_bedel"));
                // VAT is computed on the period total and rounded to two places. For example, 1000
                // at a rate of 20 gives 200.00.
                var kdv = Pp.Yuvarla(bedel * k.Ondalik("kdv_orani") / 100, 2);
                // The settled amount includes paid operations as well as those that have only
                // entered a settlement, so Ödenen is always a part of Hakedişe giren.
                var hak = kal.Where(o => Pp.M(o["hakedis_durumu"]) is "hakedise_girdi" or "odendi").Sum(o => o.Ondalik("birim_bedel"));
                var ode = kal.Where(o => Pp.M(o["hakedis_durumu"]) == "odendi").Sum(o => o.Ondalik("birim_bedel"));
                // Any status other than bekliyor, hakedise_girdi and odendi still counts in the
                // amount column but in none of the three status columns.
                var bek = kal.Where(o => Pp.M(o["hakedis_durumu"]) == "bekliyor").Sum(o => o.Ondalik("birim_bedel"));
                // A quota of zero or less means no quota is set, and the quota cell shows a dash.
                var kota = k.Tam("aylik_kota");
                toplam += bedel; kdvToplam += kdv; hakedise += hak; odenen += ode; bekleyen += bek;
                // The quota badge shows count against quota as a whole percentage and turns red
                // only when the count exceeds the quota. For example, 12 operations against a
                // quota of 10 are red, while exactly 10 stays green.
                satirlar.Add(new object?[] { Pp.M(k["unvan"]), donem, N(kal.Count),
                    Tr.ParaBicim(bedel), Tr.ParaBicim(kdv), Tr.ParaBicim(hak), Tr.ParaBicim(ode), Tr.ParaBicim(bek),
                    kota <= 0 ? "—" : Ui.Rozet("%" + Tr.SayiKisa(Pp.Oran(kal.Count, kota, 1), 0),
                        kal.Count > kota ? "kirmizi" : "yesil") });
            }
        }
        // The footer row appears only when there is at least one row. It shows the money totals
        // only, leaving the count and period cells blank.
        var gorunum = Ui.Tablo(new[]
            {
                new TabloSutunu("Klinik", false, "1.6*"), new TabloSutunu("Dönem"),
                new TabloSutunu("Adet", Sag: true), new TabloSutunu("Tutar", Sag: true), new TabloSutunu("KDV", Sag: true),
                new TabloSutunu("Hakedişe giren", Sag: true), new TabloSutunu("Ödenen", Sag: true),
                new TabloSutunu("Bekleyen", Sag: true), new TabloSutunu("Kota")
            }, satirlar,
            satirlar.Count > 0 ? new object?[] { "Toplam", "", "", Tr.ParaBicim(toplam), Tr.ParaBicim(kdvToplam),
                Tr.ParaBicim(hakedise), Tr.ParaBicim(odenen), Tr.ParaBicim(bekleyen), "" } : null,
            null, "Klinik operasyonu yok.", true, null, true);
        // The cards repeat the footer totals. Bekleyen turns orange whenever any amount is still
        // waiting.
        return Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Toplam (KDV hariç)", Tr.ParaBicim(toplam), "hesap", "mavi", "Son 6 dönem"),
                Ui.Istatistik("Hakedişe giren", Tr.ParaBicim(hakedise), "fis", "mor"),
                Ui.Istatistik("Ödenen", Tr.ParaBicim(odenen), "para", "yesil"),
                Ui.Istatistik("Bekleyen", Tr.ParaBicim(bekleyen), "saat", bekleyen > 0 ? "turuncu" : "gri")
            }),
            Ui.Kart(gorunum, "Klinik ve dönem bazında hakediş"));
    }

    // ================================================================
    // 7) Sahiplendirme performansı
    // ================================================================

    public static object SahiplendirmePerformans(Uygulama app, SayfaBaglami b)
    {
        // Adoption figures cover a year by default.
        var (bas, bit) = Aralik(b, 365);
        // The application date carries a time, so the bounds are widened to whole days.
        var basvurular = app.Listele("sahiplenme_basvuru", new Kosul { ["tarih >="] = bas + " 00:00:00", ["tarih <="] = bit + " 23:59:59" });
        // Cancelled contracts are excluded from every contract-based figure, including the return
        // rate.
        var sozlesmeler = app.Listele("sahiplendirme", new Kosul { ["tarih >="] = bas, ["tarih <="] = bit, ["durum !="] = "iptal" });
        // Kanal bazlı dönüşüm: onaylanan + sözleşmeye dönüşen.
        var satirlar = basvurular.GroupBy(x => Pp.M(x["kanal"])).Select(g =>
        {
            // The total counts every application from that channel within the period.
            long toplam = g.Count();
            // An application counts as approved when it is marked onaylandi or when any contract
            // in the period refers to it. The contract list is searched again for each
            // application.
            long onay = g.Count(x => Pp.M(x["durum"]) == "onaylandi"
                || sozlesmeler.Any(s => s.Tam("basvuru_id") == x.Id));
            // Both reddedildi and kara_liste count as rejected.
            long red = g.Count(x => Pp.M(x["durum"]) is "reddedildi" or "kara_liste");
            return (IReadOnlyList<object?>)new object?[]
            {
                Etiket(app, "sahiplenme_basvuru", "kanal", g.Key), N(toplam), Pp.Yuzde(onay, toplam, 1), Pp.Yuzde(red, toplam, 1)
            };
        }).ToList();
        // Başvurudan sözleşmeye ortalama gün.
        var gunler = sozlesmeler.Select(s =>
        {
            // Each contract's application is looked up on its own. When no application is found,
            // -1 is returned and later dropped.
            var bv = app.Bul("sahiplenme_basvuru", s.Tam("basvuru_id"));
            // Negative differences are removed by the filter that follows, so they do not affect
            // the average.
            return bv is null ? -1 : Pp.GunFark(bv["tarih"]!, s["tarih"]);
        }).Where(x => x >= 0).ToList();
        var kalislar = sozlesmeler.Select(s =>
        {
            // The admission is looked up up to the end of the contract day, so an admission
            // earlier that same day is still found.
            var giris = app.Db.DegerMetin("SELECT MAX(`tarih_saat`) FROM `kabul` WHERE `hayvan_id` = ? AND `tarih_saat` <= ?",
                s.Tam("hayvan_id"), Pp.M(s["tarih"]) + " 23:59:59");
            // A contract with no earlier admission is dropped from the average stay, not counted
            // as zero.
            return giris == null ? -1 : Pp.GunFark(giris, s["tarih"]);
        }).Where(x => x >= 0).ToList();
        // The return rate is taken over the non-cancelled contracts of the period.
        var iade = sozlesmeler.Count(s => Pp.M(s["durum"]) == "iade_edildi");
        // Follow-up visits are grouped by result for contracts in the period, and visits still
        // marked bekliyor are left out.
        var takip = app.Db.Satirlar(
            "SELECT t.`sonuc`, COUNT(*) AS n FROM `takip_ziyaret` t JOIN `sahiplendirme` s ON s.`id` = t.`sahiplendirme_id` " +
            "WHERE s.`tarih` BETWEEN ? AND ? AND t.`sonuc` <> 'bekliyor' GROUP BY t.`sonuc`", bas, bit);
        // Both average cards fall back to a dash on an empty list, because Average would throw.
        // The rejection-reason table covers only reddedildi, not kara_liste, and groups a blank
        // reason under "Belirtilmemiş".
        return Ui.Dikey(16, Suzgec(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Başvuru", N(basvurular.Count), "kalp", "mavi"),
                Ui.Istatistik("Sahiplendirme", N(sozlesmeler.Count), "onay", "yesil"),
                Ui.Istatistik("Başvurudan sözleşmeye", gunler.Count > 0 ? Tr.SayiKisa((decimal)gunler.Average(), 1) + " gün" : "—", "takvim", "mor", "Ortalama"),
                Ui.Istatistik("Ortalama kalış", kalislar.Count > 0 ? Tr.SayiKisa((decimal)kalislar.Average(), 0) + " gün" : "—", "pati", "turuncu",
                    "İade oranı " + Pp.Yuzde(iade, sozlesmeler.Count, 1))
            }),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Kanal"), new TabloSutunu("Başvuru", Sag: true), new TabloSutunu("Onay", Sag: true),
                    new TabloSutunu("Red", Sag: true)
                }, satirlar, bos: "Dönemde başvuru yok."),
                "Kanal bazında başvurular"),
            Ui.Kolonlar(
                (Dagilim("Red nedenleri", "Neden", basvurular.Where(x => Pp.M(x["durum"]) == "reddedildi")
                    .GroupBy(x => Pp.M(x["red_nedeni"]).Length > 0 ? Pp.M(x["red_nedeni"]) : "Belirtilmemiş").Select(g =>
                        (g.Key, (long)g.Count())), "Reddedilen başvuru yok."), 1),
                (Dagilim("Takip ziyareti sonuçları", "Sonuç", takip.Select(r =>
                    (Etiket(app, "takip_ziyaret", "sonuc", r.Metin("sonuc")), r.Tam("n"))),
                    "Tamamlanmış takip yok."), 1)));
    }

    // ================================================================
    // 8) İhbar yanıt süreleri
    // ================================================================

    public static object IhbarYanit(Uygulama app, SayfaBaglami b)
    {
        // The default window is 90 days.
        var (bas, bit) = Aralik(b);
        // Report times carry a time of day, so the bounds cover whole days.
        var kosul = new Kosul
        {
            ["tarih_saat >="] = bas + " 00:00:00",
            ["tarih_saat <="] = bit + " 23:59:59"
        };
        // An optional scope condition from Pp is merged into the period condition; a null scope
        // leaves the period condition alone.
        var kapsam = Pp.IhbarListeKosul(app);
        if (kapsam is not null) kosul += kapsam;
        // Every count on the page starts from this list. The per-source, per-topic, per-district
        // and per-team tables use the whole list, not only the completed reports.
        var l = app.Listele("ihbar", kosul, "tarih_saat DESC");
        // A report counts as finished when it has a recorded response time or its status is
        // tamamlandi or bulunamadi.
        var tamam = l.Where(i => i.Tam("yanit_suresi_dk") > 0 ||
            Pp.M(i["durum"]) is "tamamlandi" or "bulunamadi").ToList();
        // Aciliyet bazlı hedefe uyum.
        var hedefSatirlar = new[] { "acil", "yuksek", "normal" }.Select(a =>
        {
            // Only the three urgency levels listed are shown, and only finished reports with a
            // positive duration count in a group.
            var grup = tamam.Where(i => Pp.M(i["aciliyet"]) == a && i.Tam("yanit_suresi_dk") > 0).ToList();
            // A response counts as on target when it is at or below the target. For example, with
            // a 30-minute target, durations of 20, 30 and 45 give 2 of 3.
            var uyum = grup.Count(i => i.Tam("yanit_suresi_dk") <= Pp.HedefDakika(app, a));
            return (IReadOnlyList<object?>)new object?[]
            {
                Etiket(app, "ihbar", "aciliyet", a), N(Pp.HedefDakika(app, a)) + " dk",
                N(grup.Count), Pp.Yuzde(uyum, grup.Count, 1)
            };
        }).ToList();
        // The open-report card counts statuses found in Pp.AcikIhbar. Kirilim is a local function
        // declared after this return statement, which C# allows.
        return Ui.Dikey(16, Suzgec(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("İhbar", N(l.Count), "telefon", "mavi"),
                Ui.Istatistik("Ortalama yanıt", SureMetni(OrtYanit(tamam.Where(i => i.Tam("yanit_suresi_dk") > 0))), "saat", "turuncu"),
                Ui.Istatistik("Bulunamadı", Pp.Yuzde(l.Count(i => Pp.M(i["durum"]) == "bulunamadi"), l.Count, 1), "ara", "gri"),
                Ui.Istatistik("Açık", N(l.Count(i => Pp.AcikIhbar.Contains(Pp.M(i["durum"])))), "uyari", "kirmizi")
            }),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Aciliyet"), new TabloSutunu("Hedef", Sag: true), new TabloSutunu("Tamamlanan", Sag: true),
                    new TabloSutunu("Hedefe uyum", Sag: true)
                }, hedefSatirlar, bos: "Kayıt bulunamadı."),
                "Aciliyet hedefine uyum"),
            Ui.Kolonlar(
                (Kirilim("Kaynağa göre", "Kaynak", i => Etiket(app, "ihbar", "kaynak", Pp.M(i["kaynak"]))), 1),
                (Kirilim("Konuya göre", "Konu", i => Etiket(app, "ihbar", "konu", Pp.M(i["konu"]))), 1)),
            Ui.Kolonlar(
                (Kirilim("Mahalleye göre", "Mahalle", i => Pp.M(i["mahalle"]).Length > 0 ? Pp.M(i["mahalle"]) : "—"), 1),
                (Kirilim("Ekibe göre", "Ekip / personel", i => Pp.KullaniciAd(app, i["atanan_personel"])), 1)));

        // Kirilim groups the whole report list by the given key, largest group first. Average and
        // longest response use only reports with a positive duration, while the not-found share is
        // taken over the whole group.
        UIElement Kirilim(string baslik, string sutun, Func<Kayit, string> anahtar)
        {
            // The key function is run for each report, so label lookups such as user names happen
            // once per report.
            var satirlar = l.GroupBy(anahtar).OrderByDescending(g => g.Count()).Select(g =>
            {
                // A group with no timed reports gets 0 for both average and maximum, which
                // SureMetni shows as a dash.
                var sureli = g.Where(i => i.Tam("yanit_suresi_dk") > 0).ToList();
                // The maximum duration is formatted the same way as the average, switching to
                // hours from 120 minutes.
                return (IReadOnlyList<object?>)new object?[]
                {
                    g.Key, N(g.Count()), SureMetni(OrtYanit(sureli)), SureMetni(sureli.Count > 0 ? sureli.Max(i => i.Tam("yanit_suresi_dk")) : 0),
                    Pp.Yuzde(g.Count(i => Pp.M(i["durum"]) == "bulunamadi"), g.Count(), 1)
                };
            }).ToList();
            // Each breakdown becomes a titled card, so two can sit side by side in Ui.Kolonlar.
            return Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu(sutun), new TabloSutunu("İhbar", Sag: true),
                    new TabloSutunu("Ort. yanıt", Sag: true), new TabloSutunu("En uzun", Sag: true),
                    new TabloSutunu("Bulunamadı", Sag: true)
                }, satirlar, bos: "İhbar yok."), baslik);
        }
    }

    // ================================================================
    // 9) Stok tüketim raporu
    // ================================================================

    public static object StokTuketim(Uygulama app, SayfaBaglami b)
    {
        // Stock figures default to the last 30 days.
        var (bas, bit) = Aralik(b, 30);
        // Dönem içindeki kullanım ve fire çıkışları, kart bazında.
        var tuketim = app.Db.Satirlar("SELECT s.`id`, s.`ad`, s.`kategori`, s.`birim`, " +
            "SUM(k.`miktar`) AS m, SUM(k.`tutar`) AS t FROM `stok_hareket_kalem` k " +
            "JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` JOIN `stok_kart` s ON s.`id` = k.`stok_kart_id` " +
            "WHERE h.`hareket_turu` IN ('kullanim_cikis','fire_imha') AND h.`tarih` BETWEEN ? AND ? " +
            "GROUP BY s.`id` ORDER BY t DESC", bas, bit);
        // Intake is summed by movement type. The count is of distinct movements, not of lines, so
        // a receipt with several items counts once. The result is keyed by type for the lookups
        // further down.
        var giris = app.Db.Satirlar("SELECT h.`hareket_turu`, SUM(k.`tutar`) AS t, COUNT(DISTINCT h.`id`) AS n " +
            "FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` " +
            "WHERE h.`hareket_turu` IN ('satin_alma_giris','bagis_giris') AND h.`tarih` BETWEEN ? AND ? " +
            "GROUP BY h.`hareket_turu`", bas, bit).ToDictionary(r => r.Metin("hareket_turu"), r => r);
        // Critical items are active cards with a positive threshold and current stock below it. A
        // null stock is treated as 0 and so counts as below the threshold.
        var kritik = app.Listele("stok_kart", new Kosul { { "aktif", 1 }, "`kritik_stok` > 0 AND COALESCE(`mevcut_stok`,0) < `kritik_stok`" }, "ad ASC");
        // Yakın SKT'li ürünler.
        var sinir = Pp.GunEkle(Tr.Bugun(), Pp.AyarGun(app, "skt_uyari_gun", 60));
        // Each row holds the product, lot, expiry badge and remaining quantity for one lot that
        // expires within the warning window.
        var sktler = new List<object?[]>();
        // Cards are preselected by their nearest expiry, then each lot is checked on its own. Lots
        // with no expiry date or one beyond the limit are skipped. An expiry already before today
        // is red; one still ahead is yellow.
        foreach (var k in app.Listele("stok_kart", new Kosul { ["aktif"] = 1, ["en_yakin_skt <="] = sinir }, "en_yakin_skt ASC"))
            foreach (var l in Pp.Lotlar(app, k.Id).Where(l => l.Skt.Length > 0 && string.CompareOrdinal(l.Skt, sinir) <= 0))
                sktler.Add(new object?[] { Pp.M(k["ad"]), l.LotNo.Length > 0 ? l.LotNo : "—",
                    Ui.Rozet(Tr.TarihBicim(l.Skt), string.CompareOrdinal(l.Skt, Tr.Bugun()) < 0 ? "kirmizi" : "sari"),
                    Tr.SayiKisa(l.Kalan, 2) + " " + Pp.M(k["birim"]) });
        // Mama yeterliliği için günlük ihtiyaç.
        var ihtiyac = Pp.GunlukMamaIhtiyaci(app);
        // The cost column shows money only when Pp.MaliyetGorur allows it; otherwise it shows a
        // dash.
        var satirlar = tuketim.Select(k => (IReadOnlyList<object?>)new object?[]
        {
            k.Metin("ad"), Etiket(app, "stok_kart", "kategori", k.Metin("kategori")),
            Tr.SayiKisa(k["m"], 2) + " " + k.Metin("birim"),
            Pp.MaliyetGorur(app) ? Tr.ParaBicim(k["t"]) : "—"
        }).ToList();
        // A movement type with no rows in the period leaves its variable null, and the card shows
        // a dash.
        giris.TryGetValue("bagis_giris", out var bagis); giris.TryGetValue("satin_alma_giris", out var satin);
        // The consumption card shows the total cost when costs may be seen and the number of
        // consumed products otherwise. The food-supply card shows a dash for a species when
        // Pp.MamaYeterlilik returns no decimal.
        return Ui.Dikey(16, Suzgec(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Tüketim", Pp.MaliyetGorur(app) ? Tr.ParaBicim(tuketim.Sum(r => Cevir.Ondalik(r["t"]))) : N(tuketim.Count) + " ürün", "kutu", "mavi"),
                Ui.Istatistik("Satın alma", satin == null ? "—" : Tr.ParaBicim(satin["t"]), "sepet", "yesil", satin == null ? null : N(satin.Tam("n")) + " fiş"),
                Ui.Istatistik("Bağış girişi", bagis == null ? "—" : N(bagis.Tam("n")) + " fiş", "kalp", "pembe", "Bağışlar maliyete girmez"),
                Ui.Istatistik("Mama yeterliliği", "Köpek " + (Pp.MamaYeterlilik(app, "kopek", ihtiyac) is decimal ky ? Tr.SayiKisa(ky, 0) : "—") +
                    " · kedi " + (Pp.MamaYeterlilik(app, "kedi", ihtiyac) is decimal kt ? Tr.SayiKisa(kt, 0) : "—") + " gün", "yemek", "turuncu")
            }),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Ürün"), new TabloSutunu("Kategori"),
                    new TabloSutunu("Tüketim", Sag: true), new TabloSutunu("Tutar", Sag: true)
                }, satirlar, bos: "Dönemde tüketim yok."),
                "Ürün bazında tüketim (kullanım + fire)"),
            Ui.Kolonlar(
                (Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Ürün"), new TabloSutunu("Mevcut", Sag: true), new TabloSutunu("Kritik", Sag: true) },
                    kritik.Select(k => (IEnumerable<object?>)new object?[] { Ui.Baglanti(Pp.M(k["ad"]), () => Gezgin.Ac("stok_kart", k.Id)),
                        Tr.SayiKisa(k["mevcut_stok"], 2), Tr.SayiKisa(k["kritik_stok"], 2) }).ToList(), bos: "Kritik stok altında ürün yok."),
                    "Kritik stok altındakiler"), 1),
                (Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Ürün"), new TabloSutunu("Lot"), new TabloSutunu("SKT"), new TabloSutunu("Kalan", Sag: true) },
                    sktler.Cast<IEnumerable<object?>>(), bos: "Yakın SKT'li lot yok."),
                    Pp.N(Pp.AyarGun(app, "skt_uyari_gun", 60)) + " gün içinde SKT'si dolacak lotlar"), 1)));
    }

    // ================================================================
    // 10) Hayvan başı maliyet
    // ================================================================

    public static object Maliyet(Uygulama app, SayfaBaglami b)
    {
        // Costs default to the last 30 days.
        var (bas, bit) = Aralik(b, 30);
        // Stays are loaded once and reused for the period figure and for all six monthly trend
        // figures.
        var konaklamalar = Pp.Konaklamalar(app);
        // The result supplies the category amounts, animal-days, stock total, settlement amount,
        // daily cost and donation value shown below.
        var m = Pp.Maliyet(app, bas, bit, konaklamalar);
        // The per-animal-day figure is shown only when there are animal-days; otherwise a dash
        // avoids a division by zero.
        var satirlar = m.Kategori.Select(kv => (IReadOnlyList<object?>)new object?[]
        {
            Etiket(app, "stok_kart", "kategori", kv.Key), Tr.ParaBicim(kv.Value),
            m.HayvanGun > 0 ? Tr.ParaBicim(Pp.Yuvarla(kv.Value / m.HayvanGun, 2)) : "—"
        }).ToList();
        // The clinic settlement row is added only when its amount is positive. The footer total
        // includes it either way.
        if (m.Hakedis > 0)
            satirlar.Add(new object?[] { "Klinik hakedişi (KDV dahil)", Tr.ParaBicim(m.Hakedis),
                m.HayvanGun > 0 ? Tr.ParaBicim(Pp.Yuvarla(m.Hakedis / m.HayvanGun, 2)) : "—" });
        // Son 6 ayın günlük trendi.
        var trend = Pp.SonAylar(6).Select(a =>
        {
            // The month runs from the given date to that date plus one month minus one day. For a
            // date on the first of a month, this is that month's last day.
            var s = Pp.T(a); var e = Pp.T(a.AddMonths(1).AddDays(-1));
            // The current month ends today, so days that have not happened yet are not counted.
            if (string.CompareOrdinal(e, Tr.Bugun()) > 0) e = Tr.Bugun();
            // Pp.Maliyet is called once per month, so the trend makes six extra cost calculations.
            return (Pp.AyEtiketi(a), (double)Pp.Maliyet(app, s, e, konaklamalar).Gunluk);
        }).ToList();
        // The footer adds stock consumption and the settlement amount. Its last cell is the
        // overall daily cost, not a sum of the category rows.
        return Ui.Dikey(16, Suzgec(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Hayvan başı günlük", Tr.ParaBicim(m.Gunluk), "para", "yesil"),
                Ui.Istatistik("Hayvan-gün", N(m.HayvanGun), "pati", "mavi"),
                Ui.Istatistik("Stok tüketimi", Tr.ParaBicim(m.StokToplam), "kutu", "turuncu"),
                Ui.Istatistik("Klinik hakedişi", Tr.ParaBicim(m.Hakedis), "hesap", "mor",
                    "Bağış değeri " + Tr.ParaBicim(m.BagisDegeri))
            }),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Kalem"), new TabloSutunu("Tutar", Sag: true),
                    new TabloSutunu("Hayvan-gün başı", Sag: true)
                }, satirlar,
                new object?[] { "Toplam", Tr.ParaBicim(m.StokToplam + m.Hakedis), Tr.ParaBicim(m.Gunluk) },
                bos: "Dönemde maliyet kaydı yok."),
                "Kategori kırılımı"),
            Ui.Kart(Ui.CubukGrafik(trend, "para", 180, "ana"), "Son 6 ay hayvan başı günlük maliyet"),
            Ui.Ipucu("Formül: (kullanım çıkışı tutarı + klinik hakediş genel toplamı) / hayvan-gün. " +
                "Bağış girişleri birim fiyatsız olduğundan maliyete girmez, ortalama maliyetle 'bağış değeri' olarak gösterilir."));
    }
}
