/*
 * Builds the extra sections shown under each kind of record on its detail screen: facilities,
 * cages, reports, animals, intakes, examinations, rabies observations, stock cards, adoption
 * applications, adoption contracts, clinics and payment statements. Each Detay method takes the
 * open record `k` and the `Uygulama` instance, and reads related rows through `app.Listele`,
 * `app.Kalemler` or raw SQL on `app.Db`. It turns those rows into `object[]` table rows, then
 * collects warnings, stat boxes, tables and buttons in display order and hands them to `Ui.Bolum`.
 * Buttons that write data run the save inside `KayitIslemleri.Dene`, and only on success call
 * `KayitIslemleri.Duyur` and then `Gezgin.Yenile`. Buttons that open a new record go through
 * `YeniDugme`, which checks write permission first.
 */
namespace PatiPusula;

/// <summary>
/// Kayıt ayrıntı ekranlarının ek bölümleri: doluluk, geçmiş, sayaçlar, tablolar ve işlem düğmeleri.
/// </summary>
public static class PpArayuz
{
    /// <summary>
    /// Forwards to `Pp.M`. Field values are passed through it before any `.Length`, `==` or
    /// concatenation, so those checks run on a string.
    /// </summary>
    static string M(object x) => Pp.M(x);

    /// <summary>Yeni kayıt ekleme düğmesi; yazma izni yoksa null.</summary>
    public static UIElement? YeniDugme(Uygulama app, string v, string etiket, string simge, object onDegerler, string tur = "ikincil")
    {
        // Write permission is checked for entity `v` before any button exists. The null result is
        // dropped by `Dugmeler`, so callers can pass the result in directly. The click creates a
        // record prefilled from `onDegerler` and refreshes only when `Gezgin.YeniKayit` returns
        // non-null.
        if (!app.Kimlik.Izin(v, "yaz")) return null;
        return Ui.Buton(etiket, tur, simge, () => { if (Gezgin.YeniKayit(v, onDegerler) is not null) Gezgin.Yenile(); });
    }

    /// <summary>
    /// Null entries are skipped. If every entry is null, an empty `WrapPanel` is returned rather
    /// than null, so callers can always add the result.
    /// </summary>
    public static UIElement Dugmeler(params UIElement?[] d)
    {
        var panel = new System.Windows.Controls.WrapPanel();
        foreach (var x in d.Where(x => x is not null))
        {
            // A right and bottom margin of 8 keeps gaps between buttons both within a row and
            // between wrapped rows.
            if (x is FrameworkElement f) f.Margin = new Thickness(0, 0, 8, 8);
            // The null-forgiving operator is backed by the `Where` filter above.
            panel.Children.Add(x!);
        }
        return panel;
    }

    /// <summary>
    /// Every stat-box group in these sections goes through this method, so their grid arguments are
    /// set in one place.
    /// </summary>
    public static UIElement Kutular(params UIElement[] kutular) => Ui.Izgara(kutular, 2, 10, 0);

    // ------------------------------------------------------------------
    // Tesis
    // ------------------------------------------------------------------
    public static UIElement TesisDetay(Kayit k, Uygulama app)
    {
        // `yuzde` is a decimal percentage. The stat box turns red at 90 or more. The bar uses
        // three levels: red at 90 or more, yellow at 75 or more, green below that. For example, at
        // 80 the box is green and the bar is yellow. The bar value is capped at 1, so 120 percent
        // draws a full bar.
        var (kapasite, dolu, yuzde) = Pp.TesisDoluluk(app, k.Id);
        // Counts cages and sums their capacity per cage type for this facility, leaving out cages
        // whose `durum` is 'kapali'. The "Kafes" box uses `app.Say` without that filter, so its
        // number can be larger than the table's total.
        var turler = app.Db.Satirlar(
            "SELECT `tur`, COUNT(*) AS n, SUM(`kapasite`) AS kap FROM `kafes` WHERE `tesis_id` = ? AND `durum` <> 'kapali' GROUP BY `tur` ORDER BY `tur`",
            k.Id)
            .Select(r => new object[] { app.Goster("kafes", "tur", r["tur"]), Pp.N(r.Tam("n")), Pp.N(r.Tam("kap")) }).ToList();
        return Ui.Bolum("Doluluk", Ui.Dikey(10,
            Kutular(
                Ui.Istatistik("Mevcut / kapasite", Pp.N(dolu) + " / " + Pp.N(kapasite), "pati", yuzde >= 90 ? "kirmizi" : "yesil", "%" + Tr.SayiKisa(yuzde, 1)),
                Ui.Istatistik("Kafes", Pp.N(app.Say("kafes", new Kosul { ["tesis_id"] = k.Id })), "izgara", "mavi")),
            Ui.IlerlemeCubugu((double)Math.Min(1m, yuzde / 100m), yuzde >= 90 ? "kirmizi" : yuzde >= 75 ? "sari" : "yesil"),
            Ui.Tablo(new TabloSutunu[] { "Kafes türü", new("Adet", true, "Auto", 0, false), new("Kapasite", true, "Auto", 0, false) }, turler, bos: "Kafes tanımlı değil."),
            Dugmeler(
                Ui.Buton("Doluluk haritası", "ana", "izgara", () => Gezgin.Sayfa("kafes-haritasi", new { tesis = k.Id })),
                Ui.Buton("QR kafes kartları", "ikincil", "yazdir", () => Gezgin.Yazdir("tesis", k.Id, "kafes-kartlari")))));
    }

