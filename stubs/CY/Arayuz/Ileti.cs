// Stand-in for the CY framework (CY.Arayuz): dialogs — questions, warnings, a text prompt, file choosers —
// and opening links and files with the system.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace CY.Arayuz;

public static class Ileti
{
    /// <summary>A yes/no question with the given button texts; true for evet.</summary>
    public static bool Sor(string mesaj, string baslik, string evet = "Evet", string hayir = "Vazgeç")
        => Pencere(baslik, Ui.Yazi(mesaj), evet, hayir).ShowDialog() == true;

    /// <summary>Asks for a line of text (mesaj above the box, ornek as its placeholder); null when cancelled.</summary>
    public static string? MetinIste(string soru, string baslik, string? mesaj = null, string? ornek = null)
    {
        var alan = Ui.Metin(soru, null, ornek);
        var w = Pencere(baslik, mesaj is null ? alan : Ui.Dikey(10, Ui.Yazi(mesaj), alan), "Tamam", "Vazgeç");
        w.Loaded += (_, _) => alan.Kutu.Focus();
        return w.ShowDialog() == true ? alan.Deger : null;
    }

    /// <summary>A warning message box.</summary>
    public static void Uyari(string mesaj, string baslik)
    {
        if (Sahip() is { } s) MessageBox.Show(s, mesaj, baslik, MessageBoxButton.OK, MessageBoxImage.Warning);
        else MessageBox.Show(mesaj, baslik, MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    /// <summary>Chooses a file to open ("Resim dosyaları|*.jpg;*.png"); null when cancelled.</summary>
    public static string? DosyaSec(string filtre)
    {
        var d = new OpenFileDialog { Filter = filtre, CheckFileExists = true };
        return Goster(d) ? d.FileName : null;
    }

    /// <summary>Chooses where to save, suggesting varsayilanAd; null when cancelled.</summary>
    public static string? DosyaKaydet(string filtre, string varsayilanAd)
    {
        var d = new SaveFileDialog { Filter = filtre, FileName = varsayilanAd, AddExtension = true, OverwritePrompt = true };
        return Goster(d) ? d.FileName : null;
    }

    /// <summary>Opens a web address in the browser.</summary>
    public static void Baglanti(string url) => SistemleAc(url);

    /// <summary>Opens a file with its program.</summary>
    public static void KabuklaAc(string yol) => SistemleAc(yol);

    static void SistemleAc(string hedef)
    {
        try { Process.Start(new ProcessStartInfo(hedef) { UseShellExecute = true })?.Dispose(); }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or FileNotFoundException)
        {
            Uyari(hedef + " açılamadı: " + e.Message, "Açılamadı");
        }
    }

    static bool Goster(CommonDialog d) => (Sahip() is { } s ? d.ShowDialog(s) : d.ShowDialog()) == true;

    static Window? Sahip()
        => Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;

    /// <summary>A small modal window: the content, then an accepting and a cancelling button.</summary>
    static Window Pencere(string baslik, UIElement icerik, string tamam, string vazgec)
    {
        var w = new Window
        {
            Title = baslik, SizeToContent = SizeToContent.WidthAndHeight, MinWidth = 380, MaxWidth = 560,
            ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false,
        };
        if (Sahip() is { } s && s.IsVisible) { w.Owner = s; w.WindowStartupLocation = WindowStartupLocation.CenterOwner; }
        else w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        var evet = new Button { Content = tamam, IsDefault = true, MinWidth = 90, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(0, 0, 8, 0) };
        evet.Click += (_, _) => w.DialogResult = true;
        var hayir = new Button { Content = vazgec, IsCancel = true, MinWidth = 90, Padding = new Thickness(12, 4, 12, 4) };
        var dugmeler = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        dugmeler.Children.Add(evet);
        dugmeler.Children.Add(hayir);
        w.Content = new Border { Padding = new Thickness(18), Child = Ui.Dikey(16, icerik, dugmeler) };
        return w;
    }
}
