/*
 * Builds the field intake page in one pass: a chip lookup, then the report and pickup location,
 * the animal and health details, photos with the person who brought the animal, and finally the
 * cage and save. Inputs survive a redraw only through b.Parametreler. Querying a chip or changing
 * the report writes "cip", "ihbar", "v" or "id" there and calls b.Yenile, so Ciz runs again and
 * derives everything anew. Segment choices and photo paths live in a Durum instance captured by
 * the local functions, and clicks on species or health rebuild the cage list. Kaydet writes the
 * animal and the intake in one database transaction, opens the intake report for printing and
 * resets the page.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using static PatiPusula.Pp;
namespace PatiPusula;

/// <summary>Saha kabulü: toplama, ihbar bağlama, mikroçip sorgusu, kafes ataması.</summary>
public static class SahaKabulSayfasi
{
    /// <summary>
    /// Shortcut to Pp.M so the many calls below stay short; its string result is tested with
    /// .Length to tell empty values from filled ones.
    /// </summary>
    private static string M(object? x)
    {
        return Pp.M(x);
    }
    /// <summary>Mikroçip okutulur → sorgu → kayıtlıysa kart açılır; değilse yeni hayvan için kabul alanları.
    /// Konum ihbardan gelir ya da elle yazılır. Kafes önerisi tür ve ilk sağlık durumuna göre oluşur.</summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // Both write permissions are needed; missing either one stops the page after the chip
        // section.
        var yetki = app.Kimlik.Izin("kabul", "yaz") && app.Kimlik.Izin("hayvan", "yaz");
        // Captured by the local functions and lambdas below; every redraw creates a new one, so
        // segment choices and photos start from the Durum defaults again.
        var d = new Durum();
        var bolumler = new List<UIElement>();

        // 0) Kart üzerinden (bilgi kartı · Yolla kabul) gelinmişse, o hayvan işleme hazır açılır.
        Kayit? kayitli = b.Varlik == "hayvan" && b.Id is { } ilkId ? app.Bul("hayvan", ilkId) : null;

        // 1) Mikroçip
        var arananCip = M(b.Al("cip"));
        // Stays null when the animal came from a card or no chip was given, so every later check
        // on sorgu is skipped in those cases.
        Pp.CipSorgusu? sorgu = null;
        // An animal opened from a card wins; the chip is queried only when there is none and the
        // "cip" parameter is not empty.
        if (kayitli == null && arananCip.Length > 0)
        {
            sorgu = Pp.MikrocipSorgula(app, arananCip);
            kayitli = sorgu.Hayvan;
        }
        // Shows the stored chip of a found animal, otherwise the chip that was searched for.
        var cipKutu = Ui.Metin("Mikroçip numarası", kayitli != null ? M(kayitli["mikrocip_no"]) : arananCip,
            "Okuyucuyla okutun ya da 15 haneyi yazın, Enter", ipucu: "USB / Bluetooth okuyucu klavye gibi yazar; Enter ile sorgulanır.");
        cipKutu.Width = 360;
        // Enter runs Sorgula, which stores the chip and redraws the page; the query itself happens
        // in the next Ciz.
        cipKutu.Kutu.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) Sorgula(); };
        var bildiri = new List<UIElement>();
        // At most one message is added, checked in order: an invalid number gives an error; a
        // query warning gives a "may be owned" warning; a valid number with no animal gives an
        // info note.
        if (sorgu != null && !sorgu.Gecerli) bildiri.Add(Ui.Uyari(sorgu.Uyari!, "hata"));
        else if (sorgu != null && sorgu.Uyari != null) bildiri.Add(Ui.Uyari(sorgu.Uyari, "uyari", "Sahipli olabilir"));
        else if (sorgu != null && sorgu.Hayvan == null && sorgu.Gecerli)
            bildiri.Add(Ui.Uyari("Bu çip bakımevinde kayıtlı değil: yeni hayvan kartı açılacak.", "bilgi"));
        // Only an animal whose durum is "cikis_yapti" can be admitted again; any other value,
        // including an empty one, blocks a new intake.
        bool kabulAcilamaz = kayitli != null && M(kayitli["durum"]) != "cikis_yapti";
        if (kayitli != null)
        {
            // Number of earlier intakes, and the single latest vaccination taken by sorting on
            // date descending with a limit of 1.
            var gecmis = app.Say("kabul", new Kosul { ["hayvan_id"] = kayitli.Id });
            var onceki = app.Listele("asi_uygulama", new Kosul { ["hayvan_id"] = kayitli.Id }, "tarih DESC", 1).FirstOrDefault();
            bildiri.Add(Ui.Uyari(kabulAcilamaz
                    ? $"{HayvanAdi(kayitli)} şu an bakımevinde ({app.Goster("hayvan", "durum", kayitli["durum"])}). Yeni kabul açılamaz."
                    : "Kayıtlı hayvan bulundu: yeni kart açılmaz, bu karta tekrar giriş kabulü bağlanır.",
                kabulAcilamaz ? "uyari" : "basari", HayvanAdi(kayitli)));
            bildiri.Add(Ui.TanimListesi(
                ("Tür / cinsiyet", $"{Secim(app, "hayvan", "tur", kayitli["tur"])} · {Secim(app, "hayvan", "cinsiyet", kayitli["cinsiyet"])}"),
                ("Önceki kabuller", N(gecmis) + " kez"),
                ("Kısırlık", kayitli.Bool("kisir") ? "Kısır" + (M(kayitli["kupe_no"]).Length > 0 ? " · küpe " + M(kayitli["kupe_no"]) : "") : "Kısır değil"),
                ("Son aşı", onceki == null ? "—" : app.Goster("asi_uygulama", "asi_turu", onceki["asi_turu"]) + " · " + Tr.TarihBicim(onceki["tarih"])),
                ("Son kuduz aşısı", M(kayitli["son_kuduz_asi"]).Length > 0 ? Tr.TarihBicim(kayitli["son_kuduz_asi"]) : "—"),
                ("Kartı aç", Ui.Baglanti(M(kayitli["kayit_no"]), () => Gezgin.Ac("hayvan", kayitli.Id)))));
            // Copies species and sex into Durum so the cage suggestion uses the known animal's
            // values.
            d.Tur = M(kayitli["tur"]); d.Cinsiyet = M(kayitli["cinsiyet"]);
        }
        bolumler.Add(Ui.Kart(Ui.Dikey(10,
            Ui.Yatay(8, cipKutu, Ui.Buton("Sorgula", "ana", "ara", Sorgula)),
            Ui.Dikey(8, bildiri.ToArray())), "1 · Mikroçip"));

        // A blocked intake or missing permission returns only the chip section, so the chip lookup
        // still works.
        if (kabulAcilamaz || !yetki)
        {
            if (!yetki) bolumler.Add(Ui.Uyari("Kabul kaydı için yetkiniz yok; yalnız mikroçip sorgusu yapabilirsiniz.", "bilgi"));
            return Ui.Dikey(16, bolumler.ToArray());
        }

        // 2) İhbar ve toplama bilgileri (yeni hayvan akışının üst bloğu)
        var acikIhbarlar = app.Listele("ihbar", Kosul.Birlestir(new Kosul { ["durum"] = AcikIhbar }, Pp.IhbarListeKosul(app) ?? new Kosul()),
                "tarih_saat DESC", 50);
        // The report id comes from the "ihbar" parameter (0 when absent); a page opened on a
        // report entity uses that entity's Id instead.
        var bagliIhbarId = b.AlTam("ihbar", 0L);
        if (b.Varlik == "ihbar" && b.Id is { } ihbarId) bagliIhbarId = ihbarId;
        // An id of 0 means no report, and the address and location fields below start empty.
        var ihbar = bagliIhbarId > 0 ? app.Bul("ihbar", bagliIhbarId) : null;
        // Deep link için açık ihbar listede yoksa başa eklenir.
        if (ihbar != null && acikIhbarlar.All(x => x.Id != ihbar.Id))
            acikIhbarlar.Insert(0, ihbar);
        // Each option's value is the report id as an invariant string; the empty option stands for
        // pickup without a report.
        var ihbarSecim = Ui.Secim("İhbar (varsa)", acikIhbarlar.Select(x => new SecimOgesi(
            x.Id.ToString(Pp.Inv), M(x["ihbar_no"]) + " · " + app.Goster("ihbar", "konu", x["konu"]) + " · " + M(x["mahalle"]))),
            ihbar?.Id.ToString(Pp.Inv), bosSecenek: "İhbarsız (saha toplama)");
        // Changing the report rebuilds the whole page so the address and location are refilled
        // from it. The chip is carried over so the known animal is found again after the refresh.
        // A report the page was opened from is dropped, so it no longer wins over the choice.
        ihbarSecim.Degisti += (_, _) =>
        {
            b.Parametreler["ihbar"] = ihbarSecim.SeciliDeger;
            if (b.Varlik == "ihbar") { b.Parametreler.Remove("v"); b.Parametreler.Remove("id"); }
            if (kayitli != null) b.Parametreler["cip"] = M(kayitli["mikrocip_no"]);
            b.Yenile();
        };
        // Default entry type: "ihbar" when a report is linked; otherwise "sahiplendirme_iadesi"
        // when a known animal has an adoption in state aktif or takip_tamamlandi; otherwise
        // "saha_toplama".
        var girisTuru = Ui.Secim("Giriş türü", app.Varlik("kabul").Alanlar["giris_turu"].Secenekler
            .Select(kv => new SecimOgesi(kv.Key, kv.Value)),
            ihbar != null ? "ihbar" : (kayitli != null && app.Say("sahiplendirme",
                new Kosul { ["hayvan_id"] = kayitli.Id, ["durum"] = new[] { "aktif", "takip_tamamlandi" } }) > 0)
                ? "sahiplendirme_iadesi" : "saha_toplama");
        var adres = Ui.UzunMetin("Toplama adresi", M(ihbar?["adres"]));
        var mahalle = Ui.Metin("Mahalle", M(ihbar?["mahalle"]));
        // Coordinates are filled only when Pp.KonumVar accepts the pair; "0.######" keeps at most
        // six decimals, so 40.1234567 shows as 40.123457 and 40.5 stays 40.5.
        var enlem = Ui.Metin("Enlem", ihbar != null && Pp.KonumVar(ihbar["konum_enlem"], ihbar["konum_boylam"])
            ? Cevir.Ondalik(ihbar["konum_enlem"]).ToString("0.######", Pp.Inv) : null, "40.123456");
        var boylam = Ui.Metin("Boylam", ihbar != null && Pp.KonumVar(ihbar["konum_enlem"], ihbar["konum_boylam"])
            ? Cevir.Ondalik(ihbar["konum_boylam"]).ToString("0.######", Pp.Inv) : null, "29.123456");
        var plaka = Ui.Metin("Araç plakası", M(ihbar?["arac_plaka"]));
        bolumler.Add(Ui.Kart(Ui.Form(
            (ihbarSecim, AlanGenisligi.Yarim), (girisTuru, AlanGenisligi.Yarim),
            (adres, AlanGenisligi.Tam12), (mahalle, AlanGenisligi.UcBir),
            (enlem, AlanGenisligi.UcBir), (boylam, AlanGenisligi.UcBir), (plaka, AlanGenisligi.UcBir)),
            "2 · İhbar ve toplama konumu", ipucu: "Konum ihbardan gelir; sahada telefonun konum uygulamasından okunan değer elle yazılabilir."));

        // 3) Hayvan ve sağlık
        var adKutu = Ui.Metin("Ad (isteğe bağlı)", M(kayitli?["ad"]), "Örn. Pamuk");
        var irk = Ui.Metin("Irk", M(kayitli?["irk"]), "Melez");
        var renk = Ui.Metin("Renk", M(kayitli?["renk"]), "Sarı, siyah-beyaz…");
        // The known animal's stored weight is prefilled; a new animal starts empty.
        var kilo = Ui.Sayi("Tahmini kilo", kayitli?.OndalikVeyaNull("agirlik_kg"), ondalik: 1, birim: "kg");
        // kafesKap is a holder whose Child KafesGoster replaces on every rebuild, and kafesSecim
        // always points to the latest list, which Kaydet reads.
        var kafesKap = new Border();
        SecimAlani? kafesSecim = null;
        var yasAdlari = new Dictionary<string, string>(StringComparer.Ordinal) { ["yavru"] = "Yavru (< 3 ay)", ["genc"] = "Genç (3–12 ay)", ["yetiskin"] = "Yetişkin (1–7 yaş)", ["yasli"] = "Yaşlı (7+)" };
        var govde = new List<UIElement>();
        // Species, sex, age, name, breed and colour are asked only for a new animal; a known
        // animal keeps its record and only its weight can change.
        if (kayitli == null)
        {
            govde.Add(Ui.UstBaslik("Tür")); govde.Add(Segment(Pp.TurAdlari, () => d.Tur, v => d.Tur = v, kafesEtkiler: true));
            govde.Add(Ui.UstBaslik("Cinsiyet")); govde.Add(Segment(Pp.CinsiyetAdlari, () => d.Cinsiyet, v => d.Cinsiyet = v));
            govde.Add(Ui.UstBaslik("Tahmini yaş")); govde.Add(Segment(yasAdlari, () => d.Yas, v => d.Yas = v));
            govde.Add(Ui.Form((adKutu, AlanGenisligi.UcBir), (irk, AlanGenisligi.UcBir), (renk, AlanGenisligi.UcBir), (kilo, AlanGenisligi.UcBir)));
        }
        else govde.Add(Ui.Form((kilo, AlanGenisligi.UcBir)));
        // Health and behaviour options are taken from the field definitions of the kabul and
        // hayvan entities, keyed by their stored value.
        var saglikAdlari = app.Varlik("kabul").Alanlar["ilk_saglik_durumu"].Secenekler.ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.Ordinal);
        var davranisAdlari = app.Varlik("hayvan").Alanlar["davranis"].Secenekler.ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.Ordinal);
        govde.Add(Ui.UstBaslik("İlk sağlık durumu")); govde.Add(Segment(saglikAdlari, () => d.Saglik, v => d.Saglik = v, kafesEtkiler: true));
        govde.Add(Ui.UstBaslik("Davranış"));
        // Tekrar girişte önceki davranıştan başlanır; boşsa "uysal" varsayılır.
        if (kayitli != null) d.Davranis = M(kayitli["davranis"]).Length > 0 ? M(kayitli["davranis"]) : "uysal";
        govde.Add(Segment(davranisAdlari, () => d.Davranis, v => d.Davranis = v));
        var bulgular = Ui.UzunMetin("İlk bulgular", null, "Yara, topallık, akıntı, kene…");
        govde.Add(bulgular);
        bolumler.Add(Ui.Kart(Ui.Dikey(8, govde.ToArray()), kayitli == null ? "3 · Hayvan, sağlık ve davranış" : "3 · Tekrar giriş: sağlık ve davranış"));
        // Starts with a "no photo" note; ResimSec replaces it with the chosen file names.
        var fotoYazi = Ui.Ipucu("Fotoğraf seçilmedi.");

        // 4) Fotoğraf ve kişisel veri (KVKK)
        var getirenAd = Ui.Metin("Getiren / teslim eden", null);
        var getirenTckn = Ui.Metin("TCKN", null, "Sahip tesliminde");
        var getirenTel = Ui.Metin("Telefon", null);
        // Its value is stored as 1 or 0; saving does not depend on it being ticked.
        var kvkk = Ui.OnayKutusu("KVKK aydınlatması yapıldı (kişisel veri alınıyorsa zorunlu)");
        bolumler.Add(Ui.Kolonlar(
            (Ui.Kart(Ui.Dikey(10,
                Ui.Yatay(8, Ui.Buton("Fotoğraf 1", "ikincil", "resim", () => ResimSec(1)),
                    Ui.Buton("Fotoğraf 2", "ikincil", "resim", () => ResimSec(2))),
                fotoYazi), "4 · Fotoğraf (en fazla 2)"), 1d),
            (Ui.Kart(Ui.Dikey(8, Ui.Form((getirenAd, AlanGenisligi.Tam12), (getirenTckn, AlanGenisligi.Yarim), (getirenTel, AlanGenisligi.Yarim)), kvkk), "Getiren kişi (KVKK)"), 1d)));

        // A known animal's species segment is not shown, so its stored species is set before the
        // first cage list is built.
        if (kayitli != null) d.Tur = M(kayitli["tur"]);
        // Builds the first cage list from the current Durum; later species and health clicks
        // rebuild it through Segment.
        KafesGoster();

        // The button text tells a new animal apart from a re-entry; both paths run the same
        // Kaydet.
        var kaydet = Ui.Buton(kayitli == null ? "Hayvanı ve kabulü kaydet" : "Tekrar giriş kabulünü kaydet", "ana", "kaydet", Kaydet);
        bolumler.Add(Ui.Kart(Ui.Dikey(10, kafesKap, Ui.Yatay(8, kaydet, Ui.Ipucu("Kaydedince kabul tutanağı PDF olarak açılır."))), "5 · Kafes ve kayıt"));
        return Ui.Dikey(16, bolumler.ToArray());

        void Sorgula()
        {
            // "v" and "id" are removed so that an animal opened from a card no longer wins over
            // the typed chip. Otherwise the old animal would reopen on refresh. A report the page
            // was opened from is kept as the "ihbar" parameter.
            if (b.Varlik == "ihbar") b.Parametreler["ihbar"] = b.Al("id");
            b.Parametreler.Remove("v"); b.Parametreler.Remove("id");
            // The chip is cleaned with Pp.CipTemizle before it is stored, so the next Ciz queries
            // the cleaned number.
            b.Parametreler["cip"] = Pp.CipTemizle(cipKutu.Deger);
            b.Yenile();
        }

        // Asks Pp.UygunKafesler for cages that fit the species and health, passing "karantina" and
        // 0. The first result is preselected as the suggestion, and each option reads code · type
        // · occupied/capacity, for example "K-03 · … · 2/4". A cage missing from Doluluklar counts
        // as 0 occupied.
        void KafesGoster()
        {
            var kafesler = Pp.UygunKafesler(app, d.Tur, "karantina", d.Saglik, 0);
            var doluluk = Pp.Doluluklar(app);
            kafesSecim = Ui.Secim("Atanacak kafes (öneri ilk sırada)", kafesler.Select(k =>
                new SecimOgesi(k.Id.ToString(Pp.Inv), M(k["kod"]) + " · " + app.Goster("kafes", "tur", k["tur"]) + " · "
                    + N(doluluk.GetValueOrDefault(k.Id)) + "/" + N(k.Tam("kapasite")))),
                kafesler.FirstOrDefault()?.Id.ToString(Pp.Inv),
                kafesler.Count == 0 ? "Uygun boş kafes yok" : null);
            // With no suitable cage, the empty list is shown with a warning, and Kaydet will
            // refuse to save until a cage is chosen.
            kafesKap.Child = kafesler.Count == 0
                ? Ui.Dikey(8, kafesSecim, Ui.Uyari("Türe uygun boş karantina / izolasyon kafesi yok. "
                    + "Yönetici onaylı kapasite aşımı için kabulden sonra kafes transferi girin ya da bir kafesi boşaltın.", "uyari"))
                : kafesSecim;
        }

        // al() is read when the segment is built; a click moves the highlight to the clicked
        // option, writes into Durum and, for cage-relevant fields, refreshes the cage list.
        UIElement Segment(Dictionary<string, string> secenekler, Func<string> al, Action<string> yaz,
            bool kafesEtkiler = false)
            => Ui.Segment(secenekler.Select(kv => (kv.Value, kv.Key == al(), new Action(() => { yaz(kv.Key); if (kafesEtkiler) KafesGoster(); }))));

        // Slot 1 or 2 is filled; picking the same slot again replaces its earlier file.
        void ResimSec(int no)
        {
            // Returns without changes when the file dialog is cancelled.
            if (Ileti.DosyaSec("Resim dosyaları|*.jpg;*.jpeg;*.png;*.webp") is not { } dosya) return;
            // The file is copied with app.DosyaKaydet inside KayitIslemleri.Dene; when Dene
            // reports a failure, the label is left unchanged.
            if (!KayitIslemleri.Dene(app, () =>
            {
                var kayitlanan = app.DosyaKaydet(dosya, "kabul");
                if (no == 1) d.Foto1 = kayitlanan; else d.Foto2 = kayitlanan;
            })) return;
            // Lists the file names of the filled slots joined by " · "; an empty slot is skipped.
            fotoYazi.Text = string.Join(" · ", new[] { d.Foto1, d.Foto2 }.Where(x => x != null).Select(x => Path.GetFileName(x)!));
        }

        // All writes run inside app.Db.Islem wrapped by KayitIslemleri.Dene, so the animal and the
        // intake are stored together; a thrown Hata, such as a missing cage, leaves the method
        // before the follow-up steps.
        void Kaydet()
        {
            long kabulId = 0;
            if (!KayitIslemleri.Dene(app, () => app.Db.Islem(() =>
            {
                // A cage is required: no selection or an empty list gives 0 and stops the save
                // with a message.
                var kafesId = Cevir.Tam(kafesSecim?.SeciliDeger);
                if (kafesId <= 0) throw new Hata("Atanacak kafesi seçin.");
                string simdi = Tr.Simdi();
                long hayvanId;
                // A new animal is created in "karantina". Its estimated birth date comes from the
                // age choice: yavru 45 days ago, genc 240, yasli 3285, and yetiskin or anything
                // else 365 * 3 = 1095. The chip is stored only when the query found it valid, and
                // an empty name is stored as null.
                if (kayitli == null)
                    hayvanId = app.Kaydet("hayvan", new Kayit
                    {
                        ["ad"] = M(adKutu.Deger).Length > 0 ? adKutu.Deger : null,
                        ["tur"] = d.Tur,
                        ["cinsiyet"] = d.Cinsiyet,
                        ["tahmini_dogum"] = d.Yas switch { "yavru" => Pp.GunOnce(45), "genc" => Pp.GunOnce(240), "yasli" => Pp.GunOnce(3285), _ => Pp.GunOnce(365 * 3) },
                        ["irk"] = irk.Deger, ["renk"] = renk.Deger, ["agirlik_kg"] = kilo.Deger,
                        ["mikrocip_no"] = sorgu is { Gecerli: true } ? sorgu.Numara : null,
                        ["davranis"] = d.Davranis, ["foto"] = d.Foto1, ["durum"] = "karantina"
                    });
                else
                {
                    // Only behaviour is always written; weight and photo are written only when
                    // given, so blank inputs keep the stored values.
                    hayvanId = kayitli.Id;
                    var deger = new Kayit { ["davranis"] = d.Davranis };
                    if (kilo.Deger is { } k) deger["agirlik_kg"] = k;
                    if (d.Foto1 != null) deger["foto"] = d.Foto1;
                    IcGuncelle(app, "hayvan", hayvanId, deger);
                }
                // The intake links the animal, the chosen cage and the report (null when the id is
                // 0). mikrocip_okundu is 1 for a valid query or a known animal. Empty plate, TCKN
                // and phone are stored as null, and the coordinates are parsed with Tr.SayiCoz.
                kabulId = app.Kaydet("kabul", new Kayit
                {
                    ["hayvan_id"] = hayvanId, ["tarih_saat"] = simdi, ["giris_turu"] = girisTuru.SeciliDeger ?? "saha_toplama",
                    ["ihbar_id"] = Cevir.Tam(ihbarSecim.SeciliDeger) > 0 ? Cevir.Tam(ihbarSecim.SeciliDeger) : null,
                    ["atanan_kafes_id"] = kafesId,
                    ["mikrocip_okundu"] = (sorgu?.Gecerli == true || kayitli != null) ? 1 : 0,
                    ["ilk_saglik_durumu"] = d.Saglik, ["ilk_bulgular"] = bulgular.Deger,
                    ["toplama_adresi"] = adres.Deger, ["mahalle"] = mahalle.Deger,
                    ["enlem"] = Tr.SayiCoz(enlem.Deger), ["boylam"] = Tr.SayiCoz(boylam.Deger),
                    ["arac_plaka"] = M(plaka.Deger).Length > 0 ? plaka.Deger : null,
                    ["getiren_ad"] = getirenAd.Deger, ["getiren_tckn"] = M(getirenTckn.Deger).Length > 0 ? getirenTckn.Deger : null,
                    ["getiren_tel"] = M(getirenTel.Deger).Length > 0 ? getirenTel.Deger : null,
                    ["kvkk_bilgilendirildi"] = kvkk.Deger ? 1 : 0,
                    ["foto_1"] = d.Foto1, ["foto_2"] = d.Foto2
                });
            })))
                return;
            // Runs only after the transaction succeeded, so other views refresh only for saved
            // data.
            KayitIslemleri.Duyur("hayvan"); KayitIslemleri.Duyur("kabul");
            app.Bildir("basari", "Kabul kaydedildi: " + app.GorunumAdi("kabul", kabulId));
            // kabulId was set inside the transaction and is used both in the success message and
            // to print the intake report.
            Gezgin.Yazdir("kabul", kabulId, "kabul-tutanagi");
            // Clearing "cip", "ihbar", "v" and "id" makes the redraw show an empty form for the
            // next animal.
            b.Parametreler.Clear(); b.Yenile();
        }
    }

    /// <summary>Kabul formunun seçim ve fotoğraf durumu.</summary>
    private sealed class Durum
    {
        /// <summary>
        /// Defaults hold when no segment is clicked; Foto1 also becomes the animal's photo, while
        /// Foto2 is stored only on the intake.
        /// </summary>
        public string? Foto1, Foto2;
        public string Tur = "kopek";
        public string Cinsiyet = "bilinmiyor";
        public string Yas = "yetiskin";
        public string Saglik = "saglikli";
        public string Davranis = "uysal";
    }
}