    // ------------------------------------------------------------------
    // Kafes — içindeki hayvanlar ve son bakımlar
    // ------------------------------------------------------------------
    public static UIElement KafesDetay(Kayit k, Uygulama app)
    {
        // Lists animals whose current cage is this one, excluding those with `durum`
        // 'cikis_yapti', ordered by `kayit_no`. Each name links to the animal record.
        var hayvanlar = app.Listele("hayvan", new Kosul { ["mevcut_kafes_id"] = k.Id, ["durum !="] = "cikis_yapti" }, "kayit_no ASC")
            .Select(h => new object[] { Ui.Baglanti(Pp.HayvanAdi(h), () => Gezgin.Ac("hayvan", h.Id)), Ui.SecimRozeti(app, "hayvan", "durum", h["durum"]) }).ToList();
        // Takes only the 4 newest care entries. The second column joins the flags, so a fed,
        // cleaned entry with a problem reads "Beslendi · temiz · SORUN: " followed by the problem
        // type. A cleaned-only entry starts with "· temiz ".
        var bakim = app.Listele("gunluk_bakim", new Kosul { ["kafes_id"] = k.Id }, "tarih DESC", 4)
            .Select(b => new object[]
            {
                Tr.TarihBicim(b["tarih"]) + " " + app.Goster("gunluk_bakim", "vardiya", b["vardiya"]),
                (b.Bool("beslendi") ? "Beslendi " : "") + (b.Bool("temizlendi") ? "· temiz " : "")
                    + (b.Bool("sorun_var") ? "· SORUN: " + app.Goster("gunluk_bakim", "sorun_turu", b["sorun_turu"]) : ""),
            }).ToList();
        // The count is compared with the cage's `kapasite`. Above it gives red, equal gives
        // yellow, below gives green. For example, 3 animals in a cage of 2 shows red.
        var doluluk = Pp.Doluluk(app, k.Id);
        return Ui.Bolum("Kafes içeriği", Ui.Dikey(10,
            Kutular(
                Ui.Istatistik("Doluluk", Pp.N(doluluk) + " / " + Pp.N(k.Tam("kapasite")), "pati", doluluk > k.Tam("kapasite") ? "kirmizi" : doluluk == k.Tam("kapasite") ? "sari" : "yesil"),
                Ui.Istatistik("QR kodu", M(k["qr_kod"]), "izgara", "mavi")),
            Ui.Tablo(new TabloSutunu[] { "Hayvan", new("Durum", false, "Auto", 0, false) }, hayvanlar, bos: "Kafes boş."),
            Ui.UstBaslik("Son bakım kayıtları"),
            Ui.Tablo(new TabloSutunu[] { new("Vardiya", false, "Auto", 0, false), "Kayıt" }, bakim, bos: "Bakım kaydı yok."),
            Dugmeler(
                Ui.Buton("QR bakım ekranı", "ana", "kahve", () => Gezgin.Sayfa("kafes-haritasi", new { kafes = k.Id, mod = "bakim" })),
                Ui.Buton("Kafes kartı (QR)", "ikincil", "yazdir", () => Gezgin.Yazdir("kafes", k.Id, "kafes-karti")))));
    }

    // ------------------------------------------------------------------
    // İhbar — hedef süre, kabuller ve görev düğmeleri
    // ------------------------------------------------------------------
    public static UIElement IhbarDetay(Kayit k, Uygulama app)
    {
        // Children are added in display order: the overdue warning, stat boxes, the intake table
        // and then the buttons.
        var ic = new List<UIElement>();
        if (Pp.IhbarGecikti(k))
            ic.Add(Ui.Uyari("Acil ihbar hedef süreyi aştı (eskalasyon " + Tr.TarihSaatBicim(k["eskalasyon_zamani"]) + ").", "hata"));
        // Intakes are sorted oldest first, so `kabuller[^1]` further down is the latest intake for
        // this report.
        var kabuller = app.Listele("kabul", new Kosul { ["ihbar_id"] = k.Id }, "tarih_saat ASC");
        // The response time shows "—" when `yanit_suresi_dk` is 0 or negative. The target comes
        // from `Pp.HedefDakika` for this report's `aciliyet` value.
        ic.Add(Kutular(
            Ui.Istatistik("Yanıt süresi", k.Tam("yanit_suresi_dk") > 0 ? Pp.N(k.Tam("yanit_suresi_dk")) + " dk" : "—", "saat", "mavi", "Hedef " + Pp.N(Pp.HedefDakika(app, M(k["aciliyet"]))) + " dk"),
            Ui.Istatistik("Kabul edilen", Pp.N(kabuller.Count), "pati", kabuller.Count > 0 ? "yesil" : "gri")));
        // The intake table is added only when at least one intake exists.
        if (kabuller.Count > 0)
            ic.Add(Ui.Tablo(new TabloSutunu[] { "Kabul", "Hayvan" }, kabuller.Select(x => new object[] { Ui.Baglanti(M(x["kabul_no"]), () => Gezgin.Ac("kabul", x.Id)), Pp.Ad(app, "hayvan", x["hayvan_id"]) }).ToList(), bos: "Kayıt bulunamadı."));
        var dugme = new List<UIElement?>();
        // The map button needs both coordinates to pass `Pp.KonumVar`.
        if (Pp.KonumVar(k["konum_enlem"], k["konum_boylam"]))
            dugme.Add(Ui.Buton("Haritada aç", "ikincil", "harita", () => Ileti.Baglanti(Pp.HaritaBaglantisi(k["konum_enlem"], k["konum_boylam"]))));
        if (M(k["ihbarci_tel"]).Length > 0)
            dugme.Add(Ui.Buton("WhatsApp", "ikincil", "whatsapp", () => Ileti.Baglanti(Pp.WhatsApp(k["ihbarci_tel"], "Merhaba, " + M(k["ihbar_no"]) + " numaralı ihbarınızla ilgili bakımevinden ulaşıyoruz."))));
        // The bite-case button needs `konu` to be 'isirma_vakasi', at least one intake, and no
        // active observation for the latest intake's animal. The `Count > 0` test comes before
        // `[^1]`, so the short-circuit prevents indexing an empty list. The new record is
        // prefilled with the animal, this report, its address and today.
        if (M(k["konu"]) == "isirma_vakasi" && kabuller.Count > 0 && Pp.AktifGozlem(app, kabuller[^1].Tam("hayvan_id")) is null)
            dugme.Add(YeniDugme(app, "kuduz_gozlem", "Kuduz gözlemi aç", "uyari",
                new { hayvan_id = kabuller[^1].Tam("hayvan_id"), ihbar_id = k.Id, olay_adresi = M(k["adres"]), baslangic = Tr.Bugun() }, "ana"));
        // All entries may be null here. `Dugmeler` then yields an empty panel.
        ic.Add(Dugmeler(dugme.ToArray()));
        return Ui.Bolum("Görev", Ui.Dikey(10, ic.ToArray()));
    }

