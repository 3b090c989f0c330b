/*
 * Declares an animal shelter sector by running a fixed set of registration calls from the
 * constructor: table and field definitions, hooks that point to static members of Pp, roles with
 * read and write table lists, setting defaults, screens and printable documents. Each later
 * registration refers back to tables by the string keys the table methods declare, such as
 * "hayvan" or "kafes", so a key is tied to every place that repeats it. Sample data is not created
 * during construction; the constructor only stores OrnekIlanlar, which saves records through
 * app.Kaydet when it is invoked. Tests are handed to PpTestler.
 */
using CY.Arayuz;
using static CY.Arayuz.BadgeSinifi;
namespace PatiPusula;

/// <summary>Pati Pusulası sektör tanımı: belediye hayvan bakımevinin 22 tablosu (alanlar, seçenekler, varsayılanlar,
/// numaralar, hesaplanan alanlar), kancaları, rolleri ve ayarları. Menüler, sayfalar, raporlar ve belgeler ayrı eklenir.</summary>
public sealed partial class PatiPusulaSektoru : Sektor
{
    /// <summary>
    /// Runs the steps in a set order: tables first, then hooks, roles, settings, screens and
    /// documents, which all name tables by the keys Tablolar declares.
    /// </summary>
    public PatiPusulaSektoru()
    {
        Ad = "Pati Pusulası";
        Tablolar();
        Kapilar();
        Yetkiler();
        Ayarlari();
        Arayuzler();
        Belgeler();
        // Assigns the method group without calling it, so constructing the sector writes no
        // record; OrnekIlanlar needs a Uygulama that only whoever invokes OrnekVeri can supply.
        OrnekVeri = OrnekIlanlar;
    }

    /// <summary>
    /// Test registration is delegated entirely to PpTestler.Kaydet with the same Davranis argument.
    /// </summary>
    public override void Testler(Davranis d) => PpTestler.Kaydet(d);

    // ---- tablolar ------------------------------------------------------------

    void Tablolar()
    {
        // Seven groups declare the 22 tables. Bag calls may name tables declared later in this
        // list: gunluk_bakim, declared in Tesisler, links to stok_kart, which Stok declares last.
        Tesisler();
        Hayvanlar();
        Saglik();
        Klinikler();
        Saha();
        Sahiplendirme();
        Stok();
    }

    void Tesisler()
    {
        // The third argument of Tablo names a column of the same table, "ad" here; some tables,
        // such as gunluk_bakim and hayvan, pass two column names.
        var tesis = Tablo("tesis", "Tesis", "ad");
        tesis.Siralama = "kod ASC";
        tesis.Metin("kod", "Kod");
        tesis.Metin("ad", "Ad");
        // Secim takes a key, a label, then one or more (value, display text, badge colour) tuples;
        // tesis has a single option, gecici_bakimevi, which is the value the sample data writes.
        tesis.Secim("tur", "Tesis türü", ("gecici_bakimevi", "Geçici hayvan bakımevi", Mavi));
        // Boolean defaults are passed as the integer 1, the same form the sample data uses with
        // ["aktif"] = 1.
        tesis.Bool("aktif", "Aktif").Varsayilan(1);

        var kafes = Tablo("kafes", "Kafes", "kod");
        kafes.Siralama = "kod ASC";
        kafes.Metin("kod", "Kod");
        kafes.Bag("tesis_id", "Tesis", "tesis");
        kafes.Metin("blok", "Blok");
        // The cage types share keys such as izolasyon and kuduz_gozlem with the kafes_transfer
        // neden list, but each Secim call declares its own list, so editing one does not change
        // the other.
        kafes.Secim("tur", "Kafes türü", ("karantina", "Karantina", Sari), ("izolasyon", "İzolasyon", Turuncu),
            ("kuduz_gozlem", "Kuduz gözlem", Kirmizi), ("genel_kopek", "Genel (köpek)", Mavi), ("kedi_odasi", "Kedi odası", Mor),
            ("post_op", "Post-op / tedavi", Yesil));
        // uygun_tur offers karma for mixed species; the sample cages pass only kopek or kedi here.
        kafes.Secim("uygun_tur", "Uygun tür", ("kopek", "Köpek", Mavi), ("kedi", "Kedi", Mor), ("karma", "Karma (kedi + köpek)", Gri));
        kafes.Tam("kapasite", "Kapasite");
        // The default is given as the option key aktif, not its label Aktif; tur and uygun_tur on
        // this table carry no default.
        kafes.Secim("durum", "Durum", ("aktif", "Aktif", Yesil), ("dezenfeksiyonda", "Dezenfeksiyonda", Sari),
            ("bakimda", "Bakımda", Turuncu), ("kapali", "Kapalı", Gri)).Varsayilan("aktif");
        // Numara gives the field a prefix. Twelve fields across these tables get one, and no two
        // share it: KF, PP, KB, CK, MY, OP, KG, HK, IH, BV, SZ and SF.
        kafes.Metin("qr_kod", "QR kodu").Numara("KF");
        // The three dezenfeksiyon columns are declared without Formul, unlike the tutar and
        // toplam_miktar columns of the kalem tables.
        kafes.Tarih("son_dezenfeksiyon", "Son dezenfeksiyon");
        kafes.Tam("dezenfeksiyon_periyot_gun", "Dezenfeksiyon periyodu (gün)");
        kafes.Tarih("sonraki_dezenfeksiyon", "Sonraki dezenfeksiyon");

        // Links to kafes twice, as the old and the new cage, plus once to hayvan; Kapilar
        // registers once, sonra and silOnce hooks for this table.
        var transfer = Tablo("kafes_transfer", "Kafes transferi", "tarih_saat");
        transfer.Bag("hayvan_id", "Hayvan", "hayvan");
        transfer.Bag("eski_kafes_id", "Eski kafes", "kafes");
        transfer.Bag("yeni_kafes_id", "Yeni kafes", "kafes");
        transfer.TarihSaat("tarih_saat", "Transfer zamanı");
        transfer.Secim("neden", "Neden", ("kapasite", "Kapasite", Gri), ("karantina_bitti", "Karantina bitti", Yesil),
            ("izolasyon", "İzolasyon", Turuncu), ("kuduz_gozlem", "Kuduz gözlem", Kirmizi), ("tedavi", "Tedavi / post-op", Mavi));
        transfer.Bool("asim_onayi", "Kapasite aşım onayı");
        transfer.Metin("gerekce", "Gerekçe");

        // Tablo receives tarih and vardiya as its column names, and rows are listed newest first
        // by tarih DESC.
        var bakim = Tablo("gunluk_bakim", "Günlük bakım", "tarih", "vardiya");
        bakim.Siralama = "tarih DESC";
        bakim.Tarih("tarih", "Tarih");
        bakim.Secim("vardiya", "Vardiya", ("sabah", "Sabah", Sari), ("ogle", "Öğle", Turuncu), ("aksam", "Akşam", Mor), ("gece", "Gece", Mavi));
        bakim.Bag("kafes_id", "Kafes", "kafes");
        // Kullanici fields here default to the string ":kullanici", and kayit_zamani below to
        // ":simdi"; both start with a colon, unlike literal defaults such as "aktif" or 1.
        bakim.Kullanici("personel", "Personel").Varsayilan(":kullanici");
        bakim.Bool("beslendi", "Beslendi");
        bakim.Bool("su_verildi", "Su verildi");
        bakim.Bool("temizlendi", "Temizlendi");
        bakim.Bool("dezenfekte_edildi", "Dezenfekte edildi");
        bakim.Bool("ilac_verildi", "İlaç verildi");
        // mama_stok_kart_id, mama_kg and stok_islendi are the columns that tie a care row to
        // stok_kart; gunluk_bakim is also one of the kaynak_turu options on stok_hareket.
        bakim.Bag("mama_stok_kart_id", "Mama (stok kartı)", "stok_kart");
        bakim.Ondalik("mama_kg", "Mama (kg)");
        bakim.Bool("stok_islendi", "Stoğa işlendi");
        bakim.Bool("sorun_var", "Sorun var");
        bakim.Secim("sorun_turu", "Sorun türü", ("yaralanma", "Yaralanma", Kirmizi), ("kavga", "Kavga", Turuncu),
            ("ishal_kusma", "İshal / kusma", Turuncu), ("istahsizlik", "İştahsızlık", Sari), ("halsizlik", "Halsizlik", Sari),
            ("kacma", "Kaçma / kayıp", Kirmizi), ("kafes_hasari", "Kafes hasarı", Gri), ("diger", "Diğer", Gri));
        bakim.Bool("veteriner_goruldu", "Veteriner gördü");
        bakim.UzunMetin("gozlem_notu", "Gözlem notu");
        bakim.Dosya("foto", "Fotoğraf");
        bakim.TarihSaat("kayit_zamani", "Kayıt zamanı").Varsayilan(":simdi");
    }

