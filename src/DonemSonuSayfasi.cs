/*
 * Builds a two-tab period-end page: an official statistics and activity report for a date range
 * and facility, and a per-clinic settlement table for a monthly period. Ciz picks the tab and
 * delegates to Istatistik or Hakedis, which read their filters from the page context's parameters,
 * compute figures through Pp, and draw the result. Every filter control writes its choice back
 * into b.Parametreler and calls b.Yenile, so the page is always redrawn from parameters and never
 * from control state. The statistics tab can export the same species-by-sex rows to Excel and PDF
 * through Satirlar. The settlement tab can create settlement records and mark them paid.
 */
namespace PatiPusula;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

/// <summary>
/// Resmi istatistik/faaliyet raporu ve klinik hakediş cetveli.
/// </summary>
public static class DonemSonuSayfasi
{
    /// <summary>
    /// Shorthand that forwards every call to Pp.M, so the many M(...) calls below stay short.
    /// </summary>
    private static string M(object x) => Pp.M(x);

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // An explicit sekme parameter wins. Otherwise, a page opened from a klinik record starts
        // on the settlement tab and any other page starts on statistics.
        var sekme = b.Al("sekme") ?? (b.Varlik == "klinik" ? "hakedis" : "istatistik");
        if (Pp.SafRol(app) == "klinik")
        { sekme = "hakedis"; }
        var bolme = Ui.Segment(new[]
        {
            ("Resmi istatistik", sekme == "istatistik", (Action)(() => { Sekme(b, "istatistik"); })),
            ("Klinik hakediş", sekme == "hakedis", (Action)(() => { Sekme(b, "hakedis"); })),
        });
        return Ui.Dikey(16,
            Pp.SafRol(app) == "klinik" ? null : bolme,
            sekme == "hakedis" ? Hakedis(app, b) : Istatistik(app, b));
    }

    /// <summary>
    /// Switching tabs keeps only the date range and facility filter (bas, bit, tesis) and drops
    /// everything else, such as klinik or donem, before setting the new tab and redrawing.
    /// </summary>
    private static void Sekme(SayfaBaglami b, string s)
    {
        // ToList takes a snapshot before Clear; a deferred Where would otherwise enumerate the
        // already-cleared dictionary and restore nothing.
        var sakla = b.Parametreler.Where(kv => kv.Key == "bas" || kv.Key == "bit" || kv.Key == "tesis").ToList();
        b.Parametreler.Clear();
        foreach (var kv in sakla) { b.Parametreler[kv.Key] = kv.Value; }
        b.Parametreler["sekme"] = s;
        b.Yenile();
    }

    // ---------------------------------------------------------------
    /// <summary>Dönem filtreleri.</summary>
    public static (string Bas, string Bit) Donem(SayfaBaglami b)
    {
        // First day of the previous month. AddMonths rolls the year back, so in January this gives
        // December of the prior year.
        var gecenAy = new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1).AddMonths(-1);
        // A missing or unparsable bas falls back to the first day of last month, and bit falls
        // back to the day before the first of this month, i.e. the last day of last month.
        var bas = Alan.TarihCoz(M(b.Al("bas"))) ?? Pp.T(gecenAy);
        var bit = Alan.TarihCoz(M(b.Al("bit")))
            ?? Pp.T(gecenAy.AddMonths(1).AddDays(-1));
        // The two strings are compared ordinally. If the end sorts before the start they are
        // swapped, so callers get the ordinally smaller value first.
        return string.CompareOrdinal(bit, bas) < 0 ? (bit, bas) : (bas, bit);
    }

    // ---------------------------------------------------------------
    // İstatistik / faaliyet raporu
    // ---------------------------------------------------------------
    private static UIElement Istatistik(Uygulama app, SayfaBaglami b)
    {
        var (bas, bit) = Donem(b);
        // A tesis value of 0 is treated as no facility filter (see the tesis > 0 checks below).
        var tesis = b.AlTam("tesis");
        var s = Pp.DonemIstatistik(app, bas, bit, tesis);

        // ---- Filtreler

        var (basG, bitG) = (Ui.Tarih(null, Cevir.Tarih(bas)), Ui.Tarih(null, Cevir.Tarih(bit)));
        basG.Width = 150;
        bitG.Width = 150;

        // Facilities are listed in kod order. No value is preselected when tesis is 0, so the
        // placeholder "Tüm tesisler" shows.
        var tesisAlani = Ui.Secim(null, app.Listele("tesis", new Kosul(), "kod ASC")
            .Select(t => new SecimOgesi(t.Id.ToString(Pp.Inv), M(t["ad"]))),
            tesis > 0 ? tesis.ToString(Pp.Inv) : null, "Tüm tesisler");
        tesisAlani.Width = 240;

        // The Show button applies all three filters at once. An empty date picker keeps the
        // current bas or bit instead of clearing it.
        var goster = Ui.Buton("Göster", "ana", "filtre", () =>
        {
            b.Parametreler["bas"] = basG.Deger is DateTime bd ? Pp.T(bd) : bas;
            b.Parametreler["bit"] = bitG.Deger is DateTime bt ? Pp.T(bt) : bit;
            b.Parametreler["tesis"] = tesisAlani.SeciliDeger;
            b.Parametreler["sekme"] = "istatistik";
            b.Yenile();
        });

        var aylar = new WrapPanel();
        // Quick buttons for the months from Pp.SonAylar(4). Each sets bas to d and bit to one day
        // before the same day next month, which spans the whole month when d is a first-of-month.
        // They leave tesis untouched, so the facility filter survives.
        foreach (var ay in Pp.SonAylar(4))
        {
            var d = ay;
            var dugme = Ui.Buton(Tr.AyAdi(d.Month) + " " + d.Year.ToString(Pp.Inv),
                "hayalet", null, () =>
                {
                    b.Parametreler["bas"] = Pp.T(d);
                    b.Parametreler["bit"] = Pp.T(d.AddMonths(1).AddDays(-1));
                    b.Parametreler["sekme"] = "istatistik";
                    b.Yenile();
                });
            dugme.Margin = new Thickness(0, 0, 6, 6);
            aylar.Children.Add(dugme);
        }

        var filtre = new WrapPanel();
        // Filter controls are laid out in a wrapping row with a uniform right and bottom gap.
        foreach (UIElement e in new UIElement[] { basG, bitG, tesisAlani, goster })
        {
            if (e is FrameworkElement f) { f.Margin = new Thickness(0, 0, 10, 8); }
            filtre.Children.Add(e);
        }

        // ---- Tablo 3: tür × cinsiyet

        var cinsiyetli = TurCinsiyetTablosu(s);

        // ---- Giriş / çıkış türleri

        var giris = app.Varlik("kabul").Alanlar["giris_turu"].Secenekler.Select(kv =>
            (object[])[kv.Value, Pp.N(s.GirisTurleri.TryGetValue(kv.Key, out var n) ? n : 0)]).ToList();
        var cikis = app.Varlik("cikis").Alanlar["cikis_turu"].Secenekler.Select(kv =>
            (object[])[kv.Value, Pp.N(s.CikisTurleri.TryGetValue(kv.Key, out var n) ? n : 0)]).ToList();

        // Sterilisation rows cover only dogs and cats, with female and male counts each defaulting
        // to 0 when the key is missing.
        var kis = new List<object[]>();
        foreach (var dk in new[] { "kopek", "kedi" })
        {
            kis.Add(new object[]
            {
                Pp.TurAdlari[dk],
                Pp.N(s.Kisirlastirma.TryGetValue((dk, "disi"), out var d) ? d : 0),
                Pp.N(s.Kisirlastirma.TryGetValue((dk, "erkek"), out var e2) ? e2 : 0),
            });
        }

        // Unlike entries and exits, vaccine rows are kept only for options that have a recorded
        // dose in the period, so the table can be empty and then shows its bos text.
        var asi = app.Varlik("asi_uygulama").Alanlar["asi_turu"].Secenekler
            .Where(kv => s.AsiDozlari.ContainsKey(kv.Key))
            .Select(kv => (object[])[kv.Value, Pp.N(s.AsiDozlari[kv.Key])]).ToList();

        // These totals come from s.Toplam over the whole dictionaries. The cards, tables and
        // consistency banner below use them, not sums of the rows shown.
        var toplam = s.Toplam(s.Giris);
        var ciktiTop = s.Toplam(s.Cikis);

        // ---- Dışa aktarma

        var pdf = Ui.Buton("Resmi yazı eki (PDF)", "ana", "pdf", () => Pdf(app, s));
        var excel = Ui.Buton("Excel", "ikincil", "excel", () => Excel(app, s));

        // The banner's wording is driven only by s.Tutarli. The figures in the success text are
        // shown for reference and are not recomputed here.
        return Ui.Dikey(16,
            filtre,
            aylar,

            s.Tutarli
                ? Ui.Uyari("Tutarlılık kontrolü geçti: dönem başı " + Pp.N(s.Toplam(s.BasMevcut)) + " + giriş " + Pp.N(toplam) + " − çıkış " + Pp.N(ciktiTop) + " = dönem sonu " + Pp.N(s.Toplam(s.SonMevcut)) + ".", "basari")
                : Ui.Uyari("Tutarlılık kontrolü tutmadı: dönem başı + giriş − çıkış ≠ dönem sonu. Kabul ve çıkış tarihlerini denetleyin.", "hata"),

            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Giriş", Pp.N(toplam), "giris", "mavi", "Tekrar giriş " + Pp.N(s.TekrarGiris) + " (" + Pp.Yuzde(s.TekrarGiris, toplam, 1) + ")"),
                Ui.Istatistik("Çıkış", Pp.N(ciktiTop), "cikis", "yesil", "Sahiplendirme " + Pp.N(s.Sahiplendirme)),
                Ui.Istatistik("Ölüm / ötanazi", Pp.N(s.Olum) + " / " + Pp.N(s.Otanazi), "kalkan", s.Olum + s.Otanazi > 0 ? "kirmizi" : "gri", "İlk 30 gün ölüm %" + Tr.SayiKisa(s.Ilk30OlumOrani, 1)),
                Ui.Istatistik("Kısırlaştırma", Pp.N(s.Kisirlastirma.Values.Sum()), "makas", "mor", "Aşı / parazit dozu " + Pp.N(s.AsiDozlari.Values.Sum())),
            }, minGenislik: 200),

            Ui.Kart(Ui.GenisTablo(cinsiyetli), "Mevcut ve hareket (tür × cinsiyet) · " + Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit),
                Ui.Yatay(8, excel, pdf)),

            Ui.Kolonlar((Ui.Kart(Ui.Tablo(new[] { (TabloSutunu)"Giriş türü", new TabloSutunu("Sayı") },
                    giris, new object[] { "Toplam", Pp.N(toplam) }), "Giriş türleri"), 1),
                (Ui.Kart(Ui.Tablo(new[] { (TabloSutunu)"Çıkış türü", new TabloSutunu("Sayı") },
                    cikis, new object[] { "Toplam", Pp.N(ciktiTop) }), "Çıkış türleri"), 1)),

            Ui.Kolonlar((Ui.Kart(Ui.Tablo(new[] { (TabloSutunu)"Tür", new TabloSutunu("Dişi"), new TabloSutunu("Erkek") },
                    kis), "Kısırlaştırma"), 1),
                (Ui.Kart(Ui.Tablo(new[] { (TabloSutunu)"Aşı / uygulama", new TabloSutunu("Sayı") }, asi,
                    bos: "Dönemde uygulama yok."), "Aşı ve parazit dozları"), 1))
        );
    }

    /// <summary>
    /// Builds one row per species and sex in Pp.TurSirasi × Pp.CinsiyetSirasi order, with missing
    /// dictionary keys read as 0. A row whose four values are all 0 is skipped. The footer totals
    /// come from s.Toplam, so they are independent of which rows were skipped.
    /// </summary>
    private static UIElement TurCinsiyetTablosu(Pp.DonemIstatistigi s)
    {
        var sutunlar = new List<TabloSutunu> { new TabloSutunu("Tür / cinsiyet", false, "1.6*") };
        foreach (var baslik in new[] { "Dönem başı", "Giriş", "Çıkış", "Dönem sonu" }) { sutunlar.Add(new TabloSutunu(baslik)); }
        var satirlar = new List<object[]>();
        foreach (var t in Pp.TurSirasi)
        foreach (var c in Pp.CinsiyetSirasi)
        {
            long Deger(Dictionary<(string Tur, string Cinsiyet), long> d) => d.TryGetValue((t, c), out var n) ? n : 0;
            var basMevcut = Deger(s.BasMevcut);
            var giris = Deger(s.Giris);
            var cikis = Deger(s.Cikis);
            var sonMevcut = Deger(s.SonMevcut);
            if (new[] { basMevcut, giris, cikis, sonMevcut }.All(x => x == 0)) { continue; }
            satirlar.Add(new object[] { Pp.TurAdlari[t] + " · " + Pp.CinsiyetAdlari[c].ToLowerInvariant(),
                Pp.N(basMevcut), Pp.N(giris), Pp.N(cikis), Pp.N(sonMevcut) });
        }
        return Ui.Tablo(sutunlar, satirlar,
            new object[] { "Toplam", Pp.N(s.Toplam(s.BasMevcut)), Pp.N(s.Toplam(s.Giris)), Pp.N(s.Toplam(s.Cikis)), Pp.N(s.Toplam(s.SonMevcut)) },
            bos: "Dönemde kayıt yok.");
    }

    /// <summary>Excel/PDF çıktıları tabloyla aynı satırları kullanır.</summary>
    private static List<IReadOnlyList<string>> Satirlar(Pp.DonemIstatistigi s)
    {
        var satirlar = new List<IReadOnlyList<string>>();
        foreach (var t in Pp.TurSirasi)
        foreach (var c in Pp.CinsiyetSirasi)
        {
            long Deger(Dictionary<(string Tur, string Cinsiyet), long> d) => d.TryGetValue((t, c), out var n) ? n : 0;
            var basMevcut = Deger(s.BasMevcut);
            var giris = Deger(s.Giris);
            var cikis = Deger(s.Cikis);
            var sonMevcut = Deger(s.SonMevcut);
            if (new[] { basMevcut, giris, cikis, sonMevcut }.All(x => x == 0)) { continue; }
            satirlar.Add(new[]
            {
                Pp.TurAdlari[t] + " · " + Pp.CinsiyetAdlari[c].ToLowerInvariant(),
                Pp.N(basMevcut), Pp.N(giris), Pp.N(cikis), Pp.N(sonMevcut),
            });
        }
        return satirlar;
    }

    private static void Excel(Uygulama app, Pp.DonemIstatistigi s)
    {
        // Each string row is widened to a list of objects so the extra summary rows can be
        // appended to the same list.
        var veri = Satirlar(s).Select(r => (IReadOnlyList<object>)r.Cast<object>().ToList()).ToList();
        veri.Add(new object[] { "Toplam", Pp.N(s.Toplam(s.BasMevcut)), Pp.N(s.Toplam(s.Giris)),
            Pp.N(s.Toplam(s.Cikis)), Pp.N(s.Toplam(s.SonMevcut)) });
        // The summary rows are padded with empty strings to the five header columns. The death row
        // puts deaths under the second column and euthanasia under the third.
        veri.Add(new object[] { "Kısırlaştırma", Pp.N(s.Kisirlastirma.Values.Sum()), "", "", "" });
        veri.Add(new object[] { "Ölüm / ötanazi", Pp.N(s.Olum), Pp.N(s.Otanazi), "", "" });
        // The file name embeds the period bounds, so exports of different periods do not share a
        // name.
        DisaAktar.Tablo(app, "resmi-istatistik-" + s.Bas + "-" + s.Bit, "İstatistik",
            new[] { "Tür / cinsiyet", "Dönem başı", "Giriş", "Çıkış", "Dönem sonu" }, veri);
    }

    public static void Pdf(Uygulama app, Pp.DonemIstatistigi s)
    {
        // The header names the facility only when the statistics were computed for one (TesisId >
        // 0).
        var isyeri = s.TesisId > 0 ? app.GorunumAdi("tesis", s.TesisId) : "Tüm tesisler";
        var y = BelgeServisi.Yazici(app, "Faaliyet ve istatistik raporu",
            Tr.TarihBicim(s.Bas) + " – " + Tr.TarihBicim(s.Bit) + " · " + isyeri,
            null, DateTime.Today);

        y.Bolum("Mevcut ve hareket (tür × cinsiyet)");
        // The index array marks columns 1–4, the four count columns, and the footer repeats the
        // s.Toplam totals used on screen.
        y.Tablo(new[] { "Tür / cinsiyet", "Dönem başı", "Giriş", "Çıkış", "Dönem sonu" },
            Satirlar(s), new[] { 1, 2, 3, 4 },
            new[] { "Toplam", Pp.N(s.Toplam(s.BasMevcut)), Pp.N(s.Toplam(s.Giris)),
                Pp.N(s.Toplam(s.Cikis)), Pp.N(s.Toplam(s.SonMevcut)) });
        y.Not(s.Tutarli
            ? "Tutarlılık kontrolü: dönem başı + giriş − çıkış = dönem sonu (tutarlı)."
            : "UYARI: tutarlılık kontrolü tutmadı.");

        // Entry and exit types print side by side. As on screen, every option of each field is
        // listed, with 0 when it has no count.
        y.IkiSutun(sol =>
        {
            sol.Bolum("Giriş türleri");
            sol.Tablo(new[] { "Giriş türü", "Sayı" },
                app.Varlik("kabul").Alanlar["giris_turu"].Secenekler.Select(kv =>
                    new[] { kv.Value, Pp.N(s.GirisTurleri.TryGetValue(kv.Key, out var n) ? n : 0) }).ToList(), new[] { 1 });
        },
        sag =>
        {
            sag.Bolum("Çıkış türleri");
            sag.Tablo(new[] { "Çıkış türü", "Sayı" },
                app.Varlik("cikis").Alanlar["cikis_turu"].Secenekler.Select(kv =>
                    new[] { kv.Value, Pp.N(s.CikisTurleri.TryGetValue(kv.Key, out var n) ? n : 0) }).ToList(), new[] { 1 });
        });

        y.Bolum("Sağlık hizmetleri");
        // Sterilisation is printed as female / male for dogs and cats, defaulting to 0. Vaccine
        // doses list only recorded types, joined by commas, and the line is empty when there are
        // none.
        y.TanimTablosu(new[]
        {
            ("Kısırlaştırma (dişi köpek / erkek köpek)", Pp.N(s.Kisirlastirma.TryGetValue(("kopek", "disi"), out var kd) ? kd : 0)
                + " / " + Pp.N(s.Kisirlastirma.TryGetValue(("kopek", "erkek"), out var ke) ? ke : 0)),
            ("Kısırlaştırma (dişi kedi / erkek kedi)", Pp.N(s.Kisirlastirma.TryGetValue(("kedi", "disi"), out var kf) ? kf : 0)
                + " / " + Pp.N(s.Kisirlastirma.TryGetValue(("kedi", "erkek"), out var kg) ? kg : 0)),
            ("Aşı / parazit dozu", string.Join(", ", s.AsiDozlari.Select(kv =>
                app.Goster("asi_uygulama", "asi_turu", kv.Key) + " " + Pp.N(kv.Value)))),
            ("Ölüm / ötanazi", Pp.N(s.Olum) + " / " + Pp.N(s.Otanazi)),
            ("İlk 30 günde ölüm oranı", "%" + Tr.SayiKisa(s.Ilk30OlumOrani, 1)),
            ("Sahiplendirme", Pp.N(s.Sahiplendirme)),
            ("Tekrar giriş", Pp.N(s.TekrarGiris)),
            ("İhbar (tamamlanan)", Pp.N(s.IhbarSayisi) + " (" + Pp.N(s.IhbarTamamlanan) + ")"),
        });

        y.Not("5199 sayılı Hayvanları Koruma Kanunu kapsamında tutulan kayıtlardan üretilmiştir. Ölüm ve ötanazi kayıtları hekim kararlıdır ve programda silinemez.");
        y.Imzalar("Hazırlayan", "Sorumlu veteriner hekim", "Müdür");
        DisaAktar.Pdf(app, y, "faaliyet-istatistik-" + s.Bas + "-" + s.Bit);
    }

    // ---------------------------------------------------------------
    // Hakediş
    // ---------------------------------------------------------------
    private static UIElement Hakedis(Uygulama app, SayfaBaglami b)
    {
        // Only active clinics are offered. Pp.KlinikListeKosul can narrow the list further, and a
        // null result means no extra condition.
        var kosul = new Kosul { ["aktif"] = 1 };
        var ekKosul = Pp.KlinikListeKosul(app);
        if (ekKosul != null) { kosul += ekKosul; }
        var klinik = app.Listele("klinik", kosul, "unvan ASC");
        if (klinik.Count == 0)
        {
            return Ui.Bos("Aktif protokollü klinik yok.", "saglik",
                PpArayuz.YeniDugme(app, "klinik", "Klinik ekle", "ekle", null, "ana"));
        }
        // Clinic choice order: the klinik parameter, else the klinik record the page was opened
        // on, else the first clinic by unvan. For example, with no parameter on klinik record 7,
        // id 7 is used, but if 7 is not in the active list the first clinic wins.
        var klinikId = b.AlTam("klinik");
        if (klinikId == 0 && b.Varlik == "klinik" && b.Id is long acikKlinik) { klinikId = acikKlinik; }
        if (klinik.All(k => k.Id != klinikId)) { klinikId = klinik[0].Id; }

        var gecenAy = new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1).AddMonths(-1).ToString("yyyy-MM", Pp.Inv);
        var donem = M(b.Al("donem"));
        if (donem.Length != 7) { donem = gecenAy; }

        var o = Pp.HakedisHesapla(app, klinikId, donem);

        var klinikSecim = Ui.Secim(null,
            klinik.Select(k => new SecimOgesi(k.Id.ToString(Pp.Inv), M(k["unvan"]))),
            klinikId.ToString(Pp.Inv));
        klinikSecim.Width = 300;
        // Changing the clinic clears all parameters and keeps the current period.
        klinikSecim.Degisti += (_, _) =>
        {
            b.Parametreler.Clear();
            b.Parametreler["sekme"] = "hakedis";
            b.Parametreler["klinik"] = Cevir.Tam(klinikSecim.SeciliDeger).ToString(Pp.Inv);
            b.Parametreler["donem"] = donem;
            b.Yenile();
        };

        // The period picker offers the last six months in reverse of Pp.SonAylar order. A current
        // period outside that range is put at the top so it can still be shown as selected.
        var donemler = Pp.SonAylar(6).Select(a => a.ToString("yyyy-MM", Pp.Inv)).Reverse().ToList();
        if (!donemler.Contains(donem)) { donemler.Insert(0, donem); }
        var donemSecim = Ui.Secim(null,
            donemler.Select(d => new SecimOgesi(d, Tr.AyAdi(int.Parse(d[5..], Pp.Inv)) + " " + d[..4])), donem);
        donemSecim.Width = 170;
        donemSecim.Degisti += (_, _) =>
        {
            b.Parametreler.Clear();
            b.Parametreler["sekme"] = "hakedis";
            b.Parametreler["klinik"] = klinikId.ToString(Pp.Inv);
            // If nothing is selected, the current period is kept.
            b.Parametreler["donem"] = donemSecim.SeciliDeger ?? donem;
            b.Yenile();
        };

        // ---- Satırlar

        var satirlar = o.Satirlar.Select((s, i) =>
        {
            var rozet = new WrapPanel();
            // Rozet is a local function, so it can be called above its declaration. Each call adds
            // one badge to this row's panel.
            if (s.KotaAsimi) { Rozet("Kota aşımı", "turuncu"); }
            if (s.Mukerrer) { Rozet("Mükerrer", "kirmizi"); }
            if (s.Olum) { Rozet(s.Dahil ? "Ölüm (bedel ödenir)" : "Ölüm (hariç)", "kirmizi"); }
            void Rozet(string m, string r)
            {
                var x = Ui.Rozet(m, r);
                x.Margin = new Thickness(0, 0, 4, 0);
                rozet.Children.Add(x);
            }
            return (object[])[
                M(s.Operasyon["operasyon_no"]),
                Tr.TarihBicim(s.Operasyon["tarih"]),
                Pp.HayvanAdi(s.Hayvan),
                Pp.Secim(app, "hayvan", "tur", s.Hayvan?["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", s.Hayvan?["cinsiyet"]),
                app.Goster("kisirlastirma", "yontem", s.Operasyon["yontem"]),
                s.Dahil ? Tr.ParaBicim(s.Operasyon["birim_bedel"]) : "—",
                rozet,
            ];
        }).ToList();

        // The transfer button appears only with write permission on hakedis and when at least one
        // row is included.
        bool yetki = app.Kimlik.Izin("hakedis", "yaz");
        var hesapla = yetki && o.Satirlar.Any(s => s.Dahil)
            ? Ui.Buton("Hakedişe aktar ve cetveli yazdır", "ana", "hesap", () =>
            {
                // Declining the confirmation returns without saving anything.
                if (!Ileti.Sor(Pp.N(o.Satirlar.Count(s => s.Dahil)) + " operasyon " + M(o.Klinik["unvan"])
                    + " için " + donem + " cetveline aktarılacak (genel toplam " + Tr.ParaBicim(o.GenelToplam)
                    + "). Aktarılan operasyonlar artık değiştirilemez.", "Hakedişe aktar", "Aktar", "Vazgeç"))
                { return; }
                long id = 0;
                // A new settlement record is created with status hazirlandi, and its id is
                // captured through the closure. If KayitIslemleri.Dene reports failure, nothing is
                // announced or printed.
                var oldu = KayitIslemleri.Dene(app, () => id = app.Kaydet("hakedis",
                    new Kayit { ["klinik_id"] = klinikId, ["donem"] = donem, ["tarih"] = Tr.Bugun(), ["durum"] = "hazirlandi" }));
                if (!oldu) { return; }
                // Both hakedis and kisirlastirma are announced before the statement for the new id
                // is printed and the page is redrawn.
                KayitIslemleri.Duyur("hakedis", 0);
                KayitIslemleri.Duyur("kisirlastirma", 0);
                Gezgin.Yazdir("hakedis", id, "hakedis-cetveli");
                b.Yenile();
            })
            : null;

        var tablo = Ui.Tablo(new[] { new TabloSutunu("Operasyon", false), new TabloSutunu("Tarih", false), (TabloSutunu)"Hayvan",
            new TabloSutunu("Tür · cinsiyet", false), new TabloSutunu("Yöntem", false),
            new TabloSutunu("Bedel"), new TabloSutunu("", false) }, satirlar, null, null,
            "Bu klinik ve dönemde onaylı, hakediş bekleyen operasyon yok.", true, null, true);

        // ---- Geçmiş cetveller

        var gecmis = app.Listele("hakedis", new Kosul { ["klinik_id"] = klinikId }, "donem DESC", 12).Select(h => (object[])
        [
            Ui.Baglanti(M(h["cetvel_no"]), () => Gezgin.Ac("hakedis", h.Id)),
            M(h["donem"]), Pp.N(h.Tam("operasyon_sayisi")), Tr.ParaBicim(h["genel_toplam"]),
            Ui.SecimRozeti(app, "hakedis", "durum", h["durum"]),
            Ui.Yatay(6,
                Ui.SimgeButon("yazdir", "Cetvel (PDF)", () => Gezgin.Yazdir("hakedis", h.Id, "hakedis-cetveli")),
                yetki && M(h["durum"]) != "odendi"
                    ? Ui.Buton("Ödendi", "basari", "onay", () =>
                    {
                        if (KayitIslemleri.Dene(app, () => app.Kaydet("hakedis", new Kayit
                        { ["durum"] = "odendi", ["odeme_tarihi"] = Tr.Bugun() }, h.Id)))
                        { KayitIslemleri.Duyur("hakedis", 0); b.Yenile(); }
                    })
                    : null),
        ]).ToList();

        var sayi = o.Satirlar.Count(s => s.Dahil);

        // Counts this clinic's operations that are waiting for settlement but lack physician
        // approval. The query has no period condition, so it spans all periods. The clinic id is
        // bound through the ? placeholder.
        var onaysiz = app.Db.DegerTam("SELECT COUNT(*) FROM `kisirlastirma` WHERE `klinik_id` = ? "
            + "AND `hakedis_durumu` = 'bekliyor' AND `onay` = 0", klinikId);

        return Ui.Dikey(16,
            Ui.Yatay(10, klinikSecim, donemSecim),

            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Operasyon", Pp.N(sayi), "makas", "mor", "Kota " + (o.Klinik.Tam("aylik_kota") > 0 ? Pp.N(o.Klinik.Tam("aylik_kota")) : "yok")),
                Ui.Istatistik("Ara toplam", Tr.ParaBicim(o.AraToplam), "hesap", "mavi"),
                Ui.Istatistik("KDV (%" + Tr.SayiKisa(o.KdvOrani, 0) + ")", Tr.ParaBicim(o.Kdv), "yuzde", "gri"),
                Ui.Istatistik("Genel toplam", Tr.ParaBicim(o.GenelToplam), "para", "yesil", o.KotaAsimi > 0 ? Pp.N(o.KotaAsimi) + " kota aşımı" : null),
            }, minGenislik: 200),

            onaysiz > 0
                ? Ui.Uyari(Pp.N(onaysiz) + " operasyon hekim onayı beklediği için hakedişe girmiyor.", "uyari")
                : null,

            Ui.Kart(tablo, "Hakedişe girecek operasyonlar · " + M(o.Klinik["unvan"]) + " · " + donem, hesapla),

            Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Cetvel", false), new TabloSutunu("Dönem", false),
                new TabloSutunu("Operasyon"), new TabloSutunu("Genel toplam"),
                new TabloSutunu("Durum", false), new TabloSutunu("", false) }, gecmis,
                bos: "Cetvel yok."), "Cetveller")
        );
    }
}
