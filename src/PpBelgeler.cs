/*
 * Builds printable shelter documents from database records. Each public method takes a
 * BelgeYazici, one main record and the application object. The documents cover intake and
 * surrender, ID and vaccine cards, adoption posters, cage cards, daily care sheets, examinations,
 * operations, rabies observation, adoption, exits, clinic payment lists, stock slips and
 * donations. Each method reads fields by name and fetches related rows through Pp.Bul,
 * app.Listele, app.Kalemler or a direct query. It then writes boxes, definition tables, tables,
 * paragraphs and notes to the writer in reading order, and most forms end with signature lines.
 * Field values go through the helpers M, K, D, T and TS, photos go through Foto, and both
 * cage-card layouts share KafesKartiYaz; the class keeps no state between calls.
 */
namespace PatiPusula;
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

/// <summary>
/// Belge üretim şablonları (**tüm belgeler veritabanından üretilir; şablon burada, veri kayıtlardan gelir**).
/// İmza yerleri BelgeIcerigi.Imzalar ile belgenin sonuna eklenir.
/// </summary>
public static class PpBelgeler
{
    /// <summary>
    /// M forwards to Pp.M. Every other helper starts from its result, so a field counts as blank
    /// exactly when M returns a zero-length string.
    /// </summary>
    static string M(object? x) => Pp.M(x);
    /// <summary>
    /// K passes M's text through BelgeBicim.Kacis before it goes into the document. Bold cells are
    /// built by adding ** around a K result, so the field text is passed to Kacis while the
    /// surrounding markers stay as written.
    /// </summary>
    static string K(object? x) => BelgeBicim.Kacis(M(x));
    /// <summary>
    /// D is K with a placeholder: when M yields nothing it returns the one-character em dash used
    /// across these documents for a blank field, otherwise the K text.
    /// </summary>
    static string D(object? x)
    {
        return M(x).Length > 0 ? K(x) : "—";
    }
    /// <summary>
    /// T hands the raw value to Tr.TarihBicim only when it has text; a null or blank date gets the
    /// dash and never reaches the date helper.
    /// </summary>
    static string T(object? x)
    {
        return M(x).Length > 0 ? Tr.TarihBicim(x) : "—";
    }
    /// <summary>
    /// TS is the same test as T but uses Tr.TarihSaatBicim, for fields that carry a time as well as
    /// a date.
    /// </summary>
    static string TS(object? x)
    {
        return M(x).Length > 0 ? Tr.TarihSaatBicim(x) : "—";
    }

    /// <summary>
    /// Takes BelgeIcerigi so it can write both onto the main writer and inside IkiSutun column
    /// lambdas. The image is centred and gets yukseklik, which is 150 unless a caller passes
    /// another value.
    /// </summary>
    static void Foto(BelgeIcerigi b, Uygulama app, object? goreli, float yukseklik = 150f)
    {
        var s = M(goreli);
        // A blank photo field adds nothing, not even a note, so callers can pass optional photo
        // fields without checking them first.
        if (s.Length == 0)
        {
            return;
        }
        try
        {
            var yol = app.DosyaYolu(s);
            // A resolved path with no file behind it is skipped silently. Only the three exception
            // types in the filter produce a visible note; any other exception leaves the method.
            if (File.Exists(yol))
            {
                b.Gorsel(yol, yukseklik, null, Hiza.Ortala);
            }
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
        {
            // The note shows only the file name of the stored text, passed through K, and not the
            // path returned by app.DosyaYolu.
            b.Not("Fotoğraf okunamadı: " + K(Path.GetFileName(s)));
        }
    }

    /// <summary>Hayvan tanıtım çiftleri (her belgede kullanılan özet tablo).</summary>
    static List<(string, string)> HayvanCiftleri(Uygulama app, Kayit h) => new()
    {
        ("Kayıt no", K(h["kayit_no"])), ("Ad", D(h["ad"])),
        ("Tür / cinsiyet", Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"])),
        ("Irk / renk", D(h["irk"]) + " · " + D(h["renk"])),
        ("Tahmini yaş", Pp.YasMetni(h)),
        ("Ağırlık", h.Ondalik("agirlik_kg") > 0 ? Pp.Kg(h["agirlik_kg"], 1) : "—"),
        ("Mikroçip", D(h["mikrocip_no"])), ("Küpe", D(h["kupe_no"])),
        ("Kısır", h.Bool("kisir") ? "Evet" : "Hayır"),
        ("Davranış", Pp.Secim(app, "hayvan", "davranis", h["davranis"])),
    };

    // --------------------------------------------------------------------
    // Kabul
    // --------------------------------------------------------------------

    /// <summary>Hayvan kabul tutanağı: geliş özeti, hayvan tanıtımı, ilk sağlık bulgusu, fotoğraflar, imzalar.</summary>
    public static void KabulTutanagi(BelgeYazici b, Kayit k, Uygulama app)
    {
        // A missing animal becomes an empty Kayit instead of null, so h can be indexed below
        // without null checks; most forms in this class use the same fallback.
        var h = Pp.Bul(app, "hayvan", k["hayvan_id"]) ?? new Kayit();
        // The intake box shows the bold number and the time. The entry type gets a 'TEKRAR GİRİŞ'
        // suffix when tekrar_giris is set, followed by the cage and the quarantine end. The pickup
        // box prints coordinates only when Pp.KonumVar is true for both values. Format 0.######
        // keeps at most six decimals and drops trailing zeros (41.015000 prints as 41.015,
        // separator from Pp.Inv). The report line shows a name only when ihbar_id converts to a
        // positive number.
        b.Kutular(
            new KutuIcerigi("Kabul",
                "**" + K(k["kabul_no"]) + "**", TS(k["tarih_saat"]),
                app.Goster("kabul", "giris_turu", k["giris_turu"]) + (k.Bool("tekrar_giris") ? " · TEKRAR GİRİŞ" : string.Empty),
                "Kafes: " + K(Pp.Ad(app, "kafes", k["atanan_kafes_id"])),
                "Karantina bitişi: " + T(k["karantina_bitis"])),
            new KutuIcerigi("Toplama",
                D(k["toplama_adresi"]), "Mahalle: " + D(k["mahalle"]),
                Pp.KonumVar(k["enlem"], k["boylam"])
                    ? "Konum: " + Cevir.Ondalik(k["enlem"]).ToString("0.######", Pp.Inv) + ", " + Cevir.Ondalik(k["boylam"]).ToString("0.######", Pp.Inv)
                    : "Konum: —",
                "İhbar: " + (Cevir.Tam(k["ihbar_id"]) > 0 ? K(Pp.Ad(app, "ihbar", k["ihbar_id"])) : "—"),
                "Araç: " + D(k["arac_plaka"])));
        // The map link repeats the KonumVar test, so it appears exactly when the coordinates in
        // the box above were printed.
        if (Pp.KonumVar(k["enlem"], k["boylam"]))
        {
            b.Not("Harita: " + Pp.HaritaBaglantisi(k["enlem"], k["boylam"]));
        }

        b.Bolum("Hayvan");
        b.TanimTablosu(HayvanCiftleri(app, h));

        b.Bolum("İlk sağlık durumu");
        b.TanimTablosu(new (string, string)[]
        {
            ("Durum", app.Goster("kabul", "ilk_saglik_durumu", k["ilk_saglik_durumu"])),
            ("Mikroçip okundu", k.Bool("mikrocip_okundu") ? "Evet" : "Hayır"),
        });
        b.UzunMetin("İlk bulgular", K(k["ilk_bulgular"]));
        // The block for the person who brought the animal (masked TCKN, phone, KVKK answer) is
        // written only when getiren_ad has text. An entry with a phone but no name prints none of
        // these rows.
        if (M(k["getiren_ad"]).Length > 0)
        {
            b.TanimTablosu(new (string, string)[]
            {
                ("Getiren", K(k["getiren_ad"])),
                ("TCKN", Pp.Maskele(k["getiren_tckn"])),
                ("Telefon", Tr.TelefonBicim(M(k["getiren_tel"]))),
                ("KVKK aydınlatması", k.Bool("kvkk_bilgilendirildi") ? "Yapıldı" : "Yapılmadı"),
            });
        }

        // Fotoğraflar.
        if (M(k["foto_1"]).Length > 0 || M(k["foto_2"]).Length > 0)
        {
            // The heading is written when either photo field is set. Inside the columns Foto skips
            // an empty field, so a single photo leaves the other column blank.
            b.Bolum("Fotoğraflar");
            b.IkiSutun(sol => Foto(sol, app, k["foto_1"], 160f), sag => Foto(sag, app, k["foto_2"], 160f));
        }
        // The bringer's signature gets the name only when getiren_ad is non-empty and null
        // otherwise; the receiving staff name comes from Pp.KullaniciAd on kabul_eden.
        b.Imzalar(new Imza("Kabul eden", Pp.KullaniciAd(app, k["kabul_eden"]), null),
            new Imza("Teslim eden / getiren", M(k["getiren_ad"]).Length > 0 ? M(k["getiren_ad"]) : null, null));
    }

    // --------------------------------------------------------------------
    // Sâhip Teslim formu
    // --------------------------------------------------------------------

    /// <summary>Sahip Teslim Tutanağı: feragat ve teslim taahhüdü.</summary>
    public static void SahipTeslimTutanagi(BelgeYazici b, Kayit k, Uygulama app)
    {
        // Reads the same field names as KabulTutanagi (getiren_*, tarih_saat,
        // kvkk_bilgilendirildi, kabul_eden) plus teslim_nedeni. The animal again falls back to an
        // empty Kayit.
        var h = Pp.Bul(app, "hayvan", k["hayvan_id"]) ?? new Kayit();
        b.Kutular(
            new KutuIcerigi("Teslim eden (sahip)", "**" + D(k["getiren_ad"]) + "**", "TCKN: " + D(k["getiren_tckn"]), "Telefon: " + Tr.TelefonBicim(M(k["getiren_tel"]))),
            new KutuIcerigi("Hayvan", "**" + K(Pp.HayvanAdi(h)) + "**",
                Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]), "Mikroçip: " + D(h["mikrocip_no"])));
        b.UzunMetin("Vazgeçme (teslim) nedeni", K(k["teslim_nedeni"]));
        // The declaration puts the time in through Tr.TarihSaatBicim directly rather than TS, so a
        // blank tarih_saat gets no dash. The organisation name comes from the firma_adi setting
        // with an empty-string default.
        b.Paragraf("Yukarıda bilgileri yazılı hayvanın sahibi olarak, hayvanı " + Tr.TarihSaatBicim(k["tarih_saat"]) + " tarihinde kendi isteğimle " + K(app.Ayar("firma_adi", string.Empty)) + " geçici hayvan bakımevine teslim ettiğimi; hayvan üzerindeki her türlü hakkımdan feragat ettiğimi, hayvanın bakımevi hekiminin kararıyla tedavi, kısırlaştırma ve sahiplendirme işlemlerine alınabileceğini kabul ederim. Hayvanın sağlık geçmişi ve davranışı hakkında verdiğim bilgilerin doğru olduğunu beyan ederim.", Hiza.Yasla);
        // The KVKK line switches to the upper-case 'YAPILMAMIŞTIR.' ending whenever
        // kvkk_bilgilendirildi is false.
        b.Not("KVKK: Kimlik ve iletişim bilgileriniz 5199 sayılı Kanun kapsamındaki kayıt yükümlülüğü için işlenir; aydınlatma " + (k.Bool("kvkk_bilgilendirildi") ? "yapılmıştır." : "YAPILMAMIŞTIR."));
        // Unlike KabulTutanagi, the owner's signature always receives M of getiren_ad, which is an
        // empty string rather than null when the name is blank.
        b.Imzalar(new Imza("Teslim eden", M(k["getiren_ad"]), null), new Imza("Teslim alan", Pp.KullaniciAd(app, k["kabul_eden"]), null));
    }

