/*
 * Draws a small paw shape on a pale, slightly shaded background in memory and encodes it as an RGB
 * PNG, so sample listings get images without any download. Png fills raw scanlines, then writes
 * the signature and IHDR, IDAT and IEND chunks through Parca, which stamps each chunk with a
 * CRC-32 from Crc and CrcTablo. Kaydet picks colors from the seed, writes a temporary file, hands
 * it to DosyaKaydet and deletes the temporary file afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CY.Veri;

namespace PatiPusula;

// Örnek ilanların görselleri ağdan indirilmez; küçük PNG'leri uygulama kendi üretir.
public static class PpDemoGorsel
{
    /// <summary>
    /// Background and paw palettes, both indexed by the seed in Kaydet; each has seven entries.
    /// </summary>
    static readonly (byte, byte, byte)[] Zeminler =
        { (252, 231, 214), (220, 237, 245), (226, 242, 226), (243, 228, 245), (250, 243, 210), (229, 233, 240), (245, 222, 222) };
    static readonly (byte, byte, byte)[] Patiler =
        { (120, 72, 40), (40, 40, 48), (196, 140, 70), (90, 90, 96), (160, 100, 60), (70, 50, 40), (210, 170, 110) };

    /// <summary>
    /// Reflected CRC-32 lookup table for polynomial 0xEDB88320, the checksum PNG chunks use, built
    /// once when the type initializes.
    /// </summary>
    static readonly uint[] CrcTablo = Enumerable.Range(0, 256).Select(n =>
    {
        var c = (uint)n;
        for (var i = 0; i < 8; i++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();

    static uint Crc(byte[] veri, int bas, int uzunluk)
    {
        var c = 0xFFFFFFFFu;
        // Table-driven CRC over veri[bas, bas + uzunluk), with all-ones preset and final
        // inversion.
        for (var i = bas; i < bas + uzunluk; i++) c = CrcTablo[(c ^ veri[i]) & 0xFF] ^ (c >> 8);
        return c ^ 0xFFFFFFFF;
    }

    static void Parca(Stream s, string tur, byte[] veri)
    {
        // Chunk layout is a 4-byte big-endian length, a 4-byte type, the data, then a 4-byte CRC.
        var parca = new byte[8 + veri.Length + 4];
        parca[0] = (byte)(veri.Length >> 24); parca[1] = (byte)(veri.Length >> 16);
        parca[2] = (byte)(veri.Length >> 8); parca[3] = (byte)veri.Length;
        for (var i = 0; i < 4; i++) parca[4 + i] = (byte)tur[i];
        Array.Copy(veri, 0, parca, 8, veri.Length);
        // The CRC covers type and data but not the length, hence offset 4 and count 4 + data
        // length.
        var cv = Crc(parca, 4, 4 + veri.Length);
        parca[^4] = (byte)(cv >> 24); parca[^3] = (byte)(cv >> 16); parca[^2] = (byte)(cv >> 8); parca[^1] = (byte)cv;
        s.Write(parca);
    }

    // RGB truecolor PNG: zemin soluk, üstte küçük bir pati.
    public static byte[] Png(int genislik, int yukseklik, (byte R, byte G, byte B) zemin, (byte R, byte G, byte B) pati)
    {
        // Each row is one filter byte plus 3 bytes per pixel; 320 wide gives 961 bytes, times 240
        // rows is 230640.
        var ham = new byte[yukseklik * (genislik * 3 + 1)];
        var mrkX = genislik / 2.0;
        var mrkY = yukseklik * 0.6;
        // Maps pixels into 200 design units on the shorter side; for 320x240 the scale is 1.2.
        var olcek = Math.Min(genislik, yukseklik) / 200.0;
        (double X, double Y, double R)[] parmaklar =
            { (-46, -58, 17), (-16, -82, 18), (16, -82, 18), (46, -58, 17) };
        for (var satir = 0; satir < yukseklik; satir++)
        {
            var konum = satir * (genislik * 3 + 1);
            ham[konum] = 0; // süzgeç yok
            for (var sutun = 0; sutun < genislik; sutun++)
            {
                var x = (sutun - mrkX) / olcek;
                var y = (satir - mrkY) / olcek;
                // A pixel is paw if it lies in the 48 by 38 unit pad ellipse or any of the four
                // toe circles above it, where negative Y is upward.
                var icinde = (x * x) / (48.0 * 48.0) + (y * y) / (38.0 * 38.0) <= 1;
                foreach (var (PX, PY, PR) in parmaklar)
                    if ((x - PX) * (x - PX) + (y - PY) * (y - PY) <= PR * PR) icinde = true;
                // Background fades from 1.0 at the top to about 0.82 on row 239 of 240; the paw
                // color is not shaded.
                var perde = 1.0 - 0.18 * satir / yukseklik;
                var r = icinde ? pati.R : (byte)Math.Clamp(zemin.R * perde, 0, 255);
                var g = icinde ? pati.G : (byte)Math.Clamp(zemin.G * perde, 0, 255);
                var b = icinde ? pati.B : (byte)Math.Clamp(zemin.B * perde, 0, 255);
                var ofset = konum + 1 + sutun * 3;
                ham[ofset] = r; ham[ofset + 1] = g; ham[ofset + 2] = b;
            }
        }
        using var cikti = new MemoryStream();
        cikti.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        ihdr[0] = (byte)(genislik >> 24); ihdr[1] = (byte)(genislik >> 16);
        ihdr[2] = (byte)(genislik >> 8); ihdr[3] = (byte)genislik;
        ihdr[4] = (byte)(yukseklik >> 24); ihdr[5] = (byte)(yukseklik >> 16);
        ihdr[6] = (byte)(yukseklik >> 8); ihdr[7] = (byte)yukseklik;
        // Color type 2 is truecolor; compression, filter and interlace bytes stay zero.
        ihdr[8] = 8; ihdr[9] = 2; // 8 bit, 3 kanal
        Parca(cikti, "IHDR", ihdr);
        using var sikistirilmis = new MemoryStream();
        // The stream must be disposed before ToArray so the zlib trailer is flushed; leaveOpen
        // keeps sikistirilmis readable afterwards.
        using (var zlib = new ZLibStream(sikistirilmis, CompressionLevel.Optimal, true)) zlib.Write(ham);
        Parca(cikti, "IDAT", sikistirilmis.ToArray());
        Parca(cikti, "IEND", []);
        return cikti.ToArray();
    }

    // Üretilen görseli dosyalar klasörüne kaydeder; kaydedilemezse null döner.
    public static string Kaydet(Uygulama app, int tohum, string klasor = "hayvan")
    {
        var gecici = Path.Combine(app.Yollar.Kok, "ornek-foto-" + tohum.ToString(Pp.Inv) + ".png");
        try
        {
            // Seed 10 picks background 10 % 7 = 3 and paw (10 / 3) % 7 = 3.
            File.WriteAllBytes(gecici, Png(320, 240, Zeminler[tohum % Zeminler.Length], Patiler[(tohum / 3) % Patiler.Length]));
            return app.DosyaKaydet(gecici, klasor, true, "ornek-" + tohum.ToString(Pp.Inv) + ".png");
        }
        catch (Exception hata) when (hata is IOException or UnauthorizedAccessException or Hata)
        {
            // Only IO, access and Hata errors turn into null; the finally block still removes the
            // temporary file.
            return null;
        }
        finally { try { if (File.Exists(gecici)) File.Delete(gecici); } catch (IOException) { } }
    }
}
