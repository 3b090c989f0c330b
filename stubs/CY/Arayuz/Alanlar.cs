// Stand-in for the CY framework (CY.Arayuz): the labelled input fields that Ui builds — choice, text, number,
// check box and date — each a WPF element that carries its own label and hint.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>A labelled drop-down; the empty item (bosSecenek) gives SeciliDeger null.</summary>
public sealed class SecimAlani : StackPanel
{
    readonly ComboBox _kutu = new() { MinWidth = 120, Padding = new Thickness(6, 3, 6, 3) };

    internal SecimAlani(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? bosSecenek)
    {
        Ui.Etiketle(this, etiket);
        if (bosSecenek is not null) _kutu.Items.Add(new ComboBoxItem { Content = bosSecenek });
        foreach (var o in ogeler)
        {
            _kutu.Items.Add(new ComboBoxItem { Content = o.Etiket, Tag = o.Deger });
            if (o.Deger == secili && _kutu.SelectedIndex < 0) _kutu.SelectedIndex = _kutu.Items.Count - 1;
        }
        if (_kutu.SelectedIndex < 0 && bosSecenek is not null) _kutu.SelectedIndex = 0;
        _kutu.SelectionChanged += (_, _) => Degisti?.Invoke(this, EventArgs.Empty);
        Children.Add(_kutu);
    }

    /// <summary>The chosen item's value; null for the empty item or none.</summary>
    public string? SeciliDeger => (_kutu.SelectedItem as ComboBoxItem)?.Tag as string;

    /// <summary>Raised when the user picks another item.</summary>
    public event EventHandler? Degisti;
}

/// <summary>A labelled text box (one line, or several for Ui.UzunMetin).</summary>
public sealed class MetinAlani : StackPanel
{
    internal MetinAlani(string? etiket, string? deger, string? ornek, string? ipucu, bool cokSatirli)
    {
        Ui.Etiketle(this, etiket);
        Kutu = new TextBox { Text = deger ?? "", Padding = new Thickness(6, 4, 6, 4) };
        if (cokSatirli)
        {
            Kutu.AcceptsReturn = true;
            Kutu.TextWrapping = TextWrapping.Wrap;
            Kutu.MinHeight = 64;
            Kutu.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        Children.Add(ornek is null ? Kutu : Ui.Ornekli(Kutu, ornek));
        if (ipucu is not null) Children.Add(Ui.Ipucu(ipucu));
    }

    /// <summary>The text box itself (e.g. to handle Enter).</summary>
    public TextBox Kutu { get; }

    /// <summary>The text, trimmed.</summary>
    public string Deger => Kutu.Text.Trim();
}

/// <summary>A labelled number box with its unit; accepts "12,5" and "12.5".</summary>
public sealed class SayiAlani : StackPanel
{
    readonly TextBox _kutu;
    readonly int _ondalik;
    readonly decimal? _enFazla, _enAz;

    internal SayiAlani(string? etiket, decimal? deger, int ondalik, string? birim, bool zorunlu, string? ipucu, decimal? enFazla, decimal? enAz)
    {
        _ondalik = Math.Max(0, ondalik);
        _enFazla = enFazla;
        _enAz = enAz;
        Ui.Etiketle(this, etiket is null ? null : zorunlu ? etiket + " *" : etiket);
        _kutu = new TextBox { Text = deger is { } d ? Bicim(d) : "", TextAlignment = TextAlignment.Right, MinWidth = 80, Padding = new Thickness(6, 4, 6, 4) };
        _kutu.LostFocus += (_, _) => { if (Deger is { } x) _kutu.Text = Bicim(x); };
        var satir = new DockPanel();
        if (birim is not null)
        {
            var b = new TextBlock { Text = birim, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = Ui.Soluk };
            DockPanel.SetDock(b, Dock.Right);
            satir.Children.Add(b);
        }
        satir.Children.Add(_kutu);
        Children.Add(satir);
        if (ipucu is not null) Children.Add(Ui.Ipucu(ipucu));
    }

    /// <summary>The number, rounded to the field's decimals and kept within its bounds; null when empty or unreadable.</summary>
    public decimal? Deger
    {
        get
        {
            if (Tr.SayiCoz(_kutu.Text) is not { } x) return null;
            x = Math.Round(x, _ondalik, MidpointRounding.AwayFromZero);
            if (_enAz is { } az && x < az) x = az;
            if (_enFazla is { } fazla && x > fazla) x = fazla;
            return x;
        }
    }

    string Bicim(decimal d) => d.ToString("F" + _ondalik, Tr.Kultur);
}

/// <summary>A check box; buyuk makes it large for touch screens.</summary>
public sealed class OnayAlani : StackPanel
{
    readonly CheckBox _kutu;

    internal OnayAlani(string etiket, bool deger, bool buyuk)
    {
        _kutu = new CheckBox
        {
            IsChecked = deger, VerticalContentAlignment = VerticalAlignment.Center,
            Content = new TextBlock { Text = etiket, TextWrapping = TextWrapping.Wrap },
        };
        if (buyuk)
        {
            _kutu.LayoutTransform = new ScaleTransform(1.4, 1.4);
            _kutu.Margin = new Thickness(0, 4, 0, 4);
        }
        Children.Add(_kutu);
    }

    public bool Deger => _kutu.IsChecked == true;
}

/// <summary>A labelled date picker.</summary>
public sealed class TarihAlani : StackPanel
{
    readonly DatePicker _kutu;

    internal TarihAlani(string? etiket, DateTime? deger)
    {
        Ui.Etiketle(this, etiket);
        _kutu = new DatePicker { SelectedDate = deger, SelectedDateFormat = DatePickerFormat.Short };
        Children.Add(_kutu);
    }

    /// <summary>The chosen day; null when empty.</summary>
    public DateTime? Deger => _kutu.SelectedDate;
}