    // --------------------------------------------------------------------
    // Kimlik kartı
    // --------------------------------------------------------------------

    /// <summary>Hayvan kimlik kartı: fotoğraf + karekod, temel bilgiler, bakımevi özeti ve geçmiş.</summary>
    public static void KimlikKarti(BelgeYazici b, Kayit h, Uygulama app)
    {
        // The left column holds the photo at 170 and a QR code. The right column holds all ten
        // HayvanCiftleri rows, with 1 as the extra TanimTablosu argument.
        b.IkiSutun(
            sol =>
            {
                Foto(sol, app, h["foto"], 170f);
                // The QR text is the fixed prefix followed by raw M text of kayit_no, not K text.
                // An animal with no record number still gets a code holding only the prefix.
                sol.Karekod("PATIPUSULA:HAYVAN:" + M(h["kayit_no"]), 90, Hiza.Sola);
            },
            sag => sag.TanimTablosu(HayvanCiftleri(app, h), 1));
        b.Bolum("Bakımevi");
        b.TanimTablosu(new (string, string)[]
        {
            ("Durum", app.Goster("hayvan", "durum", h["durum"])),
            ("Kafes", K(Pp.Ad(app, "kafes", h["mevcut_kafes_id"]))),
            ("Son giriş", T(h["giris_tarihi"])),
            ("Tekrar giriş", Pp.N(h.Tam("tekrar_giris_sayisi"))),
            ("Son kuduz aşısı", T(h["son_kuduz_asi"])),
            ("Kuduz geçerli", Pp.KuduzGecerli(app, h) ? "Evet" : "Hayır"),
            ("Alındığı mahalle", D(h["alindigi_mahalle"])),
            ("PETVET", Pp.Secim(app, "hayvan", "petvet_durumu", h["petvet_durumu"])),
        });
        b.UzunMetin("Ayırt edici özellik", K(h["ayirt_edici_ozellik"]));
        b.UzunMetin("Özel ihtiyaç", K(h["ozel_ihtiyac"]));

        // PpArayuz.Gecmis is called with the animal's Id. The section is left out when it returns
        // nothing, and Take(40) keeps only the first 40 entries in the order returned.
        var gecmis = PpArayuz.Gecmis(app, h.Id);
        if (gecmis.Count > 0)
        {
            b.Bolum("Geçmiş");
            // o.Tur goes into the cell as is while o.Ayrinti goes through BelgeBicim.Kacis. Each
            // row is cast to IReadOnlyList<string>, the row shape Tablo receives.
            b.Tablo(new[] { "Tarih", "Olay", "Ayrıntı" }, gecmis.Take(40).Select(o => (IReadOnlyList<string>)new[] { Tr.TarihBicim(o.Tarih), o.Tur, BelgeBicim.Kacis(o.Ayrinti) }).ToList());
        }
    }

    /// <summary>Aşı ve parazit kartı: özet + kısırlaştırma + uygulama kayıtları (lot/SKT dahil).</summary>
    public static void AsiKarti(BelgeYazici b, Kayit h, Uygulama app)
    {
        // HayvanCiftleri yields ten pairs; Take(8) keeps them up to Küpe and drops Kısır and
        // Davranış. Sterilisation is listed in its own section further down.
        b.TanimTablosu(HayvanCiftleri(app, h).Take(8).ToList());
        // All vaccine and parasite applications for this animal in date order. This section is
        // always headed and prints a 'no record' note when the list is empty.
        var asilar = app.Listele("asi_uygulama", new Kosul { ["hayvan_id"] = h.Id }, "tarih ASC");
        b.Bolum("Aşı ve parazit uygulamaları");
        if (asilar.Count == 0)
        {
            b.Not("Kayıtlı uygulama yok.");
        }
        else
        {
            // The product cell adds a second line 'Lot …' only when lot_no is set. The approval
            // cell shows the approving user only when hekim_onay is true, otherwise 'Bekliyor'
            // even if onaylayan holds a user.
            b.Tablo(new[] { "Tarih", "Uygulama", "Doz", "Ürün / lot", "SKT", "Sonraki", "Hekim onayı" },
                asilar.Select(a => (IReadOnlyList<string>)new[]
                {
                    Tr.TarihBicim(a["tarih"]),
                    app.Goster("asi_uygulama", "asi_turu", a["asi_turu"]),
                    Pp.N(a.Tam("doz_no")),
                    K(Pp.Ad(app, "stok_kart", a["stok_kart_id"])) + (M(a["lot_no"]).Length > 0 ? "\nLot " + K(a["lot_no"]) : string.Empty),
                    T(a["skt"]), T(a["sonraki_tarih"]),
                    a.Bool("hekim_onay") ? K(Pp.KullaniciAd(app, a["onaylayan"])) : "Bekliyor",
                }).ToList());
        }
        // The sterilisation and examination sections are optional and appear only when their lists
        // are non-empty.
        var kis = app.Listele("kisirlastirma", new Kosul { ["hayvan_id"] = h.Id }, "tarih ASC");
        if (kis.Count > 0)
        {
            b.Bolum("Kısırlaştırma");
            b.Tablo(new[] { "Tarih", "Yöntem", "Yer", "Küpe" },
                kis.Select(o => (IReadOnlyList<string>)new[] { Tr.TarihBicim(o["tarih"]), app.Goster("kisirlastirma", "yontem", o["yontem"]), app.Goster("kisirlastirma", "yapilan_yer", o["yapilan_yer"]), D(o["kupe_no"]) }).ToList());
        }
        // Reads only examinations whose onay_durumu is hekim_onayli, newest first, with 6 as the
        // last Listele argument, so unapproved examinations never reach this card.
        var muayene = app.Listele("muayene", new Kosul { ["hayvan_id"] = h.Id, ["onay_durumu"] = "hekim_onayli" }, "tarih_saat DESC", 6);
        if (muayene.Count > 0)
        {
            b.Bolum("Son muayeneler");
            b.Tablo(new[] { "Tarih", "Tür", "Teşhis" },
                muayene.Select(m => (IReadOnlyList<string>)new[] { Tr.TarihBicim(m["tarih_saat"]), app.Goster("muayene", "muayene_turu", m["muayene_turu"]), D(m["teshis"]) }).ToList());
        }
        b.Not("Bir sonraki dozları belirtilen tarihlerde veteriner hekiminize yaptırın. Kuduz aşısı yılda bir tekrarlanır.");
        b.Imzalar("Veteriner hekim", "Teslim alan");
    }

