// Stand-in for the CY framework (CY.Arayuz): the lines of a record (its table's KalemVarligi) as an editable grid.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>
/// The lines of a record: a row of inputs per line (every field of the line table but its link to the record),
/// lines added and removed here, all saved with the record.
/// </summary>
internal sealed class KalemTablosu
{
    /// <summary>A line: its stored id (0 for a new one) and its inputs.</summary>
    sealed record Satir(long Id, List<AlanKutusu> Kutular);

    readonly Uygulama _app;
    readonly Secenekler _secenekler;
    readonly Varlik _kv;
    readonly List<Alan> _alanlar;
    readonly bool _duzenlenir;
    readonly List<Satir> _satirlar = new();
    readonly Grid _izgara = new();

    /// <summary>ustAlan: the line table's link to the record ("&lt;table&gt;_id"); kalemler: the stored lines.</summary>
    public KalemTablosu(Uygulama app, Secenekler secenekler, Varlik kalemVarligi, string ustAlan, List<Kayit> kalemler, bool duzenlenir)
    {
        _app = app;
        _secenekler = secenekler;
        _kv = kalemVarligi;
        _duzenlenir = duzenlenir;
        _alanlar = kalemVarligi.Alanlar.Where(a => a.Ad != ustAlan).ToList();
        foreach (var a in _alanlar) _izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = EnAz(a.Tur) });
        _izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        foreach (var k in kalemler) _satirlar.Add(Yeni(k.Id, k));
        Diz();
        Button? ekle = null;
        if (duzenlenir)
        {
            ekle = Ui.Buton("Satır ekle", "ikincil", "ekle", () => { _satirlar.Add(Yeni(0, KayitFormu.Varsayilanli(_kv, new Kayit()))); Diz(); });
            ekle.HorizontalAlignment = HorizontalAlignment.Left;
        }
        Gorunum = Ui.Dikey(8, Ui.YatayKaydirici(_izgara), ekle);
    }

    public UIElement Gorunum { get; }

    /// <summary>The inputs of every line.</summary>
    public IEnumerable<AlanKutusu> Kutular => _satirlar.SelectMany(s => s.Kutular);

    /// <summary>The lines to save (the kalemler of app.Kaydet): a stored line keeps its id, a new one has none.</summary>
    public List<Kayit> Kalemler() => _satirlar.Select(s =>
    {
        var k = new Kayit();
        if (s.Id > 0) k["id"] = s.Id;
        foreach (var kutu in s.Kutular.Where(x => x.Yazilir)) k[kutu.Alan.Ad] = kutu.Oku();
        return k;
    }).ToList();

    Satir Yeni(long id, Kayit degerler) => new(id, _alanlar
        .Select(a => new AlanKutusu(_app, _secenekler, _kv.Ad, a, degerler[a.Ad], _duzenlenir, etiketli: false) { Margin = new Thickness(0, 0, 8, 6) })
        .ToList());

    /// <summary>Lays the grid out again: the header row, then a row per line with its remove button.</summary>
    void Diz()
    {
        _izgara.Children.Clear();
        _izgara.RowDefinitions.Clear();
        _izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int j = 0; j < _alanlar.Count; j++)
        {
            var b = Ui.Yazi(_alanlar[j].Baslik, size: 12, muted: true);
            b.Margin = new Thickness(0, 0, 8, 4);
            Koy(b, 0, j);
        }
        foreach (var s in _satirlar)
        {
            _izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var r = _izgara.RowDefinitions.Count - 1;
            for (int j = 0; j < s.Kutular.Count; j++) Koy(s.Kutular[j], r, j);
            if (_duzenlenir) Koy(Ui.SimgeButon("kapat", "Satırı sil", () => { _satirlar.Remove(s); Diz(); }), r, _alanlar.Count);
        }
        if (_satirlar.Count == 0)
        {
            _izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var bos = Ui.Ipucu("Kalem yok.");
            Grid.SetColumnSpan(bos, _alanlar.Count + 1);
            Koy(bos, 1, 0);
        }
    }

    void Koy(UIElement e, int satir, int sutun)
    {
        Grid.SetRow(e, satir);
        Grid.SetColumn(e, sutun);
        _izgara.Children.Add(e);
    }

    /// <summary>The least width of a column by its field's kind.</summary>
    static double EnAz(AlanTuru tur) => tur switch
    {
        AlanTuru.Bool => 50,
        AlanTuru.Tam or AlanTuru.Ondalik => 90,
        AlanTuru.Tarih => 130,
        AlanTuru.TarihSaat => 210,
        AlanTuru.Baglanti or AlanTuru.Kullanici or AlanTuru.UzunMetin => 200,
        _ => 140,
    };
}