    // ------------------------------------------------------------------
    // Hayvan — tüm geçmiş tek çizelgede
    // ------------------------------------------------------------------
    public sealed record Olay(string Tarih, string Tur, string Ayrinti, string Varlik, long Id, string Renk);

    /// <summary>
    /// Merges rows from seven tables for one animal into `Olay` entries. Each entry carries display
    /// text, a source entity name and id (used by `HayvanDetay` to open the clicked row) and a
    /// colour.
    /// </summary>
    public static List<Olay> Gecmis(Uygulama app, long hayvanId)
    {
        var liste = new List<Olay>();
        // The type label switches to "Tekrar giriş" when the intake has the `tekrar_giris` flag.
        // The detail shows the entry type and the assigned cage.
        foreach (var x in app.Listele("kabul", new Kosul { ["hayvan_id"] = hayvanId }))
            liste.Add(new Olay(M(x["tarih_saat"]), x.Bool("tekrar_giris") ? "Tekrar giriş" : "Kabul", app.Goster("kabul", "giris_turu", x["giris_turu"]) + " · " + Pp.Ad(app, "kafes", x["atanan_kafes_id"]), "kabul", x.Id, "mavi"));
        foreach (var x in app.Listele("kafes_transfer", new Kosul { ["hayvan_id"] = hayvanId }))
            liste.Add(new Olay(M(x["tarih_saat"]), "Transfer", Pp.Ad(app, "kafes", x["eski_kafes_id"]) + " → " + Pp.Ad(app, "kafes", x["yeni_kafes_id"]) + " · " + app.Goster("kafes_transfer", "neden", x["neden"]), "kafes_transfer", x.Id, "gri"));
        // The diagnosis is appended only when present. Drafts get an "onay bekliyor" suffix.
        foreach (var x in app.Listele("muayene", new Kosul { ["hayvan_id"] = hayvanId }))
            liste.Add(new Olay(M(x["tarih_saat"]), "Muayene", app.Goster("muayene", "muayene_turu", x["muayene_turu"]) + (M(x["teshis"]).Length > 0 ? " · " + M(x["teshis"]) : "") + (M(x["onay_durumu"]) == "taslak" ? " · onay bekliyor" : ""), "muayene", x.Id, "turuncu"));
        // The dose is shown only from the second dose on, so `doz_no` 3 gives " (3. doz)". The lot
        // number is appended when present.
        foreach (var x in app.Listele("asi_uygulama", new Kosul { ["hayvan_id"] = hayvanId }))
            liste.Add(new Olay(M(x["tarih"]), "Aşı / parazit", app.Goster("asi_uygulama", "asi_turu", x["asi_turu"]) + (x.Tam("doz_no") > 1 ? " (" + Pp.N(x.Tam("doz_no")) + ". doz)" : "") + (M(x["lot_no"]).Length > 0 ? " · lot " + M(x["lot_no"]) : ""), "asi_uygulama", x.Id, "yesil"));
        // The complication is appended unless its code is "yok".
        foreach (var x in app.Listele("kisirlastirma", new Kosul { ["hayvan_id"] = hayvanId }))
            liste.Add(new Olay(M(x["tarih"]), "Kısırlaştırma", app.Goster("kisirlastirma", "yontem", x["yontem"]) + " · " + app.Goster("kisirlastirma", "yapilan_yer", x["yapilan_yer"]) + (M(x["komplikasyon"]) != "yok" ? " · " + app.Goster("kisirlastirma", "komplikasyon", x["komplikasyon"]) : ""), "kisirlastirma", x.Id, "mor"));
        foreach (var x in app.Listele("kuduz_gozlem", new Kosul { ["hayvan_id"] = hayvanId }))
            liste.Add(new Olay(M(x["baslangic"]), "Kuduz gözlemi", M(x["gozlem_no"]) + " · " + app.Goster("kuduz_gozlem", "sonuc", x["sonuc"]), "kuduz_gozlem", x.Id, "kirmizi"));
        foreach (var x in app.Listele("cikis", new Kosul { ["hayvan_id"] = hayvanId }))
            liste.Add(new Olay(M(x["tarih_saat"]), "Çıkış", app.Goster("cikis", "cikis_turu", x["cikis_turu"]) + (M(x["hekim_karar_no"]).Length > 0 ? " · karar " + M(x["hekim_karar_no"]) : ""), "cikis", x.Id, "gri"));
        // Dates are sorted as text, newest first, using ordinal comparison. A date-only value
        // (`tarih`, `baslangic`) that is a prefix of a same-day `tarih_saat` value compares lower,
        // so it is listed after it.
        return liste.OrderByDescending(o => o.Tarih, StringComparer.Ordinal).ToList();
    }

