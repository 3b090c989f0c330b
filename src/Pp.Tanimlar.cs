/*
 * Holds shared definitions for shelter work: code-to-label tables, fixed code orders, and records
 * that carry daily tasks, stays, period statistics, costs, application scores, lots and payment
 * previews. It also holds small helpers that turn stored values into an age, a distance, a map or
 * chat link, a breed check and a response target. Helpers that take an Uygulama read sector
 * settings on every call and cache nothing, so a changed setting applies on the next call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Veri;

namespace PatiPusula
{
    public static partial class Pp
    {
        /// <summary>
        /// Keys are stored task-type codes and values are Turkish display labels; ordinal
        /// comparison means a lookup must match the code's exact case.
        /// </summary>
        public static readonly Dictionary<string, string> IsTurAdlari = new Dictionary<string, string>(StringComparer.Ordinal)
        { ["ilac"] = "İlaç", ["asi"] = "Aşı / parazit", ["postop"] = "Post-op kontrol", ["dikis"] = "Dikiş alma", ["kontrol"] = "Kontrol muayenesi", ["karantina"] = "Karantina bitişi", ["gozlem"] = "Kuduz gözlemi" };

        public static readonly string[] BarinakDurumlari = new[] { "karantina", "tedavide", "kuduz_gozlemde", "barinakta", "sahiplendirmeye_hazir", "rezerve" };

        /// <summary>
        /// The array fixes the display order of species codes, and its entries are the keys of
        /// TurAdlari.
        /// </summary>
        public static readonly string[] TurSirasi = new[] { "kopek", "kedi", "diger" };
        /// <summary>
        /// The array fixes the order of sex codes, and its entries match the keys of
        /// CinsiyetAdlari.
        /// </summary>
        public static readonly string[] CinsiyetSirasi = new[] { "disi", "erkek", "bilinmiyor" };
        public static readonly Dictionary<string, string> TurAdlari = new Dictionary<string, string>(StringComparer.Ordinal) { ["kopek"] = "Köpek", ["kedi"] = "Kedi", ["diger"] = "Diğer" };
        public static readonly Dictionary<string, string> CinsiyetAdlari = new Dictionary<string, string>(StringComparer.Ordinal) { ["disi"] = "Dişi", ["erkek"] = "Erkek", ["bilinmiyor"] = "Bilinmiyor" };
        public static readonly string[] KarantinaKafesleri = new[] { "karantina", "izolasyon", "kuduz_gozlem" };
        public static readonly string[] AcikIhbar = new[] { "yeni", "atandi", "yolda" };
        public static readonly string[] GirisHareketleri = new[] { "satin_alma_giris", "bagis_giris", "iade" };
        public static readonly string[] CikisHareketleri = new[] { "kullanim_cikis", "fire_imha" };
        public static readonly string[] AcikBasvuru = new[] { "yeni", "on_gorusme", "ev_ziyareti", "onaylandi" };

        public sealed record GunlukIs(string Tur, Kayit Hayvan, string KafesKod, string Baslik, string Ayrinti, string Durum, string Varlik, long KaynakId, long KalemId = 0);

        /// <summary>Bir konaklama: kabul ile (varsa) onu kapatan çıkış; Cikis null ise konaklama açıktır.</summary>
        public sealed record Konaklama(long HayvanId, string Tur, string Cinsiyet, string Giris, string Cikis, string GirisTuru, string CikisTuru, long KafesId, bool Tekrar);

        /// <summary>Dönem istatistiği: tür × cinsiyet bazında mevcut/giriş/çıkış ve dönem sayaçları.</summary>
        public sealed class DonemIstatistigi
        {
            public string Bas { get; set; }
            public string Bit { get; set; }
            public long TesisId { get; set; }
            /// <summary>
            /// Each breakdown is keyed by a (species, sex) pair, and pairs never added simply add
            /// nothing to the sums.
            /// </summary>
            public Dictionary<(string Tur, string Cinsiyet), long> BasMevcut { get; } = new();
            public Dictionary<(string Tur, string Cinsiyet), long> Giris { get; } = new();
            public Dictionary<(string Tur, string Cinsiyet), long> Cikis { get; } = new();
            public Dictionary<(string Tur, string Cinsiyet), long> SonMevcut { get; } = new();
            public Dictionary<(string Tur, string Cinsiyet), long> Kisirlastirma { get; } = new();
            public Dictionary<string, long> GirisTurleri { get; } = new(StringComparer.Ordinal);
            public Dictionary<string, long> CikisTurleri { get; } = new(StringComparer.Ordinal);
            public Dictionary<string, long> AsiDozlari { get; } = new(StringComparer.Ordinal);
            public long TekrarGiris { get; set; }
            public long Ilk30Olum { get; set; }
            public long Olum { get; set; }
            public long Otanazi { get; set; }
            public long Sahiplendirme { get; set; }
            public long IhbarSayisi { get; set; }
            public long IhbarTamamlanan { get; set; }
            /// <summary>
            /// Adds every value in a breakdown, so an empty dictionary gives 0; Tutarli relies on
            /// this, e.g. 10 at start + 5 in − 3 out equals 12 at end.
            /// </summary>
            public long Toplam<TK>(Dictionary<TK, long> d) => d.Values.Sum();
            /// <summary>Dönem başı + giriş − çıkış = dönem sonu.</summary>
            public bool Tutarli => Toplam(BasMevcut) + Toplam(Giris) - Toplam(Cikis) == Toplam(SonMevcut);
            /// <summary>Dönem girişlerinden 30 gün içinde ölen ya da ötanazi yapılanların yüzdesi.</summary>
            public decimal Ilk30OlumOrani => Oran(Ilk30Olum, Toplam(Giris), 1);
        }

        /// <summary>Maliyet özeti: kategori bazında stok gideri, hakediş, hayvan-gün ve hayvan-gün başına maliyet.</summary>
        public sealed record MaliyetOzeti(Dictionary<string, decimal> Kategori, decimal StokToplam, decimal Hakedis, long HayvanGun, decimal Gunluk, decimal BagisDegeri);

        /// <summary>Başvuru puanı: toplam, sınıf, ret önerisi ve kriter dökümü.</summary>
        public sealed record Puan(int Toplam, string Sinif, bool RetOnerisi, List<(string Ad, int Puan, int Maks)> Dokum);

        /// <summary>Bir lotun bakiyesi; lot ya da SKT yoksa boş metin.</summary>
        public sealed record Lot(string LotNo, string Skt, decimal Kalan);

        /// <summary>
        /// Formatting numbers with the invariant culture keeps a dot as the decimal separator in
        /// links whatever the machine's locale.
        /// </summary>
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Doğum tarihinden bu yana geçen tam yıl.</summary>
        public static int? Yas(object dogum)
        {
            // An unparsable or empty birth date yields null, not an age.
            DateTime? t = Cevir.Tarih(M(dogum));
            if (t == null) return null;
            DateTime bugun = Saat.Bugun;
            int yas = bugun.Year - t.Value.Year;
            // If this year's birthday has not yet come, one year is taken off, e.g. a year
            // difference of 14 with the birthday still a day away gives 13.
            if (bugun < t.Value.AddYears(yas)) yas--;
            // A birth date in the future would give a negative age, so it is clamped to 0.
            return Math.Max(0, yas);
        }

        /// <summary>İki konum arasındaki yaklaşık mesafe (km, küresel yarıçap esaslı).</summary>
        public static double MesafeKm(double enlem1, double boylam1, double enlem2, double boylam2)
        {
            static double Rad(double d) => d * Math.PI / 180.0;
            double dEnlem = Rad(enlem2 - enlem1), dBoylam = Rad(boylam2 - boylam1);
            // This is the haversine term: identical points give a = 0 and a distance of 0.
            double a = Math.Pow(Math.Sin(dEnlem / 2), 2) + Math.Cos(Rad(enlem1)) * Math.Cos(Rad(enlem2)) * Math.Pow(Math.Sin(dBoylam / 2), 2);
            // 6371 km is the mean Earth radius; Math.Min keeps the Asin argument at most 1 when
            // rounding pushes the square root just past it.
            return 2 * 6371.0 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>
        /// Both parts must be non-empty, and the pair (0, 0) counts as no location, so unfilled
        /// coordinates stored as zero are not shown as a point.
        /// </summary>
        public static bool KonumVar(object enlem, object boylam)
            => M(enlem).Length > 0 && M(boylam).Length > 0 && !(Cevir.Ondalik(enlem) == 0m && Cevir.Ondalik(boylam) == 0m);

        /// <summary>Tarayıcıda haritada göstermek için bağlantı (anahtarsız).</summary>
        public static string HaritaBaglantisi(object enlem, object boylam)
            => "https://www.openstreetmap.org/?mlat=" + Cevir.Ondalik(enlem).ToString("0.######", Inv) + "&mlon=" + Cevir.Ondalik(boylam).ToString("0.######", Inv) + "#map=17/" + Cevir.Ondalik(enlem).ToString("0.######", Inv) + "/" + Cevir.Ondalik(boylam).ToString("0.######", Inv);

        /// <summary>Günle ölçülen ayar; negatif değer sıfıra çekilir.</summary>
        public static int AyarGun(Uygulama app, string anahtar, int varsayilan)
            => (int)Math.Max(0, app.SektorAyarTam(anahtar, varsayilan));

        /// <summary>Sahiplendirmede istenmeyen ırk listesi (virgülle).</summary>
        public static List<string> YasakliIrklar(Uygulama app)
            => app.SektorAyarMetin("yasakli_irklar", "Pit Bull Terrier, Japanese Tosa, Dogo Argentino, Fila Brasileiro")
              .Split(new[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        /// <summary>
        /// Returns true when any configured breed, lowercased by the same Turkish rules, appears
        /// anywhere in the animal's breed text, so a cross whose text contains a listed name also
        /// matches.
        /// </summary>
        public static bool YasakliIrk(Uygulama app, object irk)
        {
            string irkMetni = Tr.TrKucuk(M(irk));
            // An empty breed text is never banned, even if the list holds an empty-looking entry.
            return irkMetni.Length > 0 && YasakliIrklar(app).Any(y => irkMetni.Contains(Tr.TrKucuk(y), StringComparison.Ordinal));
        }

        /// <summary>Aciliyete göre hedef dakika (ayardan).</summary>
        public static long HedefDakika(Uygulama app, string aciliyet)
            => aciliyet == "acil" ? app.SektorAyarTam("acil_hedef_dk", 120) : aciliyet == "yuksek" ? app.SektorAyarTam("yuksek_hedef_dk", 360) : app.SektorAyarTam("normal_hedef_dk", 1440);

        /// <summary>
        /// Hayvan is nullable, so a query can carry a valid number with no matching animal.
        /// </summary>
        public sealed record CipSorgusu(bool Gecerli, string Numara, Kayit? Hayvan, string Uyari);

        /// <summary>WhatsApp paylaşım bağlantısı (telefon ülke koduyla rakam).</summary>
        public static string WhatsApp(object tel, string metin)
        {
            // Only digits are kept, so spaces, dashes and brackets in the stored phone are
            // dropped.
            string rakam = new(M(tel).Where(char.IsDigit).ToArray());
            // A leading trunk 0 is replaced by country code 90, e.g. 0 followed by ten digits
            // becomes 90 followed by the same ten; a number without 90 gets it prepended.
            if (rakam.StartsWith('0')) rakam = "90" + rakam[1..];
            else if (!rakam.StartsWith("90", StringComparison.Ordinal)) rakam = "90" + rakam;
            // The message is escaped with Uri.EscapeDataString so spaces, ampersands and Turkish
            // letters survive in the query string.
            return "https://wa.me/" + rakam + "?text=" + Uri.EscapeDataString(metin);
        }

        public sealed record HakedisSatiri(Kayit Operasyon, Kayit Hayvan, bool KotaAsimi, bool Mukerrer, bool Olum, bool Dahil);
        /// <summary>
        /// KotaAsimi and OlumHaric here are counts over all rows, unlike the per-row flags of
        /// HakedisSatiri.
        /// </summary>
        public sealed record HakedisOnizleme(Kayit Klinik, string Donem, List<HakedisSatiri> Satirlar, decimal AraToplam, decimal KdvOrani, decimal Kdv, decimal GenelToplam, int KotaAsimi, int OlumHaric);
    }
}
