// Stand-in for the CY framework (CY.Arayuz): the screen builders — layout, text, badges, tiles, buttons and
// input fields — as plain WPF elements for pages, reports, detail sections and dashboard panels.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CY.Arayuz.Gorunum;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>
/// Builds screens. Colours are named: "mavi", "yesil", "kirmizi", "sari", "turuncu", "mor", "gri", "turkuaz",
/// "pembe", and "ana" for the accent. Icons (simge) are named too ("pati", "yazdir", …) and drawn as symbols.
/// </summary>
public static partial class Ui
{
    // ---- layout -------------------------------------------------------------

    /// <summary>Items one under the other with a gap; null items are left out.</summary>
    public static UIElement Dikey(double bosluk, params UIElement?[] ogeler) => Yigin(Orientation.Vertical, bosluk, ogeler);

    /// <summary>Items side by side with a gap, aligned at the bottom; null items are left out.</summary>
    public static UIElement Yatay(double bosluk, params UIElement?[] ogeler) => Yigin(Orientation.Horizontal, bosluk, ogeler);

    /// <summary>Columns sharing the width by their weights.</summary>
    public static UIElement Kolonlar(params (UIElement Icerik, double Oran)[] kolonlar)
    {
        var g = new Grid();
        foreach (var (icerik, oran) in kolonlar)
        {
            if (g.ColumnDefinitions.Count > 0) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0.01, oran), GridUnitType.Star) });
            Grid.SetColumn(icerik, g.ColumnDefinitions.Count - 1);
            g.Children.Add(icerik);
        }
        return g;
    }

    /// <summary>A grid of kolon columns, fewer when a column would be narrower than minGenislik.</summary>
    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int kolon = 2, double bosluk = 10, double minGenislik = 0)
        => Izgaraya(new IzgaraPanel(kolon, bosluk, minGenislik, dengeli: false), ogeler);

    /// <summary>A grid of tiles: as many columns as fit (at most kolon), rows filled evenly.</summary>
    public static UIElement DengeliIzgara(IEnumerable<UIElement> ogeler, int kolon = 4, double bosluk = 12, double minGenislik = 160)
        => Izgaraya(new IzgaraPanel(kolon, bosluk, minGenislik, dengeli: true), ogeler);

    /// <summary>A form on 12 columns: each field takes its span, and a field that no longer fits starts a new row.</summary>
    public static UIElement Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar)
    {
        var g = new Grid();
        for (int i = 0; i < 12; i++) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        int satir = -1, sutun = 12;
        foreach (var (alan, genislik) in alanlar)
        {
            var n = Math.Clamp(genislik.Sutun, 1, 12);
            if (sutun + n > 12)
            {
                g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                satir++;
                sutun = 0;
            }
            var hucre = new Border { Child = alan, Padding = new Thickness(0, 0, sutun + n < 12 ? 12 : 0, 10) };
            Grid.SetRow(hucre, satir);
            Grid.SetColumn(hucre, sutun);
            Grid.SetColumnSpan(hucre, n);
            g.Children.Add(hucre);
            sutun += n;
        }
        return g;
    }

    /// <summary>A card: title with an element on its right (buttons, a badge), a grey line under it, then the content.</summary>
    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? baslikSag = null, string? ipucu = null)
    {
        var ic = new AraliYigin(Orientation.Vertical, 10);
        if (baslik is not null || baslikSag is not null)
        {
            var ust = new DockPanel();
            if (baslikSag is not null)
            {
                DockPanel.SetDock(baslikSag, Dock.Right);
                ust.Children.Add(baslikSag);
            }
            ust.Children.Add(new TextBlock
            {
                Text = baslik ?? "", FontSize = 15, FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0),
            });
            ic.Children.Add(ust);
        }
        if (ipucu is not null) ic.Children.Add(Ipucu(ipucu));
        ic.Children.Add(icerik);
        var kart = new Border { Child = ic, Padding = new Thickness(16), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1) };
        kart.SetResourceReference(Border.BackgroundProperty, Tema.CardBrush);
        kart.SetResourceReference(Border.BorderBrushProperty, Tema.LineBrush);
        return kart;
    }

    /// <summary>A titled section of a record screen.</summary>
    public static UIElement Bolum(string baslik, UIElement icerik)
    {
        var b = new TextBlock { Text = baslik, FontSize = 16, FontWeight = FontWeights.SemiBold, Padding = new Thickness(0, 0, 0, 6) };
        var cizgi = new Border { Child = b, BorderThickness = new Thickness(0, 0, 0, 1) };
        cizgi.SetResourceReference(Border.BorderBrushProperty, Tema.LineBrush);
        var p = new AraliYigin(Orientation.Vertical, 10) { Margin = new Thickness(0, 12, 0, 0) };
        p.Children.Add(cizgi);
        p.Children.Add(icerik);
        return p;
    }

    /// <summary>Content that scrolls sideways when wider than its place.</summary>
    public static UIElement YatayKaydirici(UIElement icerik) => new ScrollViewer
    {
        Content = icerik, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
    };

    /// <summary>A wide table: it keeps its columns' widths and scrolls sideways.</summary>
    public static UIElement GenisTablo(UIElement tablo) => YatayKaydirici(tablo);

    // ---- text ---------------------------------------------------------------

    /// <summary>Text; ikincil: a grey line cut to fit; kalin: semi-bold; muted: grey.</summary>
    public static TextBlock Yazi(string metin, bool ikincil = false, double size = 13, bool kalin = false, bool muted = false)
    {
        var t = new TextBlock
        {
            Text = metin, FontSize = size, FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
            TextWrapping = ikincil ? TextWrapping.NoWrap : TextWrapping.Wrap, TextTrimming = ikincil ? TextTrimming.CharacterEllipsis : TextTrimming.None,
        };
        if (ikincil || muted) t.Foreground = Soluk;
        return t;
    }

    public static TextBlock Kalin(string metin) => Yazi(metin, kalin: true);

    /// <summary>A small grey hint line.</summary>
    public static TextBlock Ipucu(string metin) => Yazi(metin, size: 12, muted: true);

    /// <summary>A small heading inside a section or card.</summary>
    public static TextBlock UstBaslik(string metin) => Yazi(metin, size: 13.5, kalin: true);

    /// <summary>One line from parts: strings, and (text, bold) pairs.</summary>
    public static UIElement ZenginYazi(params object[] parcalar)
    {
        var t = new TextBlock { TextWrapping = TextWrapping.Wrap };
        foreach (var p in parcalar)
            t.Inlines.Add(p is ValueTuple<string, bool> (var m, var k)
                ? new Run(m) { FontWeight = k ? FontWeights.SemiBold : FontWeights.Normal }
                : new Run(Cevir.Metin(p)));
        return t;
    }

    /// <summary>A title line over a grey detail line; koyuSatir: a theme brush key for the title's colour.</summary>
    public static UIElement IkiSatir(string ust, string alt, string? koyuSatir = null)
    {
        var u = Yazi(ust, kalin: true);
        if (koyuSatir is not null) u.SetResourceReference(TextBlock.ForegroundProperty, koyuSatir);
        var p = new StackPanel();
        p.Children.Add(u);
        p.Children.Add(Yazi(alt, size: 12, muted: true));
        return p;
    }

    /// <summary>Link-like text that runs tikla.</summary>
    public static UIElement Baglanti(string metin, Action tikla)
    {
        var l = new Hyperlink(new Run(metin));
        l.SetResourceReference(TextElement.ForegroundProperty, Tema.AccentBrush);
        l.Click += (_, _) => tikla();
        return new TextBlock(l) { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
    }

    // ---- badges, notices, tiles ---------------------------------------------

    /// <summary>A coloured pill; kucuk: the compact size used in lists.</summary>
    public static Border Rozet(string metin, string renk, bool kucuk = false) => RozetYap(metin, Renk.Hex(renk), kucuk);

    /// <summary>The label of an option field's value, in the option's badge colour.</summary>
    public static UIElement SecimRozeti(Uygulama app, string varlik, string alan, object? deger)
    {
        var kod = Cevir.Metin(deger);
        if (kod.Length == 0) return RozetYap("—", Renk.Hex(BadgeSinifi.Gri), false);
        var a = app.Varlik(varlik).Alanlar[alan];
        return RozetYap(app.Goster(varlik, alan, kod), Renk.Hex(a.Renkler.TryGetValue(kod, out var s) ? s : BadgeSinifi.Gri), false);
    }

    /// <summary>A notice; tur: "bilgi", "uyari", "hata" or "basari".</summary>
    public static UIElement Uyari(string metin, string tur, string? baslik = null)
    {
        var (renk, simge) = tur switch
        {
            "hata" => ("kirmizi", "uyari"),
            "uyari" => ("sari", "uyari"),
            "basari" => ("yesil", "onay"),
            _ => ("mavi", "bilgi"),
        };
        var hex = Renk.Hex(renk);
        var metinler = new StackPanel();
        if (baslik is not null) metinler.Children.Add(Yazi(baslik, kalin: true));
        metinler.Children.Add(Yazi(metin));
        var s = Simge(simge, 16);
        s.Foreground = Tema.Firca(hex);
        s.Margin = new Thickness(0, 0, 10, 0);
        DockPanel.SetDock(s, Dock.Left);
        var d = new DockPanel();
        d.Children.Add(s);
        d.Children.Add(metinler);
        return new Border
        {
            Child = d, Padding = new Thickness(12, 10, 12, 10), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1),
            Background = Tema.Firca(hex, 0x1A), BorderBrush = Tema.Firca(hex, 0x66),
        };
    }

    /// <summary>An empty state: an icon, the message and an optional action (a button).</summary>
    public static UIElement Bos(string mesaj, string simge, UIElement? eylem = null)
    {
        var p = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(16, 20, 16, 20) };
        var s = Simge(simge, 28);
        s.Foreground = Soluk;
        s.HorizontalAlignment = HorizontalAlignment.Center;
        p.Children.Add(s);
        var m = Yazi(mesaj, muted: true);
        m.TextAlignment = TextAlignment.Center;
        m.Margin = new Thickness(0, 8, 0, 0);
        p.Children.Add(m);
        if (eylem is not null) p.Children.Add(new Border { Child = eylem, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 12, 0, 0) });
        return p;
    }

    /// <summary>A figure tile: title, big value, a grey line under it, an icon in the colour; tikla makes it clickable.</summary>
    public static UIElement Istatistik(string baslik, string deger, string simge, string renk, string? alt = null, Action? tikla = null)
    {
        var hex = Renk.Hex(renk);
        var metinler = new StackPanel();
        metinler.Children.Add(Yazi(baslik, size: 12, muted: true));
        metinler.Children.Add(Yazi(deger, size: 22, kalin: true));
        if (!string.IsNullOrEmpty(alt)) metinler.Children.Add(Yazi(alt, ikincil: true, size: 12));
        var s = Simge(simge, 18);
        s.Foreground = Tema.Firca(hex);
        var rozet = new Border
        {
            Child = s, Width = 38, Height = 38, CornerRadius = new CornerRadius(19), Background = Tema.Firca(hex, 0x22),
            VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(10, 0, 0, 0),
        };
        s.HorizontalAlignment = HorizontalAlignment.Center;
        s.VerticalAlignment = VerticalAlignment.Center;
        DockPanel.SetDock(rozet, Dock.Right);
        var d = new DockPanel();
        d.Children.Add(rozet);
        d.Children.Add(metinler);
        var kart = new Border { Child = d, Padding = new Thickness(14, 12, 14, 12), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1) };
        kart.SetResourceReference(Border.BackgroundProperty, Tema.CardBrush);
        kart.SetResourceReference(Border.BorderBrushProperty, Tema.LineBrush);
        Tiklanir(kart, tikla);
        return kart;
    }

    /// <summary>A progress bar; oran from 0 to 1.</summary>
    public static UIElement IlerlemeCubugu(double oran, string renk)
    {
        var c = new ProgressBar
        {
            Minimum = 0, Maximum = 1, Value = double.IsFinite(oran) ? Math.Clamp(oran, 0, 1) : 0, Height = 8,
            BorderThickness = new Thickness(0), Foreground = Tema.Firca(Renk.Hex(renk)),
        };
        c.SetResourceReference(Control.BackgroundProperty, Tema.LineBrush);
        return c;
    }

    /// <summary>Label and value rows; a value is text or an element (a link, a badge).</summary>
    public static UIElement TanimListesi(params (string Etiket, object? Deger)[] satirlar)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        foreach (var (etiket, deger) in satirlar)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yazi(etiket, muted: true);
            e.Margin = new Thickness(0, 0, 16, 6);
            Grid.SetRow(e, g.RowDefinitions.Count - 1);
            g.Children.Add(e);
            var d = new Border
            {
                Child = deger as UIElement ?? Yazi(Cevir.Metin(deger) is { Length: > 0 } m ? m : "—"),
                Padding = new Thickness(0, 0, 0, 6), HorizontalAlignment = HorizontalAlignment.Left,
            };
            Grid.SetRow(d, g.RowDefinitions.Count - 1);
            Grid.SetColumn(d, 1);
            g.Children.Add(d);
        }
        return g;
    }

    /// <summary>A list row: a colour mark, the text, a grey note on the right; tikla makes it clickable.</summary>
    public static UIElement ListeOgesi(string sol, string? sag = null, string? renk = null, Action? tikla = null)
    {
        var d = new DockPanel();
        var isaret = new Border { Width = 4, CornerRadius = new CornerRadius(2), Margin = new Thickness(0, 0, 10, 0), Background = Tema.Firca(Renk.Hex(renk)) };
        DockPanel.SetDock(isaret, Dock.Left);
        d.Children.Add(isaret);
        if (!string.IsNullOrEmpty(sag))
        {
            var s = Yazi(sag, size: 12, muted: true);
            s.Margin = new Thickness(10, 0, 0, 0);
            s.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(s, Dock.Right);
            d.Children.Add(s);
        }
        d.Children.Add(Yazi(sol));
        var b = new Border { Child = d, Padding = new Thickness(8, 6, 8, 6), CornerRadius = new CornerRadius(6) };
        b.SetResourceReference(Border.BackgroundProperty, Tema.CardAltBrush);
        Tiklanir(b, tikla);
        return b;
    }

    // ---- buttons --------------------------------------------------------------

    /// <summary>A button; tur: "ana", "ikincil", "hayalet", "basari" or "tehlike".</summary>
    public static Button Buton(string etiket, string tur, string? simge, Action? tikla = null)
    {
        object icerik = etiket;
        if (simge is not null)
        {
            var p = new StackPanel { Orientation = Orientation.Horizontal };
            var s = Simge(simge, 13);
            s.Margin = new Thickness(0, 0, 6, 0);
            p.Children.Add(s);
            p.Children.Add(new TextBlock { Text = etiket, VerticalAlignment = VerticalAlignment.Center });
            icerik = p;
        }
        var b = new Button { Content = icerik, Padding = new Thickness(12, 5, 12, 5), Cursor = Cursors.Hand, BorderThickness = new Thickness(1) };
        switch (tur)
        {
            case "ana": Dolu(b, Tema.AccentBrush); break;
            case "basari": Dolu(b, Tema.OkBrush); break;
            case "tehlike": Dolu(b, Tema.DangerBrush); break;
            case "hayalet":
                b.Background = Brushes.Transparent;
                b.BorderThickness = new Thickness(0);
                b.SetResourceReference(Control.ForegroundProperty, Tema.AccentBrush);
                break;
            default:
                b.SetResourceReference(Control.BackgroundProperty, Tema.CardBrush);
                b.SetResourceReference(Control.BorderBrushProperty, Tema.LineStrongBrush);
                break;
        }
        if (tikla is not null) b.Click += (_, _) => tikla();
        return b;
    }

    /// <summary>An icon-only button with a tooltip.</summary>
    public static UIElement SimgeButon(string simge, string ipucu, Action tikla)
    {
        var b = new Button
        {
            Content = Simge(simge, 14), ToolTip = ipucu, Padding = new Thickness(7, 4, 7, 4), Cursor = Cursors.Hand,
            Background = Brushes.Transparent, BorderThickness = new Thickness(0),
        };
        b.Click += (_, _) => tikla();
        return b;
    }

    /// <summary>A segmented switch: one button per option, the chosen one filled; a click fills the clicked one.</summary>
    public static Border Segment(IEnumerable<(string Etiket, bool Secili, Action Tikla)> secenekler)
    {
        var p = new StackPanel { Orientation = Orientation.Horizontal };
        static void Boya(Button b, bool secili)
        {
            if (secili) { Dolu(b, Tema.AccentBrush); return; }
            b.Background = Brushes.Transparent;
            b.ClearValue(Control.BorderBrushProperty);
            b.ClearValue(Control.ForegroundProperty);
        }
        foreach (var (etiket, secili, tikla) in secenekler)
        {
            var b = new Button { Content = etiket, Padding = new Thickness(12, 5, 12, 5), Cursor = Cursors.Hand, BorderThickness = new Thickness(0), Margin = new Thickness(1) };
            Boya(b, secili);
            b.Click += (_, _) =>
            {
                foreach (var d in p.Children.OfType<Button>()) Boya(d, d == b);
                tikla();
            };
            p.Children.Add(b);
        }
        var k = new Border { Child = p, Padding = new Thickness(2), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), HorizontalAlignment = HorizontalAlignment.Left };
        k.SetResourceReference(Border.BackgroundProperty, Tema.CardAltBrush);
        k.SetResourceReference(Border.BorderBrushProperty, Tema.LineBrush);
        return k;
    }

    // ---- input fields -----------------------------------------------------------

    /// <summary>A one-line text field: label, value, placeholder (ornek) and a hint under it.</summary>
    public static MetinAlani Metin(string? etiket, string? deger = null, string? ornek = null, string? ipucu = null)
        => new(etiket, deger, ornek, ipucu, cokSatirli: false);

    /// <summary>A text field of several lines.</summary>
    public static MetinAlani UzunMetin(string? etiket, string? deger = null, string? ornek = null)
        => new(etiket, deger, ornek, null, cokSatirli: true);

    /// <summary>A number field: decimals, unit, required mark, hint, and bounds (enFazla, enAz) it keeps the value in.</summary>
    public static SayiAlani Sayi(string? etiket, decimal? deger = null, int ondalik = 0, string? birim = null, bool zorunlu = false,
        string? ipucu = null, decimal? enFazla = null, decimal? enAz = null)
        => new(etiket, deger, ondalik, birim, zorunlu, ipucu, enFazla, enAz);

    public static TarihAlani Tarih(string? etiket, DateTime? deger = null) => new(etiket, deger);

    /// <summary>A drop-down of items; bosSecenek: the text of an empty first item.</summary>
    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? bosSecenek = null)
        => new(etiket, ogeler, secili, bosSecenek);

    /// <summary>A check box; buyuk: large, for touch screens.</summary>
    public static OnayAlani OnayKutusu(string etiket, bool deger = false, bool buyuk = false) => new(etiket, deger, buyuk);

    // ---- helpers ------------------------------------------------------------------

    internal static readonly Brush Soluk = Tema.Firca("#64748B");

    /// <summary>Adds a field's label (none when etiket is null).</summary>
    internal static void Etiketle(Panel alan, string? etiket)
    {
        if (etiket is null) return;
        var e = Yazi(etiket, size: 12, muted: true);
        e.Margin = new Thickness(0, 0, 0, 3);
        alan.Children.Add(e);
    }

    /// <summary>A text box with grey placeholder text while it is empty.</summary>
    internal static UIElement Ornekli(TextBox kutu, string ornek)
    {
        var o = new TextBlock
        {
            Text = ornek, Foreground = Soluk, IsHitTestVisible = false, Margin = new Thickness(9, 5, 9, 0),
            TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Top,
        };
        void Guncelle() => o.Visibility = kutu.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        kutu.TextChanged += (_, _) => Guncelle();
        Guncelle();
        var g = new Grid();
        g.Children.Add(kutu);
        g.Children.Add(o);
        return g;
    }

    static Border RozetYap(string metin, string hex, bool kucuk) => new()
    {
        Child = new TextBlock { Text = metin, FontSize = kucuk ? 11 : 12, FontWeight = FontWeights.SemiBold, Foreground = Tema.Firca(hex) },
        Background = Tema.Firca(hex, 0x22), CornerRadius = new CornerRadius(10),
        Padding = kucuk ? new Thickness(6, 1, 6, 1) : new Thickness(9, 2, 9, 2),
        HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
    };

    static void Dolu(Control c, string anahtar)
    {
        c.SetResourceReference(Control.BackgroundProperty, anahtar);
        c.SetResourceReference(Control.BorderBrushProperty, anahtar);
        c.Foreground = Brushes.White;
    }

    static void Tiklanir(FrameworkElement e, Action? tikla)
    {
        if (tikla is null) return;
        e.Cursor = Cursors.Hand;
        e.MouseLeftButtonUp += (_, a) => { a.Handled = true; tikla(); };
    }

    static AraliYigin Yigin(Orientation yon, double bosluk, UIElement?[] ogeler)
    {
        var p = new AraliYigin(yon, bosluk);
        foreach (var o in ogeler)
            if (o is not null) p.Children.Add(o);
        return p;
    }

    static IzgaraPanel Izgaraya(IzgaraPanel p, IEnumerable<UIElement> ogeler)
    {
        foreach (var o in ogeler) p.Children.Add(o);
        return p;
    }

    static readonly Dictionary<string, string> Simgeler = new(StringComparer.Ordinal)
    {
        ["ara"] = "🔍", ["artis"] = "📈", ["belge"] = "📄", ["bilgi"] = "ℹ", ["bina"] = "🏢", ["cikis"] = "↩", ["damla"] = "💧",
        ["duzenle"] = "✎", ["dunya"] = "🌐", ["ekle"] = "＋", ["excel"] = "📊", ["filtre"] = "⏷", ["fis"] = "🧾", ["giris"] = "↪",
        ["goz"] = "👁", ["goz_kapali"] = "🙈", ["harita"] = "🗺", ["hesap"] = "🧮", ["ileri"] = "➜", ["izgara"] = "▦", ["kahve"] = "☕",
        ["kalkan"] = "🛡", ["kalp"] = "♥", ["kapat"] = "✕", ["kaydet"] = "💾", ["kilit"] = "🔒", ["kullanici"] = "👤", ["kutu"] = "📦",
        ["liste"] = "☰", ["makas"] = "✂", ["onay"] = "✔", ["para"] = "₺", ["pati"] = "🐾", ["pdf"] = "📄", ["resim"] = "🖼",
        ["saat"] = "⏱", ["saglik"] = "✚", ["sepet"] = "🛒", ["takvim"] = "📅", ["telefon"] = "📞", ["tik"] = "✓", ["uyari"] = "⚠",
        ["veri"] = "🗄", ["whatsapp"] = "💬", ["yazdir"] = "🖨", ["yemek"] = "🍲", ["yenile"] = "⟳", ["yildiz"] = "★", ["yuzde"] = "%",
    };

    static readonly FontFamily SimgeYazisi = new("Segoe UI Emoji, Segoe UI Symbol, Segoe UI");

    /// <summary>An icon by name, as a symbol; a dot when the name is unknown.</summary>
    static TextBlock Simge(string simge, double boyut) => new()
    {
        Text = Simgeler.TryGetValue(simge, out var s) ? s : "•", FontFamily = SimgeYazisi, FontSize = boyut,
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>A stack with a gap between its shown children (vertical: full width; horizontal: bottom-aligned).</summary>
    sealed class AraliYigin(Orientation yon, double bosluk) : Panel
    {
        protected override Size MeasureOverride(Size yer)
        {
            var sinir = yon == Orientation.Vertical ? new Size(yer.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, yer.Height);
            double boy = 0, en = 0;
            int n = 0;
            foreach (UIElement c in InternalChildren)
            {
                c.Measure(sinir);
                if (c.Visibility == Visibility.Collapsed) continue;
                var d = c.DesiredSize;
                if (n++ > 0) boy += bosluk;
                if (yon == Orientation.Vertical) { boy += d.Height; en = Math.Max(en, d.Width); }
                else { boy += d.Width; en = Math.Max(en, d.Height); }
            }
            return yon == Orientation.Vertical ? new Size(en, boy) : new Size(boy, en);
        }

        protected override Size ArrangeOverride(Size son)
        {
            double konum = 0;
            int n = 0;
            foreach (UIElement c in InternalChildren)
            {
                if (c.Visibility == Visibility.Collapsed) continue;
                if (n++ > 0) konum += bosluk;
                var d = c.DesiredSize;
                if (yon == Orientation.Vertical) { c.Arrange(new Rect(0, konum, son.Width, d.Height)); konum += d.Height; }
                else { c.Arrange(new Rect(konum, Math.Max(0, son.Height - d.Height), d.Width, d.Height)); konum += d.Width; }
            }
            return son;
        }
    }

    /// <summary>
    /// Equal columns: kolon of them, fewer when one would be narrower than minGenislik; dengeli also fills the rows
    /// evenly (7 tiles on 4 columns: 4 + 3; 5 tiles where 3 fit: 3 + 2) and never keeps empty columns.
    /// </summary>
    sealed class IzgaraPanel(int kolon, double bosluk, double minGenislik, bool dengeli) : Panel
    {
        int Sutun(double genislik)
        {
            int n = InternalChildren.Count, k = Math.Max(1, kolon);
            if (minGenislik > 0 && double.IsFinite(genislik))
                k = Math.Clamp((int)((genislik + bosluk) / (minGenislik + bosluk)), 1, k);
            if (dengeli && n > 0)
            {
                k = Math.Min(k, n);
                k = (int)Math.Ceiling(n / Math.Ceiling(n / (double)k));
            }
            return k;
        }

        protected override Size MeasureOverride(Size yer)
        {
            int k = Sutun(yer.Width);
            double hucre = double.IsFinite(yer.Width) ? Math.Max(0, (yer.Width - (k - 1) * bosluk) / k) : double.PositiveInfinity;
            double en = 0, boy = 0, satir = 0;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var c = InternalChildren[i];
                c.Measure(new Size(hucre, double.PositiveInfinity));
                en = Math.Max(en, c.DesiredSize.Width);
                satir = Math.Max(satir, c.DesiredSize.Height);
                if (i % k == k - 1 || i == InternalChildren.Count - 1) { boy += satir + (boy > 0 ? bosluk : 0); satir = 0; }
            }
            return new Size(double.IsFinite(hucre) ? yer.Width : k * en + (k - 1) * bosluk, boy);
        }

        protected override Size ArrangeOverride(Size son)
        {
            int k = Sutun(son.Width);
            double hucre = Math.Max(0, (son.Width - (k - 1) * bosluk) / k), y = 0;
            for (int bas = 0; bas < InternalChildren.Count; bas += k)
            {
                double satir = 0;
                for (int i = bas; i < Math.Min(bas + k, InternalChildren.Count); i++) satir = Math.Max(satir, InternalChildren[i].DesiredSize.Height);
                for (int i = bas; i < Math.Min(bas + k, InternalChildren.Count); i++)
                    InternalChildren[i].Arrange(new Rect((i - bas) * (hucre + bosluk), y, hucre, satir));
                y += satir + bosluk;
            }
            return son;
        }
    }
}
