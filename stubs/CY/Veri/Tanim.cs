// Stand-in for the CY framework (CY.Veri): how a sector declares its tables, fields, hooks, roles and settings.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using CY.Arayuz;

namespace CY.Veri;

/// <summary>Field kinds; each maps to one SQLite column type.</summary>
public enum AlanTuru { Metin, UzunMetin, Tarih, TarihSaat, Ay, Tam, Ondalik, Bool, Secim, Baglanti, Kullanici, Dosya }

/// <summary>A program's definition: its tables, hooks, roles, settings and behaviour tests.</summary>
public abstract partial class Sektor
{
    public string Ad { get; protected set; } = "";
    public Dictionary<string, Varlik> Varliklar { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, Denetim> Roller { get; } = new(StringComparer.Ordinal);
    /// <summary>Setting defaults, stored under their full key (sector settings as "sektor_" + key).</summary>
    public Dictionary<string, Madde> Ayarlar { get; } = new(StringComparer.Ordinal);

    protected Varlik Tablo(string ad, string baslik, params string[] gorunum)
    {
        var v = new Varlik(ad, baslik) { Gorunum = gorunum };
        Varliklar[ad] = v;
        return v;
    }

    /// <summary>Registers the hooks (gates) of a table.</summary>
    protected Kapi Kapi(string varlik,
        Func<Kayit, Kayit?, Uygulama, Kayit>? once = null,
        Action<Kayit, Kayit?, Uygulama>? sonra = null,
        Action<Kayit, Uygulama>? silOnce = null,
        Action<Kayit, Uygulama>? silSonra = null,
        Func<Uygulama, Kosul?>? listeKosul = null,
        Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>? onceKalemli = null)
    {
        var k = Varliklar[varlik].Kapi;
        if (once != null) k.Once = (a, b, app, _) => once(a, b, app);
        if (onceKalemli != null) k.Once = onceKalemli;
        k.Sonra = sonra ?? k.Sonra;
        k.SilOnce = silOnce ?? k.SilOnce;
        k.SilSonra = silSonra ?? k.SilSonra;
        k.ListeKosul = listeKosul ?? k.ListeKosul;
        return k;
    }

    protected Denetim Rol(string kod, string baslik) => Roller[kod] = new Denetim(kod, baslik);

    /// <summary>A sector setting; read with SektorAyar*(anahtar, ..) and stored as "sektor_" + anahtar.</summary>
    protected void SektorAyar(string anahtar, string varsayilan, string baslik) => Ayar("sektor_" + anahtar, varsayilan, baslik);

    protected void Ayar(string anahtar, string varsayilan, string baslik) => Ayarlar[anahtar] = new Madde(anahtar, varsayilan, baslik);

    /// <summary>Registers the behaviour tests; the headless run (--test) calls it.</summary>
    public virtual void Testler(Davranis d) { }

    /// <summary>Fills an empty database with sample data; the window offers it, it never runs unasked.</summary>
    public Action<Uygulama>? OrnekVeri { get; protected set; }
}

/// <summary>One table: its fields in display order, its hooks and how a record is named.</summary>
public sealed class Varlik
{
    public Varlik(string ad, string baslik) { Ad = ad; Baslik = baslik; }
    public string Ad { get; }
    public string Baslik { get; }
    /// <summary>Fields joined (non-empty, with a space) to name a record.</summary>
    public string[] Gorunum { get; set; } = [];
    /// <summary>Default list order, "column ASC|DESC".</summary>
    public string? Siralama { get; set; }
    public AlanListesi Alanlar { get; } = new();
    public Kapi Kapi { get; } = new();
    /// <summary>The line table ("x_kalem", foreign key "x_id"), when the table has lines.</summary>
    public string? KalemVarligi { get; set; }

