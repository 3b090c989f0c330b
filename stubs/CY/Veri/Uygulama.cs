// Stand-in for the CY framework (CY.Veri): the application facade — records, the save and delete pipeline
// with the sector's hooks, settings, users and sign-in, the activity log, notes and stored files.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Globalization;
using System.Security.Cryptography;

namespace CY.Veri;

public class Uygulama : IDisposable
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public Uygulama(Sektor sektor, string klasor)
    {
        Sektor = sektor;
        Directory.CreateDirectory(klasor);
        Yollar = new Yollar(klasor);
        Db = new Db(Path.Combine(klasor, "veri.db"));
        Motor = new Motor(this);
        Kimlik = new Kimlik(this);
        Notlar = new Notlar(this);
        Sema.Kur(this);
    }

    public Sektor Sektor { get; }
    public Db Db { get; }
    public Motor Motor { get; }
    public Kimlik Kimlik { get; }
    public Notlar Notlar { get; }
    public Yollar Yollar { get; }

    /// <summary>Raised by Bildir; the window shows these notices.</summary>
    public event Action<string, string>? Bildirildi;

    public Varlik Varlik(string ad) => Sektor.Varliklar.TryGetValue(ad, out var v) ? v : throw new Hata("Tanımsız tablo: " + ad);

    // ---- reading -------------------------------------------------------------

    public List<Kayit> Listele(string varlik, Kosul? kosul = null, string? siralama = null, int limit = 0)
    {
        var p = new List<object?>();
        var sql = $"SELECT * FROM `{Varlik(varlik).Ad}` WHERE " + (kosul ?? new Kosul()).Sql(p, Kimlik.KullaniciId)
                  + " ORDER BY " + Sirala(siralama);
        if (limit > 0) sql += " LIMIT " + limit.ToString(Inv);
        return Db.Satirlar(sql, p.ToArray());
    }

    static string Sirala(string? siralama)
    {
        var s = (siralama ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (s.Length == 0) return "`id` ASC";
        var yon = s.Length > 1 && s[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
        return $"`{s[0].Replace("`", "")}` {yon}, `id` {yon}";
    }

    public int Say(string varlik, Kosul? kosul = null)
    {
        var p = new List<object?>();
        var sql = $"SELECT COUNT(*) FROM `{Varlik(varlik).Ad}` WHERE " + (kosul ?? new Kosul()).Sql(p, Kimlik.KullaniciId);
        return (int)Db.DegerTam(sql, p.ToArray());
    }

    public Kayit? Bul(string varlik, long id) => Db.Satir($"SELECT * FROM `{Varlik(varlik).Ad}` WHERE `id` = ?", id);

    /// <summary>The lines of a record, from "&lt;varlik&gt;_kalem" by "&lt;varlik&gt;_id", in id order.</summary>
    public List<Kayit> Kalemler(string varlik, long id)
    {
        var kv = Varlik(varlik).KalemVarligi ?? throw new Hata(Varlik(varlik).Baslik + " kalemli bir kayıt değil.");
        return Db.Satirlar($"SELECT * FROM `{kv}` WHERE `{varlik}_id` = ? ORDER BY `id`", id);
    }

    /// <summary>The label of an option value; the value itself when it is no option, "" when empty.</summary>
    public string Goster(string varlik, string alan, object? deger)
    {
        var kod = Cevir.Metin(deger);
        var v = Varlik(varlik);
        return v.Alanlar.Var(alan) ? v.Alanlar[alan].Etiket(kod) ?? kod : kod;
    }

    /// <summary>
    /// The name of a record: its display fields joined (options by their label, dates as "dd.MM.yyyy"); "#id" when
    /// they are empty or the record is gone.
    /// </summary>
    public string GorunumAdi(string varlik, long id)
    {
        var v = Varlik(varlik);
        var k = Bul(varlik, id);
        string Deger(string a) => v.Alanlar.Var(a) ? v.Alanlar[a].Tur switch
        {
            AlanTuru.Secim => Goster(varlik, a, k![a]),
            AlanTuru.Tarih or AlanTuru.TarihSaat => Tr.TarihBicim(k![a]),
            _ => Cevir.Metin(k![a]),
        } : Cevir.Metin(k![a]);
        var ad = k == null ? "" : string.Join(" ", v.Gorunum.Select(a => Deger(a).Trim()).Where(x => x.Length > 0));
        return ad.Length > 0 ? ad : "#" + id.ToString(Inv);
    }

    // ---- writing -------------------------------------------------------------

    /// <summary>
    /// Inserts (id null or ≤ 0) or updates a record. An update merges the given fields onto the stored
    /// record. Defaults apply on insert; access control unless secenek.Denetim is false; then the given
    /// lines' defaults and computed fields, the before-save hook, auto-numbers and computed fields, the
    /// row, the lines (when given), the header totals and the after-save hook, all in one transaction.
    /// </summary>
    public long Kaydet(string varlik, Kayit veri, long? id = null, List<Kayit>? kalemler = null, KaydetSecenek? secenek = null)
    {
        var v = Varlik(varlik);
        long sonuc = 0;
        Db.Islem(() => sonuc = KaydetIc(v, veri, id is > 0 ? id : null, kalemler, secenek ?? new KaydetSecenek()));
        return sonuc;
    }

    long KaydetIc(Varlik v, Kayit veri, long? id, List<Kayit>? kalemler, KaydetSecenek secenek)
    {
        Kayit? eski = null;
        Kayit k;
        if (id is long mevcut)
        {
            eski = Bul(v.Ad, mevcut) ?? throw new Hata($"{v.Baslik} kaydı bulunamadı (#{mevcut}).");
            k = eski.Kopya();
            foreach (var (a, d) in veri) k[a] = d;
            k["id"] = mevcut;
        }
        else
        {
            k = veri.Kopya();
            k["id"] = null;
            foreach (var a in v.Alanlar)
                if (a.VarsayilanDeger != null && Cevir.Metin(k[a.Ad]).Length == 0) k[a.Ad] = Ozel(a.VarsayilanDeger);
        }
        if (secenek.Denetim)
        {
            if (!Kimlik.Izin(v.Ad, "yaz")) throw new Hata($"{v.Baslik} kaydetme yetkiniz yok.");
            if (eski != null && !Motor.ErisimVar(v.Ad, eski.Id)) throw new Hata($"Bu {v.Baslik.ToLower(Tr.Kultur)} kaydına erişiminiz yok.");
        }
        if (v.KalemVarligi != null && kalemler != null)
            foreach (var satir in kalemler) KalemAlanlari(Varlik(v.KalemVarligi), satir);
        if (v.Kapi.Once != null) k = v.Kapi.Once(k, eski, this, kalemler);
        foreach (var a in v.Alanlar)
        {
            if (a.NumaraOnek != null && Cevir.Metin(k[a.Ad]).Length == 0) k[a.Ad] = Numara(v, a);
            if (a.Hesap != null) k[a.Ad] = a.Hesap(k);
        }
        k["guncelleme"] = Tr.Simdi();
        var kolonlar = k.Alanlar.Where(a => a != "id" && (v.Alanlar.Var(a) || a == "guncelleme")).ToList();
        var degerler = kolonlar.Select(a => k[a]).ToList();
        if (eski == null)
        {
            Db.Sorgu($"INSERT INTO `{v.Ad}` (" + string.Join(", ", kolonlar.Select(a => $"`{a}`")) + ") VALUES ("
                     + string.Join(", ", kolonlar.Select(_ => "?")) + ")", degerler.ToArray());
            k["id"] = Db.SonId();
        }
        else
        {
            degerler.Add(k.Id);
            Db.Sorgu($"UPDATE `{v.Ad}` SET " + string.Join(", ", kolonlar.Select(a => $"`{a}` = ?")) + " WHERE `id` = ?", degerler.ToArray());
        }
        if (v.KalemVarligi != null)
        {
            if (kalemler != null) KalemleriYaz(v, k.Id, kalemler);
            var toplamlar = new Kayit();
            foreach (var a in v.Alanlar.Where(a => a.KalemToplami != null))
                toplamlar[a.Ad] = k[a.Ad] = Db.DegerOndalik($"SELECT COALESCE(SUM(`{a.KalemToplami}`), 0) FROM `{v.KalemVarligi}` WHERE `{v.Ad}_id` = ?", k.Id);
            Db.Guncelle(v.Ad, toplamlar, k.Id);
        }
        v.Kapi.Sonra?.Invoke(k, eski, this);
        return k.Id;
    }

    /// <summary>Makes the stored lines equal the list: lines with a known id are updated, others inserted, the rest deleted.</summary>
    void KalemleriYaz(Varlik v, long id, List<Kayit> kalemler)
    {
        var kv = Varlik(v.KalemVarligi!);
        var fk = v.Ad + "_id";
        var mevcut = Db.KolonTam($"SELECT `id` FROM `{kv.Ad}` WHERE `{fk}` = ?", id).ToHashSet();
        var kalan = new HashSet<long>();
        foreach (var satir in kalemler)
        {
            var s = satir.Kopya();
            s[fk] = id;
            KalemAlanlari(kv, s);
            var kolonlar = s.Alanlar.Where(kv.Alanlar.Var).ToList();
            if (s.Id > 0 && mevcut.Contains(s.Id))
            {
                Db.Sorgu($"UPDATE `{kv.Ad}` SET " + string.Join(", ", kolonlar.Select(a => $"`{a}` = ?")) + " WHERE `id` = ?",
                    kolonlar.Select(a => s[a]).Append(s.Id).ToArray());
                kalan.Add(s.Id);
            }
            else
            {
                Db.Sorgu($"INSERT INTO `{kv.Ad}` (" + string.Join(", ", kolonlar.Select(a => $"`{a}`")) + ") VALUES ("
                         + string.Join(", ", kolonlar.Select(_ => "?")) + ")", kolonlar.Select(a => s[a]).ToArray());
                satir["id"] = Db.SonId();
                kalan.Add(satir.Id);
            }
        }
        foreach (var eskiId in mevcut.Where(x => !kalan.Contains(x)))
            Db.Sorgu($"DELETE FROM `{kv.Ad}` WHERE `id` = ?", eskiId);
    }

    /// <summary>Fills a line's empty fields with their defaults and computes its formulas.</summary>
    void KalemAlanlari(Varlik kv, Kayit s)
    {
        foreach (var a in kv.Alanlar)
        {
            if (a.VarsayilanDeger != null && Cevir.Metin(s[a.Ad]).Length == 0) s[a.Ad] = Ozel(a.VarsayilanDeger);
            if (a.Hesap != null) s[a.Ad] = a.Hesap(s);
        }
    }

    /// <summary>"PREFIX-yyyy-00001": the next serial of this year's numbers.</summary>
    string Numara(Varlik v, Alan a)
    {
        var onek = $"{a.NumaraOnek}-{Saat.Bugun.Year.ToString(Inv)}-";
        var son = Db.DegerTam($"SELECT MAX(CAST(substr(`{a.Ad}`, ?) AS INTEGER)) FROM `{v.Ad}` WHERE `{a.Ad}` LIKE ?", onek.Length + 1, onek + "%");
        return onek + (son + 1).ToString("00000", Inv);
    }

    object? Ozel(object deger) => deger switch
    {
        ":kullanici" => Kimlik.KullaniciId,
        ":bugun" => Tr.Bugun(),
        ":simdi" => Tr.Simdi(),
        _ => deger,
    };

    /// <summary>Deletes a record with its hooks and lines, in one transaction.</summary>
    public void Sil(string varlik, long id)
    {
        var v = Varlik(varlik);
        Db.Islem(() =>
        {
            var k = Bul(v.Ad, id) ?? throw new Hata($"{v.Baslik} kaydı bulunamadı (#{id}).");
            if (!Kimlik.Izin(v.Ad, "yaz") || !Motor.ErisimVar(v.Ad, id)) throw new Hata($"{v.Baslik} silme yetkiniz yok.");
            v.Kapi.SilOnce?.Invoke(k, this);
            if (v.KalemVarligi != null) Db.Sorgu($"DELETE FROM `{v.KalemVarligi}` WHERE `{v.Ad}_id` = ?", id);
            Db.Sorgu($"DELETE FROM `{v.Ad}` WHERE `id` = ?", id);
            v.Kapi.SilSonra?.Invoke(k, this);
        });
    }

    // ---- settings ------------------------------------------------------------

    /// <summary>A stored setting, else the sector's default, else varsayilan.</summary>
    public string? Ayar(string anahtar, string? varsayilan = null)
        => Db.DegerMetin("SELECT `deger` FROM `sistem_ayar` WHERE `anahtar` = ?", anahtar)
           ?? (Sektor.Ayarlar.TryGetValue(anahtar, out var m) ? m.Varsayilan : varsayilan);

    /// <summary>Stores a setting; null goes back to the default.</summary>
    public void AyarYaz(string anahtar, string? deger)
    {
        if (deger == null) Db.Sorgu("DELETE FROM `sistem_ayar` WHERE `anahtar` = ?", anahtar);
        else Db.Sorgu("INSERT INTO `sistem_ayar` (`anahtar`, `deger`) VALUES (?, ?) ON CONFLICT(`anahtar`) DO UPDATE SET `deger` = excluded.`deger`", anahtar, deger);
    }

    public long SektorAyarTam(string anahtar, long varsayilan)
        => long.TryParse(Ayar("sektor_" + anahtar)?.Trim(), NumberStyles.Integer, Inv, out var x) ? x : varsayilan;
    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan)
        => Tr.SayiCoz(Ayar("sektor_" + anahtar)) ?? varsayilan;
    public bool SektorAyarBool(string anahtar, bool varsayilan = false)
        => Ayar("sektor_" + anahtar) is { } s && s.Trim().Length > 0 ? Cevir.Bool(s) : varsayilan;
    public string SektorAyarMetin(string anahtar, string varsayilan) => Ayar("sektor_" + anahtar) ?? varsayilan;

    // ---- users, log, notices ---------------------------------------------------

    public string? KullaniciAdi(long id) => Db.DegerMetin("SELECT `ad_soyad` FROM `sistem_kullanici` WHERE `id` = ?", id);

    /// <summary>Creates a user with a salted PBKDF2 password hash; the role "yonetici" is the administrator.</summary>
    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol, string? telefon = null, string? aciklama = null)
    {
        if (adSoyad.Trim().Length == 0 || eposta.Trim().Length == 0) throw new Hata("Ad soyad ve e-posta gerekli.");
        if (sifre.Length < 8) throw new Hata("Şifre en az 8 karakter olmalı.");
        if (rol != Kimlik.YoneticiRolu && !Sektor.Roller.ContainsKey(rol)) throw new Hata("Tanımsız rol: " + rol);
        if (Db.DegerTam("SELECT COUNT(*) FROM `sistem_kullanici` WHERE lower(`eposta`) = lower(?)", eposta.Trim()) > 0)
            throw new Hata("Bu e-posta ile bir kullanıcı zaten var.");
        Db.Sorgu("INSERT INTO `sistem_kullanici` (`ad_soyad`, `eposta`, `sifre`, `rol`, `telefon`, `aciklama`, `aktif`, `olusturma`) VALUES (?, ?, ?, ?, ?, ?, 1, ?)",
            adSoyad.Trim(), eposta.Trim(), Kimlik.SifreOzeti(sifre), rol, telefon, aciklama, Tr.Simdi());
        return Db.SonId();
    }

    /// <summary>Appends to the activity log (sistem_kayit).</summary>
    public void KayitEkle(string islem, string? varlik = null, long kayitId = 0, string? aciklama = null)
        => Db.Sorgu("INSERT INTO `sistem_kayit` (`zaman`, `kullanici_id`, `islem`, `varlik`, `kayit_id`, `aciklama`) VALUES (?, ?, ?, ?, ?, ?)",
            Tr.Simdi(), Kimlik.KullaniciId, islem, varlik, kayitId, aciklama);

    /// <summary>A notice for the user ("bilgi", "basari", "uyari", "hata").</summary>
    public void Bildir(string tur, string mesaj) => Bildirildi?.Invoke(tur, mesaj);

    /// <summary>A behaviour-test assertion: fails the running test (not a Hata, so it never passes as a refusal).</summary>
    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new DogrulamaBasarisiz(mesaj);
    }

    // ---- files -----------------------------------------------------------------

    /// <summary>Copies a file into the store (folder "dosyalar/klasor" under the data folder); returns its relative path.</summary>
    public string DosyaKaydet(string kaynakYol, string klasor, bool ustuneYaz = false, string? hedefAd = null)
    {
        if (!File.Exists(kaynakYol)) throw new Hata("Dosya bulunamadı: " + kaynakYol);
        var ad = Path.GetFileName(hedefAd ?? Path.GetFileName(kaynakYol));
        var hedefKlasor = Path.Combine(Yollar.Dosyalar, klasor);
        Directory.CreateDirectory(hedefKlasor);
        if (!ustuneYaz)
        {
            var kok = Path.GetFileNameWithoutExtension(ad); var uzanti = Path.GetExtension(ad);
            for (int i = 2; File.Exists(Path.Combine(hedefKlasor, ad)); i++) ad = $"{kok}-{i}{uzanti}";
        }
        File.Copy(kaynakYol, Path.Combine(hedefKlasor, ad), ustuneYaz);
        return klasor + "/" + ad;
    }

    public string DosyaYolu(string goreli) => Path.Combine(Yollar.Dosyalar, goreli.Replace('\\', '/'));

    public void Dispose() => Db.Dispose();
}

