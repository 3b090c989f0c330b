// Stand-in for the CY framework (CY.Arayuz): the vocabulary a sector uses for option badges and print entries.
// Written for Pati Pusulası from the calls in src/; not the original framework.
namespace CY.Arayuz;

/// <summary>Badge colour of an option value.</summary>
public enum BadgeSinifi { Gri, Mavi, Yesil, Sari, Turuncu, Kirmizi, Mor }

/// <summary>A print template registered on a table under its key.</summary>
public sealed record YazdirItem(string Varlik, string Anahtar, string Baslik, Action<CY.Belge.BelgeYazici, CY.Veri.Kayit, CY.Veri.Uygulama> Sablon);
