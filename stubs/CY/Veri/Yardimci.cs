// Stand-in for the CY framework (CY.Veri): Turkish formatting, value conversion, the clock, extension
// helpers, sample values and the behaviour-test registry.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Globalization;

namespace CY.Veri;

/// <summary>Turkish dates and numbers. Stored dates are "yyyy-MM-dd", timestamps "yyyy-MM-dd HH:mm:ss".</summary>
public static class Tr
{
    public static readonly CultureInfo Kultur = CultureInfo.GetCultureInfo("tr-TR");

    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>"dd.MM.yyyy"; "" when empty or unreadable.</summary>
    public static string TarihBicim(object? tarih) => Cevir.Tarih(Cevir.Metin(tarih))?.ToString("dd.MM.yyyy", Kultur) ?? "";
    /// <summary>"dd.MM.yyyy HH:mm"; "" when empty or unreadable.</summary>
    public static string TarihSaatBicim(object? tarih) => Cevir.Tarih(Cevir.Metin(tarih))?.ToString("dd.MM.yyyy HH:mm", Kultur) ?? "";

    /// <summary>Adds n days ("day"), months ("month") or years ("year"); "" for an unreadable date.</summary>
    public static string TarihEkle(string tarih, int n, string birim)
    {
        var t = Cevir.Tarih(tarih);
        if (t == null) return "";
        var s = birim switch { "month" => t.Value.AddMonths(n), "year" => t.Value.AddYears(n), _ => t.Value.AddDays(n) };
        return s.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>A number with up to basamak decimals, Turkish separators, no trailing zeros ("1.234,5").</summary>
    public static string SayiKisa(object? sayi, int basamak = 2)
        => Cevir.Ondalik(sayi).ToString("#,0." + new string('#', Math.Max(0, basamak)), Kultur);

    public static string AyAdi(int ay) => Kultur.DateTimeFormat.GetMonthName(ay);

    /// <summary>"1 Mart 2026", with the weekday ("1 Mart 2026 Pazar") when gunAdi.</summary>
    public static string TarihUzun(object? tarih, bool gunAdi = false)
        => Cevir.Tarih(Cevir.Metin(tarih))?.ToString(gunAdi ? "d MMMM yyyy dddd" : "d MMMM yyyy", Kultur) ?? "";

    /// <summary>Money: "3.360,00 ₺".</summary>
    public static string ParaBicim(object? tutar) => Cevir.Ondalik(tutar).ToString("#,0.00", Kultur) + " ₺";

    /// <summary>A Turkish phone number as "0532 123 45 67"; other input as it is.</summary>
    public static string TelefonBicim(string? tel)
    {
        var r = new string((tel ?? "").Where(char.IsAsciiDigit).ToArray());
        if (r.Length == 12 && r.StartsWith("90")) r = r[2..];
        if (r.Length == 10) r = "0" + r;
        return r.Length == 11 && r[0] == '0' ? $"{r[..4]} {r[4..7]} {r[7..9]} {r[9..]}" : (tel ?? "").Trim();
    }

    static readonly string[] Birler = ["", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz"];
    static readonly string[] Onlar = ["", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan"];
    static readonly string[] Binler = ["", "bin", "milyon", "milyar", "trilyon"];

    /// <summary>An amount in Turkish words: "üçbinüçyüzaltmış Türk lirası elli kuruş".</summary>
    public static string Yaziyla(decimal tutar)
    {
        tutar = Math.Round(Math.Abs(tutar), 2, MidpointRounding.AwayFromZero);
        long lira = (long)Math.Floor(tutar); int kurus = (int)((tutar - lira) * 100);
        var metin = (lira == 0 ? "sıfır" : Sayi(lira)) + " Türk lirası";
        return kurus > 0 ? metin + " " + Sayi(kurus) + " kuruş" : metin;
    }

    static string Sayi(long n)
    {
        var parcalar = new List<string>();
        for (int i = 0; n > 0; i++, n /= 1000)
        {
            int u = (int)(n % 1000);
            if (u == 0) continue;
            var y = u / 100 == 0 ? "" : (u / 100 == 1 ? "" : Birler[u / 100]) + "yüz";
            var uc = y + Onlar[u / 10 % 10] + Birler[u % 10];
            parcalar.Insert(0, (i == 1 && u == 1 ? "" : uc) + Binler[i]);
        }
        return string.Concat(parcalar);
    }

    /// <summary>HTML-escaped text.</summary>
    public static string H(string? metin) => System.Net.WebUtility.HtmlEncode(metin ?? "");

    /// <summary>Text cut to n characters with "…".</summary>
    public static string Kisalt(string? metin, int n) { var s = metin ?? ""; return s.Length <= n ? s : s[..Math.Max(0, n - 1)] + "…"; }

    /// <summary>Turkish identity number check: 11 digits, no leading zero, both check digits.</summary>
    public static bool TcknGecerli(string? tckn)
    {
        var s = (tckn ?? "").Trim();
        if (s.Length != 11 || !s.All(char.IsAsciiDigit) || s[0] == '0') return false;
        var d = s.Select(c => c - '0').ToArray();
        int tek = d[0] + d[2] + d[4] + d[6] + d[8], cift = d[1] + d[3] + d[5] + d[7];
        int on = ((tek * 7 - cift) % 10 + 10) % 10;
        return d[9] == on && d[10] == d.Take(10).Sum() % 10;
    }

    public static string TrKucuk(string? metin) => (metin ?? "").ToLower(Kultur);

    /// <summary>User input "40,12" or "40.12" as a decimal; null when empty or unreadable.</summary>
    public static decimal? SayiCoz(string? metin)
    {
        var s = (metin ?? "").Trim().Replace(" ", "");
        if (s.Length == 0) return null;
        if (s.Contains(',')) s = s.Replace(".", "").Replace(',', '.');
        return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var x) ? x : null;
    }
}

/// <summary>Value conversion for values read from records and SQL (long, double, string, null).</summary>
public static class Cevir
{
    public static long Tam(object? d) => d switch
    {
        null => 0,
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        double x => (long)Math.Round(x),
        decimal m => (long)Math.Round(m),
        string s => long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var x) ? x
                    : decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var m) ? (long)Math.Round(m) : 0,
        IConvertible c => Convert.ToInt64(c, CultureInfo.InvariantCulture),
        _ => 0,
    };