    void Hayvanlar()
    {
        // Titled by kayit_no and ad and listed by kayit_no ascending; kayit_no is the field with
        // the PP prefix.
        var hayvan = Tablo("hayvan", "Hayvan", "kayit_no", "ad");
        hayvan.Siralama = "kayit_no ASC";
        hayvan.Metin("kayit_no", "Kayıt no").Numara("PP");
        hayvan.Metin("ad", "Adı");
        hayvan.Secim("tur", "Tür", ("kopek", "Köpek", Mavi), ("kedi", "Kedi", Mor), ("diger", "Diğer", Gri));
        hayvan.Secim("cinsiyet", "Cinsiyet", ("disi", "Dişi", Mor), ("erkek", "Erkek", Mavi), ("bilinmiyor", "Bilinmiyor", Gri));
        hayvan.Metin("irk", "Irk");
        hayvan.Metin("renk", "Renk");
        hayvan.Tarih("tahmini_dogum", "Tahmini doğum");
        hayvan.Ondalik("agirlik_kg", "Ağırlık (kg)");
        // The 1–9 range appears only in the label text; this line passes no bounds.
        hayvan.Tam("vucut_kondisyon", "Vücut kondisyonu (1–9)");
        hayvan.Metin("mikrocip_no", "Mikroçip no");
        hayvan.Metin("kupe_no", "Küpe no");
        hayvan.Bool("kisir", "Kısır");
        hayvan.Secim("davranis", "Davranış", ("uysal", "Uysal", Yesil), ("cekingen", "Çekingen", Sari), ("korkak", "Korkak", Turuncu),
            ("saldirgan", "Saldırgan", Kirmizi), ("bilinmiyor", "Bilinmiyor", Gri));
        // Seven status keys. The sample data writes sahiplendirmeye_hazir here for the animals
        // whose kabul is dated 20 days back.
        hayvan.Secim("durum", "Durum", ("karantina", "Karantina", Sari), ("tedavide", "Tedavide", Turuncu),
            ("kuduz_gozlemde", "Kuduz gözleminde", Kirmizi), ("barinakta", "Barınakta", Mavi),
            ("sahiplendirmeye_hazir", "Sahiplendirmeye hazır", Yesil), ("rezerve", "Rezerve", Mor), ("cikis_yapti", "Çıkış yaptı", Gri));
        // mevcut_kafes_id links to kafes, as do kabul.atanan_kafes_id and both kafes_transfer
        // links.
        hayvan.Bag("mevcut_kafes_id", "Mevcut kafes", "kafes");
        hayvan.Tarih("giris_tarihi", "Giriş tarihi");
        hayvan.Tarih("karantina_bitis", "Karantina bitişi");
        hayvan.Tarih("uzun_kalis_tarihi", "Uzun kalış tarihi");
        // tekrar_giris_sayisi is an integer column on the animal, while kabul.tekrar_giris is a
        // separate flag on each admission.
        hayvan.Tam("tekrar_giris_sayisi", "Tekrar giriş sayısı");
        hayvan.Tarih("son_kuduz_asi", "Son kuduz aşısı");
        hayvan.Bool("vitrinde", "Vitrinde");
        hayvan.Dosya("foto", "Fotoğraf");
        hayvan.UzunMetin("vitrin_aciklama", "Vitrin açıklaması");
        hayvan.Bool("insanla_uyumlu", "İnsanlarla uyumlu");
        hayvan.Bool("hayvanla_uyumlu", "Diğer hayvanlarla uyumlu");
        hayvan.Bool("cocukla_uyumlu", "Çocuklarla uyumlu");
        hayvan.Metin("alindigi_mahalle", "Alındığı mahalle");
        hayvan.Ondalik("alindigi_enlem", "Alındığı enlem");
        hayvan.Ondalik("alindigi_boylam", "Alındığı boylam");
        // Three PETVET keys; sahiplendirme also carries petvet_son_tarih, petvet_islendi and
        // petvet_islem_tarihi, and the petvet_gun setting defaults to 3 days.
        hayvan.Secim("petvet_durumu", "PETVET durumu", ("kayitsiz", "Kayıtsız", Gri), ("bildirime_hazir", "Bildirime hazır", Sari),
            ("islendi", "İşlendi", Yesil));
        hayvan.UzunMetin("ayirt_edici_ozellik", "Ayırt edici özellik");
        hayvan.UzunMetin("ozel_ihtiyac", "Özel ihtiyaç");

        // kabul is titled by its numbered kabul_no but sorted by tarih_saat DESC, and cikis is
        // declared the same way.
        var kabul = Tablo("kabul", "Kabul", "kabul_no");
        kabul.Siralama = "tarih_saat DESC";
        kabul.Metin("kabul_no", "Kabul no").Numara("KB");
        kabul.Bag("hayvan_id", "Hayvan", "hayvan");
        kabul.TarihSaat("tarih_saat", "Kabul zamanı");
        kabul.Secim("giris_turu", "Giriş türü", ("saha_toplama", "Saha toplama", Mavi), ("ihbar", "İhbar", Turuncu),
            ("sahip_teslimi", "Sahip teslimi", Mor), ("sahiplendirme_iadesi", "Sahiplendirme iadesi", Sari));
        // ihbar_id is a separate column from the giris_turu option ihbar; one is a link to the
        // ihbar table, the other a choice key.
        kabul.Bag("ihbar_id", "İhbar", "ihbar");
        kabul.Bag("atanan_kafes_id", "Atanan kafes", "kafes");
        kabul.Secim("ilk_saglik_durumu", "İlk sağlık durumu", ("saglikli", "Sağlıklı", Yesil), ("yarali", "Yaralı", Kirmizi), ("hasta", "Hasta", Turuncu));
        kabul.UzunMetin("ilk_bulgular", "İlk bulgular");
        kabul.Bool("mikrocip_okundu", "Mikroçip okundu");
        kabul.UzunMetin("toplama_adresi", "Toplama adresi");
        kabul.Metin("mahalle", "Mahalle");
        kabul.Ondalik("enlem", "Enlem");
        kabul.Ondalik("boylam", "Boylam");
        kabul.Metin("arac_plaka", "Araç plakası");
        kabul.Metin("getiren_ad", "Getirenin adı soyadı");
        // The bringer's TCKN, name and phone are plain Metin columns; kvkk_bilgilendirildi is the
        // flag stored beside them.
        kabul.Metin("getiren_tckn", "Getirenin TCKN'si");
        kabul.Metin("getiren_tel", "Getirenin telefonu");
        kabul.UzunMetin("teslim_nedeni", "Teslim nedeni");
        kabul.Bool("kvkk_bilgilendirildi", "KVKK bilgilendirmesi yapıldı");
        kabul.Dosya("foto_1", "Fotoğraf 1");
        kabul.Dosya("foto_2", "Fotoğraf 2");
        // kabul has its own karantina_bitis column, declared in addition to
        // hayvan.karantina_bitis.
        kabul.Tarih("karantina_bitis", "Karantina bitişi");
        kabul.Bool("tekrar_giris", "Tekrar giriş");
        kabul.Kullanici("kabul_eden", "Kabul eden").Varsayilan(":kullanici");

        var cikis = Tablo("cikis", "Çıkış", "cikis_no");
        cikis.Siralama = "tarih_saat DESC";
        cikis.Metin("cikis_no", "Çıkış no").Numara("CK");
        cikis.Bag("hayvan_id", "Hayvan", "hayvan");
        cikis.TarihSaat("tarih_saat", "Çıkış zamanı");
        // Seven exit types. sahiplendirme_id on the next line links to the contract table, and the
        // birakma_* columns share their word with the alindigi_yere_birakma option and the
        // birakma_acik and birakma_max_km settings.
        cikis.Secim("cikis_turu", "Çıkış türü", ("sahiplendirme", "Sahiplendirme", Yesil), ("sahibine_iade", "Sahibine iade", Mavi),
            ("alindigi_yere_birakma", "Alındığı yere bırakma", Sari), ("baska_bakimevine_nakil", "Başka bakımevine nakil", Mor),
            ("olum", "Ölüm", Kirmizi), ("otanazi", "Ötanazi", Kirmizi), ("kacma", "Kaçma", Turuncu));
        cikis.Bag("sahiplendirme_id", "Sözleşme", "sahiplendirme");
        cikis.Metin("sahip_ad", "Sahibin adı soyadı");
        cikis.Metin("sahip_tckn", "Sahibin TCKN'si");
        cikis.Metin("nakil_yeri", "Nakil yeri");
        cikis.Metin("birakma_adresi", "Bırakma adresi");
        cikis.Ondalik("birakma_enlem", "Bırakma enlemi");
        cikis.Ondalik("birakma_boylam", "Bırakma boylamı");
        // By the label of birakma_max_km (default "1"), a distance above that limit is the case
        // that needs a gerekçe: 1.4 km exceeds it, 0.8 km does not.
        cikis.Ondalik("birakma_mesafe_km", "Bırakma mesafesi (km)");
        cikis.Metin("mesafe_gerekcesi", "Mesafe gerekçesi");
        cikis.Metin("hekim_karar_no", "Hekim karar no");
        cikis.Tarih("karar_tarihi", "Karar tarihi");
        cikis.Kullanici("onaylayan_hekim", "Onaylayan hekim");
        cikis.Metin("olum_nedeni", "Ölüm nedeni");
        cikis.Secim("otanazi_gerekcesi", "Ötanazi gerekçesi", ("agir_yaralanma", "Ağır yaralanma", Kirmizi));
        cikis.Secim("imha_sekli", "İmha şekli", ("tibbi_atik_yakma", "Tıbbi atık (yakma)", Gri), ("gomme", "Gömme", Gri),
            ("belediye", "Belediye imha", Gri), ("numune_gonderildi", "Numune (laboratuvar)", Mor));
        cikis.Metin("numune_bilgisi", "Numune bilgisi");
        cikis.UzunMetin("aciklama", "Açıklama");
    }

