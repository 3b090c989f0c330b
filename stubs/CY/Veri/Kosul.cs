// Stand-in for the CY framework (CY.Veri): the WHERE condition builder.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Collections;

namespace CY.Veri;

/// <summary>
/// Conditions ANDed together: ["kolon"] = v (equals), ["kolon op"] = v with op one of != &lt; &lt;= &gt; &gt;=,
/// an array value for IN / NOT IN, null for IS [NOT] NULL, and raw SQL parts. The tokens ":kullanici"
/// (signed-in user) and ":ay_basi" (first day of this month) are replaced when the SQL is built.
/// </summary>
public class Kosul : IEnumerable
{
    readonly List<(string? Anahtar, object? Deger, string? Ham)> _parcalar = new();

    public object? this[string anahtar]
    {
        get => _parcalar.LastOrDefault(p => p.Anahtar == anahtar).Deger;
        set { _parcalar.RemoveAll(p => p.Anahtar == anahtar); _parcalar.Add((anahtar, value, null)); }
    }

    public void Add(string anahtar, object? deger) => this[anahtar] = deger;
    /// <summary>A raw SQL part, ANDed as it is.</summary>
    public void Add(string hamSql) => _parcalar.Add((null, null, hamSql));
    public Kosul Ham(string hamSql) { Add(hamSql); return this; }

    public static Kosul Birlestir(Kosul? a, Kosul? b)
    {
        var k = new Kosul();
        if (a != null) k._parcalar.AddRange(a._parcalar);
        if (b != null) k._parcalar.AddRange(b._parcalar);
        return k;
    }
    public static Kosul operator +(Kosul? a, Kosul? b) => Birlestir(a, b);

    static readonly string[] Islecler = ["!=", "<=", ">=", "<", ">", "="];

    /// <summary>The WHERE text ("1=1" when empty); values go to p in order, for "?" placeholders.</summary>
    public string Sql(List<object?> p, long? kullaniciId)
    {
        var parcalar = new List<string>();
        foreach (var (anahtar, deger, ham) in _parcalar)
        {
            if (ham != null) { parcalar.Add("(" + ham + ")"); continue; }
            var a = anahtar!.Trim();
            string islec = "=";
            foreach (var i in Islecler)
                if (a.EndsWith(" " + i, StringComparison.Ordinal)) { islec = i; a = a[..^i.Length].Trim(); break; }
            var kolon = "`" + a.Replace("`", "") + "`";
            var d = Belirtec(deger, kullaniciId);
            if (d == null)
                parcalar.Add(kolon + (islec == "!=" ? " IS NOT NULL" : " IS NULL"));
            else if (d is IEnumerable liste and not string)
            {
                var ogeler = liste.Cast<object?>().Select(x => Belirtec(x, kullaniciId)).ToList();
                if (ogeler.Count == 0) { parcalar.Add(islec == "!=" ? "1=1" : "1=0"); continue; }
                p.AddRange(ogeler);
                parcalar.Add(kolon + (islec == "!=" ? " NOT IN (" : " IN (") + string.Join(",", ogeler.Select(_ => "?")) + ")");
            }
            else
            {
                p.Add(d);
                parcalar.Add(kolon + " " + (islec == "!=" ? "<>" : islec) + " ?");
            }
        }
        return parcalar.Count == 0 ? "1=1" : string.Join(" AND ", parcalar);
    }

    static object? Belirtec(object? d, long? kullaniciId) => d switch
    {
        ":kullanici" => kullaniciId ?? 0,
        ":ay_basi" => Saat.Bugun.ToString("yyyy-MM-01", System.Globalization.CultureInfo.InvariantCulture),
        _ => d,
    };

    public IEnumerator GetEnumerator() => _parcalar.GetEnumerator();
}
