// Stand-in for the CY framework (CY.Veri): raw SQL on SQLite (Microsoft.Data.Sqlite), "?" placeholders bound in order.
// Written for Pati Pusulası from the calls in src/; not the original framework.
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>Raw SQL access. Rows come back as Kayit (INTEGER → long, REAL → double, TEXT → string, NULL → null).</summary>
public class Db : IDisposable
{
    readonly SqliteConnection _bag;
    SqliteTransaction? _islem;
    int _derinlik;

    public Db(string dosya)
    {
        _bag = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dosya, Pooling = false }.ToString());
        _bag.Open();
    }

    public List<Kayit> Satirlar(string sql, params object?[] p)
    {
        using var cmd = Komut(sql, p);
        using var r = cmd.ExecuteReader();
        var liste = new List<Kayit>();
        while (r.Read())
        {
            var k = new Kayit();
            for (int i = 0; i < r.FieldCount; i++) k[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            liste.Add(k);
        }
        return liste;
    }

    public Kayit? Satir(string sql, params object?[] p) => Satirlar(sql, p).FirstOrDefault();

    object? Deger(string sql, object?[] p)
    {
        using var cmd = Komut(sql, p);
        var d = cmd.ExecuteScalar();
        return d is DBNull ? null : d;
    }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Deger(sql, p));
    public string? DegerMetin(string sql, params object?[] p) => Deger(sql, p) is { } d ? Cevir.Metin(d) : null;
    public decimal DegerOndalik(string sql, params object?[] p) => Cevir.Ondalik(Deger(sql, p));
    public List<object?> Kolon(string sql, params object?[] p) => Satirlar(sql, p).Select(k => k.FirstOrDefault().Value).ToList();
    public List<long> KolonTam(string sql, params object?[] p) => Kolon(sql, p).Select(Cevir.Tam).ToList();

    /// <summary>Runs a statement; returns the rows it changed.</summary>
    public int Sorgu(string sql, params object?[] p)
    {
        using var cmd = Komut(sql, p);
        return cmd.ExecuteNonQuery();
    }

    /// <summary>Raw UPDATE of the given columns of one row: no hooks, no checks.</summary>
    public void Guncelle(string tablo, Kayit veri, long id)
    {
        var alanlar = veri.Alanlar.Where(a => a != "id").ToList();
        if (alanlar.Count == 0) return;
        var p = alanlar.Select(a => veri[a]).Append(id).ToArray();
        Sorgu($"UPDATE `{tablo}` SET " + string.Join(", ", alanlar.Select(a => $"`{a}` = ?")) + " WHERE `id` = ?", p);
    }

    public long SonId() => DegerTam("SELECT last_insert_rowid()");

    /// <summary>
    /// Runs islem in a transaction: commit on success, roll back and rethrow on failure. Nests: an inner
    /// call is a savepoint, so an inner failure that the caller catches undoes only the inner work.
    /// </summary>
    public void Islem(Action islem)
    {
        if (_derinlik == 0)
        {
            _islem = _bag.BeginTransaction();
            _derinlik++;
            try { islem(); _derinlik--; _islem.Commit(); }
            catch { _derinlik = 0; _islem.Rollback(); throw; }
            finally { if (_derinlik == 0) { _islem.Dispose(); _islem = null; } }
            return;
        }
        var ad = "sp" + _derinlik;
        _islem!.Save(ad);
        _derinlik++;
        try { islem(); _derinlik--; _islem.Release(ad); }
        catch { _derinlik--; _islem.Rollback(ad); _islem.Release(ad); throw; }
    }

    SqliteCommand Komut(string sql, object?[] p)
    {
        var cmd = _bag.CreateCommand();
        cmd.Transaction = _islem;
        cmd.CommandText = Yer(sql, p.Length);
        for (int i = 0; i < p.Length; i++) cmd.Parameters.AddWithValue("@p" + i, Bagla(p[i]));
        return cmd;
    }

    /// <summary>Numbers each "?" outside quotes and backticks as @p0, @p1 …</summary>
    static string Yer(string sql, int adet)
    {
        if (adet == 0 || !sql.Contains('?')) return sql;
        var sb = new StringBuilder(sql.Length + adet * 3);
        char tirnak = '\0';
        int n = 0;
        foreach (var c in sql)
        {
            if (tirnak != '\0') { if (c == tirnak) tirnak = '\0'; sb.Append(c); }
            else if (c is '\'' or '"' or '`') { tirnak = c; sb.Append(c); }
            else if (c == '?') sb.Append("@p").Append(n++);
            else sb.Append(c);
        }
        if (n != adet) throw new InvalidOperationException($"SQL has {n} placeholders but {adet} values: {sql}");
        return sb.ToString();
    }

    static object Bagla(object? d) => d switch
    {
        null => DBNull.Value,
        decimal m => (double)m,
        bool b => b ? 1L : 0L,
        int i => (long)i,
        DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
        _ => d,
    };

    public void Dispose() { _islem?.Dispose(); _bag.Dispose(); }
}