    void Saglik()
    {
        // KalemVarligi names muayene_kalem as the line-item table; muayene is one of two tables
        // with line items, and its hook in Kapilar is registered as onceKalemli rather than once.
        var muayene = Tablo("muayene", "Muayene", "muayene_no");
        muayene.KalemVarligi = "muayene_kalem";
        muayene.Metin("muayene_no", "Muayene no").Numara("MY");
        muayene.Bag("hayvan_id", "Hayvan", "hayvan");
        muayene.TarihSaat("tarih_saat", "Muayene zamanı");
        muayene.Secim("muayene_turu", "Muayene türü", ("giris_muayenesi", "Giriş muayenesi", Mavi), ("kontrol", "Kontrol", Gri),
            ("tedavi", "Tedavi", Turuncu), ("acil", "Acil", Kirmizi));
        // onay_durumu defaults to taslak; onaylayan and onay_zamani below are the columns that sit
        // with hekim_onayli.
        muayene.Secim("onay_durumu", "Onay durumu", ("taslak", "Taslak (hekim onayı bekliyor)", Sari), ("hekim_onayli", "Hekim onaylı", Yesil))
            .Varsayilan("taslak");
        muayene.Kullanici("onaylayan", "Onaylayan hekim");
        muayene.TarihSaat("onay_zamani", "Onay zamanı");
        muayene.Kullanici("hekim", "Muayene eden").Varsayilan(":kullanici");
        muayene.UzunMetin("sikayet", "Şikâyet");
        muayene.UzunMetin("bulgular", "Bulgular");
        muayene.Metin("teshis", "Teşhis");
        muayene.UzunMetin("tedavi_plani", "Tedavi planı");
        muayene.Ondalik("ates", "Ateş (°C)");
        muayene.Ondalik("agirlik_kg", "Ağırlık (kg)");
        muayene.Tam("vucut_kondisyon", "Vücut kondisyonu (1–9)");
        muayene.Bool("bulasici_suphe", "Bulaşıcı hastalık şüphesi");
        muayene.Bool("izolasyon_gerekli", "İzolasyon gerekli");
        muayene.Tarih("kontrol_tarihi", "Kontrol tarihi");
        muayene.Bool("kontrol_yapildi", "Kontrol yapıldı");
        // The string given to Toplam matches the tutar column declared on muayene_kalem, the table
        // set in KalemVarligi, so the two names are tied together.
        muayene.Ondalik("toplam_maliyet", "Toplam maliyet").Toplam("tutar");

        // muayene_kalem passes no title column to Tablo and has no entry in Kapilar; the roles
        // header states that kalem tables follow their header table.
        var kalem = Tablo("muayene_kalem", "Muayene kalemi");
        kalem.Bag("muayene_id", "Muayene", "muayene");
        kalem.Bag("stok_kart_id", "İlaç / malzeme", "stok_kart");
        kalem.Ondalik("doz", "Doz");
        kalem.Metin("birim", "Birim");
        kalem.Secim("uygulama_yolu", "Uygulama yolu", ("oral", "Ağızdan (PO)", Gri), ("im", "Kas içi (IM)", Mavi), ("iv", "Damar içi (IV)", Mavi),
            ("sc", "Deri altı (SC)", Mavi), ("topikal", "Haricen", Gri), ("goz", "Göz", Gri), ("kulak", "Kulak", Gri));
        kalem.Tam("gunde_kez", "Günde kaç kez");
        kalem.Tam("gun_sayisi", "Gün sayısı");
        kalem.Tarih("baslangic", "Başlangıç");
        // toplam_miktar is the planned amount doz × gunde_kez × gun_sayisi, handed with 4 to
        // Pp.Yuvarla; for example doz 0.5, twice a day for 7 days gives 0.5 × 2 × 7 = 7.
        kalem.Ondalik("toplam_miktar", "Toplam miktar")
            .Formul(k => Pp.Yuvarla(k.Ondalik("doz") * k.Ondalik("gunde_kez") * k.Ondalik("gun_sayisi"), 4));
        kalem.Ondalik("uygulanan_miktar", "Uygulanan miktar");
        kalem.Ondalik("birim_maliyet", "Birim maliyet");
        // tutar multiplies uygulanan_miktar, not toplam_miktar: with 7 planned, 5 applied and
        // birim_maliyet 12, tutar is 5 × 12 = 60. This is the column muayene.toplam_maliyet names
        // in Toplam.
        kalem.Ondalik("tutar", "Tutar").Formul(k => Pp.Yuvarla(k.Ondalik("uygulanan_miktar") * k.Ondalik("birim_maliyet"), 4));

        // Titled by tarih and asi_turu; the six types each have a similarly named interval setting
        // in Ayarlari, such as kuduz_gun, lepto_gun, ic_parazit_gun and dis_parazit_gun.
        var asi = Tablo("asi_uygulama", "Aşı / parazit uygulaması", "tarih", "asi_turu");
        asi.Bag("hayvan_id", "Hayvan", "hayvan");
        asi.Tarih("tarih", "Tarih");
        asi.Secim("asi_turu", "Uygulama türü", ("kuduz", "Kuduz", Kirmizi), ("kopek_karma", "Köpek karma", Mavi), ("kedi_karma", "Kedi karma", Mor),
            ("leptospiroz", "Leptospiroz", Turuncu), ("ic_parazit", "İç parazit", Yesil), ("dis_parazit", "Dış parazit", Sari));
        // doz_no defaults to 1; karma has two interval settings, a 21-day series and a 365-day
        // yearly one.
        asi.Tam("doz_no", "Doz no").Varsayilan(1);
        asi.Bag("stok_kart_id", "Aşı / ilaç", "stok_kart");
        asi.Metin("lot_no", "Lot no");
        asi.Tarih("skt", "Son kullanma tarihi");
        asi.Tarih("sonraki_tarih", "Sonraki uygulama");
        asi.Bool("takip_kapandi", "Takip kapandı");
        // Approval here is a Bool hekim_onay with onaylayan, whereas muayene uses the onay_durumu
        // option list and kisirlastirma a Bool named onay.
        asi.Bool("hekim_onay", "Hekim onayı");
        asi.Kullanici("onaylayan", "Onaylayan hekim");
        // stok_fis_no is declared as Metin, unlike stok_kart_id above, which is a Bag.
        asi.Metin("stok_fis_no", "Stok fişi no");
        asi.Metin("aciklama", "Açıklama");

        var kisir = Tablo("kisirlastirma", "Kısırlaştırma", "operasyon_no");
        kisir.Siralama = "tarih DESC";
        kisir.Metin("operasyon_no", "Operasyon no").Numara("OP");
        kisir.Bag("hayvan_id", "Hayvan", "hayvan");
        kisir.Tarih("tarih", "Operasyon tarihi");
        kisir.Secim("yapilan_yer", "Yapıldığı yer", ("bakimevi", "Bakımevi", Mavi), ("protokollu_klinik", "Protokollü klinik", Mor));
        kisir.Bag("klinik_id", "Klinik", "klinik");
        kisir.Secim("yontem", "Yöntem", ("orsiektomi", "Orşiektomi", Mavi), ("ovariohisterektomi", "Ovariohisterektomi", Mor),
            ("ovariektomi", "Ovariektomi", Mor));
        // Defaults to yok; the olum key shares its word with the olumde_bedel setting (default
        // "0") and with hakedis.olum_haric_sayisi.
        kisir.Secim("komplikasyon", "Komplikasyon", ("yok", "Yok", Yesil), ("olum", "Operasyonda ölüm", Kirmizi)).Varsayilan("yok");
        kisir.Metin("anestezi", "Anestezi");
        kisir.Metin("hekim_adi", "Operasyonu yapan hekim");
        kisir.Bool("kupe_takildi", "Küpe takıldı");
        kisir.Metin("kupe_no", "Küpe no");
        kisir.Bool("onay", "Hekim onayı");
        kisir.Kullanici("onaylayan", "Onaylayan hekim");
        kisir.Tarih("postop_kontrol_tarihi", "Post-op kontrol tarihi");
        kisir.Bool("postop_yapildi", "Post-op kontrol yapıldı");
        kisir.Tarih("dikis_alma_tarihi", "Dikiş alma tarihi");
        kisir.Bool("dikis_alindi", "Dikiş alındı");
        kisir.Ondalik("birim_bedel", "Birim bedel");
        // hakedis_donemi uses Ay, the same month type as hakedis.donem; hakedis_durumu, kota_asimi
        // and hakedis_id are the columns that tie an operation to a hakediş.
        kisir.Ay("hakedis_donemi", "Hakediş dönemi");
        kisir.Secim("hakedis_durumu", "Hakediş durumu", ("bekliyor", "Hakediş bekliyor", Sari), ("hakedise_girdi", "Hakedişe girdi", Mavi),
            ("odendi", "Ödendi", Yesil), ("kapsam_disi", "Kapsam dışı", Gri));
        kisir.Bool("kota_asimi", "Kota aşımı");
        kisir.Bag("hakedis_id", "Hakediş", "hakedis");
        kisir.UzunMetin("aciklama", "Açıklama");

        var gozlem = Tablo("kuduz_gozlem", "Kuduz gözlemi", "gozlem_no");
        gozlem.Siralama = "baslangic DESC";
        gozlem.Metin("gozlem_no", "Gözlem no").Numara("KG");
        gozlem.Bag("hayvan_id", "Hayvan", "hayvan");
        gozlem.Bag("ihbar_id", "İhbar", "ihbar");
        gozlem.Tarih("baslangic", "Başlangıç");
        gozlem.Tarih("bitis", "Bitiş");
        gozlem.TarihSaat("isirma_tarihi", "Isırma zamanı");
        gozlem.Metin("isirilan_ad", "Isırılan kişi");
        gozlem.UzunMetin("olay_adresi", "Olay adresi");
        gozlem.Secim("bildiren_kurum", "Bildiren kurum", ("saglik_kurulusu", "Sağlık kuruluşu", Mavi),
            ("tarim_mudurlugu", "İl/ilçe tarım müdürlüğü", Yesil), ("zabita", "Zabıta", Turuncu), ("kolluk", "Polis / jandarma", Mor),
            ("vatandas", "Vatandaş", Gri), ("diger", "Diğer", Gri));
        gozlem.Metin("bildiren_kurum_adi", "Bildiren kurumun adı");
        gozlem.Secim("asi_durumu", "Kuduz aşı durumu", ("asili", "Kuduz aşılı", Yesil), ("asisiz", "Aşısız", Kirmizi), ("bilinmiyor", "Bilinmiyor", Gri));
        // sonuc defaults to devam; the kuduz_gozlem_gun setting defaults to 10 days.
        gozlem.Secim("sonuc", "Sonuç", ("devam", "Devam ediyor", Sari), ("saglikli_tamamlandi", "Sağlıklı tamamlandı", Yesil),
            ("supheli_numune_gonderildi", "Şüpheli — numune gönderildi", Turuncu), ("gozlemde_oldu", "Gözlemde öldü", Kirmizi))
            .Varsayilan("devam");
        gozlem.Metin("numune_bilgisi", "Numune bilgisi");
        gozlem.Tarih("saglik_kurulusu_bildirim", "Sağlık kuruluşuna bildirim");
        gozlem.Tarih("tarim_mudurlugu_bildirim", "Tarım müdürlüğüne bildirim");
        gozlem.UzunMetin("gunluk_kontrol_notu", "Günlük kontrol notları");
        gozlem.Kullanici("hekim", "Sorumlu hekim").Varsayilan(":kullanici");
    }

