// Stand-in for the CY framework (CY.Veri): a record, the framework's errors and the save options.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Collections;

namespace CY.Veri;

/// <summary>One record or row: field name → value (long, double, string or null from the database).</summary>
public class Kayit : IEnumerable<KeyValuePair<string, object?>>
{
    readonly Dictionary<string, object?> _d = new(StringComparer.Ordinal);

    /// <summary>A missing field reads as null; setting null keeps the field with a null value.</summary>
    public object? this[string alan]
    {
        get => _d.TryGetValue(alan, out var v) ? v : null;
        set => _d[alan] = value;
    }

    public long Id => Tam("id");
    public int Count => _d.Count;
    public bool Icerir(string alan) => _d.ContainsKey(alan);
    public IEnumerable<string> Alanlar => _d.Keys;

    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public bool Bool(string alan) => Cevir.Bool(this[alan]);
    public decimal? OndalikVeyaNull(string alan) => Cevir.Metin(this[alan]).Trim().Length == 0 ? null : Cevir.Ondalik(this[alan]);

    /// <summary>A copy of every field, id included.</summary>
    public Kayit Kopya()
    {
        var k = new Kayit();
        foreach (var (a, v) in _d) k._d[a] = v;
        return k;
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _d.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>An error the user is meant to read; every refusal of the framework is one.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>A refusal tied to fields: field → message.</summary>
public class DogrulamaHatasi : Hata
{
    public DogrulamaHatasi(string alan, string mesaj) : this(new Dictionary<string, string> { [alan] = mesaj }) { }
    public DogrulamaHatasi(Dictionary<string, string> hatalar) : base(string.Join(" ", hatalar.Values)) { Hatalar = hatalar; }
    public Dictionary<string, string> Hatalar { get; }
}

/// <summary>Save options. Denetim = access control (role and row checks); Sessiz = no broadcast or audit row.</summary>
public class KaydetSecenek
{
    public bool Sessiz { get; set; }
    public bool Denetim { get; set; } = true;
    /// <summary>An internal save: quiet and without access control (hooks still run).</summary>
    public static KaydetSecenek SessizSecenek => new() { Sessiz = true, Denetim = false };
}