    public static UIElement HayvanDetay(Kayit k, Uygulama app)
    {
        var ic = new List<UIElement>();
        // The active observation is looked up once. It drives the lock warning and hides the
        // "Kuduz gözlemi" button further down.
        var gozlem = Pp.AktifGozlem(app, k.Id);
        if (gozlem is not null)
            ic.Add(Ui.Uyari("Kuduz gözleminde: " + Pp.N(Pp.KalanGun(gozlem)) + " gün kaldı (bitiş " + Tr.TarihBicim(gozlem["bitis"]) + "). Sahiplendirme, bırakma ve operasyon kilitli.", "hata"));
        // Shown only for animals in quarantine with an end date. When the end date is today or
        // earlier (ordinal text comparison with `Tr.Bugun()`), the expired-period note is
        // appended.
        if (M(k["durum"]) == "karantina" && M(k["karantina_bitis"]).Length > 0)
            ic.Add(Ui.Uyari("Karantina bitişi " + Tr.TarihBicim(k["karantina_bitis"]) + (string.CompareOrdinal(M(k["karantina_bitis"]), Tr.Bugun()) <= 0 ? " — süre doldu, hekim değerlendirmesi bekliyor." : "."), "bilgi"));
        if (Pp.YasakliIrk(app, k["irk"]))
            ic.Add(Ui.Uyari(M(k["irk"]) + " yasaklı ırk listesinde (5199/14): sahiplendirilemez.", "uyari"));
        // Computed once and reused for the box text, its colour and its subtitle.
        var kuduz = Pp.KuduzGecerli(app, k);
        // `is { } gun` shows "—" when `Pp.BarinaktaGun` returns null.
        ic.Add(Kutular(
            Ui.Istatistik("Kalış", Pp.BarinaktaGun(app, k) is { } gun ? Pp.N(gun) + " gün" : "—", "takvim", "mavi", "Giriş " + Tr.TarihBicim(k["giris_tarihi"])),
            Ui.Istatistik("Yaş", Pp.YasMetni(k), "pati", "turuncu", Pp.Secim(app, "hayvan", "cinsiyet", k["cinsiyet"])),
            Ui.Istatistik("Kuduz aşısı", kuduz ? "Geçerli" : "Geçersiz", "kalkan", kuduz ? "yesil" : "kirmizi", M(k["son_kuduz_asi"]).Length > 0 ? Tr.TarihBicim(k["son_kuduz_asi"]) : "Kayıt yok"),
            Ui.Istatistik("Kısırlık", k.Bool("kisir") ? "Kısır" : "Kısır değil", "makas", k.Bool("kisir") ? "yesil" : "sari", M(k["kupe_no"]).Length > 0 ? "Küpe " + M(k["kupe_no"]) : "Küpe yok")));

        // Hidden for animals that have left. Each `YeniDugme` checks write permission on its own
        // entity. The sterilisation button is dropped for sterile animals, and its method is
        // prefilled from sex: 'erkek' gives 'orsiektomi', and any other value gives
        // 'ovariohisterektomi'.
        if (M(k["durum"]) != "cikis_yapti")
            ic.Add(Dugmeler(
                YeniDugme(app, "muayene", "Muayene", "saglik", new { hayvan_id = k.Id, muayene_turu = "kontrol" }),
                YeniDugme(app, "asi_uygulama", "Aşı / parazit", "kalkan", new { hayvan_id = k.Id }),
                YeniDugme(app, "kafes_transfer", "Kafes transferi", "ileri", new { hayvan_id = k.Id }),
                k.Bool("kisir") ? null : YeniDugme(app, "kisirlastirma", "Kısırlaştırma", "makas", new { hayvan_id = k.Id, yontem = M(k["cinsiyet"]) == "erkek" ? "orsiektomi" : "ovariohisterektomi" }),
                gozlem is null ? YeniDugme(app, "kuduz_gozlem", "Kuduz gözlemi", "uyari", new { hayvan_id = k.Id }) : null,
                YeniDugme(app, "cikis", "Çıkış", "cikis", new { hayvan_id = k.Id })));

        // Kept in a local so the row index `i` in `tikla` points into the same list, in the same
        // order, as the table rows.
        var gecmis = Gecmis(app, k.Id);
        ic.Add(Ui.UstBaslik("Geçmiş (" + Pp.N(gecmis.Count) + ")"));
        ic.Add(Ui.Tablo(new TabloSutunu[] { new("Tarih", false, "Auto", 0, false), new("Olay", false, "Auto", 0, false), "Ayrıntı" },
            gecmis.Select(o => new object[] { Tr.TarihBicim(o.Tarih), Ui.Rozet(o.Tur, o.Renk), o.Ayrinti }).ToList(),
            bos: "Kayıt yok.", tikla: i => Gezgin.Ac(gecmis[i].Varlik, gecmis[i].Id)));
        ic.Add(Dugmeler(
            Ui.Buton("Kimlik kartı", "hayalet", "yazdir", () => Gezgin.Yazdir("hayvan", k.Id, "kimlik-karti")),
            Ui.Buton("Aşı kartı", "hayalet", "kalkan", () => Gezgin.Yazdir("hayvan", k.Id, "asi-karti"))));
        return Ui.Bolum("Hayvanın tüm geçmişi", Ui.Dikey(10, ic.ToArray()));
    }

    // ------------------------------------------------------------------
    // Kabul — tutanak ve ilişkili hayvanın özeti
    // ------------------------------------------------------------------
    public static UIElement KabulDetay(Kayit k, Uygulama app)
    {
        // `Pp.Bul` may return null. The summary list is then skipped and only the buttons remain.
        var hayvan = Pp.Bul(app, "hayvan", k["hayvan_id"]);
        var ic = new List<UIElement>();
        if (hayvan is not null)
            ic.Add(Ui.TanimListesi(
                ("Hayvan", Ui.Baglanti(Pp.HayvanAdi(hayvan), () => Gezgin.Ac("hayvan", hayvan.Id))),
                ("Şu anki durum", Ui.SecimRozeti(app, "hayvan", "durum", hayvan["durum"])),
                ("Mikroçip", M(hayvan["mikrocip_no"]).Length > 0 ? M(hayvan["mikrocip_no"]) : "—"),
                ("Tekrar giriş", Pp.N(hayvan.Tam("tekrar_giris_sayisi")) + " kez")));
        // The report button is always present. The location button is added only when `enlem` and
        // `boylam` pass `Pp.KonumVar`.
        var dugme = new List<UIElement?> { Ui.Buton("Kabul tutanağı", "ana", "yazdir", () => Gezgin.Yazdir("kabul", k.Id, "kabul-tutanagi")) };
        if (Pp.KonumVar(k["enlem"], k["boylam"]))
            dugme.Add(Ui.Buton("Toplama konumu", "ikincil", "harita", () => Ileti.Baglanti(Pp.HaritaBaglantisi(k["enlem"], k["boylam"]))));
        ic.Add(Dugmeler(dugme.ToArray()));
        return Ui.Bolum("Kabul", Ui.Dikey(10, ic.ToArray()));
    }

