// Stand-in for the CY framework (CY.Arayuz): the input of one field of a record by its type — text, long text,
// month, date, date and time, whole number, decimal, flag, option, link to a record or to a user, file.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>
/// The input of one field, with its label (etiketli) and a line for its error. Computed fields, line totals,
/// auto-numbers and the fields of a record the user may not write show their value only.
/// </summary>
internal sealed class AlanKutusu : StackPanel
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] SaatBicimleri = [@"h\:mm", @"hh\:mm", @"h\:mm\:ss", @"hh\:mm\:ss"];

    readonly TextBlock _hata = Diyalog.HataSatiri();
    readonly TextBox? _kutu;
    readonly TextBox? _saat;
    readonly DatePicker? _tarih;
    readonly CheckBox? _onay;
    readonly ComboBox? _secim;
    readonly Func<string?>? _dosyaOku;

    /// <summary>varlik: the table the field belongs to (a chosen file is stored in its folder).</summary>
    public AlanKutusu(Uygulama app, Secenekler secenekler, string varlik, Alan alan, object? deger, bool duzenlenir, bool etiketli)
    {
        Alan = alan;
        Yazilir = duzenlenir && alan.Hesap is null && alan.KalemToplami is null && alan.NumaraOnek is null;
        if (etiketli && !(Yazilir && alan.Tur == AlanTuru.Bool)) Ui.Etiketle(this, alan.Baslik);
        var metin = Cevir.Metin(deger);
        if (!Yazilir) Children.Add(Salt(app, alan, deger));
        else
        {
            switch (alan.Tur)
            {
                case AlanTuru.Bool:
                    _onay = new CheckBox { IsChecked = Cevir.Bool(deger), Content = etiketli ? alan.Baslik : null };
                    // Lines the box up with the inputs under their labels.
                    if (etiketli) _onay.Margin = new Thickness(0, 22, 0, 0);
                    Children.Add(_onay);
                    break;
                case AlanTuru.Tarih:
                    _tarih = new DatePicker { SelectedDate = Cevir.Tarih(metin)?.Date };
                    Children.Add(_tarih);
                    break;
                case AlanTuru.TarihSaat:
                    var an = Cevir.Tarih(metin);
                    _tarih = new DatePicker { SelectedDate = an?.Date };
                    _saat = new TextBox
                    {
                        Text = an?.ToString(an.Value.Second == 0 ? "HH:mm" : "HH:mm:ss", Inv) ?? "", Width = 72,
                        Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(6, 4, 6, 4), ToolTip = "Saat (SS:dd)",
                    };
                    var satir = new DockPanel();
                    DockPanel.SetDock(_saat, Dock.Right);
                    satir.Children.Add(_saat);
                    satir.Children.Add(_tarih);
                    Children.Add(satir);
                    break;
                case AlanTuru.Secim:
                    _secim = Secim(alan.Secenekler.Select(s => new SecimOgesi(s.Key, s.Value)).ToList(), metin, metin);
                    break;
                case AlanTuru.Baglanti or AlanTuru.Kullanici:
                    var id = Cevir.Tam(deger);
                    _secim = Secim(secenekler.Al(alan), id > 0 ? id.ToString(Inv) : "", id > 0 ? Goster(app, alan, id) : "");
                    break;
                case AlanTuru.Dosya:
                    _dosyaOku = Dosya(app, varlik, metin.Length > 0 ? metin : null);
                    break;
                default:
                    _kutu = new TextBox { Text = KutuMetni(alan.Tur, deger), Padding = new Thickness(6, 4, 6, 4) };
                    if (alan.Tur == AlanTuru.UzunMetin)
                    {
                        _kutu.AcceptsReturn = true;
                        _kutu.TextWrapping = TextWrapping.Wrap;
                        _kutu.MinHeight = 64;
                        _kutu.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }
                    if (alan.Tur is AlanTuru.Tam or AlanTuru.Ondalik) _kutu.TextAlignment = TextAlignment.Right;
                    Children.Add(alan.Tur == AlanTuru.Ay ? Ui.Ornekli(_kutu, "yyyy-AA") : _kutu);
                    break;
            }
        }
        _hata.Visibility = Visibility.Collapsed;
        _hata.Margin = new Thickness(0, 3, 0, 0);
        Children.Add(_hata);
    }

    public Alan Alan { get; }

    /// <summary>Whether the field is edited here (and so saved from here).</summary>
    public bool Yazilir { get; }

    /// <summary>Why the input can't be read (a number, a month or a time that is none, a time without a day); null when it can.</summary>
    public string? Sorun
    {
        get
        {
            if (!Yazilir) return null;
            switch (Alan.Tur)
            {
                case AlanTuru.Tam or AlanTuru.Ondalik when Metin().Length > 0:
                    if (Tr.SayiCoz(Metin()) is not { } x) return "Sayı okunamadı.";
                    return Alan.Tur == AlanTuru.Tam && x != decimal.Truncate(x) ? "Tam sayı girin." : null;
                case AlanTuru.Ay when Metin().Length > 0 && Ay(Metin()) is null:
                    return "Ay yyyy-AA biçiminde olmalı (ör. 2026-03).";
                case AlanTuru.TarihSaat when _saat!.Text.Trim().Length > 0:
                    if (Saat(_saat.Text) is null) return "Saat SS:dd biçiminde olmalı (ör. 14:30).";
                    return _tarih!.SelectedDate is null ? "Tarihi seçin." : null;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// The value to save: text (null when empty), "yyyy-MM", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", a whole number, a
    /// decimal, 1/0, an option's code, a record's or user's id, or a file's stored path. Read Sorun first.
    /// </summary>
    public object? Oku() => Alan.Tur switch
    {
        AlanTuru.Bool => _onay!.IsChecked == true ? 1L : 0L,
        AlanTuru.Tarih => _tarih!.SelectedDate?.ToString("yyyy-MM-dd", Inv),
        AlanTuru.TarihSaat => _tarih!.SelectedDate is { } gun ? (gun.Date + (Saat(_saat!.Text) ?? TimeSpan.Zero)).ToString("yyyy-MM-dd HH:mm:ss", Inv) : null,
        AlanTuru.Secim => Secili(),
        AlanTuru.Baglanti or AlanTuru.Kullanici => Secili() is { } s ? long.Parse(s, Inv) : null,
        AlanTuru.Dosya => _dosyaOku!(),
        AlanTuru.Tam => Tr.SayiCoz(Metin()) is { } t ? (long)t : null,
        AlanTuru.Ondalik => Tr.SayiCoz(Metin()),
        AlanTuru.Ay => Ay(Metin()),
        _ => Metin() is { Length: > 0 } m ? m : null,
    };

    /// <summary>Shows a message under the input; null clears it.</summary>
    public void HataGoster(string? mesaj)
    {
        _hata.Text = mesaj ?? "";
        _hata.Visibility = mesaj is null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>A field's value as the user reads it: option labels, record and user names, Turkish dates and numbers, Evet/Hayır, a file's name.</summary>
    internal static string Goster(Uygulama app, Alan alan, object? deger)
    {
        var m = Cevir.Metin(deger);
        if (m.Length == 0) return "";
        return alan.Tur switch
        {
            AlanTuru.Secim => alan.Etiket(m) ?? m,
            AlanTuru.Baglanti => app.GorunumAdi(alan.Hedef!, Cevir.Tam(deger)),
            AlanTuru.Kullanici => app.KullaniciAdi(Cevir.Tam(deger)) ?? "#" + m,
            AlanTuru.Tarih => Tr.TarihBicim(deger),
            AlanTuru.TarihSaat => Tr.TarihSaatBicim(deger),
            AlanTuru.Bool => Cevir.Bool(deger) ? "Evet" : "Hayır",
            AlanTuru.Tam or AlanTuru.Ondalik => Tr.SayiKisa(deger, 4),
            AlanTuru.Dosya => Path.GetFileName(m),
            _ => m,
        };
    }

    string Metin() => _kutu!.Text.Trim();

    string? Secili() => (_secim!.SelectedItem as ComboBoxItem)?.Tag as string;

    /// <summary>The value only: a stored file as a link that opens it, an auto-number not given yet as a hint.</summary>
    static UIElement Salt(Uygulama app, Alan alan, object? deger)
    {
        var m = Cevir.Metin(deger);
        if (alan.Tur == AlanTuru.Dosya && m.Length > 0) return Ui.Baglanti(Path.GetFileName(m), () => Ileti.KabuklaAc(app.DosyaYolu(m)));
        if (alan.NumaraOnek is not null && m.Length == 0) return Ui.Yazi("Kaydedince verilir.", muted: true);
        return Ui.Yazi(Goster(app, alan, deger) is { Length: > 0 } g ? g : "—");
    }

    /// <summary>A drop-down with an empty first item; a value missing from the items (out of the list scope, an old code) is added with its label, so saving keeps it.</summary>
    ComboBox Secim(List<SecimOgesi> ogeler, string secili, string seciliEtiket)
    {
        var c = new ComboBox { MinWidth = 120, Padding = new Thickness(6, 3, 6, 3) };
        c.Items.Add(new ComboBoxItem { Content = "—" });
        foreach (var o in ogeler) c.Items.Add(new ComboBoxItem { Content = o.Etiket, Tag = o.Deger });
        if (secili.Length > 0 && !ogeler.Any(o => o.Deger == secili)) c.Items.Add(new ComboBoxItem { Content = seciliEtiket, Tag = secili });
        c.SelectedItem = c.Items.OfType<ComboBoxItem>().FirstOrDefault(i => secili.Length > 0 && secili.Equals(i.Tag)) ?? c.Items[0];
        Children.Add(c);
        return c;
    }

    /// <summary>
    /// The stored file's name with a button to choose another and one to open it. Returns the reader of the value:
    /// a chosen file is stored (app.DosyaKaydet into the table's folder) when the value is first read after choosing it.
    /// </summary>
    Func<string?> Dosya(Uygulama app, string varlik, string? dosya)
    {
        string? secilen = null;
        var ad = Ui.Yazi(dosya is null ? "—" : Path.GetFileName(dosya), ikincil: true);
        ad.VerticalAlignment = VerticalAlignment.Center;
        var sec = Ui.Buton("Seç…", "ikincil", "belge", () =>
        {
            if (Ileti.DosyaSec("Tüm dosyalar|*.*") is not { } yol) return;
            secilen = yol;
            ad.Text = Path.GetFileName(yol);
        });
        var ac = Ui.Buton("Aç", "hayalet", "goz", () =>
        {
            if ((secilen ?? (dosya is null ? null : app.DosyaYolu(dosya))) is { } yol) Ileti.KabuklaAc(yol);
        });
        var dugmeler = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8, 0, 0, 0) };
        dugmeler.Children.Add(sec);
        dugmeler.Children.Add(ac);
        var satir = new DockPanel();
        DockPanel.SetDock(dugmeler, Dock.Right);
        satir.Children.Add(dugmeler);
        satir.Children.Add(ad);
        Children.Add(satir);
        return () =>
        {
            if (secilen is not null)
            {
                dosya = app.DosyaKaydet(secilen, varlik);
                secilen = null;
            }
            return dosya;
        };
    }

    /// <summary>A stored number or text as the box shows it (numbers with a decimal comma and no thousands dots, so they read back).</summary>
    static string KutuMetni(AlanTuru tur, object? deger)
        => tur is AlanTuru.Tam or AlanTuru.Ondalik && Cevir.Metin(deger).Length > 0
            ? Cevir.Ondalik(deger).ToString("0.##########", Tr.Kultur)
            : Cevir.Metin(deger);

    static string? Ay(string metin)
        => DateTime.TryParseExact(metin, "yyyy-MM", Inv, DateTimeStyles.None, out var t) ? t.ToString("yyyy-MM", Inv) : null;

    static TimeSpan? Saat(string metin)
        => TimeSpan.TryParseExact(metin.Trim(), SaatBicimleri, Inv, out var s) ? s : null;
}

/// <summary>
/// The choices of the link and user fields of one form, each list read once: a table's records in its list scope
/// and default order, named by GorunumAdi (none when the user may not read the table), or the active users.
/// </summary>
internal sealed class Secenekler(Uygulama app)
{
    readonly Dictionary<string, List<SecimOgesi>> _listeler = new(StringComparer.Ordinal);

    public List<SecimOgesi> Al(Alan alan)
    {
        var hedef = alan.Hedef!;
        if (_listeler.TryGetValue(hedef, out var liste)) return liste;
        liste = alan.Tur == AlanTuru.Kullanici
            ? app.Db.Satirlar("SELECT `id`, `ad_soyad` FROM `sistem_kullanici` WHERE `aktif` = 1 ORDER BY `ad_soyad`")
                .Select(k => new SecimOgesi(k.Id.ToString(CultureInfo.InvariantCulture), k.Metin("ad_soyad"))).ToList()
            : app.Kimlik.Izin(hedef, "oku")
                ? app.Listele(hedef, app.Motor.ListeKosulu(hedef), app.Varlik(hedef).Siralama)
                    .Select(k => new SecimOgesi(k.Id.ToString(CultureInfo.InvariantCulture), app.GorunumAdi(hedef, k.Id))).ToList()
                : [];
        _listeler[hedef] = liste;
        return liste;
    }
}
