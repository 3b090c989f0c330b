/*
 * Renders the cage occupancy page for one facility: a toolbar, a colour-coded map of its cages
 * grouped by block, and a detail panel for the selected cage. Ciz reads the facility, cage and
 * mode from the page context. It builds cage tiles with KafesKutusu and the side panel with
 * SeciliKafesPaneli, which adds BakimFormu in care mode. Every navigation rewrites b.Parametreler
 * and then calls b.Yenile. Animals move to another cage by dragging a chip onto a tile or by
 * picking from a per-row dropdown, and both routes go through Tasi.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using CY.Veri;
using CY.Arayuz;
using Panel = System.Windows.Controls.Panel;

namespace PatiPusula;

public static class KafesHaritasiSayfasi
{

    /// <summary>
    /// Forwards to Pp.M; record fields are read through it for string comparisons and display text,
    /// for example M(k["blok"]).Length &gt; 0.
    /// </summary>
    private static string M(object x) => Pp.M(x);

    // ------------------------------------------------------------ sayfa

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // Only active facilities, ordered by code. The first one is the fallback facility, and an
        // empty list ends the page early with an empty-state view.
        List<Kayit> tesisler = app.Listele("tesis", new Kosul { ["aktif"] = 1 }, "kod ASC");
        // The selected cage is resolved in priority order: the explicit "kafes" parameter, then
        // the context entity if it is a cage, then the current cage of a context animal. Zero
        // means nothing is selected.
        long kafesId = b.AlTam("kafes");
        if (kafesId == 0 && b.Varlik == "kafes" && b.Id is { } acikKafes)
            kafesId = acikKafes;
        if (kafesId == 0 && b.Varlik == "hayvan" && b.Id is { } hayvanId)
            kafesId = app.Bul("hayvan", hayvanId)?.Tam("mevcut_kafes_id") ?? 0;
        Kayit? secili = kafesId > 0 ? app.Bul("kafes", kafesId) : null;
        // The facility comes from the "tesis" parameter or a facility context entity. A selected
        // cage then overrides it with its own tesis_id, so the map always shows the facility that
        // holds the selected cage.
        long tesisId = b.AlTam("tesis");
        if (tesisId == 0 && b.Varlik == "tesis" && b.Id is { } haritaTesis)
            tesisId = haritaTesis;
        if (secili != null)
            tesisId = secili.Tam("tesis_id");
        if (tesisId == 0 && tesisler.Count > 0)
            tesisId = tesisler[0].Id;
        // The value "bakim" switches the side panel into the care-entry form.
        string mod = b.Al("mod") ?? "";
        // This permission enables drag-and-drop on tiles and the move dropdowns in the side panel.
        bool transfer = app.Kimlik.Izin("kafes_transfer", "yaz");

        // The add button appears only with facility write permission, and the page refreshes only
        // when a new record actually comes back.
        if (tesisler.Count == 0)
            return Ui.Bos("Henüz tesis tanımlanmadı.", "bina",
                app.Kimlik.Izin("tesis", "yaz") ? Ui.Buton("Tesis ekle", "ana", "ekle", () =>
                { if (Gezgin.YeniKayit("tesis") != null) b.Yenile(); }) : null);

        // tesis seçimi + hızlı kafes bulma (QR kod / kafes kodu)
        Border segmentKutu = Ui.Segment(tesisler.Select(t => (M(t["ad"]), t.Id == tesisId, (Action)(() =>
        { b.Parametreler.Clear(); b.Parametreler["tesis"] = t.Id.ToString(Pp.Inv);
          // Clearing all parameters first drops any selected cage and mode, leaving only the
          // chosen facility.
          b.Yenile(); }))));
        MetinAlani qr = Ui.Metin(null, null, "QR / kafes kodu okutun, Enter");
        qr.Width = 260;

        // Rebuilds the parameter set from scratch, leaving out zero ids and a null mode. A tile
        // click therefore leaves care mode, while the QR path passes "bakim" to open the form
        // directly.
        void KafeseGit(long tesis, long kafes, string? m = null)
        {
            b.Parametreler.Clear();
            if (tesis > 0) b.Parametreler["tesis"] = tesis.ToString(Pp.Inv);
            if (kafes > 0) b.Parametreler["kafes"] = kafes.ToString(Pp.Inv);
            if (m != null) b.Parametreler["mod"] = m;
            b.Yenile();
        }

        // On Enter the typed code is looked up. A miss shows an error and keeps the text. A hit
        // navigates to the cage's own facility, so scanning a cage from another facility also
        // switches facilities.
        qr.Kutu.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter) return;
            Kayit? kafes = Pp.KafesBulKoddan(app, qr.Deger);
            if (kafes == null) { app.Bildir("hata", "Kafes bulunamadı: " + qr.Deger); return; }
            KafeseGit(kafes.Tam("tesis_id"), kafes.Id, "bakim");
        };

        WrapPanel ustChip = new();
        foreach (UIElement el in new UIElement[] { segmentKutu, qr })
        {
            // A uniform right and bottom margin keeps the gaps even when the toolbar wraps.
            if (el is FrameworkElement cip) cip.Margin = new Thickness(0, 0, 12, 8);
            ustChip.Children.Add(el);
        }

        // The end-of-day food deduction button is shown only to users who may write stock
        // movements.
        if (app.Kimlik.Izin("stok_hareket", "yaz"))
        {
            // Sums the food of today's care records not yet posted to stock. COALESCE turns "no
            // rows" into 0. The amount is fixed when the page is drawn, so the label and the
            // confirmation show the value as of the last refresh.
            decimal bekleyen = app.Db.DegerOndalik(
                "SELECT COALESCE(SUM(`mama_kg`),0) FROM `gunluk_bakim` WHERE `tarih` = ? AND `stok_islendi` = 0 AND `mama_kg` > 0",
                Tr.Bugun());
            Button gunSonu = Ui.Buton("Gün sonu mama çıkışı (" + Pp.Kg(bekleyen, 1) + ")", "ikincil", "kutu", () =>
            {
                if (!Ileti.Sor("Bugünkü bakım kayıtlarındaki " + Pp.Kg(bekleyen, 1)
                        + " mama, mama kartı bazında tek kullanım çıkışı fişiyle stoktan düşülecek. Devam edilsin mi?",
                        "Gün sonu mama çıkışı", "Stoktan düş", "Vazgeç")) return;
                (int gun, string fis) sonuc = default;
                // sonuc is assigned inside the lambda and read only when Dene reports success. gun
                // is the processed record count, and zero produces the "nothing to process" info
                // message.
                if (KayitIslemleri.Dene(app, () => sonuc = Pp.MamaGunSonu(app, Tr.Bugun())))
                {
                    KayitIslemleri.Duyur("stok_hareket");
                    app.Bildir(sonuc.gun > 0 ? "basari" : "bilgi",
                        sonuc.gun > 0 ? N(sonuc.gun) + " bakım kaydının maması stoktan düşüldü (" + sonuc.fis + ")."
                            : "İşlenecek mama kaydı yok.");
                    // Refreshing recomputes the pending amount shown on the button.
                    b.Yenile();
                }
            });
            gunSonu.Margin = new Thickness(0, 0, 12, 8);
            ustChip.Children.Add(gunSonu);
        }

        // Prints cards for the facility currently on screen.
        Button yazdir = Ui.Buton("QR kafes kartları", "hayalet", "yazdir", () => Gezgin.Yazdir("tesis", tesisId, "kafes-kartlari"));
        yazdir.Margin = new Thickness(0, 0, 12, 8);
        ustChip.Children.Add(yazdir);

        // veriler
        List<Kayit> kafesler = app.Listele("kafes", new Kosul { ["tesis_id"] = tesisId, ["durum !="] = "kapali" }, "kod ASC");
        // Animals from every facility that have not exited and have a cage are indexed by cage id.
        // Empty cages have no key, which is why the lookups below fall back to an empty list.
        List<Kayit> tumHayvanlar = app.Listele("hayvan", new Kosul { ["durum !="] = "cikis_yapti", ["mevcut_kafes_id !="] = null }, "kayit_no ASC");
        Dictionary<long, List<Kayit>> kafesHayvanlari = tumHayvanlar.GroupBy(h => h.Tam("mevcut_kafes_id"))
            .ToDictionary(g => g.Key, g => g.ToList());

        // haritada kalan gözlem gününü göstermek için açık kuduz gözlemleri
        List<Kayit> acikGozlemler = app.Listele("kuduz_gozlem", new Kosul { ["sonuc"] = "devam" });
        // Keyed by hayvan_id so each chip can find its animal's open observation, meaning one
        // whose sonuc is "devam".
        Dictionary<long, Kayit> hayvanGozlemleri = acikGozlemler.ToDictionary(g => g.Tam("hayvan_id"));

        // blok bazlı harita
        StackPanel harita = new();
        // Cages with an empty block share the "Blok belirtilmemiş" group. GroupBy keeps
        // first-appearance order, and cages arrive sorted by code, so blocks appear in the order
        // of their first cage code.
        foreach (var blok in kafesler.GroupBy(k => M(k["blok"]).Length > 0 ? M(k["blok"]) : "Blok belirtilmemiş"))
        {
            harita.Children.Add(Ui.UstBaslik(blok.Key + " (" + Pp.N(blok.Count()) + " kafes)"));
            WrapPanel grid = new() { Margin = new Thickness(0, 4, 0, 12) };
            // Each tile receives its animals, a selected flag and a click callback that keeps the
            // facility and drops the mode.
            foreach (Kayit k in blok)
                grid.Children.Add(KafesKutusu(app, b, k,
                    kafesHayvanlari.TryGetValue(k.Id, out var h) ? h : new List<Kayit>(), hayvanGozlemleri,
                    secili?.Id == k.Id, transfer, () => KafeseGit(tesisId, k.Id)));
            harita.Children.Add(grid);
        }

        // renk lejantı
        WrapPanel lejant = new();
        // These labels mirror the colour rules in KafesKutusu.
        foreach ((string etiket, string turu) in new[]
        {
            ("Boş", "gri"), ("Dolu", "yesil"), ("Kapasite sınırında", "sari"),
            ("Kapasite aşımı", "kirmizi"), ("Karantina / gözlem", "mor"), ("Dezenfeksiyonda", "turuncu")
        })
        {
            Border rozet = Ui.Rozet(etiket, turu);
            rozet.Margin = new Thickness(0, 0, 6, 6);
            lejant.Children.Add(rozet);
        }

        // The badge turns red at 90 percent or more, yellow at 75 or more, otherwise green. For
        // example, oran 80 gives "sari".
        var (toplamKafes, doluKafes, oran) = Pp.TesisDoluluk(app, tesisId);
        Border haritaKart = Ui.Kart(Ui.Dikey(10,
            lejant,
            kafesler.Count == 0 ? Ui.Bos("Bu tesiste kafes yok.", "izgara") : harita,
            transfer ? Ui.Ipucu("Hayvanı başka kafese taşımak için çipini sürükleyip hedef kafesin üzerine bırakın.") : null),
            "Doluluk haritası",
            baslikSag: Ui.Rozet("%" + Tr.SayiKisa(oran, 0) + " · " + N(doluKafes) + "/" + N(toplamKafes),
                oran >= 90 ? "kirmizi" : oran >= 75 ? "sari" : "yesil"));
        // Top alignment stops the card from stretching to the row height.
        haritaKart.VerticalAlignment = VerticalAlignment.Top;

        // seçili kafes paneli
        Border sag = secili == null
            ? Ui.Kart(Ui.Bos("Ayrıntı ve bakım kaydı için bir kafes seçin ya da kafes kartındaki QR kodu okutun.", "izgara"), "Seçili kafes")
            : SeciliKafesPaneli(app, b, secili, kafesHayvanlari.TryGetValue(secili.Id, out var kafestekiler) ? kafestekiler : new List<Kayit>(), mod,
                () => KafeseGit(tesisId, secili.Id, mod));
        sag.VerticalAlignment = VerticalAlignment.Top;

        // Three columns: a flexible map with a minimum of 340, a fixed 16 gap and a fixed 390
        // panel. The map stays in column 0 by default.
        Grid iki = new();
        iki.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 340 });
        iki.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
        iki.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(390) });
        iki.Children.Add(haritaKart);
        Grid.SetColumn(sag, 2);
        iki.Children.Add(sag);

        return Ui.Dikey(14, ustChip, iki);
    }

    /// <summary>
    /// Forwards to Pp.N for number text.
    /// </summary>
    private static string N(long x) => Pp.N(x);

    /// <summary>
    /// Builds one cage tile with occupancy colours, animal chips, click-to-select and, with move
    /// permission, a drag source on each chip and a drop target on the tile.
    /// </summary>
    private static Border KafesKutusu(Uygulama app, SayfaBaglami b, Kayit k, List<Kayit> hayvanlar,
        Dictionary<long, Kayit> gozlemler, bool secili, bool tasiyabilir, Action sec)
    {
        // Occupancy is the count of animals passed in, not a stored column.
        int dolu = hayvanlar.Count;
        long kapasite = k.Tam("kapasite");
        // The colour precedence below is: disinfection or maintenance status, then empty, then
        // over capacity, then quarantine cage type, then exactly full, then normal. For example, a
        // quarantine cage holding 3 animals with capacity 2 shows red, not purple.
        string? tur = M(k["tur"]), durum = M(k["durum"]);

        (string ic, string cerceve) = durum == "dezenfeksiyonda" || durum == "bakimda" ? ("OrangeLightBrush", "OrangeBrush")
            : dolu == 0 ? ("CardAltBrush", "LineBrush")
            : dolu > kapasite ? ("DangerLightBrush", "DangerBrush")
            : Pp.KarantinaKafesleri.Contains(tur) ? ("PurpleLightBrush", "PurpleBrush")
            : dolu == kapasite ? ("WarnLightBrush", "WarnBrush")
            : ("OkLightBrush", "OkBrush");

        // A selected tile gets a thicker border. Drops are accepted only with move permission, and
        // the tooltip adds the next disinfection date only when that field is non-empty.
        Border kutu = new()
        {
            Width = 168, MinHeight = 104, Margin = new Thickness(0, 0, 10, 10), Padding = new Thickness(10, 8, 10, 8),
            CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(secili ? 2.5 : 1.2),
            Cursor = Cursors.Hand, AllowDrop = tasiyabilir,
            ToolTip = M(k["kod"]) + " · " + app.Goster("kafes", "tur", tur) + " · " + app.Goster("kafes", "uygun_tur", k["uygun_tur"])
                      + (M(k["sonraki_dezenfeksiyon"]).Length > 0 ? "\nSonraki dezenfeksiyon: " + Tr.TarihBicim(k["sonraki_dezenfeksiyon"]) : ""),
        };
        // Resource references keep the brushes tied to the current theme resources instead of
        // copying them once.
        kutu.SetResourceReference(Border.BackgroundProperty, ic);
        kutu.SetResourceReference(Border.BorderBrushProperty, secili ? "AccentBrush" : cerceve);

        StackPanel icerik = new();
        DockPanel ust = new();
        // The count is docked right and added first so the code text fills the remaining width as
        // the last child.
        TextBlock sayi = Ui.Yazi(N(dolu) + "/" + N(kapasite), false, 13, true);
        DockPanel.SetDock(sayi, Dock.Right);
        ust.Children.Add(sayi);
        ust.Children.Add(Ui.Yazi(M(k["kod"]), false, 14, true));
        icerik.Children.Add(ust);
        // The status is appended only when the cage is not "aktif".
        icerik.Children.Add(Ui.Yazi(app.Goster("kafes", "tur", tur)
            + (durum != "aktif" ? " · " + app.Goster("kafes", "durum", durum) : ""), true, 11.5));

        WrapPanel cipler = new() { Margin = new Thickness(0, 6, 0, 0) };
        // Only six chips are drawn and the rest are summarised below. For example, 9 animals give
        // 6 chips and "+3".
        foreach (Kayit h in hayvanlar.Take(6))
        {
            // An open rabies observation wins and shows "G" plus its remaining days. Otherwise a
            // quarantined animal with an end date shows "K" plus the days left, clamped at zero so
            // a passed date shows K0.
            string gozlemNotu = gozlemler.TryGetValue(h.Id, out Kayit gozlem)
                ? " · G" + N(Pp.KalanGun(gozlem))
                : M(h["durum"]) == "karantina" && M(h["karantina_bitis"]).Length > 0
                    ? " · K" + N(Math.Max(0, Pp.GunFark(Tr.Bugun(), h["karantina_bitis"]))) : "";
            Border cip = new()
            {
                CornerRadius = new CornerRadius(10), Padding = new Thickness(7, 2, 7, 2),
                Margin = new Thickness(0, 0, 4, 4), BorderThickness = new Thickness(1),
                ToolTip = Pp.HayvanAdi(h) + " · " + app.Goster("hayvan", "durum", h["durum"])
                    + (gozlemNotu.Length > 0 ? "\nG: kuduz gözlem kalan gün · K: karantina kalan gün" : ""),
            };
            cip.SetResourceReference(Border.BackgroundProperty, "CardBrush");
            cip.SetResourceReference(Border.BorderBrushProperty, "LineStrongBrush");
            // Falls back to the last dash-separated piece of kayit_no when there is no name, so
            // "AB-17" shows "17".
            cip.Child = Ui.Yazi((M(h["ad"]).Length > 0 ? M(h["ad"]) : M(h["kayit_no"]).Split('-').LastOrDefault() ?? "?") + gozlemNotu, false, 11.5);
            if (tasiyabilir)
            {
                // Copies the id for the closure.
                long hid = h.Id;
                cip.MouseMove += (_, e) =>
                {
                    // A drag starts only while the left button is held. The payload is the
                    // prefixed id string that DragOver and Drop check.
                    if (e.LeftButton != MouseButtonState.Pressed) return;
                    DragDrop.DoDragDrop(cip, "pp-hayvan:" + hid.ToString(Pp.Inv), DragDropEffects.Move);
                    e.Handled = true;
                };
            }
            cipler.Children.Add(cip);
        }
        if (hayvanlar.Count > 6) cipler.Children.Add(Ui.Yazi("+" + N(hayvanlar.Count - 6), true, 11.5));
        icerik.Children.Add(cipler);
        kutu.Child = icerik;

        // Releasing the left button anywhere on the tile selects the cage.
        kutu.MouseLeftButtonUp += (_, _) => sec();

        if (tasiyabilir)
        {
            kutu.DragOver += (_, e) =>
            {
                // Only string payloads with the animal prefix show the move cursor; anything else
                // shows no-drop.
                e.Effects = e.Data.GetData(typeof(string)) is string veri && veri.StartsWith("pp-hayvan:", StringComparison.Ordinal)
                    ? DragDropEffects.Move : DragDropEffects.None;
                e.Handled = true;
            };
            kutu.Drop += (_, e) =>
            {
                if (e.Data.GetData(typeof(string)) is not string veri || !veri.StartsWith("pp-hayvan:", StringComparison.Ordinal)) return;
                // The id is the text after the prefix, and the target is this tile's cage.
                Tasi(app, b, Cevir.Tam(veri["pp-hayvan:".Length..]), k);
            };
        }
        return kutu;
    }

    /// <summary>
    /// Moves an animal and does nothing when the animal is missing or already in the target. A
    /// full-capacity error for a manager leads to a prompt for a justification and a retry with
    /// override. A non-manager hitting the same error fails the first filter and lands in the
    /// warning branch. Success announces both tables, notifies and refreshes.
    /// </summary>
    private static void Tasi(Uygulama app, SayfaBaglami b, long hayvanId, Kayit hedef)
    {
        Kayit? h = app.Bul("hayvan", hayvanId);
        if (h == null || h.Tam("mevcut_kafes_id") == hedef.Id) return;
        try
        {
            Pp.Tasi(app, hayvanId, hedef.Id, Neden(h, hedef));
        }
        catch (Hata e) when (e.Message.Contains("kapasitesi dolu", StringComparison.Ordinal) && Pp.Yonetici(app))
        {
            // A blank justification cancels, and a failed override retry returns without the
            // success steps.
            string? gerekce = Ileti.MetinIste("Kapasite aşımı gerekçesi", "Kapasite aşımı onayı",
                mesaj: e.Message);
            if (string.IsNullOrWhiteSpace(gerekce)) return;
            if (!KayitIslemleri.Dene(app, () => Pp.Tasi(app, hayvanId, hedef.Id, Neden(h, hedef), true, gerekce))) return;
        }
        catch (Exception e) when (e is Hata)
        {
            // Validation errors list each message on its own line. Exceptions that are not Hata
            // are not caught here.
            Ileti.Uyari(e is DogrulamaHatasi dh ? string.Join("\n", dh.Hatalar.Values) : e.Message, "Taşınamadı");
            return;
        }
        KayitIslemleri.Duyur("hayvan");
        KayitIslemleri.Duyur("kafes_transfer");
        app.Bildir("basari", Pp.HayvanAdi(h) + " → " + M(hedef["kod"]));
        b.Yenile();
    }

    /// <summary>
    /// The move reason follows the target cage type: izolasyon and kuduz_gozlem pass through and
    /// post_op becomes tedavi. Any other target gives karantina_bitti for a quarantined animal,
    /// otherwise kapasite.
    /// </summary>
    private static string Neden(Kayit h, Kayit hedef) => M(hedef["tur"]) switch
    {
        "izolasyon" => "izolasyon",
        "kuduz_gozlem" => "kuduz_gozlem",
        "post_op" => "tedavi",
        _ => M(h["durum"]) == "karantina" ? "karantina_bitti" : "kapasite"
    };

    /// <summary>
    /// Builds the detail card for the selected cage: facts, an animal table with move dropdowns,
    /// today's drug and vaccine tasks, and action buttons, plus the care form when the mode is
    /// "bakim".
    /// </summary>
    private static Border SeciliKafesPaneli(Uygulama app, SayfaBaglami b, Kayit k, List<Kayit> hayvanlar,
        string? mod, Action yenile)
    {
        List<UIElement> ic = new();
        int dolu = hayvanlar.Count;
        ic.Add(Ui.TanimListesi(
            ("Tür", app.Goster("kafes", "tur", k["tur"])),
            ("Uygun", app.Goster("kafes", "uygun_tur", k["uygun_tur"])),
            ("Doluluk", N(dolu) + " / " + N(k.Tam("kapasite"))),
            ("Durum", Ui.SecimRozeti(app, "kafes", "durum", k["durum"])),
            ("Son dezenfeksiyon", Tr.TarihBicim(k["son_dezenfeksiyon"])),
            ("QR", M(k["qr_kod"]))));

        // Targets are all active cages except this one, with no facility filter. They are fetched
        // once and filtered per animal.
        bool transfer = app.Kimlik.Izin("kafes_transfer", "yaz");
        List<Kayit> hedefler = transfer
            ? app.Listele("kafes", new Kosul { ["durum"] = "aktif", ["id !="] = k.Id }, "kod ASC")
            : new List<Kayit>();
        // hayvan listesi — taşıma yetkisi varsa her satırda uygun hedef kafes seçimi
        List<object[]> hayvanSatir = hayvanlar.Select(h =>
        {
            object? tasi = null;
            if (transfer)
            {
                // A cage fits when its uygun_tur is "karma" or equals the animal's tur.
                List<Kayit> uygun = hedefler.Where(x => M(x["uygun_tur"]) == "karma" || M(x["uygun_tur"]) == M(h["tur"])).ToList();
                SecimAlani sa = Ui.Secim(null, uygun.Select(x => new SecimOgesi(x.Id.ToString(Pp.Inv), M(x["kod"]) + " · " + app.Goster("kafes", "tur", x["tur"]))), null, "Taşı…");
                sa.Width = 150;
                sa.Degisti += (_, _) =>
                {
                    // The selected value is parsed back to an id and matched against this animal's
                    // list.
                    Kayit? hedef = uygun.FirstOrDefault(x => x.Id == Cevir.Tam(sa.SeciliDeger));
                    if (hedef != null) Tasi(app, b, h.Id, hedef);
                };
                tasi = sa;
            }
            return new object[] { Ui.IkiSatir(Pp.HayvanAdi(h), app.Goster("hayvan", "durum", h["durum"])), tasi! };
        }).ToList();
        // A row click indexes hayvanlar, which relies on the rows keeping the same order.
        ic.Add(Ui.Tablo(new TabloSutunu[] { "Hayvan", new TabloSutunu("", Sag: false, Uzunluk: "Auto") }, hayvanSatir,
            tikla: i => Gezgin.Ac("hayvan", hayvanlar[i].Id), bos: "Kafes boş."));

        // bu kafesteki hayvanların bugün bekleyen ilaç/aşı işleri
        List<Pp.GunlukIs> isler = Pp.GunlukIsler(app, Tr.Bugun())
            .Where(i => i.Hayvan.Tam("mevcut_kafes_id") == k.Id && (i.Tur == "ilac" || i.Tur == "asi") && i.Durum != "yapildi")
            .ToList();
        // Tasks are limited to animals in this cage, to ilac and asi, and to tasks not marked
        // done. Overdue ones are red.
        if (isler.Count > 0)
        {
            ic.Add(Ui.UstBaslik("Bugün verilecek ilaç / aşı"));
            ic.Add(Ui.Dikey(4, isler.Select(i => Ui.ListeOgesi(Pp.HayvanAdi(i.Hayvan) + " — " + i.Baslik,
                i.Ayrinti, i.Durum == "geciken" ? "kirmizi" : "mavi")).ToArray()));
        }

        List<UIElement> dugmeler = new();
        // A cage in disinfection gets a finish button (false). An empty active cage gets a start
        // button (true). Occupied cages and other statuses get neither.
        if (app.Kimlik.Izin("kafes", "yaz"))
        {
            if (M(k["durum"]) == "dezenfeksiyonda")
                dugmeler.Add(Ui.Buton("Dezenfeksiyon bitti", "basari", "onay", () =>
                { if (KayitIslemleri.Dene(app, () => Pp.Dezenfeksiyon(app, k.Id, false))) { KayitIslemleri.Duyur("kafes"); yenile(); } }));
            else if (dolu == 0 && M(k["durum"]) == "aktif")
                dugmeler.Add(Ui.Buton("Dezenfeksiyona al", "ikincil", "damla", () =>
                { if (KayitIslemleri.Dene(app, () => Pp.Dezenfeksiyon(app, k.Id, true))) { KayitIslemleri.Duyur("kafes"); yenile(); } }));
        }
        dugmeler.Add(Ui.Buton("Kafes kartı (QR)", "hayalet", "yazdir", () => Gezgin.Yazdir("kafes", k.Id, "kafes-karti")));
        // Hidden while already in care mode. It sets only "mod", so the facility and cage
        // parameters stay.
        if (mod != "bakim" && app.Kimlik.Izin("gunluk_bakim", "yaz"))
            dugmeler.Add(Ui.Buton("Bakım kaydı gir", "ana", "kahve", () => { b.Parametreler["mod"] = "bakim"; b.Yenile(); }));
        ic.Add(PpArayuz.Dugmeler(dugmeler.ToArray()));

        Border panel = Ui.Kart(Ui.Dikey(10, ic.ToArray()), "Kafes " + M(k["kod"]),
            baslikSag: Ui.Baglanti("Kartı aç", () => Gezgin.Ac("kafes", k.Id)));

        // Permission is checked again, so a "bakim" mode without it shows only the panel.
        if (mod == "bakim" && app.Kimlik.Izin("gunluk_bakim", "yaz"))
        {
            StackPanel birlesik = new();
            birlesik.Children.Add(panel);
            Border bakiciFormu = BakimFormu(app, b, k, hayvanlar);
            bakiciFormu.Margin = new Thickness(0, 14, 0, 0);
            birlesik.Children.Add(bakiciFormu);
            // Wrapped so the method can keep returning a Border.
            return new Border { Child = birlesik };
        }
        return panel;
    }

    /// <summary>Bakıcı girişi: vardiya saate göre seçilir; önerilen mama miktarı günlük ihtiyacın yarısıdır;
    /// onay alanları büyük gösterilir.</summary>
    private static Border BakimFormu(Uygulama app, SayfaBaglami b, Kayit k, List<Kayit> hayvanlar)
    {
        // The shift is chosen from the clock hour: before 11 is sabah, 11–14 is ogle, 15–20 is
        // aksam and 21 or later is gece. For example, 14:30 gives ogle. This is only the default
        // selection.
        int saat = Saat.Simdi.Hour;
        string vardiya = saat < 11 ? "sabah" : saat < 15 ? "ogle" : saat < 21 ? "aksam" : "gece";
        SecimAlani vardiyaAlan = Ui.Secim("Vardiya", app.Varlik("gunluk_bakim").Alanlar["vardiya"].Secenekler
            .Select(kv => new SecimOgesi(kv.Key, kv.Value)), vardiya);
        // varsayılan mama = kafesin uygun türüne (kedi/köpek) göre kuru mama
        string mamaTur = M(k["uygun_tur"]) == "kedi" ? "kedi" : "kopek";
        // Both dry and wet active food cards are offered.
        List<Kayit> mamalar = app.Listele("stok_kart", new Kosul { ["kategori"] = new[] { "mama_kuru", "mama_yas" }, ["aktif"] = 1 }, "ad ASC");
        // A cage with uygun_tur "kedi" prefers dry cat food and every other cage prefers dry dog
        // food. The fallback is the first card, or none if there are no cards.
        Kayit? varsayilanMama = mamalar.FirstOrDefault(m => M(m["mama_tur"]) == mamaTur && M(m["kategori"]) == "mama_kuru")
                                 ?? mamalar.FirstOrDefault();
        SecimAlani mama = Ui.Secim("Mama", mamalar.Select(m => new SecimOgesi(m.Id.ToString(Pp.Inv), M(m["ad"]))),
            varsayilanMama?.Id.ToString(Pp.Inv), "Mama verilmedi");
        // önerilen miktar = kafesteki hayvanların günlük mama hesabının yarısı
        decimal oranKopek = app.SektorAyarOndalik("mama_oran_kopek", 25), oranKedi = app.SektorAyarOndalik("mama_oran_kedi", 20);
        // Daily need is weight times the species rate divided by 1000, with a missing weight
        // replaced by a species average. With the defaults, a 20 kg dog needs 0.5 kg and an
        // unweighed cat needs 4×20/1000 = 0.08 kg. Any tur other than kedi uses the dog values.
        decimal gunluk = hayvanlar.Sum(h =>
        {
            decimal kg = h.Ondalik("agirlik_kg");
            if (kg <= 0) kg = M(h["tur"]) == "kedi" ? app.SektorAyarOndalik("ort_kilo_kedi", 4) : app.SektorAyarOndalik("ort_kilo_kopek", 18);
            return kg * (M(h["tur"]) == "kedi" ? oranKedi : oranKopek) / 1000;
        });
        // Pre-fills half the daily total, rounded to 2 places. In the example above, 0.58 becomes
        // 0.29.
        SayiAlani kg = Ui.Sayi("Verilen mama", Pp.Yuvarla(gunluk / 2, 2), 2, "kg", false,
            "Öneri: günlük ihtiyacın yarısı (" + Pp.Kg(gunluk, 2) + " / gün).", null, 0m);
        // Fed and water start checked; the other checks start unchecked.
        OnayAlani beslendi = Ui.OnayKutusu("Beslendi", true, buyuk: true);
        OnayAlani su = Ui.OnayKutusu("Su verildi", true, buyuk: true);
        OnayAlani temiz = Ui.OnayKutusu("Temizlendi", false, buyuk: true);
        OnayAlani dez = Ui.OnayKutusu("Dezenfekte edildi", false, buyuk: true);
        OnayAlani ilac = Ui.OnayKutusu("İlaç verildi", false, buyuk: true);
        OnayAlani sorun = Ui.OnayKutusu("Sorun var", false, buyuk: true);
        SecimAlani sorunTuru = Ui.Secim("Sorun türü", app.Varlik("gunluk_bakim").Alanlar["sorun_turu"].Secenekler
            .Select(kv => new SecimOgesi(kv.Key, kv.Value)), null, "Seçiniz…");
        MetinAlani not = Ui.UzunMetin("Gözlem notu");
        // Holds the path returned by DosyaKaydet, or null when no photo is added.
        string? foto = null;
        Button fotoBtn = Ui.Buton("Fotoğraf ekle", "ikincil", "resim");
        fotoBtn.Click += (_, _) =>
        {
            string? dosya = Ileti.DosyaSec("Resim dosyaları|*.jpg;*.jpeg;*.png;*.webp");
            if (dosya == null) return;
            // The label changes only when storing the file succeeded.
            if (KayitIslemleri.Dene(app, () => foto = app.DosyaKaydet(dosya, "bakim")))
                fotoBtn.Content = "Fotoğraf eklendi";
        };
        Button kaydet = Ui.Buton("Bakım kaydını kaydet", "ana", "kaydet", () =>
        {
            // With "Mama verilmedi" the card id is null and the kg is 0. A card with 0 kg stores
            // no card id. These rows feed the end-of-day sum, which counts only mama_kg > 0. A
            // problem type is stored only when "Sorun var" is checked.
            if (!KayitIslemleri.Dene(app, () => app.Kaydet("gunluk_bakim", new Kayit
            {
                ["tarih"] = Tr.Bugun(), ["vardiya"] = vardiyaAlan.SeciliDeger, ["kafes_id"] = k.Id,
                ["personel"] = app.Kimlik.KullaniciId,
                ["mama_stok_kart_id"] = Cevir.Tam(mama.SeciliDeger) > 0 && kg.Deger > 0 ? Cevir.Tam(mama.SeciliDeger) : null,
                ["mama_kg"] = Cevir.Tam(mama.SeciliDeger) > 0 ? kg.Deger : 0m,
                ["beslendi"] = beslendi.Deger ? 1 : 0, ["su_verildi"] = su.Deger ? 1 : 0,
                ["temizlendi"] = temiz.Deger ? 1 : 0, ["dezenfekte_edildi"] = dez.Deger ? 1 : 0,
                ["ilac_verildi"] = ilac.Deger ? 1 : 0, ["sorun_var"] = sorun.Deger ? 1 : 0,
                ["sorun_turu"] = sorun.Deger ? sorunTuru.SeciliDeger : null,
                ["gozlem_notu"] = not.Deger, ["foto"] = foto, ["kayit_zamani"] = Tr.Simdi()
            }))) return;
            KayitIslemleri.Duyur("gunluk_bakim");
            app.Bildir("basari", M(k["kod"]) + " bakım kaydı alındı.");
            // Dropping the mode leaves care entry but keeps the facility and cage selection.
            b.Parametreler.Remove("mod");
            b.Yenile();
        });
        // bu kafesin bugünkü kayıtları (aynı vardiya çift girilmesin diye gösterilir)
        List<Kayit> bugunku = app.Listele("gunluk_bakim", new Kosul { ["kafes_id"] = k.Id, ["tarih"] = Tr.Bugun() }, "kayit_zamani ASC");
        return Ui.Kart(Ui.Dikey(10,
            Ui.Form(new[] {
                (vardiyaAlan as UIElement, AlanGenisligi.Yarim),
                (mama, AlanGenisligi.Yarim), (kg, AlanGenisligi.Tam12),
            }),
            Ui.Izgara(new[] { beslendi, su, temiz, dez, ilac, sorun }),
            sorunTuru, not, fotoBtn,
            bugunku.Count > 0 ? Ui.Ipucu("Bugün girilen: " + string.Join(", ", bugunku.Select(x => app.Goster("gunluk_bakim", "vardiya", x["vardiya"])))) : null,
            kaydet),
            "QR bakım ekranı · " + M(k["kod"]), ipucu: "Bakıcı telefonunda kafes kartındaki QR okutulunca açılan ekran");
    }
}