    void Klinikler()
    {
        var klinik = Tablo("klinik", "Protokollü klinik", "unvan");
        klinik.Siralama = "unvan ASC";
        klinik.Metin("unvan", "Unvan");
        klinik.Metin("vkn", "VKN / TCKN");
        klinik.Metin("yetkili_hekim", "Yetkili hekim");
        klinik.Metin("iban", "IBAN");
        klinik.Metin("sozlesme_no", "Protokol no");
        klinik.Tarih("sozlesme_baslangic", "Protokol başlangıcı");
        klinik.Tarih("sozlesme_bitis", "Protokol bitişi");
        // Four bedel columns, one for each pair of dişi/erkek and köpek/kedi, matching the kopek
        // and kedi keys of hayvan.tur; hayvan.tur diger and cinsiyet bilinmiyor have no column
        // here.
        klinik.Ondalik("disi_kopek_bedel", "Dişi köpek bedeli");
        klinik.Ondalik("erkek_kopek_bedel", "Erkek köpek bedeli");
        klinik.Ondalik("disi_kedi_bedel", "Dişi kedi bedeli");
        klinik.Ondalik("erkek_kedi_bedel", "Erkek kedi bedeli");
        klinik.Ondalik("kdv_orani", "KDV oranı (%)");
        // By its label, 0 means no limit; kisirlastirma.kota_asimi and hakedis.kota_asim_sayisi
        // carry the same kota word.
        klinik.Tam("aylik_kota", "Aylık kota (0 = sınırsız)");
        klinik.Bool("aktif", "Aktif").Varsayilan(1);
        klinik.Kullanici("kullanici_id", "Klinik kullanıcısı");

        var hakedis = Tablo("hakedis", "Hakediş", "cetvel_no");
        hakedis.Siralama = "donem DESC";
        hakedis.Metin("cetvel_no", "Cetvel no").Numara("HK");
        hakedis.Bag("klinik_id", "Klinik", "klinik");
        hakedis.Ay("donem", "Dönem");
        hakedis.Tarih("tarih", "Tarih");
        hakedis.Secim("durum", "Durum", ("hazirlandi", "Hazırlandı", Sari), ("odendi", "Ödendi", Yesil)).Varsayilan("hazirlandi");
        hakedis.Tarih("odeme_tarihi", "Ödeme tarihi");
        hakedis.Tam("operasyon_sayisi", "Operasyon sayısı");
        hakedis.Ondalik("ara_toplam", "Ara toplam");
        // hakedis keeps its own kdv_orani beside klinik.kdv_orani, and ara_toplam, kdv and
        // genel_toplam have no Formul; by the labels, ara_toplam 1000 at 20 % would mean kdv 200
        // and genel_toplam 1200.
        hakedis.Ondalik("kdv_orani", "KDV oranı (%)");
        hakedis.Ondalik("kdv", "KDV");
        hakedis.Ondalik("genel_toplam", "Genel toplam");
        hakedis.Tam("kota_asim_sayisi", "Kota aşımı sayısı");
        hakedis.Tam("olum_haric_sayisi", "Ölüm nedeniyle hariç");
    }

    void Saha()
    {
        var ihbar = Tablo("ihbar", "İhbar", "ihbar_no");
        ihbar.Siralama = "tarih_saat DESC";
        ihbar.Metin("ihbar_no", "İhbar no").Numara("IH");
        ihbar.TarihSaat("tarih_saat", "İhbar zamanı");
        ihbar.Secim("kaynak", "Kaynak", ("alo_153", "ALO 153", Mavi), ("telefon", "Telefon", Gri));
        ihbar.Secim("konu", "Konu", ("yarali", "Yaralı hayvan", Turuncu), ("hasta", "Hasta hayvan", Sari), ("isirma_vakasi", "Isırma vakası", Kirmizi));
        // Three urgency keys, each matching a target setting in minutes: acil_hedef_dk 120,
        // yuksek_hedef_dk 360 and normal_hedef_dk 1440, that is 2, 6 and 24 hours.
        ihbar.Secim("aciliyet", "Aciliyet", ("acil", "Acil", Kirmizi), ("yuksek", "Yüksek", Turuncu), ("normal", "Normal", Gri));
        ihbar.Secim("durum", "Durum", ("yeni", "Yeni", Mavi), ("atandi", "Ekibe atandı", Mor), ("yolda", "Yolda", Sari),
            ("tamamlandi", "Tamamlandı", Yesil), ("bulunamadi", "Bulunamadı", Gri)).Varsayilan("yeni");
        ihbar.Kullanici("atanan_personel", "Atanan personel");
        ihbar.TarihSaat("tamamlanma", "Tamamlanma zamanı");
        // A plain integer in the same unit as the *_hedef_dk settings: a report at 09:00 completed
        // at 10:30 spans 90 minutes, inside the 120-minute acil default.
        ihbar.Tam("yanit_suresi_dk", "Yanıt süresi (dk)");
        ihbar.TarihSaat("eskalasyon_zamani", "Eskalasyon zamanı");
        ihbar.Metin("mahalle", "Mahalle");
        ihbar.UzunMetin("adres", "Adres");
        ihbar.Ondalik("konum_enlem", "Konum enlemi");
        ihbar.Ondalik("konum_boylam", "Konum boylamı");
        ihbar.Metin("ihbarci_tel", "İhbarcının telefonu");
        ihbar.Metin("arac_plaka", "Araç plakası");
    }