    // ------------------------------------------------------------------
    // Muayene — işlemler hekim onayından sonra günlük tedavi çizelgesine düşer
    // ------------------------------------------------------------------
    public static UIElement MuayeneDetay(Kayit k, Uygulama app)
    {
        // Sums planned and applied quantities over all lines. For applied 3 of planned 4, the
        // subtitle reads "3 / 4". The ratio shows "—" when the planned total is 0 or less.
        var islemler = app.Kalemler("muayene", k.Id);
        var toplam = islemler.Sum(s => s.Ondalik("toplam_miktar"));
        var uygulanan = islemler.Sum(s => s.Ondalik("uygulanan_miktar"));
        // Stock movements whose source is this examination, in id order.
        var stokSatirlari = app.Listele("stok_hareket", new Kosul { ["kaynak_turu"] = "muayene", ["kaynak_id"] = k.Id }, "id ASC");
        var ic = new List<UIElement>();
        if (M(k["onay_durumu"]) == "taslak")
            ic.Add(Ui.Uyari("Hekim onayı bekliyor: kalemler günlük tedavi çizelgesine onaydan sonra girer.", "uyari"));
        ic.Add(Kutular(
            Ui.Istatistik("Uygulama", toplam > 0 ? Pp.Yuzde(uygulanan, toplam) : "—", "liste", "mavi", Tr.SayiKisa(uygulanan) + " / " + Tr.SayiKisa(toplam)),
            Ui.Istatistik("Stok fişi", Pp.N(stokSatirlari.Count), "fis", "gri")));
        // The movement table appears only when at least one movement exists.
        if (stokSatirlari.Count > 0)
            ic.Add(Ui.Tablo(new TabloSutunu[] { "Fiş", new("Tür", false, "Auto", 0, false), new("Tutar", true, "Auto", 0, false) }, stokSatirlari.Select(f => new object[] { Ui.Baglanti(M(f["fis_no"]), () => Gezgin.Ac("stok_hareket", f.Id)), app.Goster("stok_hareket", "hareket_turu", f["hareket_turu"]), Tr.ParaBicim(f["toplam_tutar"]) }).ToList(), bos: "Kayıt bulunamadı."));
        ic.Add(Dugmeler(
            Ui.Buton("Muayene formu", "ikincil", "yazdir", () => Gezgin.Yazdir("muayene", k.Id, "muayene-formu")),
            Ui.Buton("Günlük çizelge", "hayalet", "liste", () => Gezgin.Sayfa("gunluk-tedavi", null))));
        return Ui.Bolum("Tedavi uygulaması", Ui.Dikey(10, ic.ToArray()));
    }

    // ------------------------------------------------------------------
    // Kuduz gözlemi — gün sayacı, bildirimler, bitiş sonucu
    // ------------------------------------------------------------------
    public static UIElement GozlemDetay(Kayit k, Uygulama app)
    {
        // `toplam` falls back to 10 when the `kuduz_gozlem_gun` setting is absent.
        var gun = Pp.GozlemGunu(k);
        int toplam = Pp.AyarGun(app, "kuduz_gozlem_gun", 10);
        // While `sonuc` is 'devam', the day is capped at the total, so day 12 of 10 reads "10 /
        // 10". Any other result shows "Tamamlandı".
        var ic = new List<UIElement>
        {
            Kutular(
                Ui.Istatistik("Kalan gün", Pp.N(Pp.KalanGun(k)), "saat", M(k["sonuc"]) == "devam" ? "kirmizi" : "gri", "Bitiş " + Tr.TarihBicim(k["bitis"])),
                Ui.Istatistik("Gözlem günü", M(k["sonuc"]) == "devam" ? Pp.N(Math.Min(gun, toplam)) + " / " + Pp.N(toplam) : "Tamamlandı", "takvim", "mavi")),
        };
        // Progress is `gun / max(1, toplam)` capped at 1.0, so a zero setting cannot divide by
        // zero. Day 4 of 10 gives 0.4.
        if (M(k["sonuc"]) == "devam") ic.Add(Ui.IlerlemeCubugu(Math.Min(1.0, (double)gun / Math.Max(1, toplam)), "kirmizi"));
        var eksikBildirim = new List<string>();
        if (M(k["saglik_kurulusu_bildirim"]).Length == 0) eksikBildirim.Add("sağlık kuruluşu");
        if (M(k["tarim_mudurlugu_bildirim"]).Length == 0) eksikBildirim.Add("il / ilçe tarım müdürlüğü");
        // Missing notification flags are reported only after the observation is no longer 'devam'.
        if (eksikBildirim.Count > 0 && M(k["sonuc"]) != "devam") ic.Add(Ui.Uyari("Bildirimi işaretlenmemiş: " + string.Join(", ", eksikBildirim) + ".", "uyari"));
        var dugme = new List<UIElement?> { Ui.Buton("Gözlem formu", "ikincil", "yazdir", () => Gezgin.Yazdir("kuduz_gozlem", k.Id, "gozlem-formu")) };
        if (M(k["sonuc"]) != "devam")
            dugme.Add(Ui.Buton("Sonuç yazısı", "ana", "belge", () => Gezgin.Yazdir("kuduz_gozlem", k.Id, "gozlem-sonuc-yazisi")));
        // The daily check button needs `sonuc` to be 'devam', write permission, and no check yet
        // today. The handler adds a check with an empty note, then announces and refreshes only if
        // `Dene` succeeds, so the button's conditions are re-evaluated.
        if (M(k["sonuc"]) == "devam" && app.Kimlik.Izin("kuduz_gozlem", "yaz") && !Pp.GozlemBugunKontrolEdildi(k))
            dugme.Add(Ui.Buton("Bugünkü kontrolü işle", "basari", "onay", () =>
            {
                if (KayitIslemleri.Dene(app, () => Pp.GozlemKontrolEkle(app, k.Id, string.Empty))) { KayitIslemleri.Duyur("kuduz_gozlem"); Gezgin.Yenile(); }
            }));
        ic.Add(Dugmeler(dugme.ToArray()));
        return Ui.Bolum("Gözlem sayacı", Ui.Dikey(10, ic.ToArray()));
    }