    /// <summary>Sahiplendirme ilanı: tanıtım kartı + fotoğraf, sahiplendirme şartları, iletişim.</summary>
    public static void IlanKarti(BelgeYazici b, Kayit h, Uygulama app)
    {
        // The title is the escaped name at size 26, or the fixed 'Yuva arıyorum' when the name
        // field is blank.
        b.Paragraf(M(h["ad"]).Length > 0 ? K(h["ad"]) : "Yuva arıyorum", Hiza.Ortala, false, 26);
        Foto(b, app, h["foto"], 300f);
        // The subtitle joins species, sex, age text and SahiplendirmeMasasiSayfasi.KiloSinifi(h)
        // with middle dots. These come from helper calls and are not passed through K.
        b.Paragraf(Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]) + " · " + Pp.YasMetni(h) + " · " + SahiplendirmeMasasiSayfasi.KiloSinifi(h), Hiza.Ortala, false, 14);
        // Badges are collected in a fixed order, one per true flag. The vaccination badge depends
        // on Pp.KuduzGecerli and not on a stored field.
        var ozellikler = new List<string>();
        if (h.Bool("kisir"))
        {
            ozellikler.Add("Kısırlaştırıldı");
        }
        if (h.Bool("insanla_uyumlu"))
        {
            ozellikler.Add("İnsanla uyumlu");
        }
        if (h.Bool("hayvanla_uyumlu"))
        {
            ozellikler.Add("Hayvanla uyumlu");
        }
        if (h.Bool("cocukla_uyumlu"))
        {
            ozellikler.Add("Çocukla uyumlu");
        }
        if (Pp.KuduzGecerli(app, h))
        {
            ozellikler.Add("Aşıları yapıldı");
        }
        // With no badges the bold line is skipped, so no empty ** pair is printed.
        if (ozellikler.Count > 0)
        {
            b.Paragraf("**" + string.Join(" · ", ozellikler) + "**", Hiza.Ortala);
        }
        b.Paragraf(K(h["vitrin_aciklama"]), Hiza.Yasla, false, 12);
        // The contact box always shows the organisation name. The phone is appended only when the
        // firma_telefon setting has text, then the fixed adoption terms and kayit_no as the
        // listing number follow.
        b.BilgiKutusu("Sahiplenmek için: **" + K(app.Ayar("firma_adi", string.Empty)) + "**"
            + (M(app.Ayar("firma_telefon", string.Empty)).Length > 0 ? " · " + Tr.TelefonBicim(app.Ayar("firma_telefon", string.Empty)) : string.Empty)
            + ". Hayvanlar ücretsiz, sözleşme ve takip ziyareti taahhüdüyle sahiplendirilir; satılamaz. İlan no: " + K(h["kayit_no"]));
    }

    /// <summary>Tek kafes kartı kutusu: QR, kafes kodu, tesis / kapasite bilgisi.</summary>
    private static void KafesKartiYaz(BelgeIcerigi b, Uygulama app, Kayit k, bool kisa)
    {
        // Writes one framed box titled with the cage code and type. kisa true gives the compact
        // layout used by KafesKartlari (QR size 92, no instruction line). False gives the size-150
        // QR plus the scanning instruction used by KafesKarti.
        b.Kutu(K(k["kod"]) + " · " + app.Goster("kafes", "tur", k["tur"]), x =>
        {
            // The QR text is built by Pp.KafesQrMetni(k), while the bold line under it prints the
            // qr_kod field; the two are produced separately.
            x.Karekod(Pp.KafesQrMetni(k), kisa ? 92 : 150, Hiza.Ortala);
            x.Paragraf("**" + K(k["qr_kod"]) + "**", Hiza.Ortala);
            // Facility name, optional block, capacity and suitable species go on one centred line;
            // the block part is dropped when blok is blank.
            x.Paragraf(K(Pp.Ad(app, "tesis", k["tesis_id"])) + (M(k["blok"]).Length > 0 ? " · " + K(k["blok"]) : string.Empty) + " · kapasite " + Pp.N(k.Tam("kapasite")) + " · " + app.Goster("kafes", "uygun_tur", k["uygun_tur"]), Hiza.Ortala, true);
            if (!kisa)
            {
                x.Paragraf("Bakım kaydı için QR kodu okutun: besleme, su, temizlik, dezenfeksiyon, ilaç ve sorun bildirimi.", Hiza.Ortala, true);
            }
        });
    }

    /// <summary>Tam sayfa kafes kartı: büyük QR ve kafesteki hayvan listesi.</summary>
    public static void KafesKarti(BelgeYazici b, Kayit k, Uygulama app)
    {
        KafesKartiYaz(b, app, k, false);
        // Lists animals whose mevcut_kafes_id is this cage, excluding durum cikis_yapti, sorted by
        // record number. The heading count comes from the same list, so an empty cage shows 0
        // together with the 'Kafes boş' note.
        var hayvanlar = app.Listele("hayvan", new Kosul { ["mevcut_kafes_id"] = k.Id, ["durum !="] = "cikis_yapti" }, "kayit_no ASC");
        b.Bolum("Kafesteki hayvanlar (" + Pp.N(hayvanlar.Count) + ")");
        if (hayvanlar.Count == 0)
        {
            b.Not("Kafes boş.");
        }
        else
        {
            b.Tablo(new[] { "Hayvan", "Tür / cinsiyet", "Durum", "Giriş" },
                hayvanlar.Select(h => (IReadOnlyList<string>)new[]
                {
                    K(Pp.HayvanAdi(h)),
                    Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]),
                    app.Goster("hayvan", "durum", h["durum"]), T(h["giris_tarihi"]),
                }).ToList());
        }
        // Both disinfection dates come from the cage record and print as dashes when unset.
        b.Not("Son dezenfeksiyon: " + T(k["son_dezenfeksiyon"]) + " · sonraki: " + T(k["sonraki_dezenfeksiyon"]));
    }

    /// <summary>Tesisin kapalı olmayan kafeslerinin kartlarını iki sütunlu kutular hâlinde üretir (kesilip lamine edilir).</summary>
    public static void KafesKartlari(BelgeYazici b, Kayit tesis, Uygulama app)
    {
        // Uses the same filter as BakimCizelgesi: this facility's cages whose durum is not kapali,
        // ordered by code.
        var kafesler = app.Listele("kafes", new Kosul { ["tesis_id"] = tesis.Id, ["durum !="] = "kapali" }, "kod ASC");
        // This note is written before the empty check, so a facility without cages still shows the
        // count 0 and then the 'no cage' note.
        b.Not(K(tesis["ad"]) + " · " + Pp.N(kafesler.Count) + " kafes · kutu çerçeveleri kesim çizgisidir; kartı lamine edip kafes kapısına asın.");
        if (kafesler.Count == 0)
        {
            b.Not("Bu tesiste kafes yok.");
            return;
        }
        // Walks the list two at a time. With 5 cages, i takes 0, 2 and 4, giving rows (1,2), (3,4)
        // and (5, empty).
        for (var i = 0; i < kafesler.Count; i += 2)
        {
            var sol = kafesler[i];
            // For an odd last cage the right side is null, and the right-column lambda writes
            // nothing, so that half of the row stays blank.
            var sag = i + 1 < kafesler.Count ? kafesler[i + 1] : (Kayit?)null;
            b.IkiSutun(x => KafesKartiYaz(x, app, sol, true), x => { if (sag is not null) KafesKartiYaz(x, app, sag, true); });
        }
    }

    /// <summary>Günlük bakım çizelgesi: her kafes için sabah/öğle/akşam kutuları (bakıcı paraf), o günün bakım kayıtlarından otomatik işaretlenir.</summary>
    public static void BakimCizelgesi(BelgeYazici b, Kayit tesis, Uygulama app)
    {
        // Tr.Bugun() is read once and used for both the care-record filter and the header date, so
        // one sheet always covers a single day.
        var tarih = Tr.Bugun();
        var kafesler = app.Listele("kafes", new Kosul { ["tesis_id"] = tesis.Id, ["durum !="] = "kapali" }, "kod ASC");
        // A dictionary keyed by cage Id whose values fill the Hayvan column. Cages absent from it
        // count as 0 both in their row and in the header total.
        var dol = Pp.Doluluklar(app);
        // Today's care records are grouped by (cage id, shift text) and only the first record of
        // each group is kept. A second entry for the same cage and shift therefore never shows on
        // the sheet.
        var bakim = app.Listele("gunluk_bakim", new Kosul { ["tarih"] = tarih })
            .GroupBy(x => (x.Tam("kafes_id"), M(x["vardiya"]))).ToDictionary(g => g.Key, g => g.First());
        // Builds one shift cell. With no record it returns the empty checkbox template for marking
        // by hand. With a record it lists the completed tasks: beslendi with a positive mama_kg
        // gives 'besleme', the Tr.SayiKisa amount and ' kg', and su_verildi then adds ', su'. A
        // raised problem flag appends the problem type.
        string Kutu(long kafes, string vardiya)
        {
            // The key must match the stored vardiya text exactly. The calls below pass sabah, ogle
            // and aksam, so records stored with any other text fall back to the blank template.
            if (!bakim.TryGetValue((kafes, vardiya), out var bk)) return "□ besleme □ su □ temizlik";
            var yap = new List<string>();
            if (bk.Bool("beslendi")) yap.Add("besleme" + (bk.Ondalik("mama_kg") > 0 ? " " + Tr.SayiKisa(bk["mama_kg"], 1) + " kg" : string.Empty));
            if (bk.Bool("su_verildi")) yap.Add("su");
            if (bk.Bool("temizlendi")) yap.Add("temizlik");
            if (bk.Bool("dezenfekte_edildi")) yap.Add("dezenfeksiyon");
            if (bk.Bool("sorun_var")) yap.Add("SORUN: " + app.Goster("gunluk_bakim", "sorun_turu", bk["sorun_turu"]));
            // A record with every flag false returns an empty string, so that cell is blank rather
            // than showing the template.
            return string.Join(", ", yap);
        }
        // The animal total sums the occupancy only over the cages listed for this facility.
        b.TanimTablosu(new (string, string)[]
        {
            ("Tesis", K(tesis["ad"])), ("Tarih", Tr.TarihUzun(tarih, true)),
            ("Kafes", Pp.N(kafesler.Count)), ("Hayvan", Pp.N(kafesler.Sum(k => dol.TryGetValue(k.Id, out var d) ? d : 0)))
        });
        // Written through BelgeServisi.TabloYaz rather than b.Tablo, with an empty int array, no
        // footer and 24 as the last argument. The 'Bakıcı paraf' column is always an empty string
        // left for a handwritten initial.
        BelgeServisi.TabloYaz(b, new[] { "Kafes", "Hayvan", "Sabah", "Öğle", "Akşam", "Bakıcı paraf" },
            kafesler.Select(k => (IReadOnlyList<string>)new[]
            {
                K(k["kod"]) + "\n" + app.Goster("kafes", "tur", k["tur"]),
                Pp.N(dol.TryGetValue(k.Id, out var d) ? d : 0),
                Kutu(k.Id, "sabah"), Kutu(k.Id, "ogle"), Kutu(k.Id, "aksam"), string.Empty,
            }).ToList(), Array.Empty<int>(), null, 24);
        b.Not("Programa işlenmiş bakım kayıtları yazılıdır; boş kutular vardiyada elle işaretlenip QR ekranından programa girilmelidir. Mama tüketimi gün sonunda stoktan düşülür.");
        b.Imzalar("Vardiya sorumlusu", "Veteriner hekim");
    }

    // --------------------------------------------------------------------
    // Hekim / operasyon belgeleri
    // --------------------------------------------------------------------

    /// <summary>Muayene raporu: hayvan + muayene + bulgular/teşhis/tedavi + ilaç ve malzeme cetveli + imzalar.</summary>
    public static void MuayeneFormu(BelgeYazici b, Kayit m, Uygulama app)
    {
        var h = Pp.Bul(app, "hayvan", m["hayvan_id"]) ?? new Kayit();
        b.Kutular(
            new KutuIcerigi("Hayvan", "**" + K(Pp.HayvanAdi(h)) + "**",
                Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]) + " · " + Pp.YasMetni(h),
                "Mikroçip: " + D(h["mikrocip_no"]), "Kafes: " + K(Pp.Ad(app, "kafes", h["mevcut_kafes_id"]))),
            new KutuIcerigi("Muayene", "**" + K(m["muayene_no"]) + "**", TS(m["tarih_saat"]),
                app.Goster("muayene", "muayene_turu", m["muayene_turu"]),
                "Onay: " + app.Goster("muayene", "onay_durumu", m["onay_durumu"])));
        // Measurements print only when positive: temperature with °C, weight through Pp.Kg,
        // condition score as 'n / 9'. A stored zero shows as a dash, the same as a missing value.
        b.TanimTablosu(new (string, string)[]
        {
            ("Ateş", m.Ondalik("ates") > 0 ? Tr.SayiKisa(m["ates"], 1) + " °C" : "—"),
            ("Ağırlık", m.Ondalik("agirlik_kg") > 0 ? Pp.Kg(m["agirlik_kg"], 1) : "—"),
            ("Kondisyon skoru", m.Tam("vucut_kondisyon") > 0 ? Pp.N(m.Tam("vucut_kondisyon")) + " / 9" : "—"),
            ("Teşhis", D(m["teshis"])),
            ("Bulaşıcı şüphe", m.Bool("bulasici_suphe") ? "Evet" : "Hayır"),
            ("İzolasyon", m.Bool("izolasyon_gerekli") ? "Gerekli" : "Gerekmez"),
            ("Kontrol tarihi", T(m["kontrol_tarihi"])),
        }, 2);
        b.UzunMetin("Şikâyet / öykü", K(m["sikayet"]));
        b.UzunMetin("Bulgular", K(m["bulgular"]));
        b.UzunMetin("Tedavi planı", K(m["tedavi_plani"]));
        // Line items for this examination. The medicine table is written only when at least one
        // item exists.
        var kalemler = app.Kalemler("muayene", m.Id);
        if (kalemler.Count > 0)
        {
            b.Bolum("İlaç ve malzemeler");
            // The footer has nine cells to match the nine headers, with the label in the eighth
            // and toplam_maliyet in the ninth. The total is read from the examination record, not
            // added from the rows.
            b.Tablo(new[] { "İlaç / malzeme", "Yol", "Doz", "Günde", "Gün", "Başlangıç", "Toplam", "Uygulanan", "Tutar" },
                kalemler.Select(s => (IReadOnlyList<string>)new[]
                {
                    K(Pp.Ad(app, "stok_kart", s["stok_kart_id"])),
                    Pp.Secim(app, "muayene_kalem", "uygulama_yolu", s["uygulama_yolu"]),
                    Tr.SayiKisa(s["doz"], 2) + " " + K(s["birim"]),
                    Pp.N(s.Tam("gunde_kez")), Pp.N(s.Tam("gun_sayisi")), T(s["baslangic"]),
                    Tr.SayiKisa(s["toplam_miktar"], 2), Tr.SayiKisa(s["uygulanan_miktar"], 2),
                    Tr.ParaBicim(s["tutar"]),
                }).ToList(), null, new[] { "", "", "", "", "", "", "", "Toplam", Tr.ParaBicim(m["toplam_maliyet"]) });
        }
        // The approver's name is filled in only when onay_durumu is hekim_onayli; any other state
        // passes null for the name.
        b.Imzalar(new Imza("Muayene eden", Pp.KullaniciAd(app, m["hekim"]), null),
            new Imza("Onaylayan veteriner hekim", M(m["onay_durumu"]) == "hekim_onayli" ? Pp.KullaniciAd(app, m["onaylayan"]) : null, null));
    }

    /// <summary>
    /// Prints a sterilisation operation record with an animal box and an operation box, in which
    /// the clinic name is added only when klinik_id converts to a positive number. The detail table
    /// follows, then the description and two signatures. Every choice label is looked up with the
    /// kisirlastirma table name.
    /// </summary>
    public static void OperasyonFormu(BelgeYazici b, Kayit o, Uygulama app)
    {
        var h = Pp.Bul(app, "hayvan", o["hayvan_id"]) ?? new Kayit();
        b.Kutular(
            new KutuIcerigi("Hayvan", "**" + K(Pp.HayvanAdi(h)) + "**",
                Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]),
                "Mikroçip: " + D(h["mikrocip_no"]), "Ağırlık: " + (h.Ondalik("agirlik_kg") > 0 ? Pp.Kg(h["agirlik_kg"], 1) : "—")),
            new KutuIcerigi("Operasyon", "**" + K(o["operasyon_no"]) + "**", T(o["tarih"]),
                app.Goster("kisirlastirma", "yapilan_yer", o["yapilan_yer"]) + (Cevir.Tam(o["klinik_id"]) > 0 ? " · " + K(Pp.Ad(app, "klinik", o["klinik_id"])) : string.Empty),
                "Hekim: " + D(o["hekim_adi"])));
        // Follow-up rows print the planned date and add '(yapıldı)' or '(alındı)' only when the
        // matching done flag is set. The payment row appends birim_bedel only when it is positive.
        b.TanimTablosu(new (string, string)[]
        {
            ("Yöntem", app.Goster("kisirlastirma", "yontem", o["yontem"])),
            ("Anestezi", D(o["anestezi"])),
            ("Komplikasyon", app.Goster("kisirlastirma", "komplikasyon", o["komplikasyon"])),
            ("Küpe", o.Bool("kupe_takildi") ? "Takıldı · " + D(o["kupe_no"]) : "Takılmadı"),
            ("Post-op kontrol", T(o["postop_kontrol_tarihi"]) + (o.Bool("postop_yapildi") ? " (yapıldı)" : string.Empty)),
            ("Dikiş alma", T(o["dikis_alma_tarihi"]) + (o.Bool("dikis_alindi") ? " (alındı)" : string.Empty)),
            ("Hekim onayı", o.Bool("onay") ? K(Pp.KullaniciAd(app, o["onaylayan"])) : "Bekliyor"),
            ("Hakediş", app.Goster("kisirlastirma", "hakedis_durumu", o["hakedis_durumu"]) + (o.Ondalik("birim_bedel") > 0 ? " · " + Tr.ParaBicim(o["birim_bedel"]) : string.Empty)),
        }, 2);
        b.UzunMetin("Açıklama", K(o["aciklama"]));
        // The approver's signature name follows the same onay flag as the approval row in the
        // table.
        b.Imzalar(new Imza("Operasyonu yapan hekim", M(o["hekim_adi"]), null), new Imza("Onaylayan", o.Bool("onay") ? Pp.KullaniciAd(app, o["onaylayan"]) : null, null));
    }

    /// <summary>Kuduz gözlem formu: günlük gözlem + sonuç + bildirim bilgileri.</summary>
    public static void GozlemFormu(BelgeYazici b, Kayit g, Uygulama app)
    {
        var h = Pp.Bul(app, "hayvan", g["hayvan_id"]) ?? new Kayit();
        b.Kutular(
            new KutuIcerigi("Hayvan", "**" + K(Pp.HayvanAdi(h)) + "**",
                Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]),
                "Mikroçip: " + D(h["mikrocip_no"]), "Aşı durumu: " + app.Goster("kuduz_gozlem", "asi_durumu", g["asi_durumu"])),
            new KutuIcerigi("Olay", "Isırma: " + TS(g["isirma_tarihi"]), "Isırılan: " + D(g["isirilan_ad"]),
                "Adres: " + D(g["olay_adresi"]), "Bildiren: " + Pp.Secim(app, "kuduz_gozlem", "bildiren_kurum", g["bildiren_kurum"]) + " · " + D(g["bildiren_kurum_adi"])));
        b.TanimTablosu(new (string, string)[]
        {
            ("Gözlem no", K(g["gozlem_no"])), ("Başlangıç", T(g["baslangic"])), ("Bitiş", T(g["bitis"])),
            ("Sonuç", app.Goster("kuduz_gozlem", "sonuc", g["sonuc"])),
        });
        // The row count comes from Pp.AyarGun for kuduz_gozlem_gun with 10 passed in.
        // Enumerable.Range gives no rows for 0 and throws for a negative count.
        var gun = Pp.AyarGun(app, "kuduz_gozlem_gun", 10);
        // All daily notes live in one text field, one note per line. Carriage returns are removed
        // and empty lines dropped before matching.
        var notlar = M(g["gunluk_kontrol_notu"]).Replace("\r", string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
        b.Bolum("Günlük kontrol");
        // Row i shows day i+1 and the date from Pp.GunEkle(baslangic, i). Its note is the first
        // line that starts with that date text (ordinal comparison), cut after the first colon and
        // trimmed, so the date followed by ': eats normally' gives 'eats normally'. A matching
        // line with no colon has IndexOf -1, so the slice starts at 0 and the whole line is shown.
        b.Tablo(new[] { "Gün", "Tarih", "Bulgu / not", "Kontrol eden" }, Enumerable.Range(0, gun)
            .Select(i => (IReadOnlyList<string>)new[]
                    {
                        Pp.N(i + 1) + ".", Tr.TarihBicim(Pp.GunEkle(g["baslangic"], i)),
                        notlar.FirstOrDefault(n => n.StartsWith(Tr.TarihBicim(Pp.GunEkle(g["baslangic"], i)), StringComparison.Ordinal)) is string s ? BelgeBicim.Kacis(s[(s.IndexOf(':') + 1)..].Trim()) : string.Empty,
                        string.Empty,
                    })
            .ToList(), null, null, null, 22);
        b.Not("Gözlem süresince hayvan kuduz gözlem kafesinde tutulur; sahiplendirme, bırakma ve operasyon yapılmaz. Kuduz şüphesinde sağlık kuruluşu ve il / ilçe tarım ve orman müdürlüğüne derhal bildirilir.");
        b.Imzalar(new Imza("Sorumlu veteriner hekim", Pp.KullaniciAd(app, g["hekim"]), null));
    }

    /// <summary>Sağlık kuruluşu / müdürlük cevabı yazısı (kuduz gözlem sonucu bildirimi).</summary>
    public static void GozlemSonucYazisi(BelgeYazici b, Kayit g, Uygulama app)
    {
        var h = Pp.Bul(app, "hayvan", g["hayvan_id"]) ?? new Kayit();
        // D returns the one-character dash for a blank field, so Length > 1 rejects the
        // placeholder and falls back to the generic addressee. A one-character institution name
        // falls back as well.
        b.Kutu("Sayın", (D(g["bildiren_kurum_adi"]).Length > 1 ? "**" + D(g["bildiren_kurum_adi"]) + "**" : "**İlgili Sağlık Kuruluşu**"),
            "İl / İlçe Tarım ve Orman Müdürlüğü (bilgi)");
        b.Paragraf("**Konu:** " + K(g["gozlem_no"]) + " sayılı kuduz gözlemi sonucu", Hiza.Sola);
        // Maps the stored result code to the closing clause of the letter. The two sample outcomes
        // embed numune_bilgisi, and any other value, blank included, reads as 'gözlem
        // sürmektedir.'.
        var sonuc = M(g["sonuc"]) switch
        {
            "saglikli_tamamlandi" => "10 günlük gözlem süresi boyunca hayvanda kuduz belirtisi görülmemiş, hayvan gözlem sonunda sağlıklıdır.",
            "supheli_numune_gonderildi" => "gözlem sırasında şüpheli bulgular görülmüş, numune gönderilmiştir (" + K(g["numune_bilgisi"]) + "). Sonuç geldiğinde ayrıca bildirilecektir.",
            "gozlemde_oldu" => "hayvan gözlem süresi içinde ölmüş, numune gönderilmiştir (" + K(g["numune_bilgisi"]) + ").",
            _ => "gözlem sürmektedir.",
        };
        // The sentence is assembled from incident, animal and period fields. The species label is
        // lower-cased with ToLowerInvariant to sit mid-sentence, and the clause from the switch
        // ends it.
        b.Paragraf(TS(g["isirma_tarihi"]) + " tarihinde " + D(g["olay_adresi"]) + " adresinde " + D(g["isirilan_ad"])
            + " isimli kişiyi ısırdığı bildirilen, " + K(Pp.HayvanAdi(h)) + " kayıt numaralı " + Pp.Secim(app, "hayvan", "tur", h["tur"]).ToLowerInvariant()
            + " (mikroçip: " + D(h["mikrocip_no"]) + "), " + T(g["baslangic"]) + " – " + T(g["bitis"])
            + " tarihleri arasında bakımevimizde kuduz gözlemine alınmıştır. Gözlem sonucunda " + sonuc, Hiza.Yasla);
        b.Paragraf("Bilgilerinize arz ederim.", Hiza.Sola);
        b.TanimTablosu(new (string, string)[]
        {
            ("Sağlık kuruluşuna bildirim", T(g["saglik_kurulusu_bildirim"])),
            ("Tarım müdürlüğüne bildirim", T(g["tarim_mudurlugu_bildirim"])),
            ("Hayvanın aşı durumu", app.Goster("kuduz_gozlem", "asi_durumu", g["asi_durumu"])),
        }, 1);
        // The director's signature passes null for the name, so only the role is printed.
        b.Imzalar(new Imza("Veteriner hekim", Pp.KullaniciAd(app, g["hekim"]), null), new Imza("Müdür", null, null));
    }

    // --------------------------------------------------------------------
    // Sahiplendirme
    // --------------------------------------------------------------------

    /// <summary>Başvuru değerlendirme tutanağı: 100 puanlık kriter dökümü (puan ve açıklamalar) dahil.</summary>
    public static void BasvuruDegerlendirme(BelgeYazici b, Kayit k, Uygulama app)
    {
        // No empty-Kayit fallback here: h may be null, is handed to Pp.BasvuruPuani as it is, and
        // the requested-animal line prints a dash for it.
        var h = Pp.Bul(app, "hayvan", k["hayvan_id"]);
        // puan supplies the Dokum rows (Ad, Puan, Maks), Toplam and Sinif, which fill the score
        // table and its footer.
        var puan = Pp.BasvuruPuani(app, k, h);
        // Name and TCKN go through Pp.AdGoster and Pp.TcknGoster. The phone appears only when
        // Pp.KisiselVeriGorur returns true, otherwise '***'. Age is printed when Pp.Yas returns a
        // value, since the pattern is { } y skips null.
        b.Kutular(
            new KutuIcerigi("Başvuran", "**" + K(Pp.AdGoster(app, k["ad_soyad"])) + "**", "TCKN: " + Pp.TcknGoster(app, k["tckn"]),
                "Yaş: " + (Pp.Yas(k["dogum_tarihi"]) is { } y ? Pp.N(y) : "—"), "Telefon: " + (Pp.KisiselVeriGorur(app) ? Tr.TelefonBicim(M(k["telefon"])) : "***"), K(k["ilce"]) + (M(k["il"]).Length > 0 ? " / " + K(k["il"]) : string.Empty)),
            new KutuIcerigi("Başvuru", "**" + K(k["basvuru_no"]) + "**", TS(k["tarih"]), app.Goster("sahiplenme_basvuru", "kanal", k["kanal"]),
                "İstenen: " + (h is null ? "—" : K(Pp.HayvanAdi(h))), "Durum: " + app.Goster("sahiplenme_basvuru", "durum", k["durum"])));
        b.Bolum("Yaşam koşulları");
        b.TanimTablosu(new (string, string)[]
        {
            ("Konut", app.Goster("sahiplenme_basvuru", "konut_tipi", k["konut_tipi"])),
            ("Ev durumu", app.Goster("sahiplenme_basvuru", "ev_durumu", k["ev_durumu"])),
            ("Hane", Pp.N(k.Tam("hane_kisi")) + " kişi" + (k.Bool("cocuk_var") ? ", çocuk var" : string.Empty)),
            ("Deneyim", app.Goster("sahiplenme_basvuru", "deneyim", k["deneyim"])),
            ("Günlük yalnız", Pp.N(k.Tam("gunluk_yalniz_saat")) + " saat"),
            ("Diğer hayvanlar", D(k["diger_hayvan"])),
            ("Kısırlaştırma kabulü", k.Bool("kisirlastirma_kabul") ? "Evet" : "Hayır"),
            ("Veteriner takibi", k.Bool("veteriner_takip_kabul") ? "Evet" : "Hayır"),
            ("Taşınma planı", k.Bool("tasinma_plani") ? "Var" : "Yok"),
            ("KVKK onayı", k.Bool("kvkk_onay") ? "Verildi" : "Yok"),
        }, 2);
        b.Bolum("Puan dökümü");
        // Columns 1 and 2 (score and maximum) are passed as the index list. The footer's maximum
        // cell is the fixed text 100, not a sum of Maks.
        b.Tablo(new[] { "Kriter", "Puan", "En fazla" },
            puan.Dokum.Select(d => (IReadOnlyList<string>)new[] { d.Ad, Pp.N(d.Puan), Pp.N(d.Maks) }).ToList(), new[] { 1, 2 },
            new[] { "Toplam · " + app.Goster("sahiplenme_basvuru", "puan_sinifi", puan.Sinif), Pp.N(puan.Toplam), "100" });
        // The warnings field is shown in an info box only when it has text.
        if (M(k["uyarilar"]).Length > 0)
        {
            b.BilgiKutusu("**Kontroller:** " + K(k["uyarilar"]));
        }
        b.TanimTablosu(new (string, string)[]
        {
            ("Ön görüşme", TS(k["gorusme_tarihi"])), ("Ev ziyareti", TS(k["ev_ziyareti_tarihi"])),
            ("Red nedeni", D(k["red_nedeni"])), ("Değerlendiren", K(Pp.KullaniciAd(app, k["degerlendiren"]))),
        }, 2);
        b.UzunMetin("Değerlendirme notu", K(k["degerlendirme_notu"]));
        b.Imzalar("Sahiplendirme sorumlusu", "Veteriner hekim");
    }

    /// <summary>Sahiplendirme sözleşmesi + KVKK onayı + takip plan tablosu.</summary>
    public static void SahiplendirmeSozlesmesi(BelgeYazici b, Kayit s, Uygulama app)
    {
        var h = Pp.Bul(app, "hayvan", s["hayvan_id"]) ?? new Kayit();
        // firma already holds the K-escaped organisation name, with 'Bakımevi' as the default
        // setting value; it is used later in the KVKK note.
        var firma = K(app.Ayar("firma_adi", "Bakımevi"));
        b.Kutular(
            new KutuIcerigi("Sahiplenen", "**" + K(s["sahiplenen_ad"]) + "**", "TCKN: " + Pp.TcknGoster(app, s["sahiplenen_tckn"]),
                "Telefon: " + Tr.TelefonBicim(M(s["sahiplenen_tel"])), D(s["adres"]) + (M(s["ilce"]).Length > 0 ? " / " + K(s["ilce"]) : string.Empty)),
            new KutuIcerigi("Hayvan", "**" + K(Pp.HayvanAdi(h)) + "**",
                Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]) + " · " + Pp.YasMetni(h),
                "Mikroçip: " + D(s["mikrocip_no"]),
                "Kısır: " + (s.Bool("kisir_mi") ? "Evet" : "Hayır · taahhüt " + T(s["kisirlastirma_taahhut_tarihi"])),
                "Son kuduz aşısı: " + T(s["son_kuduz_asi"])));
        b.TanimTablosu(new (string, string)[]
        {
            ("Sözleşme no", K(s["sozlesme_no"])), ("Teslim tarihi", T(s["tarih"])),
            ("Başvuru", K(Pp.Ad(app, "sahiplenme_basvuru", s["basvuru_id"]))), ("Teslim eden", K(Pp.KullaniciAd(app, s["teslim_eden"]))),
        }, 2);
        b.Bolum("Taahhütler");
        // Pledges print numbered in list order. The sterilisation pledge switches between
        // 'received sterilised' and a deadline taken from kisirlastirma_taahhut_tarihi.
        var taahhut = new List<string>
        {
            "Hayvanı satmayacağımı, başkasına devretmeyeceğimi, sokağa bırakmayacağımı ve terk etmeyeceğimi (5199 sayılı Hayvanları Koruma Kanunu);",
            "Hayvanın beslenme, barınma, veteriner bakımı ve aşılarını düzenli yaptıracağımı, ona kötü davranmayacağımı;",
            s.Bool("kisir_mi") ? "Hayvanın kısırlaştırılmış olarak teslim alındığını;" : "Hayvanı en geç " + T(s["kisirlastirma_taahhut_tarihi"]) + " tarihine kadar kısırlaştıracağımı ve belgesini bakımevine ileteceğimi;",
            "Teslimden sonraki 7., 30., 90. ve 180. günlerde telefonla, fotoğraf / video ile ya da ev ziyaretiyle yapılacak takiplere izin vereceğimi;",
            "Adres ya da telefonum değişirse 15 gün içinde bildireceğimi; hayvanı bakamaz duruma gelirsem başkasına değil bakımevine iade edeceğimi;",
            "Hayvanın mikroçip kaydının PETVET sisteminde adıma işleneceğini, kaybolma ya da ölümünü bakımevine bildireceğimi;",
            "Taahhütlere uymamam hâlinde hayvanın geri alınabileceğini ve kara listeye alınabileceğimi kabul ederim.",
        };
        // When a rabies deadline exists, its pledge is inserted at index 2, ahead of the
        // sterilisation pledge. The list then grows from seven to eight items.
        if (M(s["kuduz_taahhut_tarihi"]).Length > 0)
        {
            taahhut.Insert(2, "Yavrunun kuduz aşısını en geç " + T(s["kuduz_taahhut_tarihi"]) + " tarihinde yaptıracağımı;");
        }
        // Numbers come from list position, so after the insertion the sterilisation pledge becomes
        // item 4 instead of 3 and every later item moves up by one.
        for (var i = 0; i < taahhut.Count; i++)
        {
            b.Paragraf(Pp.N(i + 1) + ". " + taahhut[i], Hiza.Yasla);
        }
        b.Bolum("Takip planı");
        // Follow-up visits for this adoption in sira order. The table is written even when there
        // are none.
        var takip = app.Listele("takip_ziyaret", new Kosul { ["sahiplendirme_id"] = s.Id }, "sira ASC");
        b.Tablo(new[] { "Sıra", "Plan tarihi", "Takip türü" },
            takip.Select(t => (IReadOnlyList<string>)new[] { Pp.N(t.Tam("sira")) + ".", Tr.TarihBicim(t["plan_tarihi"]), app.Goster("takip_ziyaret", "ziyaret_turu", t["ziyaret_turu"]) }).ToList());
        b.Not("KVKK aydınlatma: Kimlik, iletişim ve adres bilgileriniz " + firma + " tarafından 5199 sayılı Kanun ve ilgili yönetmelik kapsamında sahiplendirme, takip ve PETVET sahip kaydı amacıyla işlenir, yetkili kamu kurumları dışında üçüncü kişilerle paylaşılmaz. KVKK'nın 11. maddesindeki haklarınızı kuruma yazılı başvuruyla kullanabilirsiniz.");
        b.Imzalar(new Imza("Sahiplenen", M(s["sahiplenen_ad"]), null), new Imza("Teslim eden", Pp.KullaniciAd(app, s["teslim_eden"]), null), new Imza("Veteriner hekim", null, null));
    }

    /// <summary>Takip formu: sözleşme özeti, kontrol listesi (uygun/değil), açıklama ve fotoğraf.</summary>
    public static void TakipFormu(BelgeYazici b, Kayit t, Uygulama app)
    {
        // The follow-up record only links to an adoption; the contract fields come from that
        // record, and a missing one becomes an empty Kayit.
        var s = Pp.Bul(app, "sahiplendirme", t["sahiplendirme_id"]) ?? new Kayit();
        // The adopter box runs the Pp.KisiselVeriGorur test twice. When true it shows the phone
        // and the full address; when false it shows '***' and only the district.
        b.Kutular(
            new KutuIcerigi("Sözleşme", "**" + K(s["sozlesme_no"]) + "**", "Teslim: " + T(s["tarih"]),
                "Hayvan: " + K(Pp.Ad(app, "hayvan", s["hayvan_id"])), "Mikroçip: " + D(s["mikrocip_no"])),
            new KutuIcerigi("Sahiplenen", "**" + K(Pp.AdGoster(app, s["sahiplenen_ad"])) + "**",
                Pp.KisiselVeriGorur(app) ? "Telefon: " + Tr.TelefonBicim(M(s["sahiplenen_tel"])) : "Telefon: ***",
                Pp.KisiselVeriGorur(app) ? D(s["adres"]) : D(s["ilce"])));
        // The sterilisation row checks the follow-up's confirmation first, then the contract.
        // Confirmed gives Evet, unconfirmed but sterile at handover gives 'Teslimde kısır',
        // anything else gives Hayır.
        b.TanimTablosu(new (string, string)[]
        {
            ("Takip", Pp.N(t.Tam("sira")) + ". · " + app.Goster("takip_ziyaret", "ziyaret_turu", t["ziyaret_turu"])), ("Plan tarihi", T(t["plan_tarihi"])),
            ("Gerçekleşen", T(t["gerceklesen_tarih"])), ("Sonuç", app.Goster("takip_ziyaret", "sonuc", t["sonuc"])),
            ("Kısırlaştırma teyidi", t.Bool("kisirlastirma_teyit") ? "Evet" : s.Bool("kisir_mi") ? "Teslimde kısır" : "Hayır"),
            ("Yapan", K(Pp.KullaniciAd(app, t["yapan"]))),
        }, 2);
        b.Bolum("Kontrol listesi");
        // The six checklist rows are fixed text with empty checkboxes and note cells for filling
        // in by hand; nothing in them is read from the record.
        b.Tablo(new[] { "Kontrol", "Uygun", "Not" }, new[]
        {
            "Hayvan evde ve sağlıklı görünüyor", "Beslenme ve su düzenli", "Barınma alanı uygun",
            "Aşı / veteriner takibi yapılıyor", "Kısırlaştırma (taahhüt)", "Satış / devir / terk belirtisi yok",
        }.Select(x => (IReadOnlyList<string>)new[] { x, "□ Evet  □ Hayır", string.Empty }).ToList(), null, null, null, 22);
        b.UzunMetin("Açıklama", K(t["aciklama"]));
        // The photo comes after the description and adds nothing when t has no foto value.
        Foto(b, app, t["foto"], 160f);
        b.Imzalar("Takibi yapan", "Sahiplenen");
    }

    // --------------------------------------------------------------------
    // Çıkış
    // --------------------------------------------------------------------

    /// <summary>Tek tutanak; çıkış türüne göre sahip / bırakma / nakil satırlarını gösterir.</summary>
    public static void CikisTutanagi(BelgeYazici b, Kayit c, Uygulama app)
    {
        var h = Pp.Bul(app, "hayvan", c["hayvan_id"]) ?? new Kayit();
        // tur drives every optional part below. Values not compared here get no extra rows, no
        // release note and the generic signature pair.
        var tur = M(c["cikis_turu"]);
        b.Kutular(
            new KutuIcerigi("Hayvan", "**" + K(Pp.HayvanAdi(h)) + "**",
                Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]),
                "Mikroçip: " + D(h["mikrocip_no"]), "Küpe: " + D(h["kupe_no"]) + " · kısır: " + (h.Bool("kisir") ? "evet" : "hayır")),
            new KutuIcerigi("Çıkış", "**" + K(c["cikis_no"]) + "**", TS(c["tarih_saat"]),
                app.Goster("cikis", "cikis_turu", tur), "Son kuduz aşısı: " + T(h["son_kuduz_asi"])));
        var satirlar = new List<(string, string)>();
        // Return-to-owner and adoption exits both get the owner rows. Release exits get address,
        // origin district, coordinates, distance and justification, and transfers get the
        // destination.
        if (tur == "sahibine_iade" || tur == "sahiplendirme")
        {
            satirlar.AddRange(new[] { ("Teslim alan", D(c["sahip_ad"])), ("TCKN", Pp.TcknGoster(app, c["sahip_tckn"])) });
        }
        if (tur == "alindigi_yere_birakma")
        {
            // The distance row prints whenever birakma_mesafe_km has any text, so a stored zero
            // still goes to Tr.SayiKisa. Missing coordinates show a dash.
            satirlar.AddRange(new[]
            {
                ("Bırakma adresi", D(c["birakma_adresi"])),
                ("Alındığı mahalle", D(h["alindigi_mahalle"])),
                ("Bırakma konumu", Pp.KonumVar(c["birakma_enlem"], c["birakma_boylam"])
                    ? Cevir.Ondalik(c["birakma_enlem"]).ToString("0.######", Pp.Inv) + ", " + Cevir.Ondalik(c["birakma_boylam"]).ToString("0.######", Pp.Inv)
                    : "—"),
                ("Alındığı yere uzaklık", M(c["birakma_mesafe_km"]).Length > 0 ? Tr.SayiKisa(c["birakma_mesafe_km"], 2) + " km" : "—"),
                ("Mesafe gerekçesi", D(c["mesafe_gerekcesi"])),
            });
        }
        if (tur == "baska_bakimevine_nakil")
        {
            satirlar.Add(("Nakil yeri", D(c["nakil_yeri"])));
        }
        // The extra table is written only when one of the branches above added rows.
        if (satirlar.Count > 0)
        {
            b.TanimTablosu(satirlar, 2);
        }
        b.UzunMetin("Açıklama", K(c["aciklama"]));
        if (tur == "alindigi_yere_birakma")
        {
            b.Not("Bırakılan hayvan kısırlaştırılmış, kuduz aşısı geçerli ve küpelidir; alındığı yere bırakılmıştır.");
        }
        // Only sahibine_iade gets the handover pair carrying the owner's name. Adoption and every
        // other exit use the unnamed exit and vet pair.
        b.Imzalar(tur == "sahibine_iade"
            ? new[] { new Imza("Teslim eden", null, null), new Imza("Teslim alan (sahip)", M(c["sahip_ad"]), null) }
            : new[] { new Imza("Çıkışı yapan", null, null), new Imza("Sorumlu veteriner hekim", null, null) });
    }

    /// <summary>Ötanazi / ölüm için hekim kararı tutanağı.</summary>
    public static void HekimKararTutanagi(BelgeYazici b, Kayit c, Uygulama app)
    {
        var h = Pp.Bul(app, "hayvan", c["hayvan_id"]) ?? new Kayit();
        var tur = M(c["cikis_turu"]);
        // Finds the latest intake time for this animal at or before the exit time, so an intake
        // recorded after the exit is ignored. The two arguments fill the placeholders in order,
        // and the result is null when no intake matches.
        var giris = app.Db.DegerMetin("SELECT MAX(`tarih_saat`) FROM `kabul` WHERE `hayvan_id` = ? AND `tarih_saat` <= ?", h.Id, c["tarih_saat"]);
        // The heading reads ÖLÜM only for cikis_turu olum; any other value, including blank, is
        // shown as ÖTANAZİ.
        b.Kutular(
            new KutuIcerigi("Hayvan", "**" + K(Pp.HayvanAdi(h)) + "**",
                Pp.Secim(app, "hayvan", "tur", h["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", h["cinsiyet"]) + " · " + Pp.YasMetni(h),
                "Mikroçip: " + D(h["mikrocip_no"]), "Son kabul: " + TS(giris)),
            new KutuIcerigi("Karar", "**" + (tur == "olum" ? "ÖLÜM" : "ÖTANAZİ") + "**", "Karar no: " + D(c["hekim_karar_no"]),
                "Karar tarihi: " + T(c["karar_tarihi"]), "Çıkış: " + K(c["cikis_no"]) + " · " + TS(c["tarih_saat"])));
        // Both the label and the value of the first row switch on olum. The day count comes from
        // Pp.GunFark between the found intake and the exit, and is a dash when no intake was
        // found.
        b.TanimTablosu(new (string, string)[]
        {
            (tur == "olum" ? "Ölüm nedeni" : "Ötanazi gerekçesi", tur == "olum" ? D(c["olum_nedeni"]) : Pp.Secim(app, "cikis", "otanazi_gerekcesi", c["otanazi_gerekcesi"])),
            ("Kabulden çıkışa", giris is null ? "—" : Pp.N(Pp.GunFark(giris, c["tarih_saat"])) + " gün"),
            ("İmha şekli", Pp.Secim(app, "cikis", "imha_sekli", c["imha_sekli"])),
            ("Numune", D(c["numune_bilgisi"])),
            ("Onaylayan veteriner hekim", K(Pp.KullaniciAd(app, c["onaylayan_hekim"]))),
        }, 1);
        // Unlike AsiKarti, examinations are listed whatever their approval state, with that state
        // in the last column; 5 is the last Listele argument.
        var muayene = app.Listele("muayene", new Kosul { ["hayvan_id"] = h.Id }, "tarih_saat DESC", 5);
        if (muayene.Count > 0)
        {
            b.Bolum("Son muayene ve tedaviler");
            b.Tablo(new[] { "Tarih", "Tür", "Teşhis", "Onay" },
                muayene.Select(m => (IReadOnlyList<string>)new[] { Tr.TarihBicim(m["tarih_saat"]), app.Goster("muayene", "muayene_turu", m["muayene_turu"]), D(m["teshis"]), app.Goster("muayene", "onay_durumu", m["onay_durumu"]) }).ToList());
        }
        b.UzunMetin("Açıklama", K(c["aciklama"]));
        b.Not("Bu tutanak hekim kararının kaydıdır; program karar vermez. Ölüm ve ötanazi kayıtları silinemez, düzeltmeler eski değerleriyle işlem kaydında saklanır. Tıbbi atık ve ölü hayvan imhası Tıbbi Atıkların Kontrolü Yönetmeliğine göre yapılır.");
        b.Imzalar(new Imza("Karar veren / onaylayan veteriner hekim", Pp.KullaniciAd(app, c["onaylayan_hekim"]), null), new Imza("Tanık", null, null), new Imza("Müdür", null, null));
    }

    // --------------------------------------------------------------------
    // Hakediş
    // --------------------------------------------------------------------

    /// <summary>Protokollü kliniğe hakediş cetveli; operasyon satırları kayıtlardan hesaplanır.</summary>
    public static void HakedisCetveli(BelgeYazici b, Kayit hk, Uygulama app)
    {
        // A missing clinic becomes an empty Kayit, so the c.Id passed to Pp.HakedisHesapla is that
        // empty record's Id.
        var c = Pp.Bul(app, "klinik", hk["klinik_id"]) ?? new Kayit();
        // Pp.HakedisHesapla gets the clinic Id, the period text and this list's own Id and returns
        // the rows to print. The money totals further down are read from the stored hk fields
        // instead.
        var onizleme = Pp.HakedisHesapla(app, c.Id, M(hk["donem"]), hk.Id);
        b.Kutular(
            new KutuIcerigi("Yüklenici (protokollü klinik)", "**" + K(c["unvan"]) + "**", "VKN / TCKN: " + D(c["vkn"]),
                "Yetkili hekim: " + D(c["yetkili_hekim"]), "IBAN: " + D(c["iban"])),
            new KutuIcerigi("Hakediş", "**" + K(hk["cetvel_no"]) + "**", "Dönem: " + K(hk["donem"]),
                "Protokol: " + D(c["sozlesme_no"]), "Durum: " + app.Goster("hakedis", "durum", hk["durum"]) + (M(hk["odeme_tarihi"]).Length > 0 ? " · " + T(hk["odeme_tarihi"]) : string.Empty)));
        // The lambda captures sira and increments it per row. ToList runs the projection once, so
        // the rows are numbered 1, 2, 3 in Satirlar order.
        var sira = 0;
        // Animal fields are read with ?. because a row's Hayvan may be null. The Not cell shows
        // 'Kota aşımı' when the computed KotaAsimi flag is set or the stored kota_asimi field
        // reads '1'. Column index 6, the unit price, is the only index passed.
        BelgeServisi.TabloYaz(b, new[] { "#", "Operasyon", "Tarih", "Hayvan / mikroçip", "Tür · cinsiyet", "Yöntem", "Birim bedel", "Not" },
            onizleme.Satirlar.Select(s => (IReadOnlyList<string>)new[]
            {
                Pp.N(++sira), K(s.Operasyon["operasyon_no"]), Tr.TarihBicim(s.Operasyon["tarih"]),
                K(Pp.HayvanAdi(s.Hayvan)) + (M(s.Hayvan?["mikrocip_no"]).Length > 0 ? "\n" + K(s.Hayvan?["mikrocip_no"]) : string.Empty),
                Pp.Secim(app, "hayvan", "tur", s.Hayvan?["tur"]) + " · " + Pp.Secim(app, "hayvan", "cinsiyet", s.Hayvan?["cinsiyet"]),
                app.Goster("kisirlastirma", "yontem", s.Operasyon["yontem"]), Tr.ParaBicim(s.Operasyon["birim_bedel"]),
                s.KotaAsimi ? "Kota aşımı" : M(s.Operasyon["kota_asimi"]) == "1" ? "Kota aşımı" : string.Empty,
            }).ToList(), new[] { 6 }, null);
        // The subtotal label quotes the stored operasyon_sayisi and the VAT label the stored
        // kdv_orani. All three amounts come from the hk record, with ₺ as the currency text.
        b.Toplamlar(new[]
        {
            ("Ara toplam (" + Pp.N(hk.Tam("operasyon_sayisi")) + " operasyon)", hk.Ondalik("ara_toplam")),
            ("KDV (%" + Tr.SayiKisa(hk["kdv_orani"], 2) + ")", hk.Ondalik("kdv")), ("Genel toplam", hk.Ondalik("genel_toplam")),
        }, "₺");
        // The amount in words is Tr.Yaziyla of genel_toplam, and the tariff lists the clinic's
        // four per-case prices. The excluded-deaths sentence appears only when olum_haric_sayisi
        // is positive.
        b.Not("Yalnız " + Tr.Yaziyla(hk.Ondalik("genel_toplam")) + ". Tarife (KDV hariç): dişi köpek " + Tr.ParaBicim(c["disi_kopek_bedel"])
            + ", erkek köpek " + Tr.ParaBicim(c["erkek_kopek_bedel"]) + ", dişi kedi " + Tr.ParaBicim(c["disi_kedi_bedel"]) + ", erkek kedi " + Tr.ParaBicim(c["erkek_kedi_bedel"]) + "."
            + (hk.Tam("olum_haric_sayisi") > 0 ? " Operasyonda ölen " + Pp.N(hk.Tam("olum_haric_sayisi")) + " hayvan protokol gereği cetvele alınmamıştır." : string.Empty)
            + " Aynı hayvan için ikinci operasyon kaydı açılamaz.");
        b.Imzalar("Kontrol eden veteriner hekim", "Yüklenici", "Harcama yetkilisi");
    }

    // --------------------------------------------------------------------
    // Ambar
    // --------------------------------------------------------------------

    /// <summary>Stok fişi (giriş/çıkış/sayım); hareket türüne göre imza satırı değişir.</summary>
    public static void StokFisi(BelgeYazici b, Kayit f, Uygulama app)
    {
        // tur picks both the counterparty label and the signature pair.
        var tur = M(f["hareket_turu"]);
        // For bagis_giris the counterparty row is labelled Bağışçı and reads bagisci; every other
        // movement shows tedarikci. The source row appends kaynak_kayit only when it is set.
        b.TanimTablosu(new (string, string)[]
        {
            ("Fiş no", K(f["fis_no"])), ("Hareket", app.Goster("stok_hareket", "hareket_turu", tur)), ("Tarih", T(f["tarih"])),
            ("Belge no", D(f["belge_no"])), (tur == "bagis_giris" ? "Bağışçı" : "Tedarikçi",
                tur == "bagis_giris" ? D(f["bagisci"]) : D(f["tedarikci"])),
            ("Kaynak", app.Goster("stok_hareket", "kaynak_turu", f["kaynak_turu"]) + (M(f["kaynak_kayit"]).Length > 0 ? " · " + K(f["kaynak_kayit"]) : string.Empty)),
        }, 2);
        var kalemler = app.Kalemler("stok_hareket", f.Id);
        // The footer uses the slip's stored toplam_miktar and toplam_tutar rather than sums of the
        // rows. Indexes 3 to 5 are the quantity, unit-price and amount columns.
        b.Tablo(new[] { "Ürün", "Lot", "SKT", "Miktar", "Birim fiyat", "Tutar" },
            kalemler.Select(s =>
            {
                // Each line's stock card is fetched by id for its name and unit. kart may be null,
                // in which case ?. hands null to K.
                var kart = app.Bul("stok_kart", s.Tam("stok_kart_id"));
                return (IReadOnlyList<string>)new[]
                {
                    K(kart?["ad"]), D(s["lot_no"]), T(s["skt"]), Tr.SayiKisa(s["miktar"], 2) + " " + K(kart?["birim"]),
                    Tr.ParaBicim(s["birim_fiyat"]), Tr.ParaBicim(s["tutar"]),
                };
            }).ToList(), new[] { 3, 4, 5 }, new[] { "Toplam", "", "", Tr.SayiKisa(f["toplam_miktar"], 2), "", Tr.ParaBicim(f["toplam_tutar"]) });
        b.UzunMetin("Açıklama", K(f["aciklama"]));
        // Movement types contained in Pp.GirisHareketleri get a delivery pair; all others get an
        // exit and approval pair.
        b.Imzalar(Pp.GirisHareketleri.Contains(tur) ? new[] { "Teslim eden", "Teslim alan" } : new[] { "Çıkışı yapan", "Onaylayan" });
    }

    /// <summary>Bağış tutanağı: bağışla gelen malzemelerin teslim kaydı ve tahmini değeri.</summary>
    public static void BagisTutanagi(BelgeYazici b, Kayit f, Uygulama app)
    {
        // The donor is passed through D, so a blank donor prints the dash between the bold
        // markers.
        b.Kutu("Bağışçı", "**" + D(f["bagisci"]) + "**", "Tarih: " + T(f["tarih"]), "Fiş: " + K(f["fis_no"]));
        // The organisation name defaults to 'bakımevimiz' when the firma_adi setting is missing,
        // so the sentence still reads correctly.
        b.Paragraf("Aşağıda cinsi ve miktarı yazılı malzemeler " + K(app.Ayar("firma_adi", "bakımevimiz"))
            + " hayvanlarının bakım ve tedavisinde kullanılmak üzere bağış olarak teslim alınmıştır. Bağışlar stok kayıtlarına ayrı izlenir; satın alma maliyetine katılmaz.", Hiza.Yasla);
        var kalemler = app.Kalemler("stok_hareket", f.Id);
        // The indexed Select numbers rows from 1. Lot and expiry share one cell, with a dash in
        // place of a missing lot; indexes 3 and 4 are the quantity and value columns.
        b.Tablo(new[] { "#", "Malzeme", "Lot / SKT", "Miktar", "Tahmini değer" },
            kalemler.Select((s, i) =>
            {
                // The value is miktar times the card's ortalama_maliyet, passed with 2 to
                // Pp.Yuvarla. For 12.5 units at 40 the product is 500, and a missing card counts
                // as cost 0.
                var kart = app.Bul("stok_kart", s.Tam("stok_kart_id"));
                return (IReadOnlyList<string>)new[]
                {
                    Pp.N(i + 1), K(kart?["ad"]), (M(s["lot_no"]).Length > 0 ? K(s["lot_no"]) : "—") + " / " + T(s["skt"]),
                    Tr.SayiKisa(s["miktar"], 2) + " " + K(kart?["birim"]),
                    Tr.ParaBicim(Pp.Yuvarla(s.Ondalik("miktar") * (kart?.Ondalik("ortalama_maliyet") ?? 0), 2)),
                };
            }).ToList(), new[] { 3, 4 });
        b.Not("Dernek barınaklarında bağış alındı belgesi 5253 sayılı Dernekler Kanunu ve Dernekler Yönetmeliğine göre ayrıca düzenlenir; bu tutanak malzeme teslimini kayda geçirir.");
        b.Imzalar("Bağışı yapan", "Teslim alan");
    }
}
