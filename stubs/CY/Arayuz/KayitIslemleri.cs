// Stand-in for the CY framework (CY.Arayuz): running a save from a screen, and telling open screens that a
// table's records changed.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using CY.Veri;

namespace CY.Arayuz;

public static class KayitIslemleri
{
    /// <summary>Raised by Duyur with the table and the record id (0: some or many); open lists, records and the dashboard refresh.</summary>
    public static event Action<string, long>? Duyuruldu;

    /// <summary>
    /// Runs islem; true when it finished. A Hata (a DogrulamaHatasi with its field messages) is shown in a
    /// message box and gives false; other exceptions pass.
    /// </summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        try
        {
            islem();
            return true;
        }
        catch (Hata e)
        {
            Ileti.Uyari(e is DogrulamaHatasi d ? string.Join("\n", d.Hatalar.Values) : e.Message, app.Sektor.Ad);
            return false;
        }
    }

    /// <summary>Tells open screens that records of the table changed.</summary>
    public static void Duyur(string varlik, long id = 0) => Duyuruldu?.Invoke(varlik, id);
}
