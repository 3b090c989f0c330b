// Stand-in for the CY framework (CY.Arayuz): the context of an open page or report.
// Written for Pati Pusulası from the calls in src/; not the original framework. Holds no WPF type, so the
// sector's page registrations can name it on the headless path.
using System.Globalization;

namespace CY.Arayuz;

/// <summary>
/// A page's parameters (from Gezgin.Sayfa; "v" and "id" when it was opened from a record) and the way to draw it
/// again. Pages read everything from Parametreler on every draw, so changing them and calling Yenile moves the page.
/// </summary>
public sealed class SayfaBaglami
{
    readonly Action? _yenile;

    /// <summary>yenile draws the page again; the window passes it.</summary>
    public SayfaBaglami(IDictionary<string, string?>? parametreler = null, Action? yenile = null)
    {
        Parametreler = parametreler is null ? new(StringComparer.Ordinal) : new(parametreler, StringComparer.Ordinal);
        _yenile = yenile;
    }

    public Dictionary<string, string?> Parametreler { get; }

    /// <summary>A parameter; varsayilan when it is missing or empty.</summary>
    public string? Al(string anahtar, string? varsayilan = null)
        => Parametreler.TryGetValue(anahtar, out var d) && !string.IsNullOrEmpty(d) ? d : varsayilan;

    /// <summary>A whole-number parameter; varsayilan when it is missing or no number.</summary>
    public long AlTam(string anahtar, long varsayilan = 0) => Sayi(Al(anahtar)) ?? varsayilan;

    /// <summary>The table of the record the page was opened from (parameter "v").</summary>
    public string? Varlik => Al("v");

    /// <summary>The id of the record the page was opened from (parameter "id").</summary>
    public long? Id => Sayi(Al("id"));

    /// <summary>Draws the page again with the current parameters; does nothing when the page is not shown.</summary>
    public void Yenile() => _yenile?.Invoke();

    static long? Sayi(string? d) => long.TryParse(d, NumberStyles.Integer, CultureInfo.InvariantCulture, out var x) ? x : null;
}