    public static decimal Ondalik(object? d) => d switch
    {
        null => 0,
        decimal m => m,
        double x => double.IsFinite(x) ? Convert.ToDecimal(x) : 0,
        float f => Convert.ToDecimal(f),
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        string s => Tr.SayiCoz(s) ?? 0,
        IConvertible c => Convert.ToDecimal(c, CultureInfo.InvariantCulture),
        _ => 0,
    };

    public static double Double(object? d) => (double)Ondalik(d);

    /// <summary>Invariant text of a value; "" for null.</summary>
    public static string Metin(object? d) => d switch
    {
        null => "",
        string s => s,
        double x => x.ToString("0.############", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => d.ToString() ?? "",
    };

    public static bool Bool(object? d) => d switch
    {
        null => false,
        bool b => b,
        string s => s.Trim() is "1" or "true" or "True" or "evet" || (Tr.SayiCoz(s) ?? 0) != 0,
        _ => Ondalik(d) != 0,
    };

    static readonly string[] Bicimler = ["yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy"];

    /// <summary>Reads "yyyy-MM-dd", "yyyy-MM-dd HH:mm[:ss]" and "dd.MM.yyyy"; null otherwise.</summary>
    public static DateTime? Tarih(string? metin)
        => DateTime.TryParseExact((metin ?? "").Trim(), Bicimler, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : null;
}

/// <summary>The clock.</summary>
public static class Saat
{
    public static DateTime Simdi => DateTime.Now;
    public static DateTime Bugun => DateTime.Today;
}

/// <summary>Extension helpers, imported with "global using static".</summary>
public static class Araclar
{
    public static string TarihEkle(this string tarih, int n, string birim) => Tr.TarihEkle(tarih, n, birim);

    /// <summary>Days from a to b (b − a); 0 when either is unreadable.</summary>
    public static int GunFarki(this string a, string b)
        => Cevir.Tarih(a) is { } x && Cevir.Tarih(b) is { } y ? (int)(y.Date - x.Date).TotalDays : 0;

    public static string SayiKisa(this decimal d, int basamak) => Tr.SayiKisa(d, basamak);
}

/// <summary>Sample values for tests and sample data.</summary>
public static class Demo
{
    /// <summary>A random Turkish identity number that passes the check digits.</summary>
    public static string Tckn()
    {
        var d = new int[11];
        d[0] = Random.Shared.Next(1, 10);
        for (int i = 1; i < 9; i++) d[i] = Random.Shared.Next(10);
        int tek = d[0] + d[2] + d[4] + d[6] + d[8], cift = d[1] + d[3] + d[5] + d[7];
        d[9] = ((tek * 7 - cift) % 10 + 10) % 10;
        d[10] = d.Take(10).Sum() % 10;
        return string.Concat(d);
    }
}

/// <summary>The behaviour-test registry: a sector registers named cases, the headless run runs them.</summary>
public class Davranis
{
    public List<(string Ad, Action<Uygulama> Govde)> Testler { get; } = new();
    public void Test(string ad, Action<Uygulama> govde) => Testler.Add((ad, govde));
}