/// <summary>A failed behaviour-test assertion.</summary>
public class DogrulamaBasarisiz : Exception
{
    public DogrulamaBasarisiz(string mesaj) : base(mesaj) { }
}

/// <summary>The data folder and the store of files under it.</summary>
public class Yollar
{
    public Yollar(string kok) { Kok = kok; }
    public string Kok { get; }
    public string Dosyalar => Path.Combine(Kok, "dosyalar");
}

/// <summary>Notes attached to records (separate from the activity log).</summary>
public class Notlar
{
    readonly Uygulama _app;
    public Notlar(Uygulama app) { _app = app; }
    public void Ekle(string varlik, long kayitId, string metin)
        => _app.Db.Sorgu("INSERT INTO `sistem_not` (`varlik`, `kayit_id`, `metin`, `kullanici_id`, `zaman`) VALUES (?, ?, ?, ?, ?)",
            varlik, kayitId, metin, _app.Kimlik.KullaniciId, Tr.Simdi());
}

/// <summary>Row access through the tables' list scopes.</summary>
public class Motor
{
    readonly Uygulama _app;
    public Motor(Uygulama app) { _app = app; }

    /// <summary>Nothing is cached between calls, so there is nothing to clear.</summary>
    public void OnbellekTemizle() { }

    /// <summary>Whether the signed-in user may read the table and the record lies in the table's list scope.</summary>
    public bool ErisimVar(string varlik, long id)
    {
        if (!_app.Kimlik.Izin(varlik, "oku")) return false;
        var kosul = ListeKosulu(varlik);
        return kosul == null || _app.Say(varlik, kosul + new Kosul { ["id"] = id }) > 0;
    }