    Alan Ekle(string ad, string baslik, AlanTuru tur) { var a = new Alan(ad, baslik, tur); Alanlar.Ekle(a); return a; }
    public Alan Metin(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.Metin);
    public Alan UzunMetin(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.UzunMetin);
    public Alan Tarih(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.Tarih);
    public Alan TarihSaat(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.TarihSaat);
    public Alan Ay(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.Ay);
    public Alan Tam(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.Tam);
    public Alan Ondalik(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.Ondalik);
    /// <summary>A 0/1 flag; new records get 0.</summary>
    public Alan Bool(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.Bool).Varsayilan(0);
    public Alan Dosya(string ad, string baslik) => Ekle(ad, baslik, AlanTuru.Dosya);
    /// <summary>A link to another table's id.</summary>
    public Alan Bag(string ad, string baslik, string hedef) { var a = Ekle(ad, baslik, AlanTuru.Baglanti); a.Hedef = hedef; return a; }
    /// <summary>A link to a user (sistem_kullanici).</summary>
    public Alan Kullanici(string ad, string baslik) { var a = Ekle(ad, baslik, AlanTuru.Kullanici); a.Hedef = "sistem_kullanici"; return a; }
    /// <summary>An option field: (code, Turkish label, badge colour), in display order.</summary>
    public Alan Secim(string ad, string baslik, params (string Kod, string Etiket, BadgeSinifi Renk)[] secenekler)
    {
        var a = Ekle(ad, baslik, AlanTuru.Secim);
        foreach (var s in secenekler) a.Secenek(s.Kod, s.Etiket, s.Renk);
        return a;
    }
}

/// <summary>Fields by name, in declaration order.</summary>
public sealed class AlanListesi : IEnumerable<Alan>
{
    readonly List<Alan> _sira = new();
    readonly Dictionary<string, Alan> _ad = new(StringComparer.Ordinal);
    public Alan this[string ad] => _ad.TryGetValue(ad, out var a) ? a : throw new Hata("Alan tanımlı değil: " + ad);
    public bool Var(string ad) => _ad.ContainsKey(ad);
    internal void Ekle(Alan a) { _sira.Add(a); _ad[a.Ad] = a; }
    public IEnumerator<Alan> GetEnumerator() => _sira.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A field definition; also the home of the date parser.</summary>
public sealed class Alan
{
    public Alan(string ad, string baslik, AlanTuru tur) { Ad = ad; Baslik = baslik; Tur = tur; }
    public string Ad { get; }
    public string Baslik { get; }
    public AlanTuru Tur { get; }
    /// <summary>Target table of a link field.</summary>
    public string? Hedef { get; set; }
    readonly List<KeyValuePair<string, string>> _secenekler = new();
    /// <summary>(code, label) in display order.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> Secenekler => _secenekler;
    public Dictionary<string, BadgeSinifi> Renkler { get; } = new(StringComparer.Ordinal);
    /// <summary>Default on insert: a value, or ":kullanici" (the signed-in user), ":bugun", ":simdi".</summary>
    public object? VarsayilanDeger { get; private set; }
    /// <summary>Auto-number prefix: values read "prefix-yyyy-00001".</summary>
    public string? NumaraOnek { get; private set; }
    /// <summary>Computed on every save, after the before-save hook.</summary>
    public Func<Kayit, object?>? Hesap { get; private set; }
    /// <summary>Header total: the sum of this field over the lines.</summary>
    public string? KalemToplami { get; private set; }

    public Alan Secenek(string kod, string etiket, BadgeSinifi renk = BadgeSinifi.Gri)
    { _secenekler.Add(new(kod, etiket)); Renkler[kod] = renk; return this; }
    public Alan Varsayilan(object? deger) { VarsayilanDeger = deger; return this; }
    public Alan Numara(string onek) { NumaraOnek = onek; return this; }
    public Alan Formul(Func<Kayit, object?> hesap) { Hesap = hesap; return this; }
    public Alan Toplam(string kalemAlani) { KalemToplami = kalemAlani; return this; }

    public string? Etiket(string kod) => _secenekler.FirstOrDefault(s => s.Key == kod).Value;

    /// <summary>User or URL date input ("yyyy-MM-dd", "dd.MM.yyyy", a timestamp) as "yyyy-MM-dd"; null if unreadable.</summary>
    public static string? TarihCoz(string? metin)
    {
        var t = Cevir.Tarih(metin?.Trim());
        return t?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }
}

/// <summary>The hooks of one table: before/after save, before/after delete, and its row scope.</summary>
public sealed class Kapi
{
    /// <summary>Before save: (record merged with the stored one, stored record or null, app, lines or null) → record to write.</summary>
    public Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>? Once { get; set; }
    public Action<Kayit, Kayit?, Uygulama>? Sonra { get; set; }
    public Action<Kayit, Uygulama>? SilOnce { get; set; }
    public Action<Kayit, Uygulama>? SilSonra { get; set; }
    /// <summary>Rows the signed-in user may see; null means all.</summary>
    public Func<Uygulama, Kosul?>? ListeKosul { get; set; }
}

/// <summary>A role's permissions: tables it may read ("oku") and write ("yaz"; writing implies reading).</summary>
public sealed class Denetim
{
    public Denetim(string kod, string baslik) { Kod = kod; Baslik = baslik; }
    public string Kod { get; }
    public string Baslik { get; }
    public HashSet<string> Okur { get; } = new(StringComparer.Ordinal);
    public HashSet<string> Yazar { get; } = new(StringComparer.Ordinal);
    public Denetim Oku(params string[] varliklar) { Okur.UnionWith(varliklar); return this; }
    public Denetim Yaz(params string[] varliklar) { Yazar.UnionWith(varliklar); Okur.UnionWith(varliklar); return this; }
    public bool Izin(string varlik, string islem) => islem == "oku" ? Okur.Contains(varlik) : Yazar.Contains(varlik);
}

/// <summary>A setting with its default and label.</summary>
public sealed record Madde(string Anahtar, string Varsayilan, string Baslik);