    void Sahiplendirme()
    {
        var basvuru = Tablo("sahiplenme_basvuru", "Sahiplenme başvurusu", "basvuru_no");
        // Applications list by puan DESC, highest score first; puan, puan_sinifi, ret_onerisi and
        // uyarilar carry no Formul in these declarations.
        basvuru.Siralama = "puan DESC";
        basvuru.Metin("basvuru_no", "Başvuru no").Numara("BV");
        basvuru.TarihSaat("tarih", "Başvuru zamanı");
        basvuru.Secim("kanal", "Başvuru kanalı", ("yuz_yuze", "Yüz yüze", Mavi), ("telefon", "Telefon", Gri), ("web_formu", "Web formu", Mor));
        basvuru.Bag("hayvan_id", "Hayvan", "hayvan");
        basvuru.Metin("ad_soyad", "Ad soyad");
        basvuru.Metin("tckn", "TCKN");
        basvuru.Tarih("dogum_tarihi", "Doğum tarihi");
        basvuru.Metin("telefon", "Telefon");
        basvuru.Metin("eposta", "E-posta");
        basvuru.UzunMetin("adres", "Adres");
        basvuru.Metin("ilce", "İlçe");
        basvuru.Metin("il", "İl");
        basvuru.Secim("konut_tipi", "Konut tipi", ("apartman", "Apartman", Gri), ("mustakil", "Müstakil ev", Mavi),
            ("bahceli_mustakil", "Bahçeli müstakil ev", Yesil));
        basvuru.Secim("ev_durumu", "Ev durumu", ("kendi_evi", "Kendi evi", Yesil), ("kirada_izin_var", "Kirada (ev sahibi izinli)", Mavi),
            ("kirada_izin_yok", "Kirada (ev sahibi izni yok)", Kirmizi));
        basvuru.Tam("hane_kisi", "Hanedeki kişi sayısı");
        basvuru.Bool("cocuk_var", "Evde çocuk var");
        basvuru.Secim("deneyim", "Hayvan deneyimi", ("yok", "Yok", Gri), ("gecmiste_var", "Geçmişte oldu", Mavi), ("halen_var", "Halen var", Yesil));
        basvuru.Tam("gunluk_yalniz_saat", "Günlük yalnız kalma (saat)");
        basvuru.Metin("diger_hayvan", "Evdeki diğer hayvanlar");
        basvuru.Bool("kisirlastirma_kabul", "Kısırlaştırmayı kabul ediyor");
        basvuru.Bool("veteriner_takip_kabul", "Veteriner takibini kabul ediyor");
        basvuru.Bool("tasinma_plani", "Taşınma planı var");
        basvuru.Bool("kvkk_onay", "KVKK onayı");
        basvuru.Secim("durum", "Durum", ("yeni", "Yeni", Mavi), ("on_gorusme", "Ön görüşme", Sari), ("ev_ziyareti", "Ev ziyareti", Turuncu),
            ("onaylandi", "Onaylandı", Yesil), ("reddedildi", "Reddedildi", Kirmizi), ("iptal", "İptal", Gri), ("kara_liste", "Kara liste", Kirmizi))
            .Varsayilan("yeni");
        basvuru.Metin("red_nedeni", "Red nedeni");
        // The eight p_* point settings in Ayarlari add up to 100 at their defaults.
        basvuru.Tam("puan", "Puan");
        basvuru.Secim("puan_sinifi", "Puan sınıfı", ("uygun", "Uygun", Yesil), ("gorusme", "Görüşme", Sari), ("dikkat", "Dikkat", Kirmizi));
        basvuru.Bool("ret_onerisi", "Ret önerisi");
        basvuru.UzunMetin("uyarilar", "Uyarılar");
        basvuru.Bool("anonim", "Anonimleştirildi");
        basvuru.Tarih("anonim_tarihi", "Anonimleştirme tarihi");
        basvuru.Kullanici("degerlendiren", "Değerlendiren");
        basvuru.UzunMetin("degerlendirme_notu", "Değerlendirme notu");
        basvuru.TarihSaat("gorusme_tarihi", "Görüşme zamanı");
        basvuru.TarihSaat("ev_ziyareti_tarihi", "Ev ziyareti zamanı");

        var sozlesme = Tablo("sahiplendirme", "Sahiplendirme sözleşmesi", "sozlesme_no");
        sozlesme.Siralama = "tarih DESC";
        sozlesme.Metin("sozlesme_no", "Sözleşme no").Numara("SZ");
        sozlesme.Tarih("tarih", "Teslim tarihi");
        sozlesme.Bag("hayvan_id", "Hayvan", "hayvan");
        // basvuru_id links a contract to its application; hayvan_id is stored on both tables.
        sozlesme.Bag("basvuru_id", "Başvuru", "sahiplenme_basvuru");
        sozlesme.Secim("durum", "Durum", ("aktif", "Aktif", Yesil), ("takip_tamamlandi", "Takip tamamlandı", Mavi),
            ("iade_edildi", "İade edildi", Turuncu), ("iptal", "İptal", Gri)).Varsayilan("aktif");
        sozlesme.Metin("sahiplenen_ad", "Sahiplenenin adı soyadı");
        sozlesme.Metin("sahiplenen_tckn", "Sahiplenenin TCKN'si");
        sozlesme.Metin("sahiplenen_tel", "Sahiplenenin telefonu");
        sozlesme.Metin("sahiplenen_eposta", "Sahiplenenin e-postası");
        sozlesme.UzunMetin("adres", "Adres");
        sozlesme.Metin("ilce", "İlçe");
        sozlesme.Metin("mikrocip_no", "Mikroçip no");
        sozlesme.Bool("kisir_mi", "Kısır");
        sozlesme.Tarih("son_kuduz_asi", "Son kuduz aşısı");
        sozlesme.Tarih("kisirlastirma_taahhut_tarihi", "Kısırlaştırma taahhüt tarihi");
        sozlesme.Bool("kisirlastirma_teyit", "Kısırlaştırma teyit edildi");
        sozlesme.Tarih("kuduz_taahhut_tarihi", "Kuduz aşısı taahhüt tarihi");
        // coklu_onay shares its word with the coklu_sahiplenme_esik setting, default 2 within 365
        // days by its label.
        sozlesme.Bool("coklu_onay", "Çoklu sahiplenme onayı");
        sozlesme.Tarih("petvet_son_tarih", "PETVET son tarihi");
        sozlesme.Bool("petvet_islendi", "PETVET'e işlendi");
        sozlesme.Tarih("petvet_islem_tarihi", "PETVET işlem tarihi");
        sozlesme.Tarih("iade_tarihi", "İade tarihi");
        sozlesme.UzunMetin("iade_nedeni", "İade nedeni");
        sozlesme.Kullanici("teslim_eden", "Teslim eden").Varsayilan(":kullanici");

        // Titled by plan_tarihi and ziyaret_turu; sira is an integer and sonuc defaults to
        // bekliyor.
        var takip = Tablo("takip_ziyaret", "Takip ziyareti", "plan_tarihi", "ziyaret_turu");
        takip.Bag("sahiplendirme_id", "Sözleşme", "sahiplendirme");
        takip.Tam("sira", "Sıra");
        takip.Tarih("plan_tarihi", "Plan tarihi");
        takip.Secim("ziyaret_turu", "Takip türü", ("telefon", "Telefon", Gri), ("foto_video_talebi", "Fotoğraf / video talebi", Mavi),
            ("ev_ziyareti", "Ev ziyareti", Mor));
        takip.Secim("sonuc", "Sonuç", ("bekliyor", "Bekliyor", Gri), ("iyi", "İyi", Yesil), ("kucuk_sorun", "Küçük sorun", Sari),
            ("ciddi_sorun", "Ciddi sorun", Kirmizi), ("ulasilamadi", "Ulaşılamadı", Turuncu), ("iade_gerekli", "İade gerekli", Kirmizi))
            .Varsayilan("bekliyor");
        takip.Tarih("gerceklesen_tarih", "Gerçekleşen tarih");
        takip.Kullanici("yapan", "Yapan");
        takip.Bool("kisirlastirma_teyit", "Kısırlaştırma teyit edildi");
        takip.UzunMetin("aciklama", "Açıklama");
        takip.Dosya("foto", "Fotoğraf");

        // Titled by tckn_maskeli, so the masked form is the column passed to Tablo; tckn,
        // tckn_ozeti and tckn_maskeli are three separate Metin columns, and KaraListeOnce is the
        // table's only hook.
        var kara = Tablo("kara_liste", "Kara liste", "tckn_maskeli");
        kara.Metin("tckn", "TCKN");
        kara.Metin("tckn_ozeti", "TCKN özeti");
        kara.Metin("tckn_maskeli", "TCKN (maskeli)");
        kara.Secim("neden", "Neden", ("satis", "Hayvanı sattı", Kirmizi), ("iade_terk", "İade / terk", Turuncu), ("diger", "Diğer", Gri));
        kara.UzunMetin("aciklama", "Açıklama");
    }

