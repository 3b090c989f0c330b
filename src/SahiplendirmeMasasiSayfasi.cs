/*
 * Renders the adoption desk page as three tabs: a showcase of animals marked ready or reserved, a
 * board of adoption applications grouped by stage, and a follow-up view listing due visits, PETVET
 * registrations still to enter and neutering promises past their date. Ciz chooses the tab from
 * the page context, puts record counts on the tab bar and hands drawing to Vitrin, Basvurular or
 * Takip. The shared SayfaBaglami carries the tab and record parameters; every action writes
 * through KayitIslemleri.Dene, calls KayitIslemleri.Duyur for the changed table only when the
 * write succeeds, and then refreshes the context so the page is drawn again from fresh queries.
 * The HTML showcase and the Excel and PDF PETVET lists are built from rows loaded at render time,
 * and each export adds a log entry through app.KayitEkle.
 */
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using System.Windows;
using System.Windows.Controls;
using static PatiPusula.Pp;

namespace PatiPusula;

/// <summary>Sahiplendirme masası: vitrin (satılamaz, ücretsiz), başvuru panosu, takip ve PETVET kısırlaştırma takibi.</summary>
public static class SahiplendirmeMasasiSayfasi
{
    /// <summary>
    /// Board stages in left-to-right column order; Basvurular adds one grid column per entry, so
    /// adding a stage here adds a column. iptal and kara_liste have no column.
    /// </summary>
    static readonly string[] Asamalar = ["yeni", "on_gorusme", "ev_ziyareti", "onaylandi", "reddedildi"];