    // ------------------------------------------------------------------
    // Stok kartı — lot listesi (FEFO sırası)
    // ------------------------------------------------------------------
    public static UIElement StokKartDetay(Kayit k, Uygulama app)
    {
        // Rows keep the order returned by `Pp.Lotlar`. The table does not re-sort them.
        var lotlar = Pp.Lotlar(app, k.Id, 0, false);
        var bugun = Tr.Bugun();
        // `sinir` is today plus `skt_uyari_gun` days, defaulting to 60. A lot whose expiry is
        // before today is marked "SKT geçti". One on or before `sinir` is "Yakın". A lot with no
        // expiry or a later one is "Uygun". These are ordinal text comparisons, so all dates must
        // share one format.
        var sinir = Pp.GunEkle(bugun, Pp.AyarGun(app, "skt_uyari_gun", 60));
        var satirlar = lotlar.Select(l => new object[]
        {
            l.LotNo.Length > 0 ? l.LotNo : "(lotsuz)", l.Skt.Length > 0 ? Tr.TarihBicim(l.Skt) : "—", Tr.SayiKisa(l.Kalan),
            l.Skt.Length > 0 && string.CompareOrdinal(l.Skt, bugun) < 0 ? Ui.Rozet("SKT geçti", "kirmizi")
                : l.Skt.Length > 0 && string.CompareOrdinal(l.Skt, sinir) <= 0 ? Ui.Rozet("Yakın", "sari")
                : Ui.Rozet("Uygun", "yesil"),
        }).ToList();
        var ic = new List<UIElement>();
        // Warns only when a positive critical level is set and stock is strictly below it. Stock
        // equal to the critical level gives no warning.
        if (k.Ondalik("kritik_stok") > 0 && k.Ondalik("mevcut_stok") < k.Ondalik("kritik_stok"))
            ic.Add(Ui.Uyari("Kritik stok altında (" + Tr.SayiKisa(k["mevcut_stok"]) + " / " + Tr.SayiKisa(k["kritik_stok"]) + " " + M(k["birim"]) + ").", "hata"));
        // The pattern binds as `is ("kopek" or "kedi")` before `&&`, so this block runs only for
        // dry food of those two kinds. Both dictionaries below are indexed by that kind.
        if (M(k["kategori"]) == "mama_kuru" && M(k["mama_tur"]) is "kopek" or "kedi")
        {
            var gereksinim = Pp.GunlukMamaIhtiyaci(app);
            // A null result shows "—". `gun is < 7` is false for null, so only a known value below
            // 7 days turns red.
            var gun = Pp.MamaYeterlilik(app, M(k["mama_tur"]), gereksinim);
            ic.Add(Kutular(
                Ui.Istatistik("Günlük ihtiyaç", Pp.Kg(gereksinim[M(k["mama_tur"])]), "yemek", "turuncu", Pp.TurAdlari[M(k["mama_tur"])]),
                Ui.Istatistik("Yeterlilik", gun is null ? "—" : Tr.SayiKisa(gun.Value, 1) + " gün", "takvim", gun is < 7 ? "kirmizi" : "yesil", "Tüm kuru mamalar")));
        }
        ic.Add(Ui.Tablo(new TabloSutunu[] { "Lot", new("SKT", false, "Auto", 0, false), new("Kalan", true, "Auto", 0, false), new("", false, "Auto", 0, false) }, satirlar, bos: "Stokta lot yok."));
        // Only the 'tekniker' role gets the movements button. For anyone else, `Dugmeler` receives
        // a single null and returns an empty panel.
        ic.Add(Dugmeler(Pp.Rol(app, "tekniker") ? Ui.Buton("Hareketler", "ikincil", "liste", () => Gezgin.Liste("stok_hareket")) : null));
        return Ui.Bolum("Lotlar (FEFO sırasıyla)", Ui.Dikey(10, ic.ToArray()));
    }

