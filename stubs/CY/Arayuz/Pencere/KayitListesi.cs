// Stand-in for the CY framework (CY.Arayuz): the list of a table's records.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CY.Arayuz.Gorunum;
using CY.Veri;

namespace CY.Arayuz;

internal static class KayitListesi
{
    const int SutunSayisi = 7;

    /// <summary>
    /// The records of a table in its list scope (Motor.ListeKosulu) and default order (Varlik.Siralama), a column for
    /// each of its first fields (the display fields first; no long text or file); a "Yeni" button when the user may
    /// write the table; a double click opens a record.
    /// </summary>
    public static UIElement Ciz(Uygulama app, string varlik, IKabuk kabuk)
    {
        var v = app.Varlik(varlik);
        if (!app.Kimlik.Izin(varlik, "oku")) throw new Hata(v.Baslik + " kayıtlarını görme yetkiniz yok.");
        var kayitlar = app.Listele(varlik, app.Motor.ListeKosulu(varlik), v.Siralama);
        var alanlar = v.Gorunum.Where(v.Alanlar.Var).Select(a => v.Alanlar[a]).Concat(v.Alanlar)
            .Where(a => a.Tur is not (AlanTuru.UzunMetin or AlanTuru.Dosya)).Distinct().Take(SutunSayisi).ToList();

        var tablo = new DataGrid
        {
            ItemsSource = kayitlar.Select(k => alanlar.Select(a => AlanKutusu.Goster(app, a, k[a.Ad])).ToArray()).ToList(),
            AutoGenerateColumns = false, IsReadOnly = true, CanUserSortColumns = false, SelectionMode = DataGridSelectionMode.Single,
            HeadersVisibility = DataGridHeadersVisibility.Column, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            BorderThickness = new Thickness(1), RowHeight = 30,
        };
        tablo.SetResourceReference(Control.BackgroundProperty, Tema.CardBrush);
        tablo.SetResourceReference(Control.BorderBrushProperty, Tema.LineBrush);
        tablo.SetResourceReference(DataGrid.HorizontalGridLinesBrushProperty, Tema.LineBrush);
        tablo.SetResourceReference(DataGrid.AlternatingRowBackgroundProperty, Tema.CardAltBrush);
        for (int i = 0; i < alanlar.Count; i++)
            tablo.Columns.Add(new DataGridTextColumn
            {
                Header = alanlar[i].Baslik, Binding = new Binding($"[{i}]"), MinWidth = 90,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            });
        tablo.MouseDoubleClick += (_, e) =>
        {
            if (e.OriginalSource is DependencyObject d && ItemsControl.ContainerFromElement(tablo, d) is DataGridRow satir)
                kabuk.Ac(varlik, kayitlar[satir.GetIndex()].Id);
        };

        var ust = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
        if (app.Kimlik.Izin(varlik, "yaz"))
        {
            var yeni = Ui.Buton("Yeni", "ana", "ekle", () => { if (kabuk.YeniKayit(varlik, new Kayit()) is { } id) kabuk.Ac(varlik, id); });
            DockPanel.SetDock(yeni, Dock.Right);
            ust.Children.Add(yeni);
        }
        var sayi = Ui.Ipucu(Tr.SayiKisa(kayitlar.Count) + " kayıt" + (kayitlar.Count > 0 ? " · açmak için çift tıklayın" : ""));
        sayi.VerticalAlignment = VerticalAlignment.Center;
        ust.Children.Add(sayi);

        var kok = new DockPanel();
        DockPanel.SetDock(ust, Dock.Top);
        kok.Children.Add(ust);
        kok.Children.Add(tablo);
        return kok;
    }
}
