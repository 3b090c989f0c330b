// Stand-in for the CY framework: a sector's print templates, registered on the table they print.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using CY.Arayuz;
using CY.Belge;

namespace CY.Veri;

public abstract partial class Sektor
{
    public List<YazdirItem> Yazdirmalar { get; } = new();

    /// <summary>Registers a print template of a table under its key, with its Turkish title.</summary>
    protected void Yazdir(string varlik, string anahtar, string baslik, Action<BelgeYazici, Kayit, Uygulama> sablon)
        => Yazdirmalar.Add(new YazdirItem(varlik, anahtar, baslik, sablon));
}
