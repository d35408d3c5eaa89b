using System;
using System.Reflection;
using System.Resources;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>en_local.resx / ar_local.resx, embedded under the base names TranslateHelper and en_local ask for.</summary>
    public class TranslationTests
    {
        private static readonly Type EnLocal = Type.GetType("MelsaFen.en_local, MelsaFen", true);

        [Fact]
        public void EnglishAndArabicResourcesAnswerTheTurkishKeys()
        {
            // en_local's own strongly typed properties read "MelsaFen.en_local".
            Assert.Equal("Sales Screen", EnLocal.GetProperty("Satış_Ekranı", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            Assert.Equal("Save", EnLocal.GetProperty("Kaydet", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

            // TranslateHelper's AR manager: same assembly, base name "MelsaFen.ar_local".
            var ar = new ResourceManager("MelsaFen.ar_local", EnLocal.Assembly);
            Assert.Equal("شاشة البيع", ar.GetString("Satış Ekranı"));
            Assert.Equal("هل تريد تحديث سعر {0} من المنتجات المحددة؟", ar.GetString("{0} adet seçilen ürünün fiyatını güncellemek istiyor musunuz?"));
            Assert.Null(ar.GetString("Çeviri yok"));
        }
    }
}