    /// <summary>The table's list scope for the signed-in user; null means every row.</summary>
    public Kosul? ListeKosulu(string varlik) => _app.Varlik(varlik).Kapi.ListeKosul?.Invoke(_app);
}

/// <summary>The session: who is signed in, their role and permissions. No session means access control is off.</summary>
public class Kimlik
{
    public const string YoneticiRolu = "yonetici";
    readonly Uygulama _app;
    public Kimlik(Uygulama app) { _app = app; }

    public Kayit? Kullanici { get; private set; }
    public long? KullaniciId => Kullanici?.Id;
    public string? Rol => Kullanici?.Metin("rol");
    public bool Yonetici => Rol == YoneticiRolu;

    public void OturumAc(long kullaniciId)
        => Kullanici = _app.Db.Satir("SELECT * FROM `sistem_kullanici` WHERE `id` = ? AND `aktif` = 1", kullaniciId)
                       ?? throw new Hata("Kullanıcı bulunamadı ya da pasif.");
    public void OturumAc(Kayit kullanici) => OturumAc(kullanici.Id);

    /// <summary>Signs in by e-mail and password; false when they don't match an active user.</summary>
    public bool GirisYap(string eposta, string sifre)
    {
        var k = _app.Db.Satir("SELECT * FROM `sistem_kullanici` WHERE lower(`eposta`) = lower(?) AND `aktif` = 1", eposta.Trim());
        if (k == null || !SifreDogru(sifre, k.Metin("sifre"))) return false;
        Kullanici = k;
        return true;
    }

    /// <summary>True without a session and for the administrator; otherwise the role's permission. Lines follow their parent.</summary>
    public bool Izin(string varlik, string islem)
    {
        if (Kullanici == null || Yonetici) return true;
        var ust = _app.Sektor.Varliklar.Values.FirstOrDefault(v => v.KalemVarligi == varlik)?.Ad ?? varlik;
        return Rol is { } r && _app.Sektor.Roller.TryGetValue(r, out var d) && d.Izin(ust, islem);
    }

    internal static string SifreOzeti(string sifre)
    {
        var tuz = RandomNumberGenerator.GetBytes(16);
        var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre, tuz, 100_000, HashAlgorithmName.SHA256, 32);
        return Convert.ToHexString(tuz) + ":" + Convert.ToHexString(ozet);
    }

    static bool SifreDogru(string sifre, string kayitli)
    {
        var p = kayitli.Split(':');
        if (p.Length != 2) return false;
        var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre, Convert.FromHexString(p[0]), 100_000, HashAlgorithmName.SHA256, 32);
        return CryptographicOperations.FixedTimeEquals(ozet, Convert.FromHexString(p[1]));
    }
}
