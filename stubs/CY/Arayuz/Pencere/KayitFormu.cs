// Stand-in for the CY framework (CY.Arayuz): the form of a record — an input for each field of its table, the lines
// of a table that has them, and the save with its refusals shown at their fields.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>The form of one record (a new one when id is null), for the record screen and the record dialogs.</summary>
internal sealed class KayitFormu
{
    readonly Uygulama _app;
    readonly Varlik _v;
    readonly long? _id;
    readonly List<AlanKutusu> _kutular;
    readonly KalemTablosu? _kalemler;

    /// <summary>
    /// degerler: the stored record, or a new record's values by field name (the other fields start at their defaults);
    /// duzenlenir: false shows the values only.
    /// </summary>
    public KayitFormu(Uygulama app, string varlik, long? id, Kayit degerler, bool duzenlenir)
    {
        _app = app;
        _v = app.Varlik(varlik);
        _id = id;
        var secenekler = new Secenekler(app);
        var ilk = id is null ? Varsayilanli(_v, degerler) : degerler;
        _kutular = _v.Alanlar.Select(a => new AlanKutusu(app, secenekler, varlik, a, ilk[a.Ad], duzenlenir, etiketli: true)).ToList();
        var form = Ui.Form(_kutular.Select(k => ((UIElement)k, Genislik(k.Alan.Tur))).ToArray());
        if (_v.KalemVarligi is { } kv)
        {
            _kalemler = new KalemTablosu(app, secenekler, app.Varlik(kv), varlik + "_id", id is { } x ? app.Kalemler(varlik, x) : [], duzenlenir);
            Gorunum = Ui.Dikey(8, form, Ui.Bolum("Kalemler", _kalemler.Gorunum));
        }
        else Gorunum = form;
    }

    public UIElement Gorunum { get; }

    /// <summary>
    /// Saves through app.Kaydet (with the lines when the table has them) and tells open screens (KayitIslemleri.Duyur).
    /// Returns the record's id, or null when it was refused: unreadable inputs and the fields of a DogrulamaHatasi get
    /// their message under them, other refusals a message box.
    /// </summary>
    public long? Kaydet()
    {
        AlanKutusu? okunamayan = null;
        foreach (var k in _kutular.Concat(_kalemler?.Kutular ?? []))
        {
            var sorun = k.Sorun;
            k.HataGoster(sorun);
            if (sorun is not null) okunamayan ??= k;
        }
        if (okunamayan is not null)
        {
            okunamayan.BringIntoView();
            return null;
        }
        try
        {
            var veri = new Kayit();
            foreach (var k in _kutular.Where(k => k.Yazilir)) veri[k.Alan.Ad] = k.Oku();
            var id = _app.Kaydet(_v.Ad, veri, _id, _kalemler?.Kalemler());
            KayitIslemleri.Duyur(_v.Ad, id);
            return id;
        }
        catch (DogrulamaHatasi e)
        {
            var digerleri = new List<string>();
            AlanKutusu? ilk = null;
            foreach (var (alan, mesaj) in e.Hatalar)
            {
                if (_kutular.FirstOrDefault(k => k.Alan.Ad == alan) is { } k)
                {
                    k.HataGoster(mesaj);
                    ilk ??= k;
                }
                else digerleri.Add(mesaj);
            }
            ilk?.BringIntoView();
            if (digerleri.Count > 0) Ileti.Uyari(string.Join("\n", digerleri), _v.Baslik);
            return null;
        }
        catch (Hata e)
        {
            Ileti.Uyari(e.Message, _v.Baslik);
            return null;
        }
    }

    /// <summary>
    /// A new record's starting values: the given ones, and the plain defaults of the other fields (the ":kullanici",
    /// ":bugun" and ":simdi" defaults are left empty: the save fills them).
    /// </summary>
    internal static Kayit Varsayilanli(Varlik v, Kayit degerler)
    {
        var k = degerler.Kopya();
        foreach (var a in v.Alanlar)
            if (!k.Icerir(a.Ad) && a.VarsayilanDeger is { } d && !(d is string s && s.StartsWith(':'))) k[a.Ad] = d;
        return k;
    }

    /// <summary>How many of the form's 12 columns a field takes.</summary>
    static AlanGenisligi Genislik(AlanTuru tur) => tur switch
    {
        AlanTuru.UzunMetin => AlanGenisligi.Tam12,
        AlanTuru.Dosya => AlanGenisligi.Yarim,
        _ => AlanGenisligi.UcBir,
    };
}