    // ------------------------------------------------------------------
    // Sahiplenme başvurusu — puan dökümü ve uyarılar
    // ------------------------------------------------------------------
    public static UIElement BasvuruDetay(Kayit k, Uygulama app)
    {
        // Kişisel veriyi maskesiz gören her açılış günlüğe yazılır.
        if (Pp.KisiselVeriGorur(app) && app.Kimlik.KullaniciId is not null)
            app.KayitEkle("kisisel_veri_goruntuleme", "sahiplenme_basvuru", k.Id, M(k["basvuru_no"]) + " başvurusu maskesiz görüntülendi");
        var hayvan = Pp.Bul(app, "hayvan", k["hayvan_id"]);
        // `Sinif` picks the colour: 'uygun' gives green, 'gorusme' gives yellow, and any other
        // value gives red. `Toplam` is shown out of 100, and `Dokum` supplies the per-criterion
        // table.
        var puan = Pp.BasvuruPuani(app, k, hayvan);
        var ic = new List<UIElement>();
        // The stored warning text is shown as it is. It is raised to "hata" when it contains "Kara
        // listede" (ordinal, case-sensitive).
        if (M(k["uyarilar"]).Length > 0)
            ic.Add(Ui.Uyari(M(k["uyarilar"]), M(k["uyarilar"]).Contains("Kara listede", StringComparison.Ordinal) ? "hata" : "uyari", "Kontroller"));
        if (k.Bool("anonim"))
            ic.Add(Ui.Uyari("Saklama süresi dolduğu için kişisel veriler silindi (KVKK).", "bilgi"));
        ic.Add(Kutular(
            Ui.Istatistik("Puan", Pp.N(puan.Toplam) + " / 100", "yildiz", puan.Sinif == "uygun" ? "yesil" : puan.Sinif == "gorusme" ? "sari" : "kirmizi", app.Goster("sahiplenme_basvuru", "puan_sinifi", puan.Sinif)),
            Ui.Istatistik("Yaş", Pp.Yas(k["dogum_tarihi"]) is { } yas ? Pp.N(yas) : "—", "kullanici", "mavi", M(k["ilce"]))));
        ic.Add(Ui.Tablo(new TabloSutunu[] { "Kriter", new("Puan", true, "Auto", 0, false) }, puan.Dokum.Select(d => new object[] { d.Ad, Pp.N(d.Puan) + " / " + Pp.N(d.Maks) }).ToList(), bos: "Kayıt bulunamadı."));
        var dugme = new List<UIElement?> { Ui.Buton("Değerlendirme formu", "ikincil", "yazdir", () => Gezgin.Yazdir("sahiplenme_basvuru", k.Id, "basvuru-degerlendirme")) };
        // Requires a phone number and the same `Pp.KisiselVeriGorur` check that gates the viewing
        // log.
        if (M(k["telefon"]).Length > 0 && Pp.KisiselVeriGorur(app))
            dugme.Add(Ui.Buton("WhatsApp", "ikincil", "whatsapp", () => Ileti.Baglanti(Pp.WhatsApp(k["telefon"], "Merhaba " + M(k["ad_soyad"]) + ", " + M(k["basvuru_no"]) + " numaralı sahiplenme başvurunuzla ilgili bakımevinden ulaşıyoruz."))));
        ic.Add(Dugmeler(dugme.ToArray()));
        return Ui.Bolum("Değerlendirme", Ui.Dikey(10, ic.ToArray()));
    }

    // ------------------------------------------------------------------
    // Sahiplendirme — sözleşmesi ve takip planı
    // ------------------------------------------------------------------
    public static UIElement SozlesmeDetay(Kayit k, Uygulama app)
    {
        // Kişisel veriyi maskesiz gören her açılış günlüğe yazılır.
        if (Pp.KisiselVeriGorur(app) && app.Kimlik.KullaniciId is not null)
            app.KayitEkle("kisisel_veri_goruntuleme", "sahiplendirme", k.Id, M(k["sozlesme_no"]) + " sözleşmesi maskesiz görüntülendi");
        // Visits are sorted by `sira`. `tikla` indexes back into `takip`, so the table rows must
        // keep this order.
        var takip = app.Listele("takip_ziyaret", new Kosul { ["sahiplendirme_id"] = k.Id }, "sira ASC");
        var satirlar = takip.Select(t => new object[]
        {
            Pp.N(t.Tam("sira")) + ".", Tr.TarihBicim(t["plan_tarihi"]), app.Goster("takip_ziyaret", "ziyaret_turu", t["ziyaret_turu"]), Ui.SecimRozeti(app, "takip_ziyaret", "sonuc", t["sonuc"]),
        }).ToList();
        var ic = new List<UIElement>();
        // The warning is red once the PETVET deadline is before today (ordinal comparison), and
        // yellow until then.
        if (!k.Bool("petvet_islendi"))
            ic.Add(Ui.Uyari("PETVET'e sahip kaydı işlenmedi (son tarih " + Tr.TarihBicim(k["petvet_son_tarih"]) + ").", string.CompareOrdinal(M(k["petvet_son_tarih"]), Tr.Bugun()) < 0 ? "hata" : "uyari"));
        // Shown only when the animal is not sterile, the sterilisation has not been confirmed, and
        // a pledge date exists.
        if (!k.Bool("kisir_mi") && !k.Bool("kisirlastirma_teyit") && M(k["kisirlastirma_taahhut_tarihi"]).Length > 0)
            ic.Add(Ui.Uyari("Kısırlaştırma taahhüdü: " + Tr.TarihBicim(k["kisirlastirma_taahhut_tarihi"]) + " (teyit bekleniyor).", "bilgi"));
        ic.Add(Ui.Tablo(new TabloSutunu[] { new("#", false, "Auto", 0, false), new("Plan", false, "Auto", 0, false), "Tür", new("Sonuç", false, "Auto", 0, false) }, satirlar, bos: "Takip planı yok.", tikla: i => Gezgin.Ac("takip_ziyaret", takip[i].Id)));
        var dugme = new List<UIElement?> { Ui.Buton("Sözleşme ve taahhütname", "ana", "yazdir", () => Gezgin.Yazdir("sahiplendirme", k.Id, "sahiplendirme-sozlesmesi")) };
        if (!k.Bool("petvet_islendi") && app.Kimlik.Izin("sahiplendirme", "yaz"))
            dugme.Add(Ui.Buton("PETVET'e işlendi", "basari", "onay", () =>
            {
                // Only the two PETVET fields are passed to `app.Kaydet` for this record id.
                // Announce and refresh run only when the save succeeds.
                if (KayitIslemleri.Dene(app, () => app.Kaydet("sahiplendirme", new Kayit { ["petvet_islendi"] = 1, ["petvet_islem_tarihi"] = Tr.Bugun() }, k.Id))) { KayitIslemleri.Duyur("sahiplendirme"); Gezgin.Yenile(); }
            }));
        ic.Add(Dugmeler(dugme.ToArray()));
        return Ui.Bolum("Takip planı", Ui.Dikey(10, ic.ToArray()));
    }

