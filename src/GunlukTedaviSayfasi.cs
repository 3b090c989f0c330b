/*
 * Builds a WPF page for one day's treatment, vaccination, observation and quarantine jobs, with
 * date and job-type filters, summary counts, per-row action buttons, a bulk vaccination card and
 * an A4 PDF schedule. Ciz reads the "tarih" and "tur" values from the page context's parameters.
 * Every button either changes those parameters or records work, then calls b.Yenile, so the page's
 * state lives in the parameters rather than in fields. Summary counts, type counts and the PDF use
 * the unfiltered job list, while the table shows only the filtered list.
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
/// Günlük tedavi ve aşı çizelgesi. Listeleme, filtreleme,
/// teker teker ya da toplu "uygulandı" / "uygulanamadı" (+ not), A4 çizelge.
/// </summary>
public static class GunlukTedaviSayfasi
{
    /// <summary>
    /// Shorthand that forwards any value to Pp.M, used to turn record fields into text.
    /// </summary>
    private static string M(object? x) => Pp.M(x);

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // When the "tarih" parameter is missing or Alan.TarihCoz returns null, the page falls back
        // to today's date.
        string tarih = Alan.TarihCoz(M(b.Al("tarih"))) ?? Tr.Bugun();
        bool bugunMu = tarih == Tr.Bugun();
        string turFiltre = b.Al("tur") ?? string.Empty;

        List<Pp.GunlukIs> tumIsler = Pp.GunlukIsler(app, tarih);
        // An empty "tur" means no filter. A type that matches no job gives an empty table, but the
        // summary still counts the whole day.
        var isler = turFiltre.Length > 0 ? tumIsler.Where(i => i.Tur == turFiltre).ToList() : tumIsler;
        // Either write permission enables the row actions. The bulk card at the end also requires
        // the vaccination write permission.
        bool yetki = app.Kimlik.Izin("muayene", "yaz") || app.Kimlik.Izin("asi_uygulama", "yaz");

        var tarihGirdi = Ui.Tarih(null, Cevir.Tarih(tarih));
        tarihGirdi.Width = 150;
        var gosterDugme = Ui.Buton("Göster", "ikincil", "filtre", () =>
        {
            // When the picker holds no DateTime, the current date is written back, so pressing the
            // button only redraws the page.
            b.Parametreler["tarih"] = tarihGirdi.Deger is DateTime secilen ? Pp.T(secilen) : tarih;
            b.Yenile();
        });
        var bugunDugme = Ui.Buton("Bugün", "hayalet", "takvim", () =>
        {
            // The parameter is removed rather than set, so the fallback at the top of Ciz picks
            // today again.
            b.Parametreler.Remove("tarih");
            b.Yenile();
        });

        // Each segment entry holds a label, a selected flag and a click action. "Tümü" counts as
        // selected only when no type filter is set.
        var turler = new List<(string Ad, bool Secili, Action Tikla)>
        {
            ("Tümü", turFiltre.Length == 0, () =>
            {
                b.Parametreler.Remove("tur");
                b.Yenile();
            }),
        };
        foreach (var (k, ad) in Pp.IsTurAdlari)
        {
            // Types with no job that day are skipped. Counts come from tumIsler, so three
            // medication jobs show as "(3)" even while another type is filtered.
            if (!tumIsler.Any(i => i.Tur == k)) continue;
            turler.Add((ad + " (" + Pp.N(tumIsler.Count(i => i.Tur == k)) + ")",
                turFiltre == k, () =>
                {
                    b.Parametreler["tur"] = k;
                    b.Yenile();
                }));
        }

        var filtre = new WrapPanel();
        foreach (var el in new UIElement[] { tarihGirdi, gosterDugme, bugunDugme, Ui.Segment(turler) })
        {
            if (el is FrameworkElement fe) fe.Margin = new Thickness(0, 0, 10, 8);
            filtre.Children.Add(el);
        }

        // All four figures use the unfiltered list. The overdue card turns red only when at least
        // one job is overdue, and the animal count counts distinct animal ids.
        var ozet = Ui.DengeliIzgara(new UIElement[]
        {
            Ui.Istatistik("Yapılacak", Pp.N(tumIsler.Count(i => i.Durum == "yapilacak")), "liste", "mavi"),
            Ui.Istatistik("Yapılan", Pp.N(tumIsler.Count(i => i.Durum == "yapildi")), "onay", "yesil"),
            Ui.Istatistik("Geciken", Pp.N(tumIsler.Count(i => i.Durum == "geciken")), "uyari",
                tumIsler.Any(i => i.Durum == "geciken") ? "kirmizi" : "gri"),
            Ui.Istatistik("Hayvan", Pp.N(tumIsler.Select(i => i.Hayvan.Id).Distinct().Count()),
                "pati", "turuncu", Tr.TarihUzun(tarih)),
        }, minGenislik: 200);

        var satirlar = isler.Select(i =>
        {
            object? isDugme = null;
            // Action buttons appear only with permission, on today's date, for jobs not yet done
            // and not of quarantine type. Any other row keeps isDugme null, and the `!` below only
            // silences the nullability warning.
            if (yetki && bugunMu && i.Durum != "yapildi" && i.Tur != "karantina")
            {
                var yapildi = Ui.Buton(i.Tur == "gozlem" ? "Kontrol edildi" : "Uygulandı",
                    "basari", "onay", () =>
                    {
                        // An observation whose title starts with "Kuduz gözlemi bitti" opens the
                        // rabies observation record for editing instead of being completed here.
                        if (i.Tur == "gozlem" && i.Baslik.StartsWith("Kuduz gözlemi bitti", StringComparison.Ordinal))
                        {
                            Gezgin.Duzenle("kuduz_gozlem", i.KaynakId);
                            b.Yenile();
                            return;
                        }
                        // The change is announced and the page redrawn only when
                        // KayitIslemleri.Dene reports success.
                        if (KayitIslemleri.Dene(app, () => Pp.IsTamamla(app, i)))
                        {
                            KayitIslemleri.Duyur(i.Varlik, 0);
                            b.Yenile();
                        }
                    });
                var neden = Ui.Buton("Uygulanamadı", "hayalet", "kapat", () =>
                {
                    string? metin = Ileti.MetinIste("Neden uygulanamadı?", "Uygulanamadı",
                        ornek: "Örn. hayvan ilacı kustu, kafeste bulunamadı");
                    // A cancelled dialog or a blank reason records nothing.
                    if (string.IsNullOrWhiteSpace(metin)) return;
                    if (KayitIslemleri.Dene(app, () => Pp.IsUygulanamadi(app, i, metin)))
                    {
                        app.Bildir("bilgi", "Not düşüldü: " + i.Baslik);
                        b.Yenile();
                    }
                });
                isDugme = Ui.Yatay(6, yapildi, neden);
            }
            else if (i.Tur == "karantina" && bugunMu)
            {
                isDugme = Ui.Buton("Değerlendir", "ikincil", "goz", () => Gezgin.Ac("hayvan", i.Hayvan.Id));
            }
            object kafes = Ui.Kalin(i.KafesKod);
            object hayvan = Ui.Baglanti(Pp.HayvanAdi(i.Hayvan), () => Gezgin.Ac("hayvan", i.Hayvan.Id));
            // Every job type must have an entry in Pp.IsTurAdlari for this lookup to succeed.
            string tur = Pp.IsTurAdlari[i.Tur];
            // The cell order matches the six table columns defined below.
            return new object[]
            {
                kafes,
                hayvan,
                Ui.Rozet(tur, i.Tur switch
                {
                    "ilac" => "mavi", "asi" => "yesil", "gozlem" => "kirmizi", "karantina" => "mor", _ => "turuncu",
                }),
                Ui.IkiSatir(i.Baslik, i.Ayrinti, koyuSatir: i.Durum == "geciken" ? "DangerBrush" : null),
                Ui.Rozet(i.Durum == "yapildi" ? "Yapıldı" : i.Durum == "geciken" ? "Gecikti" : "Bekliyor",
                    i.Durum == "yapildi" ? "yesil" : i.Durum == "geciken" ? "kirmizi" : "sari"),
                isDugme!,
            };
        }).ToList();

        // satirRenk receives a row index into isler. It stays aligned with satirlar because both
        // are built from the same list in the same order.
        var tablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Kafes"), new TabloSutunu("Hayvan", Uzunluk: "1.3*"), new TabloSutunu("İş"),
            new TabloSutunu("Ayrıntı", Uzunluk: "2*"), new TabloSutunu("Durum"), new TabloSutunu(""),
        }, satirlar, bos: "Bu gün için tedavi ya da aşı işi yok.",
            satirRenk: satir => isler[satir].Durum == "geciken" ? "kirmizi" : null);

        // The PDF lists all of the day's jobs, whatever type filter is active.
        var yazdir = Ui.Buton("A4 çizelge (PDF)", "ikincil", "yazdir",
            () => Yazdir(app, tarih, tumIsler));

        var parcalar = new List<UIElement>
        {
            filtre, ozet,
            Ui.Kart(tablo, "İşler (" + Pp.N(isler.Count) + ")", yazdir),
        };
        // Inserting at index 1 places the notice between the filter bar and the summary.
        if (!bugunMu) parcalar.Insert(1, Ui.Uyari(
            "Geçmiş ya da gelecek gün görüntüleniyor: uygulama düğmeleri yalnız bugün için açılır.", "bilgi"));
        if (yetki && app.Kimlik.Izin("asi_uygulama", "yaz")) parcalar.Add(TopluAsiKarti(app, b));
        return Ui.Dikey(16, parcalar.ToArray());
    }

    /// <summary>
    /// Kampanya günü toplu aşı/parazit: seçilen hayvanlara uygulanır, lot boşsa FEFO düşer.
    /// </summary>
    private static UIElement TopluAsiKarti(Uygulama app, SayfaBaglami b)
    {
        // Options come from the asi_turu field of the asi_uygulama entity, and "dis_parazit" is
        // preselected.
        var asiTuru = Ui.Secim("Uygulama", app.Varlik("asi_uygulama").Alanlar["asi_turu"].Secenekler
            .Select(kv => new SecimOgesi(kv.Key, kv.Value)), "dis_parazit");
        // Only active stock items in the vaccine or antiparasitic categories are offered, sorted
        // by name.
        var urunler = app.Listele("stok_kart", new Kosul
        {
            ["kategori"] = new[] { "asi", "antiparaziter" }, ["aktif"] = 1,
        }, siralama: "ad ASC");
        // Each option's value is the item id formatted with Pp.Inv. The first antiparasitic item
        // is preselected, or nothing if there is none.
        var urun = Ui.Secim("Ürün (stok)", urunler.Select(u => new SecimOgesi(u.Id.ToString(Pp.Inv),
                M(u["ad"]) + " · " + Tr.SayiKisa(u["mevcut_stok"]) + " " + M(u["birim"]))),
            urunler.FirstOrDefault(u => M(u["kategori"]) == "antiparaziter")?.Id.ToString(Pp.Inv), "Stoktan düşmeden");
        var lot = Ui.Metin("Lot no", ipucu: "Boşsa FEFO");

        var barinak = app.Listele("hayvan", new Kosul { ["durum"] = Pp.BarinakDurumlari },
            "mevcut_kafes_id ASC");
        // Holds the ids of animals with an ongoing rabies observation. They only get a "Gözlemde"
        // badge and can still be selected.
        var gozlemde = app.Listele("kuduz_gozlem", new Kosul { ["sonuc"] = "devam" })
            .Select(g => g.Tam("hayvan_id")).ToHashSet();

        // Pairs each checkbox with its animal id. The list is filled while ToList builds the rows,
        // so it is complete before any button is clicked.
        var secim = new List<(CheckBox Kutu, long Id)>();
        var satirlar = barinak.Select(h =>
        {
            var kutu = new CheckBox { IsChecked = false };
            secim.Add((kutu, h.Id));
            return new object?[]
            {
                kutu,
                Pp.Ad(app, "kafes", h["mevcut_kafes_id"]),
                Pp.HayvanAdi(h),
                Pp.Secim(app, "hayvan", "tur", h["tur"]),
                gozlemde.Contains(h.Id) ? Ui.Rozet("Gözlemde", "kirmizi") : null,
            };
        }).ToList();

        var hepsi = Ui.Buton("Tümünü seç", "hayalet", "tik",
            () => secim.ForEach(s => s.Kutu.IsChecked = true));
        var uygula = Ui.Buton("Seçilenlere uygula", "ana", "kalkan", () =>
        {
            // IsChecked is a nullable bool, so the comparison with true skips unchecked boxes and
            // indeterminate ones.
            var idler = secim.Where(s => s.Kutu.IsChecked == true).Select(s => s.Id).ToList();
            if (idler.Count == 0) { app.Bildir("uyari", "Hayvan seçin."); return; }
            // The user must confirm before anything is written. The message states that each
            // animal gets its own record and one dose is taken from stock.
            if (!Ileti.Sor(Pp.N(idler.Count) + " hayvana " + app.Goster("asi_uygulama", "asi_turu", asiTuru.SeciliDeger) +
                " uygulanacak; her biri için ayrı kayıt açılır ve stoktan birer doz düşer. Devam edilsin mi?",
                "Toplu uygulama", "Uygula")) return;
            int sayi = 0;
            // sayi is assigned inside the lambda from Pp.TopluAsi's return value and is reported
            // only after success. With no type selected, "dis_parazit" is used.
            if (KayitIslemleri.Dene(app, () => sayi = Pp.TopluAsi(app, idler, asiTuru.SeciliDeger ?? "dis_parazit",
                    Cevir.Tam(urun.SeciliDeger), lot.Deger, Tr.Bugun())))
            {
                KayitIslemleri.Duyur("asi_uygulama", 0);
                app.Bildir("basari", Pp.N(sayi) + " uygulama kaydedildi.");
                b.Yenile();
            }
        });

        // The first column is fixed at width 34 for the checkbox. The other headings are plain
        // strings converted to TabloSutunu.
        var tablo = Ui.Tablo(new TabloSutunu[] { new TabloSutunu("", Uzunluk: "34"), "Kafes", "Hayvan", "Tür", "" }, satirlar,
            bos: "Bakımevinde hayvan yok.");
        return Ui.Kart(Ui.Dikey(10,
            Ui.Form((asiTuru, 4), (urun, 4), (lot, 4)),
            Ui.Yatay(8, hepsi, uygula),
            tablo),
            "Toplu aşı / parazit (kampanya günü)",
            ipucu: "Aynı ürün ve lot; kuduz gözlemindeki hayvanlara da uygulanabilir, operasyon değildir.");
    }

    private static void Yazdir(Uygulama app, string tarih, List<Pp.GunlukIs> isler)
    {
        // When the date string cannot be converted, the document date falls back to today.
        var yazici = BelgeServisi.Yazici(app, "Günlük tedavi ve aşı çizelgesi", Tr.TarihUzun(tarih),
            tarih: Cevir.Tarih(tarih) ?? DateTime.Today);
        yazici.TanimTablosu(new[]
        {
            ("Yapılacak", Pp.N(isler.Count(i => i.Durum == "yapilacak"))),
            ("Geciken", Pp.N(isler.Count(i => i.Durum == "geciken"))),
            ("Yapılan", Pp.N(isler.Count(i => i.Durum == "yapildi"))),
            ("Hayvan", Pp.N(isler.Select(i => i.Hayvan.Id).Distinct().Count())),
        });
        // Free text passes through BelgeBicim.Kacis before reaching the document. Pending jobs
        // print an empty box and the last column is left blank for handwritten entries.
        yazici.Tablo(new[] { "Kafes", "Hayvan", "İş", "Ayrıntı", "Durum", "Uygulayan / saat" },
            isler.Select(i => (IReadOnlyList<string>)new[]
            {
                i.KafesKod, BelgeBicim.Kacis(Pp.HayvanAdi(i.Hayvan)),
                Pp.IsTurAdlari[i.Tur] + "\n" + BelgeBicim.Kacis(i.Baslik),
                BelgeBicim.Kacis(i.Ayrinti),
                i.Durum == "yapildi" ? "Yapıldı" : i.Durum == "geciken" ? "GECİKTİ" : "□", "",
            }).ToList(), yukseklik: 22f);
        yazici.Not("Uygulanan her doz programda 'Uygulandı' ile işlenir; stok çıkışı son kullanma " +
            "tarihi en yakın lottan (FEFO) yapılır. Uygulanamayan işin nedenini yazın.");
        yazici.Imzalar("Hazırlayan tekniker", "Sorumlu veteriner hekim");
        // The file name carries the date string, so each day's schedule exports to its own name.
        DisaAktar.Pdf(app, yazici, "tedavi-cizelgesi-" + tarih);
    }
}
