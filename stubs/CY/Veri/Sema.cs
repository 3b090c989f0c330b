// Stand-in for the CY framework (CY.Veri): builds the SQLite tables from the sector's definition.
// Written for Pati Pusulası from the calls in src/; not the original framework.
namespace CY.Veri;

static class Sema
{
    /// <summary>Creates missing tables and adds missing columns; every table gets id and guncelleme.</summary>
    public static void Kur(Uygulama app)
    {
        var db = app.Db;
        db.Sorgu("CREATE TABLE IF NOT EXISTS `sistem_kullanici` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `ad_soyad` TEXT, `eposta` TEXT, `sifre` TEXT, `rol` TEXT, `telefon` TEXT, `aciklama` TEXT, `aktif` INTEGER DEFAULT 1, `olusturma` TEXT)");
        db.Sorgu("CREATE TABLE IF NOT EXISTS `sistem_kayit` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `zaman` TEXT, `kullanici_id` INTEGER, `islem` TEXT, `varlik` TEXT, `kayit_id` INTEGER, `aciklama` TEXT)");
        db.Sorgu("CREATE TABLE IF NOT EXISTS `sistem_not` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `varlik` TEXT, `kayit_id` INTEGER, `metin` TEXT, `kullanici_id` INTEGER, `zaman` TEXT)");
        db.Sorgu("CREATE TABLE IF NOT EXISTS `sistem_ayar` (`anahtar` TEXT PRIMARY KEY, `deger` TEXT)");
        foreach (var v in app.Sektor.Varliklar.Values)
        {
            db.Sorgu($"CREATE TABLE IF NOT EXISTS `{v.Ad}` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `guncelleme` TEXT)");
            var var = db.Satirlar($"PRAGMA table_info(`{v.Ad}`)").Select(r => r.Metin("name")).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var a in v.Alanlar.Where(a => !var.Contains(a.Ad)))
                db.Sorgu($"ALTER TABLE `{v.Ad}` ADD COLUMN `{a.Ad}` {Tur(a.Tur)}");
        }
    }

    static string Tur(AlanTuru t) => t switch
    {
        AlanTuru.Tam or AlanTuru.Bool or AlanTuru.Baglanti or AlanTuru.Kullanici => "INTEGER",
        AlanTuru.Ondalik => "REAL",
        _ => "TEXT",
    };
}