    // ------------------------------------------------------------------
    // Klinik — kota ve hakediş kartı
    // ------------------------------------------------------------------
    public static UIElement KlinikDetay(Kayit k, Uygulama app)
    {
        // Takes the first 7 characters of today's text as the month key. This requires
        // `Tr.Bugun()` to return at least 7 characters.
        var ay = Tr.Bugun().Substring(0, 7);
        // The amount is shown only to users passing `Pp.MaliyetGorur`. The subtitle counts preview
        // rows whose `Dahil` is true.
        var onizleme = Pp.HakedisHesapla(app, k.Id, ay);
        var operasyon = Pp.KlinikAyOperasyon(app, k.Id, null);
        // A quota of 0 or less means no quota: the "/ kota" part is dropped, the subtitle reads
        // "Kota yok", and no bar is drawn.
        var kota = k.Tam("aylik_kota");
        var ic = new List<UIElement>
        {
            Kutular(
                Ui.Istatistik("Bu ay operasyon", Pp.N(operasyon) + (kota > 0 ? " / " + Pp.N(kota) : ""), "makas", kota > 0 && operasyon > kota ? "kirmizi" : "mavi", kota > 0 ? "Kota %" + Tr.SayiKisa(Pp.Oran(operasyon, kota, 1), 0) : "Kota yok"),
                Ui.Istatistik("Hakediş bekleyen", Pp.MaliyetGorur(app) ? Tr.ParaBicim(onizleme.GenelToplam) : "—", "hesap", "turuncu", Pp.N(onizleme.Satirlar.Count(s => s.Dahil)) + " onaylı operasyon")),
        };
        // With a quota of 20, 18 operations give 0.9 and yellow. 21 operations give red, with the
        // bar capped at 1.0.
        if (kota > 0) ic.Add(Ui.IlerlemeCubugu(Math.Min(1.0, (double)operasyon / kota), operasyon > kota ? "kirmizi" : operasyon >= kota * 0.9 ? "sari" : "yesil"));
        // The 6 most recent statements, ordered by `donem` text descending. Amounts are hidden
        // without the cost permission.
        var son = app.Listele("hakedis", new Kosul { ["klinik_id"] = k.Id }, "donem DESC", 6);
        ic.Add(Ui.Tablo(new TabloSutunu[] { "Cetvel", new("Dönem", false, "Auto", 0, false), new("Toplam", true, "Auto", 0, false), new("Durum", false, "Auto", 0, false) }, son.Select(hk => new object[]
        {
            M(hk["cetvel_no"]), M(hk["donem"]), Pp.MaliyetGorur(app) ? Tr.ParaBicim(hk["genel_toplam"]) : "—", Ui.SecimRozeti(app, "hakedis", "durum", hk["durum"]),
        }).ToList(), bos: "Hakediş cetveli yok.", tikla: i => Gezgin.Ac("hakedis", son[i].Id)));
        return Ui.Bolum("Kota ve hakediş", Ui.Dikey(10, ic.ToArray()));
    }

    public static UIElement HakedisDetay(Kayit k, Uygulama app)
    {
        // Operations linked to this statement through `hakedis_id`, oldest first. The subtotal row
        // shows the stored `ara_toplam` rather than a sum of these rows.
        var ops = app.Listele("kisirlastirma", new Kosul { ["hakedis_id"] = k.Id }, "tarih ASC");
        var satirlar = ops.Select(o => new object[] { M(o["operasyon_no"]), Pp.Ad(app, "hayvan", o["hayvan_id"]), Tr.ParaBicim(o["birim_bedel"]) }).ToList();
        var ic = new List<UIElement>();
        if (k.Tam("kota_asim_sayisi") > 0) ic.Add(Ui.Uyari(Pp.N(k.Tam("kota_asim_sayisi")) + " operasyon aylık kotayı aşıyor (işaretli).", "uyari"));
        ic.Add(Ui.Tablo(new TabloSutunu[] { new("Operasyon", false, "Auto", 0, false), "Hayvan", new("Bedel", true, "Auto", 0, false) }, satirlar, toplamSatiri: new object[] { "Ara toplam", "", Tr.ParaBicim(k["ara_toplam"]) }, tikla: i => Gezgin.Ac("kisirlastirma", ops[i].Id), bos: "Operasyon yok."));
        // The VAT rate is formatted with 2 decimals. VAT and the grand total are read from the
        // stored fields, not recomputed.
        ic.Add(Ui.TanimListesi(("KDV (%" + Tr.SayiKisa(k["kdv_orani"], 2) + ")", Tr.ParaBicim(k["kdv"])), ("Genel toplam", Ui.Kalin(Tr.ParaBicim(k["genel_toplam"])))));
        var dugme = new List<UIElement?> { Ui.Buton("Hakediş cetveli", "ana", "yazdir", () => Gezgin.Yazdir("hakedis", k.Id, "hakedis-cetveli")) };
        // The pay button is offered only while `durum` is not 'odendi' and the user can write
        // statements. It saves the status and today's payment date, then announces and refreshes
        // only when the save succeeds.
        if (M(k["durum"]) != "odendi" && app.Kimlik.Izin("hakedis", "yaz"))
            dugme.Add(Ui.Buton("Ödendi işaretle", "basari", "onay", () =>
            {
                if (KayitIslemleri.Dene(app, () => app.Kaydet("hakedis", new Kayit { ["durum"] = "odendi", ["odeme_tarihi"] = Tr.Bugun() }, k.Id))) { KayitIslemleri.Duyur("hakedis"); Gezgin.Yenile(); }
            }));
        ic.Add(Dugmeler(dugme.ToArray()));
        return Ui.Bolum("Cetvel satırları", Ui.Dikey(10, ic.ToArray()));
    }
}