    /// <summary>
    /// Turns a field value into text; throughout the file an empty result (Length == 0) is treated
    /// as a missing value.
    /// </summary>
    static string M(object x) => Pp.M(x);

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // An explicit "sekme" parameter wins; without one, a page opened on an application record
        // lands on "basvurular", and any other page lands on "vitrin".
        string sekme = b.Al("sekme", null) ?? (b.Varlik == "sahiplenme_basvuru" ? "basvurular" : "vitrin");
        int vitrin = app.Say("hayvan", new() { ["durum"] = new[] { "sahiplendirmeye_hazir", "rezerve" } });
        // The raw condition drops applications already linked to an adoption contract through
        // basvuru_id, the same rule the approved column uses, so the badge does not count
        // converted applications.
        int basvuru = app.Say("sahiplenme_basvuru", new() { { "durum", new[] { "yeni", "on_gorusme", "ev_ziyareti", "onaylandi" } }, "`id` NOT IN (SELECT `basvuru_id` FROM `sahiplendirme` WHERE `basvuru_id` IS NOT NULL)" });
        // The badge counts only pending visits due today or earlier, while the Takip table also
        // lists visits up to 7 days ahead, so the table can hold more rows than the badge shows.
        int takip = app.Say("takip_ziyaret", new() { ["sonuc"] = "bekliyor", ["plan_tarihi <="] = Tr.Bugun() });
        var cubuk = Ui.Segment([
            ("Vitrin (" + N(vitrin) + ")", sekme == "vitrin", () => Gecis("vitrin")),
            ("Başvurular (" + N(basvuru) + ")", sekme == "basvurular", () => Gecis("basvurular")),
            ("Takip ve PETVET (" + N(takip) + ")", sekme == "takip", () => Gecis("takip"))]);
        // Any unknown tab value falls through to the showcase.
        UIElement icerik = sekme switch { "basvurular" => Basvurular(app, b), "takip" => Takip(app, b), _ => Vitrin(app, b) };
        return Ui.Dikey(16, cubuk, icerik);
        // All parameters are cleared before the tab is set, so an application id placed by the
        // contract button does not carry over into another tab.
        void Gecis(string s) { b.Parametreler.Clear(); b.Parametreler["sekme"] = s; b.Yenile(); }
    }

    // ───────────────────────────── Vitrin ──────────────────────────────
    static UIElement Vitrin(Uygulama app, SayfaBaglami b)
    {
        // Write permission controls only the showcase toggle and edit buttons; the PDF listing
        // card button is added for every user.
        bool yaz = app.Kimlik.Izin("hayvan", "yaz");
        // Uses the same status filter as the tab badge. Oldest entry date comes first, so the
        // longest-staying animals head the table.
        var liste = app.Listele("hayvan", new() { ["durum"] = new[] { "sahiplendirmeye_hazir", "rezerve" } }, "giris_tarihi ASC");
        var satirlar = liste.Select(h =>
        {
            var rozetler = new WrapPanel();
            if (h.Bool("insanla_uyumlu")) Rozet("İnsanla uyumlu", "yesil");
            if (h.Bool("hayvanla_uyumlu")) Rozet("Hayvanla uyumlu", "mavi");
            if (h.Bool("cocukla_uyumlu")) Rozet("Çocukla uyumlu", "turkuaz");
            if (h.Bool("kisir")) Rozet("Kısır", "mor");

            void Rozet(string m, string r)
            {
                var rozet = Ui.Rozet(m, r, true);
                rozet.Margin = new Thickness(0, 0, 4, 2);
                rozetler.Children.Add(rozet);
            }

            var islemler = new List<UIElement>();
            if (yaz)
            {
                // The button offers the opposite of the current vitrinde flag and passes that new
                // value to VitrinDegistir.
                islemler.Add(h.Bool("vitrinde")
                    ? Ui.Buton("Vitrinden kaldır", "hayalet", "goz_kapali", () => VitrinDegistir(app, b, h, false))
                    : Ui.Buton("Vitrine al", "basari", "goz", () => VitrinDegistir(app, b, h, true)));
                islemler.Add(Ui.SimgeButon("duzenle", "Fotoğraf ve tanıtım metnini düzenle", () => { if (Gezgin.Duzenle("hayvan", h.Id)) b.Yenile(); }));
            }
            islemler.Add(Ui.SimgeButon("yazdir", "İlan kartı (PDF)", () => Gezgin.Yazdir("hayvan", h.Id, "ilan-karti")));
            // Row cells must stay in the same order as the seven TabloSutunu columns below. A null
            // stay length is shown as 0 days.
            return new object[] { Ui.Baglanti(HayvanAdi(h), () => Gezgin.Ac("hayvan", h.Id)),
                Secim(app, "hayvan", "tur", h["tur"]) + " · " + Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]) + " · " + YasMetni(h),
                N(BarinaktaGun(app, h) ?? 0) + " gün",
                rozetler,
                Ui.SecimRozeti(app, "hayvan", "durum", h["durum"]),
                h.Bool("vitrinde") ? Ui.Rozet("Vitrinde", "yesil", true) : Ui.Rozet(M(h["foto"]).Length == 0 ? "Fotoğraf yok" : "Yayında değil", "gri", true),
                Ui.Yatay(4, islemler.ToArray()) };
        }).ToList();

        int vitrindeSayisi = liste.Count(h => h.Bool("vitrinde"));
        // The export filters the list captured at render time; a showcase toggle made later
        // appears in the export only after the page refreshes.
        var vitrinAktar = Ui.Buton("Vitrin sayfasını dışa aktar (HTML)", "ana", "dunya", () => VitrinSayfasi(app, liste.Where(h => h.Bool("vitrinde")).ToList()));
        var basvuruEkle = PpArayuz.YeniDugme(app, "sahiplenme_basvuru", "Başvuru al", "ekle", new { kanal = "yuz_yuze" }, "ikincil");
        var izgara = Ui.Tablo(new TabloSutunu[]
        {
            new TabloSutunu("Hayvan", false, "1.3*", 0, false),
            new TabloSutunu("Tür · cinsiyet · yaş", false, "1.4*", 0, false),
            new TabloSutunu("Kalış", false, "Auto", 0, false),
            new TabloSutunu("Uyum", false, "2*", 0, false),
            new TabloSutunu("Durum", false, "Auto", 0, false),
            new TabloSutunu("Vitrin", false, "Auto", 0, false),
            new TabloSutunu("", false, "Auto", 0, false)
        }, satirlar, null, null, "Sahiplendirmeye hazır hayvan yok. Hazır işaretini veteriner hekim hayvan kartından verir.", true, null, true);
        // Animals still in "barinakta" status are counted as awaiting the vet's readiness
        // decision; they never appear in the table, which only holds ready or reserved animals.
        int bekleyen = app.Say("hayvan", new() { ["durum"] = "barinakta" });
        return Ui.Dikey(16,
            Ui.DengeliIzgara([Ui.Istatistik("Hazır / rezerve", N(liste.Count), "kalp", "yesil"),
                Ui.Istatistik("Vitrinde", N(vitrindeSayisi), "goz", "mavi"),
                Ui.Istatistik("Fotoğrafı eksik", N(liste.Count(h => M(h["foto"]).Length == 0)), "resim", "sari"),
                Ui.Istatistik("Hekim değerlendirmesi bekleyen", N(bekleyen), "saglik", "gri", "Bakımevinde, hazır işaretsiz")], 4, 16, 200),
            Ui.Kart(izgara, "Vitrin", Ui.Yatay(8, basvuruEkle, vitrinAktar)),
            Ui.Uyari("Herkese açık vitrinde yalnız ad, tür, tahmini yaş, cinsiyet, kilo sınıfı, uyum rozetleri, tanıtım metni ve fotoğraf yayınlanır; mikroçip, toplama adresi ve konum hiçbir zaman yayınlanmaz. Masaüstü sürümde vitrin, kurumun web sitesine yüklenecek statik sayfa olarak dışa aktarılır; başvurular yüz yüze, telefonla ya da web formundan bu ekrana girilir.", "bilgi", "Vitrin ve KVKK"));
    }

    /// <summary>
    /// Writes only the vitrinde field, as 1 or 0, on this animal's id; it announces the change and
    /// redraws only when the save succeeds.
    /// </summary>
    static void VitrinDegistir(Uygulama app, SayfaBaglami b, Kayit h, bool deger)
    {
        if (KayitIslemleri.Dene(app, () => app.Kaydet("hayvan", new Kayit { ["vitrinde"] = deger ? 1 : 0 }, id: h.Id))) { KayitIslemleri.Duyur("hayvan"); b.Yenile(); }
    }

    /// <summary>
    /// Maps weight to a size label with separate cut-offs for cats; every other species uses the
    /// larger scale. Example: a 4 kg cat is "Orta", a 25 kg dog is "Büyük boy" because 25 &lt; 25
    /// fails. Zero or negative weight gives "Bilinmiyor".
    /// </summary>
    public static string KiloSinifi(Kayit h)
    {
        decimal k = h.Ondalik("agirlik_kg");
        if (k <= 0) return "Bilinmiyor";
        return M(h["tur"]) == "kedi" ? (k < 3 ? "Küçük" : k < 5 ? "Orta" : "İri") : (k < 10 ? "Küçük boy" : k < 25 ? "Orta boy" : "Büyük boy");
    }

    static void VitrinSayfasi(Uygulama app, List<Kayit> liste)
    {
        // An empty showcase stops before the save dialog, so no file and no log entry are created.
        if (liste.Count == 0) { app.Bildir("uyari", "Vitrinde hayvan yok; önce 'Vitrine al' ile yayınlayın."); return; }
        string? dosya = Ileti.DosyaKaydet("HTML sayfası|*.html", "sahiplendirme-vitrini.html");
        // A cancelled save dialog returns here without writing or logging anything.
        if (dosya is null) return;
        // Falls back to "Bakımevi" for the name and an empty phone when the settings are not set.
        string firma = app.Ayar("firma_adi", "Bakımevi") ?? "Bakımevi", tel = app.Ayar("firma_telefon", "") ?? "";
        var html = new System.Text.StringBuilder();
        // Record and settings text is passed through Tr.H before going into the markup, and the
        // same is done for every field value below.
        html.Append("<!doctype html><html lang=\"tr\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"><title>").Append(Tr.H(firma)).Append(" · Sahiplendirme</title>");
        html.Append("<style>body{font-family:Segoe UI,Arial,sans-serif;margin:0;background:#f4f7f6;color:#1f2933}header{background:#0f766e;color:#fff;padding:20px 16px}h1{margin:0;font-size:22px}main{display:grid;grid-template-columns:repeat(auto-fill,minmax(240px,1fr));gap:16px;padding:16px;max-width:1100px;margin:auto}article{background:#fff;border-radius:12px;overflow:hidden;box-shadow:0 1px 4px rgba(0,0,0,.08)}img{width:100%;height:200px;object-fit:cover;background:#ddd}.ic{padding:12px}.r{display:inline-block;font-size:12px;background:#e6f4f1;color:#0f766e;border-radius:10px;padding:2px 8px;margin:2px}footer{padding:16px;text-align:center;font-size:13px;color:#52606d}</style></head><body>");
        // The phone part is written only when a number is set; otherwise the sentence simply ends
        // with a full stop.
        html.Append("<header><h1>").Append(Tr.H(firma)).Append(" · Yuva arayan dostlarımız</h1><div>Başvuru için bakımevini arayın ya da ziyaret edin").Append(tel.Length > 0 ? ": " + Tr.H(Tr.TelefonBicim(tel)) : "").Append(".</div></header><main>");
        foreach (var h in liste)
        {
            html.Append("<article>");
            string foto = M(h["foto"]);
            if (foto.Length > 0)
            {
                try
                {
                    // Photos are embedded as base64 data URIs, so the saved HTML is a single file
                    // that can be uploaded without a separate image folder.
                    string ham = app.DosyaYolu(foto);
                    if (File.Exists(ham))
                    {
                        // The MIME subtype comes from the lowercased extension, with "jpg" mapped
                        // to "jpeg". Example: "Foto.JPG" becomes data:image/jpeg.
                        string uzanti = Path.GetExtension(ham).TrimStart('.').ToLowerInvariant();
                        html.Append("<img alt=\"").Append(Tr.H(M(h["ad"]))).Append("\" src=\"data:image/").Append(uzanti is "jpg" ? "jpeg" : uzanti).Append(";base64,").Append(Convert.ToBase64String(File.ReadAllBytes(ham))).Append("\">");
                    }
                }
                catch (IOException) { }
            }
            // An empty name is shown as "İsimsiz dostumuz".
            html.Append("<div class=\"ic\"><h2 style=\"margin:0 0 4px;font-size:18px\">").Append(Tr.H(M(h["ad"]).Length > 0 ? M(h["ad"]) : "İsimsiz dostumuz"))
                .Append("</h2><div>").Append(Tr.H(Secim(app, "hayvan", "tur", h["tur"]) + " · " + Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]) + " · " + YasMetni(h) + " · " + KiloSinifi(h)))
                .Append("</div><div>");
            if (h.Bool("kisir")) html.Append("<span class=\"r\">Kısır</span>");
            if (h.Bool("insanla_uyumlu")) html.Append("<span class=\"r\">İnsanla uyumlu</span>");
            if (h.Bool("hayvanla_uyumlu")) html.Append("<span class=\"r\">Hayvanla uyumlu</span>");
            if (h.Bool("cocukla_uyumlu")) html.Append("<span class=\"r\">Çocukla uyumlu</span>");
            html.Append("</div><p>").Append(Tr.H(M(h["vitrin_aciklama"]))).Append("</p></div></article>");
        }
        html.Append("</main><footer>Hayvanlar yalnız sözleşme ve takip ziyareti taahhüdüyle, ücretsiz sahiplendirilir; satılamaz. · Güncelleme: ").Append(Tr.TarihSaatBicim(Tr.Simdi())).Append("</footer></body></html>");
        // Written as UTF-8 without a byte order mark, which matches the charset declared in the
        // page head.
        File.WriteAllText(dosya, html.ToString(), new System.Text.UTF8Encoding(false));
        // The log entry records the animal count and the file name without its folder; the file is
        // then opened with the shell.
        app.KayitEkle("vitrin_disa_aktarim", "hayvan", aciklama: N(liste.Count) + " hayvan · " + Path.GetFileName(dosya));
        app.Bildir("basari", "Vitrin sayfası kaydedildi: " + Path.GetFileName(dosya));
        Ileti.KabuklaAc(dosya);
    }

    // ───────────────────────────── Başvurular panosu ────────────────────
    static UIElement Basvurular(Uygulama app, SayfaBaglami b)
    {
        bool yaz = app.Kimlik.Izin("sahiplenme_basvuru", "yaz");
        // Onaylı başvuru için sözleşme formu
        var ust = new List<UIElement>();
        // The contract form appears only when the page context names an application and a fresh
        // read of that record shows status "onaylandi".
        if (b.Varlik == "sahiplenme_basvuru" && b.Id is { } bid)
        {
            var x = app.Bul("sahiplenme_basvuru", bid);
            if (x is not null && M(x["durum"]) == "onaylandi") ust.Add(Ui.Kart(SozlesmeFormu(app, b, x), "Sözleşmeye dönüştür · " + M(x["basvuru_no"])));
        }

        // Aşamalı pano (sütun)
        var kolonlar = new Grid();
        int sira = 0;
        foreach (string asama in Asamalar)
        {
            // Each stage column has a fixed width of 270; the horizontal scroller added below
            // handles overflow.
            kolonlar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(270) });
            var kosul = new Kosul { ["durum"] = asama };
            // Rejected applications are limited to those dated within the last 60 days, and the
            // header count at 172 uses the same window.
            if (asama == "reddedildi") kosul["tarih >="] = GunOnce(60); // pano yalnız son 60 gün
            // Approved applications that already have a contract leave the board.
            if (asama == "onaylandi") kosul.Ham("`id` NOT IN (SELECT `basvuru_id` FROM `sahiplendirme` WHERE `basvuru_id` IS NOT NULL)");
            // Cards are ordered by score, highest first, and capped at 8 rejected or 40 in other
            // stages. The header count uses the same condition without the cap, so it can exceed
            // the number of cards shown.
            var basvurular = app.Listele("sahiplenme_basvuru", kosul, "puan DESC", asama == "reddedildi" ? 8 : 40);
            var kolon = new StackPanel { Margin = new Thickness(0, 0, 12, 0) };
            kolon.Children.Add(Ui.Yazi(app.Goster("sahiplenme_basvuru", "durum", asama) + " (" + N(app.Say("sahiplenme_basvuru", kosul)) + ")", false, 14, true, true));
            foreach (var x in basvurular)
            {
                var el = BasvuruKarti(app, b, x, yaz);
                el.Margin = new Thickness(0, 8, 0, 0);
                kolon.Children.Add(el);
            }
            if (basvurular.Count == 0) kolon.Children.Add(Ui.Ipucu("Başvuru yok."));
            // sira goes up once per stage, so each StackPanel lands in the column defined for it
            // in the same pass.
            Grid.SetColumn(kolon, sira++);
            kolonlar.Children.Add(kolon);
        }
        ust.Add(Ui.Kart(Ui.YatayKaydirici(kolonlar), "Başvuru panosu (puana göre)", PpArayuz.YeniDugme(app, "sahiplenme_basvuru", "Yeni başvuru", "ekle", new { kanal = "yuz_yuze" }, "ikincil")));

        // KVKK saklama süresi dolanlar: anonimleştirme önerisi
        var anonimlestirilecekler = Pp.AnonimlestirilecekBasvurular(app);
        // The anonymization table is shown only to users who can write applications, even when
        // there are records to list.
        if (anonimlestirilecekler.Count > 0 && yaz)
        {
            var satirlar = anonimlestirilecekler.Select(x => new object[] { M(x["basvuru_no"]), app.Goster("sahiplenme_basvuru", "durum", x["durum"]), Tr.TarihBicim(x["anonim_tarihi"]),
                Ui.Buton("Anonimleştir", "tehlike", "kilit", () =>
                {
                    // Declining the confirmation leaves the record untouched.
                    if (!Ileti.Sor(M(x["basvuru_no"]) + " başvurusundaki ad, TCKN, doğum tarihi, telefon, e-posta ve adres kalıcı olarak silinecek; puan ve istatistik alanları korunur.", "KVKK anonimleştirme", "Anonimleştir", "Vazgeç")) return;
                    // On success the table change is announced and the page is redrawn, so the row
                    // drops out once Pp.AnonimlestirilecekBasvurular no longer returns it.
                    if (KayitIslemleri.Dene(app, () => Pp.Anonimlestir(app, x.Id))) { KayitIslemleri.Duyur("sahiplenme_basvuru"); b.Yenile(); }
                }) }).ToList();
            ust.Add(Ui.Kart(Ui.Tablo(new TabloSutunu[]
            {
                "Başvuru",
                new TabloSutunu("Durum", false, "Auto", 0, false),
                new TabloSutunu("Saklama sonu", false, "Auto", 0, false),
                new TabloSutunu("", false, "Auto", 0, false)
            }, satirlar, null, null, "Kayıt bulunamadı.", true, null, false), "Saklama süresi dolan başvurular (KVKK)"));
        }

        return Ui.Dikey(16, ust.ToArray());
    }

    /// <summary>Başvuru kartı: puan, uyarılar ve aşama değiştirme adımları.</summary>
    static Border BasvuruKarti(Uygulama app, SayfaBaglami b, Kayit x, bool yaz)
    {
        string durum = M(x["durum"]);
        var govde = new StackPanel();
        var ustSatir = new DockPanel();
        // The badge is green for "uygun", yellow for "gorusme", and red for any other class,
        // including an empty one.
        var puan = Ui.Rozet(N(x.Tam("puan")) + " puan", M(x["puan_sinifi"]) == "uygun" ? "yesil" : M(x["puan_sinifi"]) == "gorusme" ? "sari" : "kirmizi", false);
        // The score badge is docked right and added first; the name link, added last, fills the
        // remaining width because a DockPanel stretches its last child by default.
        DockPanel.SetDock(puan, Dock.Right);
        ustSatir.Children.Add(puan);
        ustSatir.Children.Add(Ui.Baglanti(AdGoster(app, x["ad_soyad"]), () => Gezgin.Ac("sahiplenme_basvuru", x.Id)));
        govde.Children.Add(ustSatir);
        govde.Children.Add(Ui.Yazi(M(x["basvuru_no"]) + " · " + app.Goster("sahiplenme_basvuru", "kanal", x["kanal"]), true, 11.5, false, true));
        govde.Children.Add(Ui.Yazi(x.Tam("hayvan_id") > 0 ? "İstenen: " + Ad(app, "hayvan", x["hayvan_id"]) : "Hayvan seçilmedi", false, 12, false, true));
        if (M(x["uyarilar"]).Length > 0)
        {
            var uyarilar = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
            // Warnings are stored as one text joined by " · ". Parts beginning with "Kara",
            // "Yasak" or "18" get red badges, all others orange, compared by ordinal prefix.
            foreach (string u in M(x["uyarilar"]).Split(" · "))
            {
                var r = Ui.Rozet(u, u.StartsWith("Kara", StringComparison.Ordinal) || u.StartsWith("Yasak", StringComparison.Ordinal) || u.StartsWith("18", StringComparison.Ordinal) ? "kirmizi" : "turuncu", true);
                r.Margin = new Thickness(0, 0, 4, 2);
                uyarilar.Children.Add(r);
            }
            govde.Children.Add(uyarilar);
        }
        string? gorusme = M(x["gorusme_tarihi"]).Length > 0 ? "Görüşme " + Tr.TarihSaatBicim(x["gorusme_tarihi"]) : null;
        string? evZiyareti = M(x["ev_ziyareti_tarihi"]).Length > 0 ? "Ev ziyareti " + Tr.TarihSaatBicim(x["ev_ziyareti_tarihi"]) : null;
        // Only the dates that are set are joined. Example: a meeting date with no home visit date
        // shows only "Görüşme …".
        if (gorusme is not null || evZiyareti is not null) govde.Children.Add(Ui.Yazi(string.Join(" · ", new[] { gorusme, evZiyareti }.Where(s => s is not null)), false, 11.5, false, true));

        // Action buttons are shown only to users with write permission and only while the status
        // is not reddedildi, iptal or kara_liste; approved cards still get buttons.
        if (yaz && durum is not ("reddedildi" or "iptal" or "kara_liste"))
        {
            var islem = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };

            void Ekle(Button btn) { btn.Margin = new Thickness(0, 0, 4, 4); islem.Children.Add(btn); }

            // Moves one step along yeni → on_gorusme → ev_ziyareti → onaylandi. An approved card
            // has no next step and shows the contract button instead.
            string? sonraki = durum switch { "yeni" => "on_gorusme", "on_gorusme" => "ev_ziyareti", "ev_ziyareti" => "onaylandi", _ => null };
            if (sonraki is not null) Ekle(Ui.Buton(sonraki == "onaylandi" ? "Onayla" : app.Goster("sahiplenme_basvuru", "durum", sonraki), sonraki == "onaylandi" ? "basari" : "ikincil", "ileri", () => DurumYaz(app, b, x, sonraki)));
            // Sets the tab, entity name and id so that the next render's context points at this
            // application and the contract form appears above the board.
            if (durum == "onaylandi") Ekle(Ui.Buton("Sözleşme", "ana", "belge", () => { b.Parametreler.Clear(); b.Parametreler["sekme"] = "basvurular"; b.Parametreler["v"] = "sahiplenme_basvuru"; b.Parametreler["id"] = x.Id.ToString(Inv); b.Yenile(); }));
            Ekle(Ui.Buton("Reddet", "hayalet", "kapat", () =>
            {
                string? neden = Ileti.MetinIste("Red nedeni", "Başvuruyu reddet", null, "Ev sahibi izni yok, ev ziyareti olumsuz…");
                // An empty or whitespace reason, or a cancelled prompt, leaves the application
                // unchanged.
                if (string.IsNullOrWhiteSpace(neden)) return;
                DurumYaz(app, b, x, "reddedildi", neden);
            }));
            // Offered only when a phone number exists and the user may see personal data. The
            // message uses the scheduled meeting text when there is one, or the word "görüşme"
            // otherwise.
            if (M(x["telefon"]).Length > 0 && KisiselVeriGorur(app)) Ekle(Ui.Buton("WhatsApp", "hayalet", "whatsapp", () => Ileti.Baglanti(WhatsApp(x["telefon"], "Merhaba " + M(x["ad_soyad"]) + ", " + M(x["basvuru_no"]) + " numaralı sahiplenme başvurunuz için " + (gorusme ?? "görüşme") + " planlamak istiyoruz."))));
            govde.Children.Add(islem);
        }

        var kart = new Border { Padding = new Thickness(10), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1) };
        kart.Child = govde;
        kart.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        // Cards with any warning get the warning border brush.
        kart.SetResourceReference(Border.BorderBrushProperty, M(x["uyarilar"]).Length > 0 ? "WarnBrush" : "LineBrush");
        return kart;
    }

    /// <summary>
    /// Builds a partial record with only the fields to change and saves it on the application's id.
    /// </summary>
    static void DurumYaz(Uygulama app, SayfaBaglami b, Kayit x, string durum, string? neden = null)
    {
        var veri = new Kayit { ["durum"] = durum };
        if (neden is not null) veri["red_nedeni"] = neden;
        // A missing meeting date defaults to 14:00 the next day; an existing date is kept.
        // Example: at 09:30 on day D, Date gives D 00:00, and the meeting is set to D+1 14:00.
        if (durum == "on_gorusme" && M(x["gorusme_tarihi"]).Length == 0) veri["gorusme_tarihi"] = Saat.Simdi.Date.AddDays(1).AddHours(14).ToString("yyyy-MM-dd HH:mm:ss", Inv);
        // A missing home visit date defaults to 17:00 three days later, written in the same
        // invariant timestamp format.
        if (durum == "ev_ziyareti" && M(x["ev_ziyareti_tarihi"]).Length == 0) veri["ev_ziyareti_tarihi"] = Saat.Simdi.Date.AddDays(3).AddHours(17).ToString("yyyy-MM-dd HH:mm:ss", Inv);
        if (KayitIslemleri.Dene(app, () => app.Kaydet("sahiplenme_basvuru", veri, id: x.Id))) { KayitIslemleri.Duyur("sahiplenme_basvuru"); app.Bildir("basari", M(x["basvuru_no"]) + ": " + app.Goster("sahiplenme_basvuru", "durum", durum)); b.Yenile(); }
    }

    // ───────────────────────────── Sözleşme formu ──────────────────────
    static UIElement SozlesmeFormu(Uygulama app, SayfaBaglami b, Kayit basvuru)
    {
        // Offers every ready or reserved animal, ordered by register number, and preselects the
        // animal named in the application when hayvan_id is positive.
        var hayvanlar = app.Listele("hayvan", new() { ["durum"] = new[] { "sahiplendirmeye_hazir", "rezerve" } }, "kayit_no ASC");
        var hayvan = Ui.Secim("Hayvan", hayvanlar.Select(h => new SecimOgesi(h.Id.ToString(Inv), HayvanAdi(h) + " · " + Secim(app, "hayvan", "tur", h["tur"]))), basvuru.Tam("hayvan_id") > 0 ? basvuru.Tam("hayvan_id").ToString(Inv) : null, "Seçiniz…");
        var tarih = Ui.Tarih("Teslim tarihi", Saat.Bugun);
        var kuduz = Ui.Tarih("Kuduz aşısı taahhüt tarihi (3 aydan küçük yavruda)");
        var coklu = Ui.OnayKutusu("12 ayda çoklu sahiplenmeye yönetici onayı");
        var kaydet = Ui.Buton("Ön koşulları denetle ve sözleşmeyi oluştur", "ana", "belge", () =>
        {
            long id = 0;
            // id is set inside the lambda, and a failed precondition check or save returns before
            // anything is announced. An empty delivery date becomes today, an empty rabies date is
            // passed as null, and the multiple-adoption override is true only when the box is
            // checked, not when it is indeterminate.
            if (!KayitIslemleri.Dene(app, () => id = Pp.SozlesmeOlustur(app, basvuru.Id, Cevir.Tam(hayvan.SeciliDeger), tarih.Deger is { } t ? Pp.T(t) : Tr.Bugun(), coklu.Deger == true, kuduz.Deger is { } k ? Pp.T(k) : null))) return;
            // Both tables are announced because creating the contract also changes the animal.
            KayitIslemleri.Duyur("sahiplendirme"); KayitIslemleri.Duyur("hayvan");
            app.Bildir("basari", app.GorunumAdi("sahiplendirme", id) + " oluşturuldu: hayvan çıkışa alındı, 4 takip ziyareti planlandı.");
            Gezgin.Yazdir("sahiplendirme", id, "sahiplendirme-sozlesmesi");
            // After the contract is printed, the parameters are cleared and the page moves to the
            // follow-up tab, so the contract form is not shown again.
            b.Parametreler.Clear(); b.Parametreler["sekme"] = "takip"; b.Yenile();
        });
        return Ui.Dikey(10,
            Ui.TanimListesi(("Başvuran", AdGoster(app, basvuru["ad_soyad"])), ("TCKN", TcknGoster(app, basvuru["tckn"])), ("Puan", N(basvuru.Tam("puan")) + " · " + app.Goster("sahiplenme_basvuru", "puan_sinifi", basvuru["puan_sinifi"])), ("Uyarılar", M(basvuru["uyarilar"]).Length > 0 ? M(basvuru["uyarilar"]) : "Yok")),
            Ui.Form((hayvan, AlanGenisligi.Yarim), (tarih, AlanGenisligi.Ceyrek), (kuduz, AlanGenisligi.Ceyrek)), coklu,
            Ui.Ipucu("Denetlenen: hazır / rezerve durum, aktif kuduz gözlemi, mikroçip, kuduz aşısı, yasaklı ırk (5199/14), 18 yaş, TCKN ve kara liste, 12 ayda çoklu sahiplenme."),
            kaydet);
    }

    // ───────────────────────────── Takip ve PETVET ─────────────────────
    static UIElement Takip(Uygulama app, SayfaBaglami b)
    {
        // Pending visits due up to 7 days ahead, including overdue ones, with the earliest first.
        var bekleyenler = app.Listele("takip_ziyaret", new() { ["sonuc"] = "bekliyor", ["plan_tarihi <="] = Pp.GunEkle(Tr.Bugun(), 7) }, "plan_tarihi ASC");
        // All contracts are read once into a dictionary by id, so each visit row finds its
        // contract without a query of its own.
        var sozlesmeler = app.Db.Satirlar("SELECT `id`, `sozlesme_no`, `sahiplenen_ad`, `sahiplenen_tel` FROM `sahiplendirme`").ToDictionary(r => r.Id);
        bool yaz = app.Kimlik.Izin("takip_ziyaret", "yaz");
        var takipSatirlari = bekleyenler.Select(t =>
        {
            // A visit whose contract id is not found gets an empty record, so its contract and
            // name cells stay blank.
            var sozlesme = sozlesmeler.TryGetValue(t.Tam("sahiplendirme_id"), out Kayit? s) ? s : new Kayit();
            // Dates are compared as text, so plan_tarihi and Tr.Bugun must share the same sortable
            // form. Overdue badges are red, today's are yellow, and later ones are grey.
            bool gecikmis = string.CompareOrdinal(M(t["plan_tarihi"]), Tr.Bugun()) < 0;
            return new object?[] { Ui.Baglanti(M(sozlesme["sozlesme_no"]), () => Gezgin.Ac("sahiplendirme", t.Tam("sahiplendirme_id"))), AdGoster(app, sozlesme["sahiplenen_ad"]),
                N(t.Tam("sira")) + ". · " + app.Goster("takip_ziyaret", "ziyaret_turu", t["ziyaret_turu"]),
                Ui.Rozet(Tr.TarihBicim(t["plan_tarihi"]), gecikmis ? "kirmizi" : M(t["plan_tarihi"]) == Tr.Bugun() ? "sari" : "gri", true),
                yaz ? Ui.Buton("Sonuç gir", "ikincil", "duzenle", () => { if (Gezgin.Duzenle("takip_ziyaret", t.Id)) b.Yenile(); }) : null };
        }).ToList();

        // Contracts not yet entered in PETVET, excluding cancelled ones, oldest first.
        var petvet = app.Listele("sahiplendirme", new() { ["petvet_islendi"] = 0, ["durum !="] = "iptal" }, "tarih ASC");
        var petvetSatirlari = petvet.Select(s => new object?[] { M(s["sozlesme_no"]), Tr.TarihBicim(s["tarih"]), M(s["mikrocip_no"]), AdGoster(app, s["sahiplenen_ad"]), TcknGoster(app, s["sahiplenen_tckn"]),
            Ui.Rozet(Tr.TarihBicim(s["petvet_son_tarih"]), string.CompareOrdinal(M(s["petvet_son_tarih"]), Tr.Bugun()) < 0 ? "kirmizi" : "sari", true),
            app.Kimlik.Izin("sahiplendirme", "yaz") ? Ui.Buton("İşlendi", "basari", "onay", () => { if (KayitIslemleri.Dene(app, () => app.Kaydet("sahiplendirme", new Kayit { ["petvet_islendi"] = 1, ["petvet_islem_tarihi"] = Tr.Bugun() }, id: s.Id))) { KayitIslemleri.Duyur("sahiplendirme"); b.Yenile(); } }) : null }).ToList();
        // Both exports use the PETVET list loaded for this render.
        var excel = Ui.Buton("Excel", "ikincil", "excel", () => PetvetExcel(app, petvet));
        var pdf = Ui.Buton("PDF liste", "ikincil", "pdf", () => PetvetPdf(app, petvet));
        var dugmeler = Ui.Yatay(8, excel, pdf);

        // Active contracts for animals that are not neutered, with no neutering confirmation and a
        // promise date before today.
        var liste = app.Listele("sahiplendirme", new() { ["kisir_mi"] = 0, ["kisirlastirma_teyit"] = 0, ["durum"] = "aktif", ["kisirlastirma_taahhut_tarihi <"] = Tr.Bugun() }, "kisirlastirma_taahhut_tarihi ASC")
            .Select(s => new object[] { Ui.Baglanti(M(s["sozlesme_no"]), () => Gezgin.Ac("sahiplendirme", s.Id)), Ad(app, "hayvan", s["hayvan_id"]), AdGoster(app, s["sahiplenen_ad"]), Ui.Rozet(Tr.TarihBicim(s["kisirlastirma_taahhut_tarihi"]), "kirmizi", true) }).ToList();

        var takip = Ui.Kart(Ui.Tablo(new TabloSutunu[]
        {
            new TabloSutunu("Sözleşme", false, "Auto", 0, false),
            "Sahiplenen",
            new TabloSutunu("Takip", false, "Auto", 0, false),
            new TabloSutunu("Plan", false, "Auto", 0, false),
            new TabloSutunu("", false, "Auto", 0, false)
        }, takipSatirlari, null, null, "Önümüzdeki 7 günde ve geciken takip yok.", true, null, false), "Takip ziyaretleri (geciken, bugün ve 7 gün)");

        var petvetKart = Ui.Kart(Ui.Tablo(new TabloSutunu[]
        {
            new TabloSutunu("Sözleşme", false, "Auto", 0, false),
            new TabloSutunu("Tarih", false, "Auto", 0, false),
            new TabloSutunu("Mikroçip", false, "Auto", 0, false),
            "Sahiplenen",
            new TabloSutunu("TCKN", false, "Auto", 0, false),
            new TabloSutunu("Son tarih", false, "Auto", 0, false),
            new TabloSutunu("", false, "Auto", 0, false)
        }, petvetSatirlari, null, null, "PETVET'e işlenecek sözleşme yok.", true, null, true),
            "PETVET'e işlenecek sahip kayıtları", dugmeler, "PETVET'in açık API'si yok: liste dışa aktarılır, sistemde işlenince 'İşlendi' işaretlenir.");

        var kisirlastirmaKart = Ui.Kart(Ui.Tablo(new TabloSutunu[]
        {
            new TabloSutunu("Sözleşme", false, "Auto", 0, false),
            "Hayvan",
            "Sahiplenen",
            new TabloSutunu("Taahhüt", false, "Auto", 0, false)
        }, liste, null, null, "Taahhüt tarihi geçen yok.", true, null, false), "Kısırlaştırma taahhüt tarihi geçenler");
        return Ui.Dikey(16, takip, petvetKart, kisirlastirmaKart);
    }

    /// <summary>
    /// Builds the export rows, which add the animal, phone and address that the on-screen PETVET
    /// table leaves out. The district is appended after " / " only when it is set. Cell order must
    /// match the eight PetvetBasliklar headings.
    /// </summary>
    static List<IReadOnlyList<object?>> PetvetSatirlari(Uygulama app, List<Kayit> liste) => liste.Select(s => (IReadOnlyList<object?>)new object?[] { M(s["sozlesme_no"]), Tr.TarihBicim(s["tarih"]), M(s["mikrocip_no"]), Ad(app, "hayvan", s["hayvan_id"]), M(s["sahiplenen_ad"]),
            TcknGoster(app, s["sahiplenen_tckn"]), Tr.TelefonBicim(M(s["sahiplenen_tel"])), M(s["adres"]) + (M(s["ilce"]).Length > 0 ? " / " + M(s["ilce"]) : "") }).ToList();

    static readonly string[] PetvetBasliklar = ["Sözleşme", "Tarih", "Mikroçip", "Hayvan", "Sahiplenen", "TCKN", "Telefon", "Adres"];

    static void PetvetExcel(Uygulama app, List<Kayit> liste)
    {
        // The export is logged only when DisaAktar.Tablo returns a non-null result.
        if (DisaAktar.Tablo(app, "petvet-bekleyen-" + Tr.Bugun(), "PETVET bekleyen", PetvetBasliklar, PetvetSatirlari(app, liste)) is not null)
            app.KayitEkle("petvet_listesi", "sahiplendirme", aciklama: N(liste.Count) + " kayıt (Excel)");
    }

    static void PetvetPdf(Uygulama app, List<Kayit> liste)
    {
        var yazici = BelgeServisi.Yazici(app, "PETVET sahip kaydı bekleyenler", N(liste.Count) + " sözleşme", null, DateTime.Today, true);
        // Every cell is converted to text and passed through BelgeBicim.Kacis before it goes into
        // the PDF table.
        BelgeServisi.TabloYaz(yazici, PetvetBasliklar, PetvetSatirlari(app, liste).Select(r => (IReadOnlyList<string>)r.Select(x => BelgeBicim.Kacis(Cevir.Metin(x))).ToList()).ToList(), []);
        yazici.Not("Her satır PETVET (Ev ve Süs Hayvanları Kimliklendirme ve Kayıt Sistemi) ekranında sahip kaydı olarak işlenmeli ve programda 'İşlendi' işaretlenmelidir. Kişisel veri içerir: KVKK kapsamında saklayın.");
        yazici.Imzalar("Hazırlayan", "Sorumlu veteriner hekim");
        // The export is logged only when DisaAktar.Pdf returns a non-null result, and the log
        // entry tells it apart from the Excel export.
        if (DisaAktar.Pdf(app, yazici, "petvet-bekleyen-" + Tr.Bugun()) is not null)
            app.KayitEkle("petvet_listesi", "sahiplendirme", aciklama: N(liste.Count) + " kayıt (PDF)");
    }
}