    void Stok()
    {
        var kart = Tablo("stok_kart", "Stok kartı", "ad");
        kart.Siralama = "ad ASC";
        kart.Metin("kod", "Kod");
        kart.Metin("ad", "Ad");
        kart.Secim("kategori", "Kategori", ("ilac", "İlaç", Mavi), ("asi", "Aşı", Mor), ("antiparaziter", "Antiparaziter", Yesil),
            ("mama_kuru", "Kuru mama", Sari), ("mama_yas", "Yaş mama", Turuncu), ("tibbi_sarf", "Tıbbi sarf malzeme", Gri),
            ("temizlik_dezenfektan", "Temizlik / dezenfektan", Gri), ("diger", "Diğer", Gri));
        kart.Metin("birim", "Birim");
        kart.Secim("mama_tur", "Mama türü", ("yok", "Yok", Gri), ("kopek", "Köpek", Mavi), ("kedi", "Kedi", Mor));
        // The stock level, cost and date columns have no Formul here; skt_uyari_gun (60) and
        // mama_uyari_gun (7) are the settings whose names match them.
        kart.Ondalik("kritik_stok", "Kritik stok");
        kart.Ondalik("mevcut_stok", "Mevcut stok");
        kart.Ondalik("ortalama_maliyet", "Ortalama maliyet");
        kart.Tarih("en_yakin_skt", "En yakın SKT");
        kart.Tarih("kritik_dusus_tarihi", "Kritik düşüş tarihi");
        kart.Bool("aktif", "Aktif").Varsayilan(1);

        var fis = Tablo("stok_hareket", "Stok fişi", "fis_no");
        // stok_hareket is the second table with KalemVarligi; Kapilar registers onceKalemli and
        // silSonra for it.
        fis.KalemVarligi = "stok_hareket_kalem";
        fis.Metin("fis_no", "Fiş no").Numara("SF");
        fis.Secim("hareket_turu", "Hareket türü", ("satin_alma_giris", "Satın alma girişi", Yesil), ("bagis_giris", "Bağış girişi", Mor),
            ("iade", "İade", Mavi), ("kullanim_cikis", "Kullanım çıkışı", Turuncu), ("fire_imha", "Fire / imha", Kirmizi),
            ("sayim_farki", "Sayım farkı", Gri));
        fis.Tarih("tarih", "Tarih");
        fis.Secim("kaynak_turu", "Kaynak", ("elle", "Elle", Gri), ("muayene", "Muayene / tedavi", Mavi), ("asi", "Aşı uygulaması", Mor),
            ("gunluk_bakim", "Günlük bakım", Yesil));
        // kaynak_id is a Tam, not a Bag: each Bag in these declarations names a single target
        // table, while kaynak_turu chooses among muayene, asi and gunluk_bakim sources.
        fis.Tam("kaynak_id", "Kaynak kayıt id");
        fis.Metin("kaynak_kayit", "Kaynak kayıt");
        fis.Metin("belge_no", "Belge no");
        fis.Metin("tedarikci", "Tedarikçi");
        fis.Metin("bagisci", "Bağışçı");
        fis.UzunMetin("aciklama", "Açıklama");
        // Both strings name columns of stok_hareket_kalem; lines of 3 × 40 and 2 × 55 give miktar
        // 3 and 2 and tutar 120 and 110, totalling 5 and 230.
        fis.Ondalik("toplam_miktar", "Toplam miktar").Toplam("miktar");
        fis.Ondalik("toplam_tutar", "Toplam tutar").Toplam("tutar");

        var satir = Tablo("stok_hareket_kalem", "Stok fişi kalemi");
        satir.Bag("stok_hareket_id", "Stok fişi", "stok_hareket");
        satir.Bag("stok_kart_id", "Stok kartı", "stok_kart");
        satir.Metin("lot_no", "Lot no");
        satir.Tarih("skt", "Son kullanma tarihi");
        satir.Ondalik("miktar", "Miktar");
        satir.Ondalik("birim_fiyat", "Birim fiyat");
        // Line tutar is miktar × birim_fiyat handed with 4 to Pp.Yuvarla, the same shape as
        // muayene_kalem.tutar; 2.5 × 18 gives 45.
        satir.Ondalik("tutar", "Tutar").Formul(k => Pp.Yuvarla(k.Ondalik("miktar") * k.Ondalik("birim_fiyat"), 4));
    }

    // ---- kancalar ------------------------------------------------------------

    void Kapilar()
    {
        // Nineteen tables get hooks; tesis, muayene_kalem and stok_hareket_kalem get none.
        // listeKosul goes to hayvan, ihbar, kisirlastirma, klinik and hakedis, and four of those
        // five are exactly the tables the klinik role can see.
        Kapi("hayvan", once: Pp.HayvanOnce, silOnce: Pp.HayvanSilOnce, listeKosul: Pp.HayvanListeKosul);
        Kapi("kabul", once: Pp.KabulOnce, sonra: Pp.KabulSonra, silOnce: Pp.KabulSilOnce);
        Kapi("ihbar", once: Pp.IhbarOnce, listeKosul: Pp.IhbarListeKosul);
        Kapi("kafes", once: Pp.KafesOnce, silOnce: Pp.KafesSilOnce);
        Kapi("kafes_transfer", once: Pp.TransferOnce, sonra: Pp.TransferSonra, silOnce: Pp.TransferSilOnce);
        // muayene and stok_hareket, the two tables with KalemVarligi, are the only ones registered
        // with onceKalemli instead of once.
        Kapi("muayene", onceKalemli: Pp.MuayeneOnce, sonra: Pp.MuayeneSonra, silOnce: Pp.MuayeneSilOnce);
        Kapi("asi_uygulama", once: Pp.AsiOnce, sonra: Pp.AsiSonra, silOnce: Pp.AsiSilOnce);
        Kapi("kisirlastirma", once: Pp.KisirOnce, sonra: Pp.KisirSonra, silOnce: Pp.KisirSilOnce, listeKosul: Pp.KisirListeKosul);
        Kapi("kuduz_gozlem", once: Pp.GozlemOnce, sonra: Pp.GozlemSonra, silOnce: Pp.GozlemSilOnce);
        // sahiplenme_basvuru and takip_ziyaret register no silOnce; kara_liste and stok_kart
        // register only once.
        Kapi("sahiplenme_basvuru", once: Pp.BasvuruOnce, sonra: Pp.BasvuruSonra);
        Kapi("sahiplendirme", once: Pp.SozlesmeOnce, sonra: Pp.SozlesmeSonra, silOnce: Pp.SozlesmeSilOnce);
        Kapi("takip_ziyaret", once: Pp.TakipOnce, sonra: Pp.TakipSonra);
        Kapi("kara_liste", once: Pp.KaraListeOnce);
        // cikis and stok_hareket are the only tables that also register silSonra.
        Kapi("cikis", once: Pp.CikisOnce, sonra: Pp.CikisSonra, silOnce: Pp.CikisSilOnce, silSonra: Pp.CikisSilSonra);
        Kapi("stok_kart", once: Pp.StokKartOnce);
        Kapi("stok_hareket", onceKalemli: Pp.FisOnce, sonra: Pp.FisSonra, silOnce: Pp.FisSilOnce, silSonra: Pp.FisSilSonra);
        Kapi("gunluk_bakim", once: Pp.BakimOnce, sonra: Pp.BakimSonra, silOnce: Pp.BakimSilOnce);
        Kapi("klinik", once: Pp.KlinikOnce, listeKosul: Pp.KlinikListeKosul);
        Kapi("hakedis", once: Pp.HakedisOnce, sonra: Pp.HakedisSonra, silOnce: Pp.HakedisSilOnce, listeKosul: Pp.HakedisListeKosul);
    }

    // ---- roller (yönetici bir kullanıcı bayrağıdır, rol değildir; kalem tabloları başlığını izler) ----

    void Yetkiler()
    {
        // No table is in both the Oku and Yaz list of the same role. Veteriner writes the health
        // tables and cikis but only reads stok_hareket; neither it nor tekniker lists
        // sahiplenme_basvuru, takip_ziyaret or kara_liste.
        Rol("veteriner", "Veteriner hekim")
            .Oku("tesis", "kafes", "kabul", "ihbar", "klinik", "hakedis", "sahiplendirme", "stok_kart", "stok_hareket")
            .Yaz("hayvan", "kafes_transfer", "muayene", "asi_uygulama", "kisirlastirma", "kuduz_gozlem", "cikis", "gunluk_bakim");
        // tekniker writes kafes and stok_hareket, which veteriner only reads, and reads hayvan,
        // which veteriner writes.
        Rol("tekniker", "Veteriner teknikeri")
            .Oku("tesis", "hayvan", "kabul", "kafes_transfer", "kisirlastirma", "kuduz_gozlem", "stok_kart")
            .Yaz("kafes", "muayene", "asi_uygulama", "gunluk_bakim", "stok_hareket");
        // The role key sahiplendirme equals a table key; the table of that name is in this role's
        // Yaz list.
        Rol("sahiplendirme", "Sahiplendirme sorumlusu")
            .Oku("tesis", "kafes", "kabul", "muayene", "asi_uygulama", "kisirlastirma", "cikis")
            .Yaz("hayvan", "sahiplenme_basvuru", "sahiplendirme", "takip_ziyaret", "kara_liste");
        // The field team reads only tesis and kafes and writes ihbar, kabul and hayvan.
        Rol("saha_ekibi", "Saha ekibi")
            .Oku("tesis", "kafes")
            .Yaz("ihbar", "kabul", "hayvan");
        // Three read tables and one write table; the klinik table has a kullanici_id column
        // labelled as the clinic user.
        Rol("klinik", "Protokollü klinik kullanıcısı")
            .Oku("klinik", "hakedis", "hayvan")
            .Yaz("kisirlastirma");
        // izleyici reads all 20 tables other than the two kalem tables and writes none.
        Rol("izleyici", "İzleyici")
            .Oku("tesis", "kafes", "hayvan", "kabul", "kafes_transfer", "muayene", "asi_uygulama", "kisirlastirma", "klinik", "hakedis",
                "kuduz_gozlem", "cikis", "ihbar", "sahiplenme_basvuru", "sahiplendirme", "takip_ziyaret", "kara_liste", "stok_kart",
                "stok_hareket", "gunluk_bakim");
    }

    // ---- ayarlar (varsayılanlar metin; ondalıklar noktalı, evet/hayır "1"/"0") ----

