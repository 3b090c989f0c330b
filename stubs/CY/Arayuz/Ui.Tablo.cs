// Stand-in for the CY framework (CY.Arayuz): the table and the charts of the screen builders.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using CY.Arayuz.Gorunum;
using CY.Veri;

namespace CY.Arayuz;

public static partial class Ui
{
    /// <summary>
    /// A table. Cells are text, elements (links, badges, buttons, fields) or null (empty). toplamSatiri: a bold last
    /// row; tikla: a click on a row (not on a button or link in it) with the row's index; bos: the text when there are
    /// no rows; baslikSatiri: show the column headers; satirRenk: a colour name to tint a row, or null; cizgili:
    /// every other row shaded.
    /// </summary>
    public static UIElement Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar,
        IEnumerable<object?>? toplamSatiri = null, Action<int>? tikla = null, string? bos = null,
        bool baslikSatiri = true, Func<int, string?>? satirRenk = null, bool cizgili = true)
    {
        var s = sutunlar.ToList();
        var veri = satirlar.Select(r => r.ToList()).ToList();
        var g = new Grid { Background = Brushes.Transparent };
        foreach (var c in s) g.ColumnDefinitions.Add(new ColumnDefinition { Width = Genislik(c.Uzunluk), MinWidth = c.EnAzGenislik });
        // A new row with its background (tint, shade, bottom line); returns the row's number.
        int Satir(Brush? zemin, double cizgi, bool golge = false)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var r = g.RowDefinitions.Count - 1;
            var z = new Border { Background = zemin, BorderThickness = new Thickness(0, 0, 0, cizgi) };
            z.SetResourceReference(Border.BorderBrushProperty, Tema.LineBrush);
            if (zemin is null && golge) z.SetResourceReference(Border.BackgroundProperty, Tema.CardAltBrush);
            Grid.SetRow(z, r);
            Grid.SetColumnSpan(z, Math.Max(1, s.Count));
            g.Children.Add(z);
            return r;
        }
        void Hucreler(int r, IReadOnlyList<object?> hucreler, bool kalin, Brush? renk = null)
        {
            for (int j = 0; j < Math.Min(s.Count, hucreler.Count); j++)
            {
                if (Hucre(hucreler[j], s[j], kalin, renk) is not { } h) continue;
                Grid.SetRow(h, r);
                Grid.SetColumn(h, j);
                g.Children.Add(h);
            }
        }

        if (baslikSatiri) Hucreler(Satir(null, 1), s.Select(c => (object?)c.Baslik).ToList(), true, Soluk);
        int ilk = g.RowDefinitions.Count;
        for (int i = 0; i < veri.Count; i++)
        {
            Brush? zemin = satirRenk?.Invoke(i) is { } ad ? Tema.Firca(Renk.Hex(ad), 0x22) : null;
            Hucreler(Satir(zemin, 1, cizgili && i % 2 == 1), veri[i], false);
        }
        if (veri.Count == 0)
        {
            var b = Yazi(bos ?? "Kayıt yok.", muted: true);
            b.Margin = new Thickness(8, 10, 8, 10);
            Grid.SetRow(b, Satir(null, 0));
            Grid.SetColumnSpan(b, Math.Max(1, s.Count));
            g.Children.Add(b);
        }
        if (toplamSatiri is not null) Hucreler(Satir(null, 0), toplamSatiri.ToList(), true);
        if (tikla is not null && veri.Count > 0)
        {
            g.Cursor = System.Windows.Input.Cursors.Hand;
            g.MouseLeftButtonUp += (_, e) =>
            {
                if (TiklananSatir(g, e.OriginalSource as DependencyObject) is { } r && r >= ilk && r < ilk + veri.Count)
                {
                    e.Handled = true;
                    tikla(r - ilk);
                }
            };
        }
        return g;
    }

    /// <summary>A bar chart; bicim: "sayi" or "para" for the value labels; yukseklik: the bars' height.</summary>
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> seri, string bicim, double yukseklik = 160, string renk = "ana")
    {
        var liste = seri.ToList();
        if (liste.Count == 0) return Ipucu("Gösterilecek veri yok.");
        var enBuyuk = Math.Max(0, liste.Max(x => x.Deger));
        var firca = Tema.Firca(Renk.Hex(renk));
        var g = new Grid();
        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(yukseklik + 18) });
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int i = 0; i < liste.Count; i++)
        {
            var (etiket, deger) = liste[i];
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var sutun = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
            var d = Yazi(bicim == "para" ? Tr.ParaBicim(deger) : Tr.SayiKisa(deger, 1), size: 11, muted: true);
            d.HorizontalAlignment = HorizontalAlignment.Center;
            sutun.Children.Add(d);
            sutun.Children.Add(new Rectangle
            {
                Fill = firca, RadiusX = 3, RadiusY = 3, Margin = new Thickness(4, 2, 4, 0),
                Height = enBuyuk > 0 && deger > 0 ? yukseklik * deger / enBuyuk : 0,
            });
            Grid.SetColumn(sutun, i);
            g.Children.Add(sutun);
            var e = Yazi(etiket, ikincil: true, size: 11);
            e.HorizontalAlignment = HorizontalAlignment.Center;
            e.Margin = new Thickness(2, 4, 2, 0);
            Grid.SetRow(e, 1);
            Grid.SetColumn(e, i);
            g.Children.Add(e);
        }
        return g;
    }

    /// <summary>A ring chart with a legend; ortaMetin (large) and altMetin in the middle of the ring.</summary>
    public static UIElement HalkaGrafik(IEnumerable<(string Etiket, double Deger)> dilimler, string ortaMetin, string altMetin)
    {
        const double R = 70, r = 46;
        var liste = dilimler.Where(x => x.Deger > 0).ToList();
        var toplam = liste.Sum(x => x.Deger);
        var tuval = new Canvas { Width = 2 * R, Height = 2 * R };
        var aciklama = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(16, 0, 0, 0) };
        double aci = -90;
        for (int i = 0; i < liste.Count; i++)
        {
            var (etiket, deger) = liste[i];
            var firca = Tema.Firca(Renk.Hex(HalkaRenkleri[i % HalkaRenkleri.Length]));
            var tarama = deger / toplam * 360;
            tuval.Children.Add(tarama >= 359.99
                ? new Ellipse { Width = 2 * R, Height = 2 * R, Stroke = firca, StrokeThickness = R - r }
                : new System.Windows.Shapes.Path { Fill = firca, Data = Dilim(aci, aci + tarama, R, r) });
            aci += tarama;
            var satir = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
            var nokta = new Ellipse { Width = 10, Height = 10, Fill = firca, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(nokta, Dock.Left);
            satir.Children.Add(nokta);
            var sayi = Yazi(Tr.SayiKisa(deger, 1), kalin: true);
            sayi.Margin = new Thickness(12, 0, 0, 0);
            DockPanel.SetDock(sayi, Dock.Right);
            satir.Children.Add(sayi);
            satir.Children.Add(Yazi(etiket));
            aciklama.Children.Add(satir);
        }
        if (liste.Count == 0)
        {
            var bos = new Ellipse { Width = 2 * R, Height = 2 * R, StrokeThickness = R - r };
            bos.SetResourceReference(Shape.StrokeProperty, Tema.LineBrush);
            tuval.Children.Add(bos);
        }
        var orta = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        var o = Yazi(ortaMetin, size: 20, kalin: true);
        o.HorizontalAlignment = HorizontalAlignment.Center;
        orta.Children.Add(o);
        var a = Yazi(altMetin, size: 11, muted: true);
        a.HorizontalAlignment = HorizontalAlignment.Center;
        a.TextAlignment = TextAlignment.Center;
        a.MaxWidth = 2 * r - 8;
        orta.Children.Add(a);
        var halka = new Grid { Width = 2 * R, Height = 2 * R, VerticalAlignment = VerticalAlignment.Center };
        halka.Children.Add(tuval);
        halka.Children.Add(orta);
        var d = new DockPanel();
        DockPanel.SetDock(halka, Dock.Left);
        d.Children.Add(halka);
        d.Children.Add(aciklama);
        return d;
    }

    static readonly string[] HalkaRenkleri = ["mavi", "yesil", "turuncu", "mor", "kirmizi", "turkuaz", "sari", "pembe", "gri"];

    /// <summary>A ring slice from angle bas to bit (degrees, clockwise from the right), outer radius R, inner r.</summary>
    static Geometry Dilim(double bas, double bit, double R, double r)
    {
        Point Nokta(double aci, double yaricap)
            => new(R + yaricap * Math.Cos(aci * Math.PI / 180), R + yaricap * Math.Sin(aci * Math.PI / 180));
        var buyuk = bit - bas > 180;
        var f = new PathFigure { StartPoint = Nokta(bas, R), IsClosed = true };
        f.Segments.Add(new ArcSegment(Nokta(bit, R), new Size(R, R), 0, buyuk, SweepDirection.Clockwise, true));
        f.Segments.Add(new LineSegment(Nokta(bit, r), true));
        f.Segments.Add(new ArcSegment(Nokta(bas, r), new Size(r, r), 0, buyuk, SweepDirection.Counterclockwise, true));
        var g = new PathGeometry([f]);
        g.Freeze();
        return g;
    }

    /// <summary>A table cell: text (wrapped, or cut to a line), or the element itself, padded.</summary>
    static FrameworkElement? Hucre(object? deger, TabloSutunu sutun, bool kalin, Brush? renk)
    {
        if (deger is null) return null;
        UIElement ic;
        if (deger is UIElement u) ic = u;
        else
        {
            var t = Yazi(Cevir.Metin(deger), kalin: kalin);
            if (sutun.Kirp) { t.TextWrapping = TextWrapping.NoWrap; t.TextTrimming = TextTrimming.CharacterEllipsis; }
            if (sutun.Sag) t.TextAlignment = TextAlignment.Right;
            if (renk is not null) t.Foreground = renk;
            ic = t;
        }
        return new Border
        {
            Child = ic, Padding = new Thickness(8, 6, 8, 6), VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = sutun.Sag ? HorizontalAlignment.Right : HorizontalAlignment.Stretch,
        };
    }

    /// <summary>"Auto", "*", "1.3*" or pixels; a share of the rest when unreadable.</summary>
    static GridLength Genislik(string? uzunluk)
    {
        var u = (uzunluk ?? "").Trim();
        if (u.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        if (u.EndsWith('*'))
            return new GridLength(double.TryParse(u[..^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y) && y > 0 ? y : 1, GridUnitType.Star);
        return double.TryParse(u, NumberStyles.Float, CultureInfo.InvariantCulture, out var p) && p >= 0
            ? new GridLength(p) : new GridLength(1, GridUnitType.Star);
    }

    /// <summary>The row of the table that a click landed in; null on a button, link or input inside it.</summary>
    static int? TiklananSatir(Grid g, DependencyObject? d)
    {
        for (; d is not null && d != g; d = d is Visual or Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
        {
            if (d is ButtonBase or Hyperlink or TextBoxBase or Selector or DatePicker) return null;
            if (d is UIElement u && VisualTreeHelper.GetParent(u) == g) return Grid.GetRow(u);
        }
        return null;
    }
}
