/*
 * Runs business registration as a WinForms dialog whose visible surface is a WPF view hosted in an
 * ElementHost. The original WinForms inputs stay hidden and act as value carriers. On load the
 * form translates its controls and builds the contract markup. It then hides the legacy controls,
 * copies combo items into the view and wires the view's events back to the WinForms handlers. On
 * save, the view's values are copied into the hidden controls and metroTile1_Click runs: it writes
 * the single company row, the usage mode and the structured address, then requests a license. A
 * pending license rejection is stored between runs; when present it refills the view, marks the
 * rejected fields and suppresses the preflight window. RegisterPageValidation turns the field
 * values into a list of user-facing problem lines, where an empty list means the form is ready to
 * save.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.utils;
using System.Data.Entity;
using System.Management;
using MetroFramework;
using MetroFramework.Forms;
using Microsoft.Win32;
using MelsaFen.utils.Register;
using MelsaFen.Business;
using MelsaFen.utils.Restaurant;

namespace MelsaFen
{
    public partial class RegisterPage : MetroForm
    {
        /// <summary>
        /// Load builds the whole screen in a fixed order. First it translates, then fills the
        /// contract and hides the legacy controls. Next it creates and wires the WPF view and hosts
        /// it, restores any pending rejection, queues the preflight window, and finally adjusts the
        /// window chrome, size, position and rounded region. ApplyPendingRejectionToView must run
        /// after _wpfRegisterView is assigned, because it returns early while the view is null.
        /// </summary>
        private void RegisterPage_Load(object sender, EventArgs e)
        {

            // Only this first call passes the form itself. The three nested containers get their
            // own calls with null, so their child controls are translated as separate collections.
            TranslateHelper.Translate(this.Controls, this);
            TranslateHelper.Translate(this.groupBox1.Controls, null);
            TranslateHelper.Translate(this.flowLayoutPanel1.Controls, null);
            TranslateHelper.Translate(this.metroPanel1.Controls, null);

            // htmlPanel1 is hidden further down; its Text mainly serves as the carrier for the
            // contract markup that SetContractText hands to the WPF view.
            this.htmlPanel1.VerticalScroll.Enabled = false;

            // The markup is a fixed string except for one concatenated piece: the contact phone
            // slot, which becomes a single space when TranslateHelper.choosenLanguage is "AR". The
            // language is read at load time, so it has to be chosen before this form loads.
            this.htmlPanel1.Text = @"
<html>

<head>

</head>

<body lang=TR link=blue vlink=purple style='tab-interval:35.4pt'>

<div class=WordSection1>

<p class=MsoNormal align=center style='text-align:center'><b style='mso-bidi-font-weight:
normal'><span lang=TR style='font-family:""Arial"",sans-serif'>KULLANICI
SÖZLEŞMESİ<o:p></o:p></span></b></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Fenrira Stok Yönetim Yazılımı’nı kullanmadan önce lütfen
dikkatlice okuyunuz. <o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Bu Kullanıcı Sözleşmesi (<b style='mso-bidi-font-weight:
normal'>Sözleşme</b>), Fenrira tarafından temin edilen Fenrira Stok Yönetim Yazılımı’nı
(<b style='mso-bidi-font-weight:normal'>Yazılım</b>) kullanan/kullanacak son
kullanıcı müşteri (<b style='mso-bidi-font-weight:normal'>Müşteri</b>) ile <span
style='mso-no-proof:yes'>Örnek Mah. Örnek Sok. No:1 Merkez/Şehir</span><span style='mso-bidi-font-weight:bold'> adresinde
faaliyet gösteren </span><span style='mso-no-proof:yes'>Fenrira Innovative
Solutions Teknoloji Tic. A.Ş.</span> (<b style='mso-bidi-font-weight:normal'>Fenrira</b>)
arasında kurulmuştur. Bu Sözleşme, Yazılım’ın kullanımında Müşteri tarafından
uyulması gereken kuralları belirler. <span style='mso-spacerun:yes'> </span><o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Bu Sözleşme, herhangi bir şekilde bir satış sözleşmesi
olmayıp, hiçbir hükmü Yazılım’a ilişkin herhangi bir hak devri olarak
yorumlanamaz. Bu Sözleşme, Yazılım’ın Müşteri’nin sistemlerine kurulması
aşamasında Müşteri tarafından kabul edilmiş sayılır. Sözleşme’deki herhangi bir
hükmü kabul etmek istemeyen Müşteri derhal Yazılım’ı sistemlerinden silmeli,
Yazılım’la ilgili tüm elektronik belge ve verileri geri döndürülemeyecek şekilde
imha etmelidir. Müşteri tarafından Yazılım’ın kullanılması/herhangi bir şekilde
çalıştırılması Müşteri’nin bu Sözleşme’yi okuduğu, anladığı ve koşul ve
hükümlerine uymayı taahhüt ettiği anlamına gelir.<o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Bu Sözleşme’de geçen Stok Programlama Yazılımı, kısaca
Yazılım; (i) Stok programlamaya ilişkin yazılım ürününü; (ii) Yazılımın
Fenrira tarafından gerçekleştirilen yükseltmeleri, güncellemeleri, eklemeleri
ve sair tüm versiyonlarını ifade eder. <o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><b style='mso-bidi-font-weight:
normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Müşteri’nin Hak ve
Yükümlülükleri <o:p></o:p></span></b></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Bu Sözleşme kapsamında, Yazılım için sadece Müşteri’nin
Fenrira tarafından veya Fenrira’ın yetkilendirdiği bir kişi tarafından
kurulan sistemlerinde kullanılabilmesi için ve bu amaçla, herhangi bir üçüncü
kişiye devretme ya da alt lisans verme hakkı bulunmayan şekilde, münhasır
olmayan devredilemez, Yazılım’ı Müşteri’nin ilgili sistemlerinde yürütme,
çalıştırma ve görüntüleme hakkı tanınmaktadır. Bu son kullanıcı lisansı
Müşteri’den başka kimse (başka bir kişi veya tüzel kişilik yahut bir
kurum/kuruluş) tarafından kullanılamaz. <o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Müşteri, herhangi bir şekilde Yazılım ve/veya Yazılım’ın
herhangi bir bölümü üzerinde değişiklik yapamaz, Yazılım’ı bölemez, incelemek
veya başka herhangi bir amaçla Yazılım’ın kaynak ve/veya nesne kodu yahut program
akışına erişmeye çalışamaz, herhangi bir derleme veya çözme işlemi
gerçekleştiremez, başka dile çeviremez, tersine mühendislik yapamaz ya da
bunların herhangi birinin yapılmasına imkan tanıyamaz, kiralayamaz ve
bedelli/bedelsiz farketmeksizin üçüncü kişilere ödünç veremez. Yazılım,
Fenrira’ın ön yazılı izni olmaksızın herhangi bir şekilde yedeklenemez veya
kopyalanamaz. Yazılım herhangi bir araçla geçiçi veya kalıcı olarak başka fiziki
veya elektronik ortamlara aktarılamaz. Bu işlemlerden herhangi birinin
gerçekleştirildiğinin Fenrira tarafından tespiti halinde, Fenrira’ın uğradığı
zararın tazmini yanında Müşteri Fenrira’a derhal ve gecikmeksizin #500.000# TL
tutarında bir ifaya eklenen cezai şart ödeyecektir. <o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Fenrira, dilediği takdirde ve şekilde referans amacıyla
Müşteri’nin ticaret unvanı ve markalarının logosunu, logolar ve ticaret
unvanını değiştirmeksizin kullanabilir. <o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Fenrira, Yazılım’ın kullanımı yoluyla elde edilen satış ve
stok verileri dahil raporlamalara ve Yazılım içindeki diğer bilgi ve verilere
erişebilir, bunları takip edebilir, istatistiksel veya ticari amaçlarla kopyalayabilir,
sınıflandırabilir, yedekleyebilir veya bu verileri işleyerek başka
veriler/raporlar veya istatistikler elde edebilir yahut Fenrira’ın diğer
müşterilerine anonim şekilde servis edebilir. <span
style='mso-spacerun:yes'> </span><o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Fenrira, bazı durumlarda Müşteri ile ticari ilişkisi olan
iş ortakları (<b style='mso-bidi-font-weight:normal'>Fenrira İş Ortağı</b>)
aracılığıyla Müşteri ile iletişime geçebilir ve/veya Yazılım’ın Müşteri
sistemlerine kurulumu Fenrira İş Ortağı tarafından gerçekleştirebilir. Bu
durumda, Fenrira Müşteri’nin satış ve stok verilerini Müşteri’nin adı-soyadı
veya unvanı ile birlikte Fenrira İş Ortağı ile paylaşabilir. <o:p></o:p></span></p>

<p class=MsoNormal style='margin-top:.35pt;margin-right:6.4pt;margin-bottom:
0cm;margin-left:0cm;margin-bottom:.0001pt;text-align:justify;line-height:97%;
mso-pagination:none;text-autospace:none'><span lang=TR style='font-family:""Arial"",sans-serif'>Müşteri,
Yazılım tarafından kaydedilen bilgilerin tüm hakları ile beraber Fenrira’a ait
olduğunu/olacağını ve Sözleşme sona erse dahi Fenrira tarafından, işbu
Sözleşme hükümlerine uygun olarak, Fenrira’ın belirlediği şart ve koşullarda
Fenrira İş Ortağı da dahil olmak üzere üçüncü kişiler ile paylaşılmasına
muvafakat ettiğini ve bu hususta Fenrira’a izin verdiğini kabul, beyan ve
taahhüt eder.<o:p></o:p></span></p>

<p class=MsoNormal style='margin-top:.35pt;margin-right:6.4pt;margin-bottom:
0cm;margin-left:0cm;margin-bottom:.0001pt;text-align:justify;line-height:97%;
mso-pagination:none;text-autospace:none'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='margin-top:.5pt;margin-right:6.05pt;margin-bottom:
0cm;margin-left:0cm;margin-bottom:.0001pt;text-align:justify;line-height:97%;
mso-pagination:none;text-autospace:none'><span lang=TR style='font-family:""Arial"",sans-serif'>Müşteri,
bu Protokol kapsamında ilgili bilgilerin Fenrira tarafından kaydedilebilmesi,
işlenebilmesi ve aktarılabilmesi için gerekli onay prosedürlerinin sorumlusunun
kendisi olduğunu ve bunu bilerek bu Sözleşme’yi akdettiğini, bu sebeple kendi
müşterilerinden alınması gereken her türlü izin ve onayı aldığını/alacağını, bu
hususta Fenrira’ın herhangi bir yükümlülüğünün bulunmadığını kabul, beyan ve
taahhüt eder.<o:p></o:p></span></p>

<p class=MsoNormal style='margin-top:.5pt;margin-right:6.05pt;margin-bottom:
0cm;margin-left:0cm;margin-bottom:.0001pt;text-align:justify;line-height:97%;
mso-pagination:none;text-autospace:none'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal><b style='mso-bidi-font-weight:normal'><span lang=TR
style='font-family:""Arial"",sans-serif'>Fikri Haklar<o:p></o:p></span></b></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Yazılım’a ilişkin marka, patent, eser hakkı dahil tüm fikri
ve sınai mülkiyet hakları münhasıran Fenrira’a aittir. Bu Sözleşme ile
Müşteri’ye tanınan herhangi bir hak, Fenrira’ın bu hak sahipliğini ihlal
edemez. Yazılım’ın yapısı, düzeni ve kodu, Fenrira’ın önemli ticari sırları ve
gizli bilgileridir. Müşteri, Yazılım ve ona eşlik eden yardımcı dokümanlar
üzerinde bulunan telif hakkı veya diğer mülkiyet haklarını belirtir işaretleri
değiştirmeyeceğini veya kaldırmayacağını beyan ve taahhüt eder.<o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><b style='mso-bidi-font-weight:
normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Kişisel Veriler<o:p></o:p></span></b></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Fenrira, Müşteri’nin Yazılım’dan yararlanabilmesi için
işbu Sözleşme’nin akdedilmesinden önce veya Sözleşme süresince, Yazılım
üzerinden veya sair kanallardan kendisine sağlanan kişisel verilere ilişkin
olarak,<span style='mso-spacerun:yes'>  </span>Kişisel Verilerin Korunması
Kanunu da dâhil her türlü mevzuata uygun davranacağını kabul eder. Müşteri’nin
kişisel verilerinin Fenrira tarafından işlenmesine ilişkin detaylı
bilgilendirme bu Sözleşme’nin ekinde bulunan Müşteri Aydınlatma Metni’nde yer
almaktadır.<o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><b style='mso-bidi-font-weight:
normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Sona Erme <o:p></o:p></span></b></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Fenrira bu Sözleşme’yi dilediği zaman herhangi bir sebep
gerekmeksizin sona erdirebilir ve Müşteri’ye bu durumu bildirir. Bu durumda
Müşteri gecikmeksizin Yazılım ve Yazılım’a ilişkin tüm veri ve belgeleri kalıcı
olarak silmek ve yok etmekle veya silinmesi için Fenrira’a her türlü imkanı
tanımakla yükümlüdür. <span style='mso-spacerun:yes'> </span><o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><b style='mso-bidi-font-weight:
normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Garantilerin Reddi
ve Sorumluluk Sınırlandırılması <o:p></o:p></span></b></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Fenrira, herhangi bir şekilde Yazılım sonucu Müşteri’nin
elde ettiği verilerin doğru olacağını garanti etmez. Yazılım’ın
kullanılabilmesi için gerekli çoğu veri doğrudan Müşteri tarafından sisteme
girilmekte olup; bu sebeple herhangi bir hata/aksaklık meydana gelebilir veya
Müşteri zarara uğrayabilir. Yazılım Müşteri’ye sadece stokların güncel durumu
hakkında olası bilgi vermek için geliştirilmiş olup; Müşteri bu Yazılım sonucu
elde ettiği veriler sonucu bir ticari iş/işlem gerçekleştirir veya herhangi bir
şekilde bir zarara uğrarsa, bu zarardan Fenrira sorumlu tutulamaz. Bu sebeple
Müşteri stoklarındaki ürün miktarının doğru ve kesin tespitini yapabilmek için
ürünleri fiziken kontrol edip denetlemekle yükümlüdür.<o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Müşteri,<span style='mso-spacerun:yes'>  </span>Fenrira’ın
Yazılım ile herhangi bir üretkenlik, ciro artışı, gelir ve/veya kâr kazancı
sağlamasını garanti etmez. <o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Fenrira’ın herhangi bir şekilde Yazılım veya Yazılım’ın
kullanılması için Müşteri’ye teknik destek sağlama ve/veya eğitim verme gibi
bir yükümlülüğü bulunmamaktadır. <o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify'><b style='mso-bidi-font-weight:
normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Uygulanacak Hukuk<o:p></o:p></span></b></p>

<p class=MsoNormal style='text-align:justify'><span lang=TR style='font-family:
""Arial"",sans-serif'>Bu Sözleşme, Türkiye Cumhuriyeti kanunlarına tabidir. Bu
Sözleşme’den kaynaklanan uyuşmazlıklar İstanbul Mahkemeleri ve İcra Daireleri
tarafından çözümlenecektir. <span style='mso-spacerun:yes'> </span>Bu Sözleşme'nin
herhangi bir kısmının geçersiz ve uygulanamaz olduğunun tespit edilmesi
halinde, Sözleşmenin bütününün geçerliliği etkilenmeyecek ve işbu Sözleşme,
kendi hükümleri uyarınca geçerli ve uygulanabilir kalacaktır. <o:p></o:p></span></p>

<p class=MsoNormal align=center style='text-align:center'><b style='mso-bidi-font-weight:
normal'><span lang=TR style='font-family:""Arial"",sans-serif'>MÜŞTERİ AYDINLATMA
METNİ<o:p></o:p></span></b></p>

<p class=MsoListParagraphCxSpFirst style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><b
style='mso-bidi-font-weight:normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Veri
Sorumlusu<o:p></o:p></span></b></p>

<p class=MsoListParagraphCxSpLast style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><span
lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'>6698
sayılı Kişisel Verilerin Korunması Kanunu (<b style='mso-bidi-font-weight:normal'>Kanun</b>)
uyarınca, kişisel verileriniz; veri sorumlusu olarak <span style='mso-no-proof:
yes'>Fenrira Innovative Solutions Teknoloji Tic. A.Ş.</span> (<b
style='mso-bidi-font-weight:normal'>Şirket</b>) tarafından aşağıda açıklanan
kapsamda işlenmektedir.<o:p></o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoListParagraphCxSpFirst style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><b
style='mso-bidi-font-weight:normal'><span lang=TR style='font-family:""Arial"",sans-serif'>İşlenen
Veri Türleri ve Veri Kategorileri<o:p></o:p></span></b></p>

<p class=MsoListParagraphCxSpLast style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><b
style='mso-bidi-font-weight:normal'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></b></p>

<p class=MsoNormal style='text-align:justify;mso-line-height-alt:1.15pt'><span
lang=TR style='font-family:""Arial"",sans-serif'>Şirket tarafından, İlgili
Kişiler’in kimlik bilgisi olarak ad-soyad, iletişim bilgisi olarak telefon
numarası, e-posta adresi ve posta adresi ve finans bilgisi olarak Fenrira
yazılımları aracılığıyla elde edilen satış ve stok verisi işlenmektedir.<o:p></o:p></span></p>

<p class=MsoListParagraphCxSpFirst style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><b
style='mso-bidi-font-weight:normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Kişisel
Verileri Toplama Yöntemleri ve Hukuki Sebepleri<o:p></o:p></span></b></p>

<p class=MsoListParagraphCxSpLast style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><span
lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'>Şirketimiz,
kişisel verileri doğrudan iş ortaklığı faaliyetlerinden, mal veya hizmet
tedarik süreçlerinden, internet ortamı, uygulama, fiziksel formlar, e-posta,
posta, faks ve sair iletişim kanalları aracılığıyla işitsel, elektronik veya
yazılı olarak öğrenilen verilerden, Kanun’da belirtilen kişisel veri işleme
şartlarına uygun bir şekilde elde etmekte, iş ortaklığı süreçlerinin
planlanması ve yönetimi ile mal ve hizmet satış ve satış sonrası destek süreçlerinin
planlanması ve icrası amaçları başta olmak üzere aşağıda belirtilen amaçlarla
uyumlu olarak işlemektedir.<o:p></o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'>Kişisel
verileriniz, sözleşmenin kurulması veya ifası ve bir hakkın tesisi,
kullanılması veya korunması için veri işlemenin zorunlu olması hukuki
sebepleriyle işlenmektedir.<o:p></o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoListParagraphCxSpFirst style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><b
style='mso-bidi-font-weight:normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Kişisel
Verileri İşleme Amaçları<o:p></o:p></span></b></p>

<p class=MsoListParagraphCxSpLast style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><span
lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'>Yukarıda
belirtilen kişisel verileriniz, iletişim faaliyetlerinin yürütülmesi, iş
faaliyetlerinin yürütülmesi/denetimi, mal/hizmet satış süreçlerinin
yürütülmesi, mal/hizmet satış sonrası destek hizmetlerinin yürütülmesi, saklama
ve arşiv faaliyetlerinin yürütülmesi, sözleşme süreçlerinin yürütülmesi,
yetkili kişi, kurum ve kuruluşlara bilgi verilmesi amaçlarıyla
işlenebilecektir.<o:p></o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoListParagraphCxSpFirst style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><b
style='mso-bidi-font-weight:normal'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></b></p>

<p class=MsoListParagraphCxSpMiddle style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><b
style='mso-bidi-font-weight:normal'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></b></p>

<p class=MsoListParagraphCxSpMiddle style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><b
style='mso-bidi-font-weight:normal'><span lang=TR style='font-family:""Arial"",sans-serif'>Kişisel
Verilerin Aktarılması<o:p></o:p></span></b></p>

<p class=MsoListParagraphCxSpLast style='margin:0cm;margin-bottom:.0001pt;
mso-add-space:auto;text-align:justify;mso-line-height-alt:1.15pt'><span
lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'>Şirketimiz,
kişisel verilerinizi “bilme gereği” ve “kullanma gereği” ilkelerine uygun
olarak, gerekli veri minimizasyonunu sağlayarak ve gerekli teknik ve idari güvenlik
tedbirlerini alarak işlemeye özen göstermektedir. İş ortaklığı süreçlerinin
niteliği, mal ve hizmet temin süreçlerinin gereklilikleri, tedarik zinciri
yönetim süreçlerinin yönetimi gibi süreçlerinin yürütülmesi veya denetimi,
dijital altyapıların işletilmesi farklı paydaşlarla sürekli veri akışını zaruri
kıldığı için işlediğimiz kişisel verileri belirli amaçlarla üçüncü kişilere
aktarmak durumundayız.<o:p></o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'>Kişisel
verileriniz, yukarıda belirtilen amaçların gerçekleştirilmesi doğrultusunda ve
bu amaçların yerine getirilmesi ile sınırlı olarak; hissedarlarımızla, iş
ortaklarımızla,<span style='mso-spacerun:yes'>  </span>iş faaliyetlerinin
yürütülmesi ve denetimi, iş sürekliliğinin sağlanması faaliyetlerinin
yürütülmesi, bilgi güvenliği süreçlerinin yürütülmesi amaçlarıyla özel iş
ortaklığımızın olduğu şirket ve hissedarlarıyla; bilişim altyapımızı sağlayan,
işleten veya hizmet sunan iş ortaklarımızla ve hizmet sağlayıcılarımızla,
hizmetlerin kalite kontrol, şikayet yönetimi ve risk analizi alanında hizmet
sunan iş ortaklarımızla ve hizmet sağlayıcılarımızla, kanunen yetkili kamu
kurumları ve özel kişi veya kuruluşlar ile üçüncü kişilere, veri sorumlusunun
meşru menfaatinin gerektirdiği hallerde özel olarak belirlenecek üçüncü
kişilerle, işbu aydınlatma metninde belirtilen amaçlarla sınırlı olarak
aktarılabilecek, yurt içinde veya yurt dışında işlenebilecektir.<o:p></o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><b style='mso-bidi-font-weight:normal'><span
lang=TR style='font-family:""Arial"",sans-serif'>İlgili Kişinin Hakları<o:p></o:p></span></b></p>

<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:
justify;mso-line-height-alt:1.15pt'><span lang=TR style='font-family:""Arial"",sans-serif'><o:p>&nbsp;</o:p></span></p>

<p class=MsoNormal style='text-align:justify;mso-line-height-alt:1.15pt'><span
lang=TR style='font-family:""Arial"",sans-serif'>İlgili kişiler olarak,
haklarınıza ilişkin taleplerinizi belirtmek ve kişisel verileriniz üzerindeki
haklarınızı kullanmak amacıyla; Şirket internet sitesinden erişebileceğiniz
İletişim Formu’nu doldurarak, İlgili Kişi Başvuru Formu’nu Şirket resmi e-mail
adresi [info@company.example] ve resmi telefon hattı olan [" + (TranslateHelper.choosenLanguage != "AR" ? "0000 000 00 00" : " ") + @"] numarası
üzerinden veya Şirket’in [Örnek Mah. Örnek Sok. No:1 Merkez/Şehir] adresine ileterek gerekli değişiklik, güncelleme
ve/veya silme gibi işlemleri ve ilgili talepleri gerçekleştirebilirsiniz.
Telefon üzerinden gerçekleştirilen taleplerde, ardından diğer usullere uygun
bir başvuru yapılması için yönlendirme yapılacaktır. <o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify;mso-line-height-alt:1.15pt'><span
lang=TR style='font-family:""Arial"",sans-serif'>Taleplerinizi bize iletmeniz
durumunda Şirket, talebinizin niteliğine göre talebi en kısa sürede ve en geç
otuz gün içinde ücretsiz olarak sonuçlandıracaktır. Ancak, işlemin ayrıca bir
maliyeti gerektirmesi hâlinde, Şirket tarafından Kişisel Verileri Koruma
Kurulu’nca belirlenen tarifedeki ücret alınacaktır. Bu kapsamda kişisel veri
sahipleri kişisel veri işlenip işlenmediğini öğrenme; kişisel verileri
işlenmişse buna ilişkin bilgi talep etme; kişisel verilerin işlenme amacını ve
bunların amacına uygun kullanılıp kullanılmadığını öğrenme; yurt içinde veya
yurt dışında kişisel verilerin aktarıldığı üçüncü kişileri bilme; kişisel
verilerin eksik veya yanlış işlenmiş olması hâlinde bunların düzeltilmesini
isteme; Kanun’un 7. maddesinde öngörülen şartlar çerçevesinde kişisel verilerin
silinmesini veya yok edilmesini isteme; Kanun’un 7. Maddesinin (d) ve (e)
bentleri uyarınca yapılan işlemlerin, kişisel verilerin aktarıldığı üçüncü
kişilere bildirilmesini isteme; işlenen verilerin münhasıran otomatik sistemler
vasıtasıyla analiz edilmesi suretiyle kişinin kendisi aleyhine bir sonucun
ortaya çıkmasına itiraz etme; kişisel verilerin kanuna aykırı olarak işlenmesi
sebebiyle zarara uğraması hâlinde zararın giderilmesini talep etme.<o:p></o:p></span></p>

<p class=MsoNormal style='text-align:justify;mso-line-height-alt:1.15pt'><span
lang=TR style='font-family:""Arial"",sans-serif'>İlgili kişiler olarak sahip
olduğunuz ve yukarıda belirtilen haklarınızı kullanmak için yapacağınız ve
kullanmayı talep ettiğiniz hakka ilişkin açıklamalarınızı içeren başvuruda;
talep ettiğiniz hususun açık ve anlaşılır olması, talep ettiğiniz konunun
şahsınız ile ilgili olması veya başkası adına hareket ediyor iseniz bu konuda
özel olarak yetkili olmanız ve yetkinizi belgelendirilmesi, başvurunun kimlik
ve adres bilgilerini içermesi ve başvuruya kimliğinizi tevsik edici belgelerin
eklenmesi gerekmektedir.<o:p></o:p></span></p>

</div>

</body>

</html>

";



            // The legacy controls are hidden rather than removed because the save path still reads
            // their Text, SelectedIndex and Checked values. The SaveClicked handler fills them
            // from the WPF view just before calling metroTile1_Click.
            if (groupBox1 != null) groupBox1.Visible = false;
            if (flowLayoutPanel1 != null) flowLayoutPanel1.Visible = false;
            if (metroPanel1 != null) metroPanel1.Visible = false;
            if (htmlPanel1 != null) htmlPanel1.Visible = false;
            if (metroCheckBoxContrat != null) metroCheckBoxContrat.Visible = false;
            if (metroTile1 != null) metroTile1.Visible = false;
            if (metroTile2 != null) metroTile2.Visible = false;
            if (metroLabel2 != null) metroLabel2.Visible = false;

            // The view is created per form load and kept in _wpfRegisterView. Validation,
            // rejection restore and theme refresh all reach it through that field.
            _wpfRegisterView = new MelsaFen.Component.GeneralPages.WpfRegisterView();

            // Copy the combo items into the WPF view.
            foreach (var item in companySize.Items) _wpfRegisterView.cmbSize.Items.Add(item);
            // The items are copied in order, so index N in each WPF combo matches index N in its
            // WinForms source. The save handler relies on this when it copies SelectedIndex values
            // back one for one. Reordering one list without the other would store the wrong
            // option's text.
            foreach (var item in companyType.Items) _wpfRegisterView.cmbType.Items.Add(item);
            foreach (var item in companyTurnover.Items) _wpfRegisterView.cmbTurnover.Items.Add(item);
            foreach (var item in companyTakeaway.Items) _wpfRegisterView.cmbTakeaway.Items.Add(item);
            foreach (var item in CmbKurulumTipi.Items) _wpfRegisterView.cmbInstallationType.Items.Add(item);
            foreach (var item in moCmbSigaraAlkol.Items) _wpfRegisterView.cmbCigaretteAlcohol.Items.Add(item);
            // The view receives the same markup string built above, including the
            // language-dependent phone slot.
            _wpfRegisterView.SetContractText(htmlPanel1.Text);
            // "AR": hide the contract checkbox + contract body entirely.
            if (TranslateHelper.choosenLanguage == "AR")
            {
                // Hiding the contract for "AR" pairs with the check at the top of
                // metroTile1_Click, which only demands the contract checkbox when the language is
                // not "AR".
                _wpfRegisterView.HideContractPanel();
            }

            // Every field change in the view reruns the full required-field validation, so the
            // problem list always reflects the current values.
            _wpfRegisterView.FieldChangedEvent += (s, ev) =>
            {
                CheckRequiredWpfFieldsAndEnableContract();
            };
            // This call comes after the FieldChangedEvent handler is attached, so any notification
            // it raises already reaches the validation.
            _wpfRegisterView.NotifyFieldsChanged();
            _wpfRegisterView.CancelClicked += (s, ev) =>
            {
                // Cancel from the view goes through the same path as the legacy cancel tile:
                // DialogResult.Cancel, then Close.
                metroTile2_Click(null, null);
            };
            _wpfRegisterView.EkKullaniciPairSucceeded += (s, ev) =>
            {
                // A successful extra-register pairing restarts the application instead of saving
                // anything on this form.
                OnEkKullaniciPairSucceeded();
            };
            _wpfRegisterView.EkHqSetupFinished += (s, ev) =>
            {
                // Finishing the HQ setup takes the same restart path as a successful pairing.
                OnEkKullaniciPairSucceeded();
            };
            _wpfRegisterView.SaveClicked += (s, ev) =>
            {
                // Sync WPF field values back into Winforms hidden controls
                // so the existing save logic keeps working.
                string selectedAppMode = _wpfRegisterView.SelectedAppMode;
                // With no usage mode chosen, the handler warns and returns before copying any
                // value, so no hidden control changes and nothing is written.
                if (string.IsNullOrEmpty(selectedAppMode))
                {
                    MelsaFen.utils.ThemedMessageBox.ShowFromWinForms(this,
                        "Lütfen kullanım modunu seçin: 🛒 MARKET veya 🍽 RESTORAN.",
                        "Kullanım Modu Seçilmedi",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Exclamation);
                    return;
                }
                // The mode is parked in _pendingAppMode because metroTile1_Click takes no
                // arguments; it reads the field when calling RestaurantMode.UpdateMode.
                _pendingAppMode = selectedAppMode;

                // Each text value is read through GetActualText of the view, not from the WPF
                // control's Text property directly.
                companyNameTxt.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtCompanyName);
                nameTxt.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtName);
                surnameTxt.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtSurname);
                // The phone is stored in its raw form via PhoneDisplayFormat.ToRaw, while
                // validation receives the text as displayed. The installer phone below gets the
                // same treatment.
                phoneTxt.Text = PhoneDisplayFormat.ToRaw(_wpfRegisterView.GetActualText(_wpfRegisterView.txtPhone));
                emailTxt.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtEmail);
                // Neighbourhood, district and province come from the view's selected names rather
                // than from free text boxes.
                neighborhoodMetroTextBox.Text = _wpfRegisterView.SelectedNeighbourhoodName;
                streetMetroTextBox.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtStreet);
                noMetroTextBox.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtNo);
                districtMetroTextBox.Text = _wpfRegisterView.SelectedDistrictName;
                provinceMetroTextBox.Text = _wpfRegisterView.SelectedProvinceName;
                metroTextBox1.Text = PhoneDisplayFormat.ToRaw(_wpfRegisterView.GetActualText(_wpfRegisterView.txtInstallerPhone));
                // A WPF index of -1 means nothing is selected. In that case the WinForms combo
                // keeps whatever selection it already had, so an earlier choice survives instead
                // of being cleared. The same guard applies to each combo below.
                if (_wpfRegisterView.cmbSize.SelectedIndex != -1) companySize.SelectedIndex = _wpfRegisterView.cmbSize.SelectedIndex;
                if (_wpfRegisterView.cmbType.SelectedIndex != -1) companyType.SelectedIndex = _wpfRegisterView.cmbType.SelectedIndex;
                if (_wpfRegisterView.cmbTurnover.SelectedIndex != -1) companyTurnover.SelectedIndex = _wpfRegisterView.cmbTurnover.SelectedIndex;
                if (_wpfRegisterView.cmbTakeaway.SelectedIndex != -1) companyTakeaway.SelectedIndex = _wpfRegisterView.cmbTakeaway.SelectedIndex;
                if (_wpfRegisterView.cmbInstallationType.SelectedIndex != -1) CmbKurulumTipi.SelectedIndex = _wpfRegisterView.cmbInstallationType.SelectedIndex;
                if (_wpfRegisterView.cmbCigaretteAlcohol.SelectedIndex != -1) moCmbSigaraAlkol.SelectedIndex = _wpfRegisterView.cmbCigaretteAlcohol.SelectedIndex;
                installerTextBox.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtInstaller);
                cigaretteTapdkTextBox.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtCigaretteTapdk);
                alcoholTapdkTextBox.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtAlcoholTapdk);
                customerCodeTextBox.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtCustomerCode);
                vergiKimlikNoTextBox.Text = _wpfRegisterView.GetActualText(_wpfRegisterView.txtTaxNo);
                // The checkbox state is copied last so the contract check at the start of
                // metroTile1_Click sees the user's choice.
                metroCheckBoxContrat.Checked = _wpfRegisterView.IsContractChecked;
                // The save logic runs synchronously here. If it returns without closing, for
                // example after an error or a rejection the user wants to correct, the view stays
                // open with its values intact.
                metroTile1_Click(null, null);
            };

            // The ElementHost fills the client area and is brought to the front, so it covers the
            // hidden legacy controls. Those controls stay in Controls only as value holders.
            _wpfHost = new System.Windows.Forms.Integration.ElementHost();
            _wpfHost.Child = _wpfRegisterView;
            _wpfHost.Dock = DockStyle.Fill;
            _wpfHost.BackColor = Color.White;
            this.Controls.Add(_wpfHost);
            _wpfHost.BringToFront();

            // This restores a stored rejection into the freshly hosted view: fields are refilled
            // and marked, and validation runs again.
            ApplyPendingRejectionToView();

            // Deferred via BeginInvoke so the form is fully shown first.
            this.BeginInvoke(new Action(ShowPreflightIfNeeded));

            // The MetroForm header, accent strip and padding are turned off so the hosted view
            // starts at the form's edge.
            this.ShowTopAccentStrip = false;
            this.DisplayHeader = false;
            this.Padding = new System.Windows.Forms.Padding(0);
            // Failures while changing border and shadow styles are swallowed, so a style the form
            // cannot apply does not stop loading.
            try
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.BorderStyle = MetroFormBorderStyle.None;
                this.ShadowType = MetroFormShadowType.None;
            }
            catch { }

            // Pencere boyutunu çalışan ekrana sığacak şekilde sınırla.
            this.WindowState = FormWindowState.Normal;
            // Each dimension is the working area minus 80, clamped between a floor and a ceiling.
            // On a 1366x728 working area this gives min(920, max(640, 1286)) = 920 by min(640,
            // max(520, 648)) = 640. On 800x600 it gives 720 by 520. The floors of 640 and 520
            // apply even when the working area minus 80 is smaller.
            var work = Screen.PrimaryScreen.WorkingArea;
            int desiredW = Math.Min(920, Math.Max(640, work.Width - 80));
            int desiredH = Math.Min(640, Math.Max(520, work.Height - 80));
            this.Size = new Size(desiredW, desiredH);
            // Dialog owner varsa ebeveyne göre ortala.
            if (this.Owner != null && !this.Owner.IsDisposed && this.Owner.Visible)
            {
                this.StartPosition = FormStartPosition.CenterParent;
            }
            else
            {
                this.StartPosition = FormStartPosition.CenterScreen;
            }

            // Form köşeleri yuvarlansın.
            try
            {
                // The rounded region is built from Width and Height after the size was set above,
                // with a 25-pixel corner ellipse. Any failure is swallowed and the form keeps its
                // rectangular shape.
                this.Region = System.Drawing.Region.FromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 25, 25));
            }
            catch { }
        }

        /// <summary>
        /// Null until RegisterPage_Load runs; every method that touches the view checks for null or
        /// runs after load.
        /// </summary>
        private MelsaFen.Component.GeneralPages.WpfRegisterView _wpfRegisterView;
        /// <summary>
        /// The host for the WPF view, added to Controls and docked to fill the form during load.
        /// </summary>
        private System.Windows.Forms.Integration.ElementHost _wpfHost;

        /// <summary>Kaydet'te görünümde seçilen kullanım modu (MARKET / RESTAURANT); kayıtla birlikte yazılır.</summary>
        private string _pendingAppMode;

        /// <summary>
        /// Only the designer controls are created here; the WPF view, its events and the window
        /// geometry are set up in RegisterPage_Load.
        /// </summary>
        public RegisterPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Native GDI call that returns a region handle for a rounded rectangle; Region.FromHrgn
        /// turns it into the form's Region in RegisterPage_Load.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse);

        /// <summary>Kayıt formu her temada açık paletle çizilir.</summary>
        public void RefreshWpfRegisterTheme()
        {
            // Before load has created the view this call does nothing, so callers may invoke it at
            // any time.
            if (_wpfRegisterView != null)
                MelsaFen.utils.WpfToolWindowTheme.ApplyRegisterFormLightPalette(_wpfRegisterView);
        }

        /// <summary>Görünümdeki alanları doğrular; sorun yoksa sözleşme onayı (ve Kaydet) açılır.</summary>
        private void CheckRequiredWpfFieldsAndEnableContract()
        {
            // Reads every field from the view, passes the values to RegisterPageValidation and
            // hands the resulting list to ShowFieldProblems. The restaurant flag is true only when
            // SelectedAppMode is exactly "RESTAURANT"; that changes which alcohol TAPDK kind is
            // checked.
            var v = _wpfRegisterView;
            if (v == null)
                return;
            v.ShowFieldProblems(RegisterPageValidation.ValidateRequiredFields(
                v.GetActualText(v.txtCompanyName), v.GetActualText(v.txtName), v.GetActualText(v.txtSurname),
                v.GetActualText(v.txtPhone), v.GetActualText(v.txtEmail),
                v.SelectedProvinceName, v.SelectedDistrictName, v.GetActualText(v.txtStreet), v.GetActualText(v.txtNo),
                v.GetActualText(v.txtTaxNo), v.cmbCigaretteAlcohol.SelectedIndex,
                v.GetActualText(v.txtCigaretteTapdk), v.GetActualText(v.txtAlcoholTapdk),
                v.SelectedAppMode == "RESTAURANT", v.GetActualText(v.txtInstallerPhone)));
        }

        /// <summary>
        /// Kaydet: firma kaydını yazar (kurulumdaki yer tutucunun yerine), kullanım modunu ve yapısal adresi
        /// saklar, ardından lisans ister. Ret (220) gelirse alanlar işaretlenip düzeltme istenir.
        /// </summary>
        private void metroTile1_Click(object sender, EventArgs e)
        {
            // For "AR" the contract panel is hidden at load, so the checkbox requirement is
            // skipped; in every other language an unchecked contract stops the save before
            // anything is written.
            if (TranslateHelper.choosenLanguage != "AR" && !metroCheckBoxContrat.Checked)
            {
                ThemedMessageBox.ShowFromWinForms(this, "Devam etmek için kullanıcı sözleşmesini onaylayın.", "Sözleşme",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            // The company variable is declared outside the try so it is still available after the
            // save block for RequestLicense.
            MelsaFen.Data.utils.COMPANY company;
            try
            {
                var dbo = new DBOperations();
                // The company is built from the hidden WinForms controls that the SaveClicked
                // handler just filled. Names are title-cased, the company name has repeated spaces
                // collapsed, TAPDK numbers are normalized and the tax number keeps only its
                // digits.
                company = new MelsaFen.Data.utils.COMPANY
                {
                    COMPANYNAME = RegisterFieldValidators.CollapseSpaces(companyNameTxt.Text),
                    CONTACTNAME = RegisterFieldValidators.TitleCaseAll(nameTxt.Text.Trim()),
                    CONTACTSURNAME = RegisterFieldValidators.TitleCaseAll(surnameTxt.Text.Trim()),
                    CONTACTMOBILE = phoneTxt.Text,
                    CONTACTEMAIL = emailTxt.Text.Trim(),
                    COMPANYADRESS = (neighborhoodMetroTextBox.Text + " " + RegisterFieldValidators.NormalizeStreet(streetMetroTextBox.Text)
                        + " No:" + noMetroTextBox.Text.Trim() + " " + districtMetroTextBox.Text + "/" + provinceMetroTextBox.Text).Trim(),
                    COMPANYSIZE = companySize.Text,
                    COMPANYTYPE = companyType.Text,
                    COMPANYTURNOVER = companyTurnover.Text,
                    COMPANYTAKEAWAY = companyTakeaway.Text,
                    INSTALLATIONTYPE = CmbKurulumTipi.Text,
                    INSTALLER = installerTextBox.Text.Trim(),
                    INSTALLERPHONE = metroTextBox1.Text,
                    CIGARETTETAPDK = TapdkValidator.Normalize(cigaretteTapdkTextBox.Text),
                    ALCOHOLTAPDK = TapdkValidator.Normalize(alcoholTapdkTextBox.Text),
                    CUSTOMERCODE = customerCodeTextBox.Text.Trim(),
                    COMPANYTAXNO = TurkishIdentityValidator.OnlyDigits(vergiKimlikNoTextBox.Text),
                    REGISTRATIONDATE = DateTime.Now,
                    LICENSEKEY = ""
                };
                // Firma kimliği makineye bağlı lisans kimliğidir.
                company.ID = company.LICENSEID = Hash.GetIDs(company);
                // The company row, the usage mode and the structured address are written one after
                // another. If a later step throws, the earlier writes are not undone here; the
                // catch below only logs the error and reports it.
                SaveCompany(dbo, company);
                RestaurantMode.UpdateMode(_pendingAppMode);
                string doorNumber, doorSuffix;
                // Validation already ran on every field change, so the FieldCheck result is
                // ignored here; the call is used only to split the door text into number and
                // suffix. ApplyPendingRejectionToView joins them back with "/".
                RegisterFieldValidators.CheckDoorNumber(noMetroTextBox.Text, out doorNumber, out doorSuffix);
                RegistrationAddressStore.Save(new RegistrationAddressStore.StructuredAddress
                {
                    Province = provinceMetroTextBox.Text,
                    District = districtMetroTextBox.Text,
                    Neighbourhood = neighborhoodMetroTextBox.Text,
                    Street = RegisterFieldValidators.NormalizeStreet(streetMetroTextBox.Text),
                    DoorNumber = doorNumber,
                    DoorSuffix = doorSuffix,
                    PickedFromList = TurkishAddressData.FindDistrict(provinceMetroTextBox.Text, districtMetroTextBox.Text) != null
                });
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log; the user sees only the message shaped
                // by LicenseHelper.FormatUserError. The return keeps the form open with its
                // values.
                Logger.Error("RegisterPage.Save", ex.ToString());
                ThemedMessageBox.ShowFromWinForms(this, "Kayıt yapılamadı:\n" + LicenseHelper.FormatUserError(ex), "Hata",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // RequestLicense returns false only when the user chooses to correct rejected fields;
            // every other outcome closes the dialog with OK, including a failed request or a key
            // that does not match.
            if (!RequestLicense(company))
                return;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Kurulumdaki yer tutucu firma varsa onun yerine, yoksa mevcut kaydın yerine yazar (tek firma).</summary>
        private static void SaveCompany(DBOperations dbo, MelsaFen.Data.utils.COMPANY company)
        {
            // Only the first stored company is examined. A placeholder from installation is
            // replaced through UpdateCompanyTrial. Otherwise, including when there is no row at
            // all, every existing row is removed and the new one added. This keeps the table at a
            // single company.
            var current = dbo.GetAllCompany().FirstOrDefault();
            if (current != null && Program.IsPlaceholderCompany(current))
            {
                dbo.UpdateCompanyTrial(company);
                return;
            }
            using (var db = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                // Removal and insertion are committed by the single SaveChanges call, so the old
                // rows are not deleted on their own if the insert fails.
                db.COMPANY.RemoveRange(db.COMPANY.ToList());
                db.COMPANY.Add(company);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Lisans sunucusundan anahtar ister. Yalnız bu makinenin kimliğine uyan anahtar kaydedilir;
        /// yoksa lisans girişi (QR) sonraki adımdır. Ret gelirse bekletilir ve kullanıcı düzeltmek isterse
        /// form açık kalır (false döner).
        /// </summary>
        private bool RequestLicense(MelsaFen.Data.utils.COMPANY company)
        {
            MelsaFen.Model.Api.Response.NewLicenseResponse response;
            try
            {
                // The request is sent with the company object just saved, so its LICENSEID is the
                // one the returned key is checked against.
                response = LicenseHelper.SendNewLicense(company);
            }
            catch (Exception ex)
            {
                // A failed request is not treated as a failed registration. The company is already
                // saved, the user is told a key can be entered on the next screen, and true lets
                // the dialog close with OK.
                Logger.Error("RegisterPage.SendNewLicense", ex.ToString());
                ThemedMessageBox.ShowFromWinForms(this, "Kayıt alındı, ancak lisans talebi karşılanmadı:\n" + LicenseHelper.FormatUserError(ex)
                    + "\n\nLisans anahtarını bir sonraki ekrandan girebilirsiniz.", "Lisans",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return true;
            }

            // A rejection is parsed and saved as pending before the user is asked anything. The
            // pending record therefore survives even if the user declines to correct now: the next
            // time this form loads, it refills the fields and skips the preflight window.
            if (LicenseRejection.IsRejection(response))
            {
                var info = LicenseRejection.Parse(response);
                LicenseRejection.SavePending(info);
                if (ThemedMessageBox.ShowFromWinForms(this, info.BuildMessage(), "Lisans Onaylanmadı",
                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                {
                    // Choosing Yes refills and marks the view, and false keeps the form open so
                    // the user can edit and save again.
                    ApplyPendingRejectionToView();
                    return false;
                }
                return true;
            }

            // Any response that is not a rejection clears a stored rejection. A key is stored only
            // when it is non-empty and equal to HashHelper.CreateLicenseKey of this company's
            // LICENSEID. A missing or different key is silently not stored, and the method still
            // returns true.
            LicenseRejection.ClearPending();
            if (response != null && !string.IsNullOrEmpty(response.LicenseKey)
                && response.LicenseKey == HashHelper.CreateLicenseKey(company.LICENSEID))
                new DBOperations().EnterLicense(response.LicenseKey);
            return true;
        }

        private void metroTile2_Click(object sender, EventArgs e)
        {
            // The cancel path is used by the legacy tile, by the view's CancelClicked and by a
            // preflight window closed without Proceed.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>Ek kasa eşleşti: uygulama ek kasa olarak yeniden başlar (kayıt ana kasada).</summary>
        private void OnEkKullaniciPairSucceeded()
        {
            // Application.Restart ends this process and starts a new one, so nothing after this
            // call on the form is relied on.
            Application.Restart();
        }

        /// <summary>Bekleyen lisans reddi varsa kayıtlı bilgileri forma geri yükler ve düzeltilecek alanları işaretler.</summary>
        private void ApplyPendingRejectionToView()
        {
            // Without a pending rejection, or before the view exists, the method changes nothing.
            var info = LicenseRejection.LoadPending();
            if (info == null || _wpfRegisterView == null)
                return;
            var v = _wpfRegisterView;
            var company = new DBOperations().GetAllCompany().FirstOrDefault();
            // Text fields are restored only from a real company row; a placeholder row from
            // installation is not copied into the view.
            if (company != null && !Program.IsPlaceholderCompany(company))
            {
                v.txtCompanyName.Text = company.COMPANYNAME;
                v.txtName.Text = company.CONTACTNAME;
                v.txtSurname.Text = company.CONTACTSURNAME;
                v.txtPhone.Text = company.CONTACTMOBILE;
                v.txtEmail.Text = company.CONTACTEMAIL;
                v.txtTaxNo.Text = company.COMPANYTAXNO;
                v.txtCigaretteTapdk.Text = company.CIGARETTETAPDK;
                v.txtAlcoholTapdk.Text = company.ALCOHOLTAPDK;
                v.txtCustomerCode.Text = company.CUSTOMERCODE;
                v.txtInstaller.Text = company.INSTALLER;
                v.txtInstallerPhone.Text = company.INSTALLERPHONE;
            }
            // The address is restored from the structured store rather than from the single
            // COMPANYADRESS string, so the province, district and neighbourhood combos get their
            // separate parts back.
            var address = RegistrationAddressStore.Load();
            if (address != null)
            {
                v.cmbProvince.Text = address.Province;
                v.cmbDistrict.Text = address.District;
                v.cmbNeighbourhood.Text = address.Neighbourhood;
                v.txtStreet.Text = address.Street;
                // The door number and its suffix, split at save time by CheckDoorNumber, are
                // joined with "/". A door number without a suffix is shown as the number alone.
                v.txtNo.Text = string.IsNullOrEmpty(address.DoorSuffix) ? address.DoorNumber : address.DoorNumber + "/" + address.DoorSuffix;
            }
            // Fields are marked from the parsed rejection first, and validation runs afterwards,
            // so the problem list reflects the restored values.
            v.MarkRejectedFields(info);
            CheckRequiredWpfFieldsAndEnableContract();
        }

        /// <summary>İlk kayıtta kurulum öncesi kontrolleri gösterir; kullanıcı devam etmezse kayıt kapanır.</summary>
        private void ShowPreflightIfNeeded()
        {
            // A pending rejection means a returning user is correcting rejected data, so the
            // preflight checks are skipped entirely.
            if (LicenseRejection.LoadPending() != null)
                return;
            var preflight = new MelsaFen.Component.GeneralPages.WpfPreflightWindow();
            // Setting Owner to this form's handle makes the modal WPF window owned by the WinForms
            // dialog, so it stays above it.
            new System.Windows.Interop.WindowInteropHelper(preflight) { Owner = Handle };
            preflight.ShowDialog();
            // If the user does not proceed in the preflight window, the registration form is
            // cancelled and closed with DialogResult.Cancel.
            if (!preflight.Proceed)
                metroTile2_Click(null, null);
        }
    }

    /// <summary>
    /// RegisterPage'in zorunlu alan denetimi (formdan ayrı: form WPF görünümü barındırır).
    /// </summary>
    public static class RegisterPageValidation
    {
        /// <summary>
        /// Kayıt alanlarının hatalarını (kullanıcıya gösterilecek satırlar) döner; boş liste kayda hazır
        /// demektir. <paramref name="tobaccoAlcoholIndex"/>: 0 yok, 1 sigara, 2 alkol, 3 sigara ve alkol.
        /// </summary>
        public static System.Collections.Generic.List<string> ValidateRequiredFields(string companyName, string name,
            string surname, string phone, string email, string province, string district, string street, string doorNo,
            string taxNo, int tobaccoAlcoholIndex, string cigaretteTapdk, string alcoholTapdk, bool restaurant,
            string installerPhone)
        {
            // Messages are appended in the order of the checks below, so the user sees problems in
            // field order. Check adds a FieldCheck's message only when IsError is true; Describe
            // adds a problem string only when it is non-empty.
            var problems = new System.Collections.Generic.List<string>();
            void Check(FieldCheck c) { if (c.IsError) problems.Add(c.Message); }
            void Describe(string problem) { if (!string.IsNullOrEmpty(problem)) problems.Add(problem); }

            Check(RegisterFieldValidators.CheckCompanyName(companyName));
            Check(RegisterFieldValidators.CheckPersonName(name, "Ad"));
            Check(RegisterFieldValidators.CheckPersonName(surname, "Soyad"));
            Describe(PhoneDisplayFormat.DescribeProblem(phone));
            Check(RegisterFieldValidators.CheckEmail(email));
            // Province and district are checked together and give a single message when either is
            // blank; the neighbourhood is not checked here.
            if (string.IsNullOrWhiteSpace(province) || string.IsNullOrWhiteSpace(district))
                problems.Add("İl ve ilçe seçilmelidir.");
            Check(RegisterFieldValidators.CheckStreet(street));
            // The door number is checked for validity only; its split outputs are discarded here
            // and used only on save.
            Check(RegisterFieldValidators.CheckDoorNumber(doorNo, out _, out _));
            Describe(TurkishIdentityValidator.DescribeProblem(taxNo));
            // Index 1 or 3 requires the cigarette TAPDK number, and index 2 or 3 requires the
            // alcohol number. For index 3 in restaurant mode with both boxes empty, two "gerekli"
            // lines are added: a cigarette line and an alcohol line whose example comes from the
            // AlcoholRestaurant kind.
            if (tobaccoAlcoholIndex == 1 || tobaccoAlcoholIndex == 3)
                DescribeTapdk(problems, "Sigara", cigaretteTapdk, TapdkValidator.TapdkKind.Cigarette);
            if (tobaccoAlcoholIndex == 2 || tobaccoAlcoholIndex == 3)
                DescribeTapdk(problems, "Alkol", alcoholTapdk,
                    restaurant ? TapdkValidator.TapdkKind.AlcoholRestaurant : TapdkValidator.TapdkKind.AlcoholRetail);
            // The installer phone is optional: it is validated only when it contains
            // non-whitespace text, and a blank value adds nothing.
            if (!string.IsNullOrWhiteSpace(installerPhone))
                Describe(PhoneDisplayFormat.DescribeProblem(installerPhone));
            // An empty list means every required field passed and the form is ready to save.
            return problems;
        }

        /// <summary>
        /// An empty value adds a "required" line with an example for the kind; a present but
        /// unacceptable value adds the validator's message; an acceptable value adds nothing.
        /// </summary>
        private static void DescribeTapdk(System.Collections.Generic.List<string> problems, string label, string value, TapdkValidator.TapdkKind kind)
        {
            var result = TapdkValidator.Validate(value, kind);
            if (result.IsEmpty)
                problems.Add(label + " Tapdk No gerekli. Örnek: " + TapdkValidator.ExampleFor(kind));
            else if (!result.IsAcceptable)
                problems.Add(label + " Tapdk No: " + result.Message);
        }
    }
}