    void Ayarlari()
    {
        // Süreler (gün)
        SektorAyar("karantina_gun", "10", "Karantina süresi (gün)");
        SektorAyar("uzun_kalis_gun", "90", "Uzun kalış eşiği (gün)");
        // kuduz_gun shares its 365 days with karma_yillik_gun and lepto_gun.
        SektorAyar("kuduz_gun", "365", "Kuduz aşısı geçerliliği (gün)");
        SektorAyar("karma_seri_gun", "21", "Karma aşı seri aralığı (gün)");
        SektorAyar("karma_yillik_gun", "365", "Karma aşı yıllık aralığı (gün)");
        SektorAyar("lepto_gun", "365", "Leptospiroz aşı aralığı (gün)");
        SektorAyar("ic_parazit_gun", "90", "İç parazit uygulama aralığı (gün)");
        SektorAyar("dis_parazit_gun", "30", "Dış parazit uygulama aralığı (gün)");
        SektorAyar("postop_gun", "7", "Post-op kontrol (operasyondan sonra gün)");
        SektorAyar("dikis_gun", "10", "Dikiş alma (operasyondan sonra gün)");
        SektorAyar("kuduz_gozlem_gun", "10", "Kuduz gözlem süresi (gün)");
        SektorAyar("petvet_gun", "3", "PETVET bildirim süresi (gün)");
        SektorAyar("skt_uyari_gun", "60", "SKT uyarı süresi (gün)");
        SektorAyar("mama_uyari_gun", "7", "Mama yeterlilik uyarısı (gün)");
        // Başvuru puanı
        SektorAyar("p_ev", "20", "Puan: kendi evi ya da ev sahibi izni");
        // With p_ev at 20, the eight point defaults are 20, 15, 10, 15, 15, 10, 10 and 5, which
        // sum to 100.
        SektorAyar("p_kisir", "15", "Puan: kısırlaştırmayı kabul");
        SektorAyar("p_veteriner", "10", "Puan: veteriner takibini kabul");
        SektorAyar("p_deneyim", "15", "Puan: hayvan deneyimi");
        SektorAyar("p_yalniz", "15", "Puan: yalnız kalma süresi eşiğin altında");
        SektorAyar("p_tasinma", "10", "Puan: taşınma planı yok");
        SektorAyar("p_konut", "10", "Puan: müstakil ev ya da 15 kg altı hayvan");
        SektorAyar("p_cocuk", "5", "Puan: çocuk yok ya da hayvan çocukla uyumlu");
        // Paired with p_yalniz by label: a gunluk_yalniz_saat of 4 is under the 6-hour threshold,
        // 8 is not.
        SektorAyar("yalniz_saat_esik", "6", "Günlük yalnız kalma eşiği (saat)");
        // Sahiplendirme ve KVKK
        SektorAyar("coklu_sahiplenme_esik", "2", "Yönetici onayı gereken sahiplenme sayısı (365 gün)");
        // 24 months by label; sahiplenme_basvuru has the anonim and anonim_tarihi columns with the
        // same theme.
        SektorAyar("saklama_ay", "24", "Başvuru saklama süresi (ay)");
        // One comma-and-space separated string of four names; splitting on ',' alone would leave a
        // leading space on the last three.
        SektorAyar("yasakli_irklar", "Pit Bull Terrier, Japanese Tosa, Dogo Argentino, Fila Brasileiro", "Yasaklı ırklar (virgülle)");
        // İhbar hedef süreleri
        SektorAyar("acil_hedef_dk", "120", "Acil ihbar hedef süresi (dk)");
        SektorAyar("yuksek_hedef_dk", "360", "Yüksek öncelikli ihbar hedef süresi (dk)");
        SektorAyar("normal_hedef_dk", "1440", "Normal ihbar hedef süresi (dk)");
        // Alındığı yere bırakma
        SektorAyar("birakma_acik", "1", "Alındığı yere bırakma açık");
        SektorAyar("birakma_max_km", "1", "Gerekçesiz bırakma mesafesi üst sınırı (km)");
        // Hakediş
        SektorAyar("olumde_bedel", "0", "Operasyonda ölen hayvan için bedel ödenir");
        // Mama
        SektorAyar("mama_oran_kopek", "25", "Köpek mama oranı (g/kg/gün)");
        // With the dog defaults, 18 kg × 25 g/kg/day is 450 g per dog per day; for a cat, 4 kg ×
        // 20 is 80 g.
        SektorAyar("mama_oran_kedi", "20", "Kedi mama oranı (g/kg/gün)");
        SektorAyar("ort_kilo_kopek", "18", "Ortalama köpek ağırlığı (kg)");
        SektorAyar("ort_kilo_kedi", "4", "Ortalama kedi ağırlığı (kg)");

        // firma_adi and firma_telefon use Ayar, while every other setting in this method uses
        // SektorAyar.
        Ayar("firma_adi", "Bakımevi", "Kurum adı");
        Ayar("firma_telefon", "", "Kurum telefonu");
    }

    // ---- ekranlar ------------------------------------------------------------

    /// <summary>Sayfalar, kayıt ekranlarının bölümleri, pano ve raporlar. Kaydedilenler object döner: sektörü kurmak WPF yüklemez.</summary>
    void Arayuzler()
    {
        // Each Sayfa key is the string KayitSayfasi refers to below; the lambdas defer reaching
        // the page class until the callback runs. gunluk-tedavi is the only page no record screen
        // links to.
        Sayfa("kafes-haritasi", "Kafes haritası", (app, b) => KafesHaritasiSayfasi.Ciz(app, b));
        Sayfa("saha-kabul", "Saha kabulü", (app, b) => SahaKabulSayfasi.Ciz(app, b));
        Sayfa("gunluk-tedavi", "Günlük tedavi ve aşı çizelgesi", (app, b) => GunlukTedaviSayfasi.Ciz(app, b));
        Sayfa("sahiplendirme-masasi", "Sahiplendirme masası", (app, b) => SahiplendirmeMasasiSayfasi.Ciz(app, b));
        Sayfa("donem-sonu", "Dönem sonu: istatistik ve hakediş", (app, b) => DonemSonuSayfasi.Ciz(app, b));
        // hayvan links to two pages, saha-kabul and kafes-haritasi; ihbar also links to saha-kabul
        // under a different label.
        KayitSayfasi("hayvan", "saha-kabul", "Tekrar giriş kabulü");
        KayitSayfasi("ihbar", "saha-kabul", "Saha kabulü");
        KayitSayfasi("hayvan", "kafes-haritasi", "Kafes haritası");
        KayitSayfasi("sahiplenme_basvuru", "sahiplendirme-masasi", "Sahiplendirme masası");
        KayitSayfasi("klinik", "donem-sonu", "Klinik hakedişi");

        // Twelve tables get a detail section; kafes_transfer, cikis, asi_uygulama, kisirlastirma,
        // gunluk_bakim, takip_ziyaret, kara_liste and stok_hareket are among those without one.
        Detay("tesis", (k, app) => PpArayuz.TesisDetay(k, app));
        Detay("kafes", (k, app) => PpArayuz.KafesDetay(k, app));
        Detay("ihbar", (k, app) => PpArayuz.IhbarDetay(k, app));
        Detay("hayvan", (k, app) => PpArayuz.HayvanDetay(k, app));
        Detay("kabul", (k, app) => PpArayuz.KabulDetay(k, app));
        Detay("muayene", (k, app) => PpArayuz.MuayeneDetay(k, app));
        Detay("kuduz_gozlem", (k, app) => PpArayuz.GozlemDetay(k, app));
        Detay("stok_kart", (k, app) => PpArayuz.StokKartDetay(k, app));
        Detay("sahiplenme_basvuru", (k, app) => PpArayuz.BasvuruDetay(k, app));
        Detay("sahiplendirme", (k, app) => PpArayuz.SozlesmeDetay(k, app));
        Detay("klinik", (k, app) => PpArayuz.KlinikDetay(k, app));
        Detay("hakedis", (k, app) => PpArayuz.HakedisDetay(k, app));

        // Panels are registered in this order, each with a title and a callback that takes only
        // app.
        Pano("Mevcut ve doluluk", app => PpPano.MevcutDoluluk(app));
        Pano("Bugün giriş ve çıkış", app => PpPano.BugunGirisCikis(app));
        Pano("Karantina", app => PpPano.Karantina(app));
        Pano("Kuduz gözlemleri", app => PpPano.KuduzGozlemleri(app));
        Pano("Günlük tedavi", app => PpPano.TedaviIsleri(app));
        Pano("Açık ihbarlar", app => PpPano.AcikIhbarlar(app));
        Pano("Sahiplendirme başvuruları", app => PpPano.Basvurular(app));
        Pano("Takip ve PETVET", app => PpPano.TakipPetvet(app));
        Pano("Stok uyarıları", app => PpPano.StokUyarilari(app));
        Pano("Bakıcı sorunları", app => PpPano.BakiciSorunlari(app));
        Pano("Son 12 ay", app => PpPano.AylikGrafik(app));
        Pano("Uzun kalanlar", app => PpPano.UzunKalanlar(app));
        Pano("Klinik kotaları", app => PpPano.KlinikKota(app));

        // Reports take app and a second argument b, like the pages above; their keys are all
        // distinct.
        Rapor("envanter", "Bakımevi envanteri", (app, b) => PpRaporlar.Envanter(app, b));
        Rapor("giris-cikis", "Aylık giriş-çıkış", (app, b) => PpRaporlar.GirisCikis(app, b));
        Rapor("kisirlastirma-asi", "Kısırlaştırma ve aşılama performansı", (app, b) => PpRaporlar.KisirlastirmaAsi(app, b));
        Rapor("olum-otanazi", "Ölüm ve ötanazi raporu", (app, b) => PpRaporlar.OlumOtanazi(app, b));
        Rapor("kuduz-gozlem", "Kuduz şüpheli gözlem takibi", (app, b) => PpRaporlar.KuduzGozlem(app, b));
        Rapor("hakedis-ozeti", "Anlaşmalı klinik hakediş özeti", (app, b) => PpRaporlar.HakedisOzeti(app, b));
        Rapor("sahiplendirme-performans", "Sahiplendirme performansı", (app, b) => PpRaporlar.SahiplendirmePerformans(app, b));
        Rapor("ihbar-yanit", "İhbar yanıt süreleri", (app, b) => PpRaporlar.IhbarYanit(app, b));
        Rapor("stok-tuketim", "Stok tüketim raporu", (app, b) => PpRaporlar.StokTuketim(app, b));
        Rapor("maliyet", "Hayvan başı maliyet", (app, b) => PpRaporlar.Maliyet(app, b));
    }

