/*
 * Maps an application version string to the release-notes content shown for it and returns it as a
 * Notes value. GetNotesForVersion first walks one if/else chain covering 2.56 to 2.73. It then
 * checks two sets of major versions, which return early with a hero banner and feature cards. Next
 * it walks a second chain covering 2.83 to 2.99, and last it packs the four collected lines into a
 * plain Notes. Matching mixes exact equality and prefix tests, so which strings reach a branch
 * depends on the test used there. Nothing is cached between calls; every result is built from
 * literals.
 */
using System;
using System.Collections.Generic;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Holds no fields, so the result depends only on the version argument.
    /// </summary>
    public static class VersionReleaseNotesProvider
    {
        /// <summary>
        /// An unknown version yields four empty lines, IsCritical false, and defaults for the rest
        /// (IsMajorRelease false; hero texts and Features null). version must not be null: null
        /// fails every equality test and then throws NullReferenceException at the first StartsWith
        /// call.
        /// </summary>
        public static Notes GetNotesForVersion(string version)
        {
            // The four slots start empty so a branch may leave any of them unset. A slot still
            // empty at the end carries no text for that position.
            string line1 = "";
            string line2 = "";
            string line3 = "";
            string line4 = "";
            // Only the 2.72 branch sets this to true. Every other path reports IsCritical false,
            // including the major-release returns.
            bool isCritical = false;

            // Branches 2.56 through 2.70 use exact equality. A string such as "2.56.1" or "2.560"
            // therefore matches none of them and falls through to empty notes, unlike the
            // prefix-tested branches further down.
            if (version == "2.56")
            {
                // Line1 stays empty for 2.56, so its text starts at Line2.
                line1 = "";
                line2 = "- Ürün etiketlerinde Fiyat Değiştirme Tarihi, Barkod vb. alanlar eklendi.";
                line3 = "- Stok sayfasında toplu etiket bastırma özelliği eklendi.";
                line4 = "- Toplu Fiyat Değişimi sayfasında Kategori - Alt Kategori ve Marka bazlı zam/indirim özelliği.";
            }
            else if (version == "2.57")
            {
                line1 = "- Stok sayfasında bulunan toplu etiket basma özelliği, ürün seçmeli hale getirildi.";
                line2 = "- Ürün etiketlerinde küçük etiket çıkma sorunu giderildi ve tasarım değiştirildi.";
                line3 = "- Stok ekranında ürün ekleme/düzenleme sayfalarının arka ekranda açılma problemi düzeltildi.";
                line4 = "- GetirÇarşı entegrasyonu kaldırılmıştır.";
            }
            else if (version == "2.58")
            {
                // Embedded \n characters split this entry over several rows, so one Line field is
                // not limited to one visual line. Branches 2.73 and 2.83 onward pack several
                // bullets into one field the same way.
                line1 = "- Hızlı satış sekmelerine isimlendirme özelliği eklendi ve sekme sayısı 10'a yükseltildi.\nİsimlendirmek istediğiniz sekmeyi sol tıklama ile seçip, üstüne sağ tıklama yaparak\nTabı Yeniden Adlandır seçeneğine sol tıklama yapınız açılan pencerede isimlendirme yapabilirsiniz.";
                line2 = "- Ürün düzenleme ekranında birim alanı değiştirilemeyen ürünlerin artık birimleri değiştirilebilir.";
                line3 = "- Eski tip / Yeni tip (barkodlu) etiket basma seçeneği Yazıcı / Terazi Ayarları sayfasına eklendi.";
                line4 = "- Dinamik Anket sistemi eklendi.";
            }
            else if (version == "2.59")
            {
                line1 = "- Hızlı satış sekmelerinin bazı ekran boyutlarında görünmeme sorunu düzeltildi.";
                line2 = "- İnternete yedek al butonu ile yedek alamama sorunu çözüldü.";
                line3 = "- Caride kişi/firma hareketlerini gösteren sayfada bulunan tablonun yarım görünmesi sorunu düzeltildi.";
                line4 = "- Sistem iyileştirmeleri yapıldı.";
            }
            else if (version == "2.61")
            {
                line1 = "- Yedekleme problemi yaşayan noktalar için yedekleme sisteminde iyileştirme yapıldı.";
                line2 = "- Sistem iyileştirmeleri yapıldı.";
                // Slots 3 and 4 are set back to the empty value they already held, so 2.61 carries
                // two lines.
                line3 = "";
                line4 = "";
            }
            else if (version == "2.62")
            {
                line1 = "- Giriş ekranı logo boyutu büyütüldü.";
                line2 = "- Ana sayfa yerleşim düzenlemeleri yapıldı.";
                line3 = "- Başlangıç Duyuru (Banner) ekranı eklendi.";
                line4 = "- Satış raporlarındaki silinen ürünlerin görünmeme sorunu giderildi.";
            }
            else if (version == "2.63")
            {
                line1 = "- Görsel düzenlemeler yapıldı.";
                line2 = "- Sistem ve performans iyileştirmeleri tamamlandı.";
                line3 = "";
                line4 = "";
            }
            else if (version == "2.68")
            {
                line1 = "- Modern ve Şık Arayüz (Gölgeli Pencereler)";
                line2 = "- Mac Tarzı Renkli Pencere Butonları";
                line3 = "- Otomatik Veritabanı Onarım Sistemi";
                line4 = "- Kritik Hata Düzeltmeleri & Performans Artışı";
            }
            else if (version == "2.70")
            {
                line1 = "- Otomatik Güncelleme Sistemi İyileştirildi.";
                line2 = "- Veritabanı Yedekleme ve Silme İşlemleri Güncellendi.";
                line3 = "- Arayüzde Görsel Düzenlemeler Yapıldı.";
                line4 = "- Performans Artışı Sağlandı.";
            }
            else if (version.StartsWith("2.71"))
            {
                // These lines describe the same balance-sign change that 2.72 announces, but this
                // branch leaves isCritical false.
                line1 = "- Güncelleme Sistemi ve Performans İyileştirildi.";
                line2 = "- Yeni: Müşteriler (+), Firmalar (-) Bakiye.";
                line3 = "- Uyarı: Eski kayıtlarınız (-) görünebilir.";
                line4 = "- Detaylı bilgi için lütfen desteği arayın.";
            }
            else if (version.StartsWith("2.72"))
            {
                // Example: "2.72" or "2.72.3" reaches this branch through StartsWith, so the
                // returned IsCritical is true, while "2.71" and "2.73" describe a similar change
                // with IsCritical false.
                line1 = "ÖNEMLİ: CARİ HESAP (BORÇ/ALACAK) GÖSTERİMİ DEĞİŞMİŞTİR!";
                line2 = "YENİ SİSTEM: Müşteriler (Alacak) (+), Firmalar (Borç) (-) olarak görünür.";
                line3 = "UYARI: Eski sürümdeki tüm kayıtlar (-) görünebilir.";
                line4 = "LÜTFEN CARİ HESAPLARINIZI KONTROL EDİP BAKİYELERİ DÜZENLEYİNİZ.";
                isCritical = true;
            }
            else if (version.StartsWith("2.73"))
            {
                // Each slot here packs up to three bullets, starting with • and separated by \n.
                line1 = "• Fatura sayfasında Düzenleme eklendi.\n• Veritabanı iyileştirmeleri yapıldı.\n• Yedekleme Servisleri güncellendi.";
                line2 = "CARİ SAYFASI GÜNCELLEMESİ (ÖNEMLİ!)";
                line3 = "• Cari Mantığı Değişti: Müşteriler (+), Firmalar (-) Bakiye.\n• DİKKAT!! Cari sayfanızı Lütfen Kontrol Ediniz.";
                line4 = "• Satış Raporu: Tahsilat (+), İskonto (-), Muhtelif (+) eklendi.\n• Cari hesaplar rapor toplamına etki etmeyecek şekilde düzenlendi.";
            }

            // The 3.x major releases form an explicit list of seven exact strings. Any other 3.x
            // value, such as "3.3" or "3.26", matches neither this test nor the 3.0 test below and
            // ends with empty notes. This block returns at once, so the second if/else chain is
            // never evaluated for these versions.
            if (version == "3.1" || version == "3.2" || version == "3.21" || version == "3.22" || version == "3.23" || version == "3.24" || version == "3.25")
            {
                // A fresh list of eight cards is built on every call, so a caller that changes the
                // returned Features does not change what later calls return. The same eight cards
                // appear verbatim in the 3.0 and 2.96 branches.
                var features = new List<FeatureCard>
                {
                    new FeatureCard { Icon = "🎨", Title = "Modern WPF Arayüz", Description = "Tüm pencereler eski Windows Forms altyapısından modern WPF teknolojisine taşındı. Daha hızlı, daha akıcı bir deneyim." },
                    new FeatureCard { Icon = "🌙", Title = "8 Koyu Tema",       Description = "Kullanıcıya özel tema akışı eklendi. Hesabınıza uygun renk şemasını seçin, anasayfa size uyum sağlasın." },
                    new FeatureCard { Icon = "👤", Title = "Hızlı Kullanıcı Değişimi", Description = "Anasayfadan tek tıkla aktif kullanıcıyı değiştirin. Tüm ekiple hızlıca paylaşın." },
                    new FeatureCard { Icon = "📤", Title = "Excel’e Aktarım",   Description = "Raporlar, cari hesap ve önemli sayfalara dışarı aktarım butonu eklendi. Veriniz her zaman elinizin altında." },
                    new FeatureCard { Icon = "🧾", Title = "Ödeal Yazarkasa",   Description = "Ödeal yazarkasa entegrasyonu eklendi. Geliştirmeler hızla devam ediyor." },
                    new FeatureCard { Icon = "⚖️", Title = "Terazi Entegrasyonu", Description = "Tartım ve barkod akışı yeniden ele alındı. Daha kararlı bağlantı, daha az kesinti." },
                    new FeatureCard { Icon = "📊", Title = "Bölgesel Raporlar", Description = "İl ve bölge bazlı raporlar zenginleştirildi. Satış analizleri artık daha detaylı." },
                    new FeatureCard { Icon = "🏷️", Title = "Etiket & Yazıcı Ayarları", Description = "Çeşitli yeni etiket yazdırma seçenekleri ve yenilenmiş yazıcı ayarları sayfası eklendi." },
                };
                // Every version in the list above gets the same badge text ending in 3.25; for
                // example, "3.1" also returns the 3.25 badge. Line1 to Line4 repeat the eight
                // features as four text bullets next to the cards.
                return new Notes
                {
                    IsMajorRelease = true,
                    HeroBadge = "BÜYÜK GÜNCELLEME · 3.25",
                    HeroTitle = "TrendPOS Yeni Arayüzüyle Yayında!",
                    HeroSubtitle = "Aynı güvendiğiniz Fenrira ekibi — baştan sona yeniden tasarlanmış modern WPF arayüz, kullanıcıya özel temalar ve büyük entegrasyon güncellemeleriyle karşınızda.",
                    Features = features,
                    FooterNote = "Fenrira aileniz, sizin için geliştirmeye devam ediyor.",
                    Line1 = "• Modern WPF arayüz — tüm pencereler yeniden tasarlandı.",
                    Line2 = "• 8 koyu tema, anasayfadan kullanıcı değiştirme, Excel’e aktarım butonu.",
                    Line3 = "• Ödeal yazarkasa entegrasyonu, terazi entegrasyonu geliştirildi.",
                    Line4 = "• Bölgesel raporlar, etiket yazdırma seçenekleri ve yazıcı ayarları güncellendi.",
                    IsCritical = false
                };
            }

            // This is an exact test, so "3.0" is covered but "3.00" is not and would end with
            // empty notes. The content equals the 3.x block except for the badge, which reads
            // 3.00.
            if (version == "3.0")
            {
                var features = new List<FeatureCard>
                {
                    new FeatureCard { Icon = "🎨", Title = "Modern WPF Arayüz", Description = "Tüm pencereler eski Windows Forms altyapısından modern WPF teknolojisine taşındı. Daha hızlı, daha akıcı bir deneyim." },
                    new FeatureCard { Icon = "🌙", Title = "8 Koyu Tema",       Description = "Kullanıcıya özel tema akışı eklendi. Hesabınıza uygun renk şemasını seçin, anasayfa size uyum sağlasın." },
                    new FeatureCard { Icon = "👤", Title = "Hızlı Kullanıcı Değişimi", Description = "Anasayfadan tek tıkla aktif kullanıcıyı değiştirin. Tüm ekiple hızlıca paylaşın." },
                    new FeatureCard { Icon = "📤", Title = "Excel’e Aktarım",   Description = "Raporlar, cari hesap ve önemli sayfalara dışarı aktarım butonu eklendi. Veriniz her zaman elinizin altında." },
                    new FeatureCard { Icon = "🧾", Title = "Ödeal Yazarkasa",   Description = "Ödeal yazarkasa entegrasyonu eklendi. Geliştirmeler hızla devam ediyor." },
                    new FeatureCard { Icon = "⚖️", Title = "Terazi Entegrasyonu", Description = "Tartım ve barkod akışı yeniden ele alındı. Daha kararlı bağlantı, daha az kesinti." },
                    new FeatureCard { Icon = "📊", Title = "Bölgesel Raporlar", Description = "İl ve bölge bazlı raporlar zenginleştirildi. Satış analizleri artık daha detaylı." },
                    new FeatureCard { Icon = "🏷️", Title = "Etiket & Yazıcı Ayarları", Description = "Çeşitli yeni etiket yazdırma seçenekleri ve yenilenmiş yazıcı ayarları sayfası eklendi." },
                };
                return new Notes
                {
                    IsMajorRelease = true,
                    HeroBadge = "BÜYÜK GÜNCELLEME · 3.00",
                    HeroTitle = "TrendPOS Yeni Arayüzüyle Yayında!",
                    HeroSubtitle = "Aynı güvendiğiniz Fenrira ekibi — baştan sona yeniden tasarlanmış modern WPF arayüz, kullanıcıya özel temalar ve büyük entegrasyon güncellemeleriyle karşınızda.",
                    Features = features,
                    FooterNote = "Fenrira aileniz, sizin için geliştirmeye devam ediyor.",
                    Line1 = "• Modern WPF arayüz — tüm pencereler yeniden tasarlandı.",
                    Line2 = "• 8 koyu tema, anasayfadan kullanıcı değiştirme, Excel’e aktarım butonu.",
                    Line3 = "• Ödeal yazarkasa entegrasyonu, terazi entegrasyonu geliştirildi.",
                    Line4 = "• Bölgesel raporlar, etiket yazdırma seçenekleri ve yazıcı ayarları güncellendi.",
                    IsCritical = false
                };
            }

            // The second chain covers 2.83 to 2.99, all with prefix tests. It is a separate if,
            // not an else of the first chain, so a version that satisfied a test in both chains
            // would have its earlier lines overwritten here. Only versions that did not return as
            // a major release above reach it.
            if (version.StartsWith("2.99"))
            {
                // None of the prefixes in this chain is a prefix of another, so the order of the
                // else-if tests does not change which branch a version reaches.
                line1 = "• Sürüm 2.99 — Otomatik güncelleme akışı uçtan uca doğrulama: 2.98'deki HashHelper stream leak fix, benzersiz temp dosya, AV bekleme ve System.IO.Compression extraction ile birlikte çalıştığı pilot rollout ile teyit edildi";
                line2 = "• Sistem iyileştirmeleri ve hata düzeltmeleri";
                line3 = "• Sonraki sürüm (3.00): müşteriye çıkacak büyük arayüz sürümü; modern WPF, 8 koyu tema, Ödeal yazarkasa ve daha fazlası";
                line4 = "";
            }
            else if (version.StartsWith("2.98"))
            {
                line1 = "• Sürüm 2.98 — Updater zip extraction artık built-in System.IO.Compression kullanıyor (DotNetZip eksikliğine bağlı kilitlenme giderildi)";
                line2 = "• HashHelper FileStream dispose fix — güncelleme akışında file lock sorunu giderildi";
                line3 = "• Masaüstünde dublike TrendPOS kısayolu önleme (public + user desktop birleşmesi)";
                line4 = "• Sonraki sürümde (3.00) müşteriye yönelik büyük arayüz güncellemesi pop-up'ı yayınlanır";
            }
            else if (version.StartsWith("2.97"))
            {
                line1 = "• Sürüm 2.97 — kurulum, güncelleme ve sürüm bilgileri 2.97 ile hizalandı";
                line2 = "• Sistem iyileştirmeleri ve hata düzeltmeleri";
                line3 = "• Önceki sürüm (2.96): modern WPF arayüz ve büyük güncelleme özellikleri; ayrıntılar için 2.96 sürüm notlarına bakınız";
                line4 = "";
            }
            else if (version.StartsWith("2.96"))
            {
                // 2.96 is the only prefix-matched major release. "2.96" and "2.96.1" both return
                // here with the 2.96 badge and the same eight cards as 3.x, and the return skips
                // the final packing step.
                var features = new List<FeatureCard>
                {
                    new FeatureCard { Icon = "🎨", Title = "Modern WPF Arayüz", Description = "Tüm pencereler eski Windows Forms altyapısından modern WPF teknolojisine taşındı. Daha hızlı, daha akıcı bir deneyim." },
                    new FeatureCard { Icon = "🌙", Title = "8 Koyu Tema",       Description = "Kullanıcıya özel tema akışı eklendi. Hesabınıza uygun renk şemasını seçin, anasayfa size uyum sağlasın." },
                    new FeatureCard { Icon = "👤", Title = "Hızlı Kullanıcı Değişimi", Description = "Anasayfadan tek tıkla aktif kullanıcıyı değiştirin. Tüm ekiple hızlıca paylaşın." },
                    new FeatureCard { Icon = "📤", Title = "Excel’e Aktarım",   Description = "Raporlar, cari hesap ve önemli sayfalara dışarı aktarım butonu eklendi. Veriniz her zaman elinizin altında." },
                    new FeatureCard { Icon = "🧾", Title = "Ödeal Yazarkasa",   Description = "Ödeal yazarkasa entegrasyonu eklendi. Geliştirmeler hızla devam ediyor." },
                    new FeatureCard { Icon = "⚖️", Title = "Terazi Entegrasyonu", Description = "Tartım ve barkod akışı yeniden ele alındı. Daha kararlı bağlantı, daha az kesinti." },
                    new FeatureCard { Icon = "📊", Title = "Bölgesel Raporlar", Description = "İl ve bölge bazlı raporlar zenginleştirildi. Satış analizleri artık daha detaylı." },
                    new FeatureCard { Icon = "🏷️", Title = "Etiket & Yazıcı Ayarları", Description = "Çeşitli yeni etiket yazdırma seçenekleri ve yenilenmiş yazıcı ayarları sayfası eklendi." },
                };
                return new Notes
                {
                    IsMajorRelease = true,
                    HeroBadge = "BÜYÜK GÜNCELLEME · 2.96",
                    HeroTitle = "TrendPOS Yeni Arayüzüyle Yayında!",
                    HeroSubtitle = "Aynı güvendiğiniz Fenrira ekibi — baştan sona yeniden tasarlanmış modern WPF arayüz, kullanıcıya özel temalar ve büyük entegrasyon güncellemeleriyle karşınızda.",
                    Features = features,
                    FooterNote = "Fenrira aileniz, sizin için geliştirmeye devam ediyor.",
                    Line1 = "• Modern WPF arayüz — tüm pencereler yeniden tasarlandı.",
                    Line2 = "• 8 koyu tema, anasayfadan kullanıcı değiştirme, Excel’e aktarım butonu.",
                    Line3 = "• Ödeal yazarkasa entegrasyonu, terazi entegrasyonu geliştirildi.",
                    Line4 = "• Bölgesel raporlar, etiket yazdırma seçenekleri ve yazıcı ayarları güncellendi.",
                    IsCritical = false
                };
            }
            else if (version.StartsWith("2.95"))
            {
                // The 2.99 to 2.90 branches, except 2.96 and 2.98, leave Line4 empty and use Line3
                // or Line2 to refer back to an earlier version's notes.
                line1 = "• Sürüm 2.95 — Güncelleme sihirbazı WPF derlemelerinde artık doğru açılıyor: backdrop window'unun Maximized + ShowActivated=false kombinasyonu yüzünden atılan exception giderildi";
                line2 = "• Otomatik güncelleme matching mantığı: pilot companyID için aynı ID'ye birden fazla sürüm satırı birikmiş olsa bile en yüksek versiyon seçilir (eskiden ilk satır seçilip yeni bumplar atlanabiliyordu)";
                line3 = "• Önceki sürüm (2.94): Login ekranı 'Güncelleme denetleniyor' yazısının otomatik temizlenmesi ve bozuk MSI kayıtlarının kaldırılması; ayrıntılar için 2.94 sürüm notlarına bakınız";
                line4 = "";
            }
            else if (version.StartsWith("2.94"))
            {
                line1 = "• Sürüm 2.94 — Login ekranı: 'Güncelleme denetleniyor' yazısı kontrol bittiğinde otomatik temizlenir";
                line2 = "• Programlar ve Özellikler: bozuk eski Fenrira MSI kayıtları artık otomatik kaldırılır (msiexec başarısızsa registry zorla temizlenir)";
                line3 = "• Eski 'fenrira' klasör temizliği: alt klasörler (x86, FenriraUpdater) için per-file rename + reboot delete kuyruğu";
                line4 = "• Önceki sürüm (2.93): copy-only migrasyon ve cleanup sertleştirmeleri; ayrıntılar için 2.93 sürüm notlarına bakınız";
            }
            else if (version.StartsWith("2.93"))
            {
                line1 = "• Sürüm 2.93 — Fenrira → TrendPOS taşıma akışı sertleştirildi (3000 endpoint için copy-only mode)";
                line2 = "• Eski 'fenrira' klasörü güncelleme sonrası daha güvenilir biçimde temizlenir; gerekirse reboot kuyruğuna alınır";
                line3 = "• FenriraUpdater EXE simgesi yenilendi; build/release scriptleri check.xml MD5'lerini otomatik senkronize eder";
                line4 = "• Önceki sürüm (2.92): kurulum/güncelleme hizalaması; ayrıntılar için 2.92 sürüm notlarına bakınız";
            }
            else if (version.StartsWith("2.92"))
            {
                line1 = "• Sürüm 2.92 — kurulum, güncelleme ve sürüm bilgileri 2.92 ile hizalandı";
                line2 = "• Program Ekle/Kaldır (MSI) ile kurulum senaryoları ve sürüm numaraları güncellendi";
                line3 = "• Önceki sürüm (2.91): Kurulum/EF zip ve ARP hatırlatmaları; ayrıntılar için 2.91 sürüm notlarına bakınız";
                line4 = "";
            }
            else if (version.StartsWith("2.91"))
            {
                line1 = "• Sürüm 2.91 — kurulum, güncelleme ve sürüm bilgileri 2.91 ile hizalandı";
                line2 = "• Güncelleme paketi (update.zip) — Entity Framework DLL’lerinin dışlanmaması; TrendPOS güncelleme sonrası veritabanı/oturum sorunları riskinin azaltılması";
                line3 = "• Önceki sürüm (2.90): Kurulum ve sürüm hizalaması; ayrıntılar için 2.90 sürüm notlarına bakınız";
                line4 = "";
            }
            else if (version.StartsWith("2.90"))
            {
                line1 = "• Sürüm 2.90 — kurulum, güncelleme ve sürüm bilgileri 2.90 ile hizalandı";
                line2 = "• Önceki sürüm (2.89): Satış ekranı ve görev çubuğu; Ödeal/telefon ve TAPDK düzenlemeleri";
                line3 = "• Fatura (WPF) ve önceki 2.88 maddeleri — ayrıntılar için önceki sürüm notlarına bakınız";
                line4 = "";
            }
            else if (version.StartsWith("2.89"))
            {
                line1 = "• Sürüm 2.89 — kurulum, güncelleme ve sürüm bilgileri 2.89 ile hizalandı";
                line2 = "• Satış ekranı — tekrar Satış tıkında çift pencere engeli; kısayol (Esc/F) ile istenmeden anasayfaya dönüş ve görev çubuğu görünürlüğü iyileştirmeleri";
                line3 = "• Ödeal / kayıt — telefon 10 hane (başta 0/90) normalleştirme; TAPDK harf+rakam";
                line4 = "• Fatura (WPF) ve önceki 2.88 maddeleri aşağıda";
            }
            else if (version.StartsWith("2.88"))
            {
                // Here and in 2.87 each slot holds several \n-separated bullets; 2.87 puts four
                // into each of Line3 and Line4.
                line1 = "• Fatura (WPF) — koyu temada ComboBox, tarih seçici ve firma seçimi görünürlük düzeltmeleri\n• Sürüm 2.88 — kurulum ve güncelleme paketleri hizalandı";
                line2 = "• Ödeal yazarkasa — ana sayfadan başvuru, logo bildirimi\n• Şifremi unuttum — e-posta ile sıfırlama\n• Favoriler — sağ tıkla ekle/çıkar\n• Sepet — para üstü (Alınan/Üstü) düzeltmesi";
                line3 = "• İade — gramajlı üründe otomatik miktar\n• İade listesi — toplam fiyat sütunu\n• Satış — yazdır simgesi\n• Satış ekranı — görsel düzenlemeler";
                line4 = "• Ekran klavyesi — güvenilir açılış\n• Yerli üretim logosu — etiket ayarından aç/kapa\n• WPF — stok/satış diyalogları; performans ve hata düzeltmeleri";
            }
            else if (version.StartsWith("2.87"))
            {
                line1 = "• Ödeal yazarkasa — ana sayfadan başvuru, logo bildirimi\n• Şifremi unuttum — e-posta ile sıfırlama\n• Favoriler — sağ tıkla ekle/çıkar\n• Sepet — para üstü (Alınan/Üstü) düzeltmesi";
                line2 = "• İade — gramajlı üründe otomatik miktar\n• İade listesi — toplam fiyat sütunu\n• Satış — yazdır simgesi\n• Satış ekranı — görsel düzenlemeler";
                line3 = "• Ekran klavyesi — güvenilir açılış (çoklu yöntem)\n• Yerli üretim logosu — etiket ayarından aç/kapa\n• Paket servis & yazarkasa bağlantıları\n• WPF — yeni ürün ekleme (stok/satış)";
                line4 = "• Çoklu satış / stok sayfalama — geçişte anında yenileme\n• Toplu fiyat (WPF) — klavye uyumu\n• Veri güvenliği — yedek ve veritabanı işlemleri güçlendirildi\n• Kurulum simgesi; envanter yükleyici senkron; hata ve performans iyileştirmeleri";
            }
            else if (version.StartsWith("2.86"))
            {
                // Branches 2.86 and 2.84 start each bullet with an emoji instead of •. No shared
                // formatting is applied, so the caller receives the literals exactly as written.
                line1 = "⭐ Favoriler Sistemi — Sağ-tık ile favori ekleme/çıkarma, sınırsız favori, scroll desteği\n🔁 Ürün İade İyileştirmesi — Gramajlı ürünlerde tekrar miktar sorma kaldırıldı\n💰 İade Toplam Fiyat Sütunu — Birim fiyat yanında toplam fiyat gösterimi";
                line2 = "🖨️ Yazdır Butonu — Simge küçültüldü, mavi arka plan uyumu\n⌨️ Ekran Klavyesi — 4 aşamalı fallback ile güvenilir açılma\n🏷️ Yerli Üretim Logosu — Etiket ayarlarında açma/kapama toggle";
                line3 = "🔤 Etiket & Fiş Punto Ayarları — Canlı önizleme ile yazdırma ayarları\n📊 Satış Raporu Export & Cari Yazdırma\n📦 Paket Servis & Yazarkasa Entegrasyonu";
                line4 = "🎨 Satış Ekranı Görsel İyileştirmeler — Sidebar & panel arka plan uyumu\n⚡ Kritik Hata Düzeltmeleri & Performans Artışı";
            }
            else if (version.StartsWith("2.84"))
            {
                line1 = "⭐ Favoriler Tab'ı — Hızlı satışta yeni ana tab, dinamik buton kapasiteli\n📐 Sürüklenebilir Hızlı Satış Paneli — Yüksekliği sürükleyerek ayarlayın\n🏷️ Etiket Ayarları — Etiket punto, boyut ayarları ve canlı önizleme";
                line2 = "🖨️ Cari Hesap Yazdırma — Cari hesap özetini yazıcıdan çıktı alın\n🔤 Yazdırma Punto Ayarları — Fiş yazı boyutunu ayarlayın ve önizleyin\n📊 Satış Raporu Export — Satış raporlarını dışa aktarma desteği";
                line3 = "📦 Paket Servis Butonu — Satış ekranında hızlı paket servis erişimi\n🧾 Yazarkasa Entegrasyonu — Yazarkasa ile tam entegrasyon desteği\n🎨 Satış Ekranı Görsel İyileştirmeler — Sidebar & panel arka plan uyumu";
                line4 = "🔧 Yedekleme Hatası Düzeltmesi — Dosya gönderim hatası giderildi\n⚡ Kritik Hata Düzeltmeleri & Performans Artışı";
            }
            else if (version.StartsWith("2.83"))
            {
                // 2.83 is the lowest prefix in the second chain. It fills three slots and leaves
                // Line4 empty.
                line1 = "• WPF: yardım pencereleri, CRUD diyalogları ve tema ile uyum\n• Geliştirici menüsü üretim WPF yollarıyla hizalandı";
                line2 = "• Derleme: SQL CE post-build yolu düzeltmesi; uyarı temizliği";
                line3 = "• Rapor yardımı ve TS20 barkod ekranı WPF modal";
                line4 = "";
            }

            // This is the final packing for the non-major path: only the four lines and IsCritical
            // are set, so IsMajorRelease is false and the hero, footer and Features fields are
            // null. Versions that hit no branch, such as "2.60" or "2.85", arrive here with all
            // four lines empty.
            return new Notes
            {
                Line1 = line1,
                Line2 = line2,
                Line3 = line3,
                Line4 = line4,
                IsCritical = isCritical
            };
        }

        /// <summary>
        /// One feature tile: an icon string (an emoji in every card built here), a title and a
        /// description. Copying a card copies its three references, but the List that holds the
        /// cards is shared by every copy of the Notes.
        /// </summary>
        public struct FeatureCard
        {
            public string Icon;
            public string Title;
            public string Description;
        }

        /// <summary>
        /// The result of the lookup. The four Line fields and IsCritical are assigned on every
        /// path. The hero, footer and Features fields are filled only on major-release paths, so a
        /// reader must expect nulls there when IsMajorRelease is false. A default Notes differs
        /// from the unknown-version result only in having null lines instead of empty ones.
        /// </summary>
        public struct Notes
        {
            public string Line1;
            public string Line2;
            public string Line3;
            public string Line4;
            /// <summary>
            /// True only for versions starting with 2.72.
            /// </summary>
            public bool IsCritical;
            /// <summary>
            /// True only for the seven listed 3.x strings, "3.0", and versions starting with 2.96.
            /// </summary>
            public bool IsMajorRelease;
            public string HeroTitle;
            public string HeroSubtitle;
            public string HeroBadge;
            public string FooterNote;
            /// <summary>
            /// Holds eight cards on major releases and null otherwise; GetNotesForVersion never
            /// returns an empty list here.
            /// </summary>
            public List<FeatureCard> Features;
        }
    }
}