    // ---- örnek veri -----------------------------------------------------------

    /// <summary>Boş veritabanına örnek ilanlar: bir tesis, üç kafes, beş hayvan; karantinası biten üçü
    /// sahiplendirmeye hazır ve vitrinde, uygulamanın ürettiği fotoğrafla. Kayıtlar normal kayıt yolundan geçer.</summary>
    static void OrnekIlanlar(Uygulama app)
    {
        // The single tesis id is captured by the local Kafes function, so every cage is saved
        // under it.
        long tesis = app.Kaydet("tesis", new Kayit { ["kod"] = "MRK", ["ad"] = "Merkez bakımevi", ["tur"] = "gecici_bakimevi", ["aktif"] = 1 });
        // Saves one cage in blok A with kapasite 4 and returns the id from app.Kaydet.
        long Kafes(string kod, string tur, string uygun) => app.Kaydet("kafes", new Kayit
            { ["kod"] = kod, ["tesis_id"] = tesis, ["blok"] = "A", ["tur"] = tur, ["uygun_tur"] = uygun, ["kapasite"] = 4 });
        // Cages are keyed by species so the kabul can pick one with kafes[x.Tur]: kopek gives A-01
        // and kedi gives A-02. Every sample animal is kopek or kedi; a tur of diger would make the
        // indexer throw KeyNotFoundException.
        var kafes = new Dictionary<string, long> { ["kopek"] = Kafes("A-01", "karantina", "kopek"), ["kedi"] = Kafes("A-02", "karantina", "kedi") };
        // A-03 is saved but its id is not kept, so no sample animal is admitted to it.
        Kafes("A-03", "genel_kopek", "kopek");
        // Three dogs go to A-01 and two cats to A-02, within the kapasite of 4 set for each cage.
        var hayvanlar = new (string Ad, string Tur, string Cinsiyet, int YasAy, decimal Kilo, bool Hazir, string Tanitim)[]
        {
            ("Pamuk", "kopek", "disi", 18, 14m, true, "Uysal, insanları ve diğer köpekleri seven, tasmayla yürümeye alışkın."),
            ("Zeytin", "kedi", "erkek", 10, 4m, true, "Oyuncu ve meraklı; kucağa gelmeyi seviyor."),
            ("Karabaş", "kopek", "erkek", 36, 22m, true, "Sakin, bahçeli bir ev arıyor."),
            ("Tarçın", "kedi", "disi", 6, 2.5m, false, ""),
            ("Boncuk", "kopek", "disi", 4, 6m, false, ""),
        };
        // Each pass saves the animal, then its kabul, then for ready animals a second hayvan save;
        // the kabul needs the id h returned by the first save.
        for (int i = 0; i < hayvanlar.Length; i++)
        {
            var x = hayvanlar[i];
            // tahmini_dogum gets Pp.GunOnce(YasAy × 30), so Pamuk's 18 months passes 540;
            // mikrocip_no appends 101 + i, giving endings 101 to 105, distinct for the five
            // animals.
            long h = app.Kaydet("hayvan", new Kayit
            {
                ["ad"] = x.Ad, ["tur"] = x.Tur, ["cinsiyet"] = x.Cinsiyet, ["irk"] = "Melez", ["davranis"] = "uysal",
                ["tahmini_dogum"] = Pp.GunOnce(x.YasAy * 30), ["agirlik_kg"] = x.Kilo, ["mikrocip_no"] = "900112233440" + (101 + i).ToString(Pp.Inv),
            });
            // Ready animals get a kabul dated 20 days back and the others 2 days back; against the
            // karantina_gun default of 10, 20 is past it and 2 is not.
            app.Kaydet("kabul", new Kayit
            {
                ["hayvan_id"] = h, ["tarih_saat"] = Pp.TS(Saat.Simdi.AddDays(x.Hazir ? -20 : -2)), ["giris_turu"] = "saha_toplama",
                ["atanan_kafes_id"] = kafes[x.Tur], ["ilk_saglik_durumu"] = "saglikli", ["mahalle"] = "Merkez",
            });
            // Only the three Hazir animals get this save, which passes h as the last argument of
            // app.Kaydet after their kabul exists and adds status, showcase text and a photo from
            // PpDemoGorsel.Kaydet with the 1-based index i + 1.
            if (x.Hazir)
                app.Kaydet("hayvan", new Kayit
                {
                    ["durum"] = "sahiplendirmeye_hazir", ["vitrinde"] = 1, ["vitrin_aciklama"] = x.Tanitim,
                    ["foto"] = PpDemoGorsel.Kaydet(app, i + 1), ["cocukla_uyumlu"] = 1, ["insanla_uyumlu"] = 1, ["hayvanla_uyumlu"] = 1,
                }, h);
        }
    }

    // ---- belgeler ------------------------------------------------------------

    void Belgeler()
    {
        // Each Yazdir names a table, a document key, a title and a PpBelgeler method; hayvan has
        // three documents, kabul, tesis, kuduz_gozlem, cikis and stok_hareket two each, and all
        // twenty keys are distinct.
        Yazdir("kabul", "kabul-tutanagi", "Kabul tutanağı", PpBelgeler.KabulTutanagi);
        Yazdir("kabul", "sahip-teslim-tutanagi", "Sahip teslim tutanağı", PpBelgeler.SahipTeslimTutanagi);
        Yazdir("hayvan", "kimlik-karti", "Hayvan kimlik kartı", PpBelgeler.KimlikKarti);
        Yazdir("hayvan", "asi-karti", "Aşı kartı", PpBelgeler.AsiKarti);
        Yazdir("hayvan", "ilan-karti", "Sahiplendirme ilan kartı", PpBelgeler.IlanKarti);
        Yazdir("kafes", "kafes-karti", "Kafes kartı", PpBelgeler.KafesKarti);
        // kafes-kartlari and bakim-cizelgesi are attached to tesis rather than to kafes or
        // gunluk_bakim.
        Yazdir("tesis", "kafes-kartlari", "Kafes kartları", PpBelgeler.KafesKartlari);
        Yazdir("tesis", "bakim-cizelgesi", "Günlük bakım çizelgesi", PpBelgeler.BakimCizelgesi);
        Yazdir("muayene", "muayene-formu", "Muayene ve tedavi formu", PpBelgeler.MuayeneFormu);
        Yazdir("kisirlastirma", "operasyon-formu", "Kısırlaştırma operasyon formu", PpBelgeler.OperasyonFormu);
        Yazdir("kuduz_gozlem", "gozlem-formu", "Kuduz gözlem formu", PpBelgeler.GozlemFormu);
        Yazdir("kuduz_gozlem", "gozlem-sonuc-yazisi", "Kuduz gözlem sonuç yazısı", PpBelgeler.GozlemSonucYazisi);
        Yazdir("sahiplenme_basvuru", "basvuru-degerlendirme", "Sahiplenme başvurusu değerlendirme formu", PpBelgeler.BasvuruDegerlendirme);
        Yazdir("sahiplendirme", "sahiplendirme-sozlesmesi", "Sahiplendirme sözleşmesi", PpBelgeler.SahiplendirmeSozlesmesi);
        Yazdir("takip_ziyaret", "takip-formu", "Sahiplendirme sonrası takip formu", PpBelgeler.TakipFormu);
        Yazdir("cikis", "cikis-tutanagi", "Çıkış tutanağı", PpBelgeler.CikisTutanagi);
        Yazdir("cikis", "hekim-karar-tutanagi", "Hekim karar tutanağı", PpBelgeler.HekimKararTutanagi);
        Yazdir("hakedis", "hakedis-cetveli", "Hakediş cetveli", PpBelgeler.HakedisCetveli);
        Yazdir("stok_hareket", "stok-fisi", "Stok fişi", PpBelgeler.StokFisi);
        Yazdir("stok_hareket", "bagis-tutanagi", "Bağış tutanağı", PpBelgeler.BagisTutanagi);
    }
}
