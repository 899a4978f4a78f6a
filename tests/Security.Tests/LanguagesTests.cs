using System.Globalization;
using MideRia.Translate;
using Xunit;

namespace Security.Tests
{
    public class LanguagesTests
    {
        // App's start sets the lookups up before anything asks for a language.
        public LanguagesTests()
        {
            Languages.InitLanguages();
        }

        [Fact]
        public void WpsGoOcrIdRoundTripsToTheSameCode()
        {
            int horizontal = Languages.LanguageCodeToOcrIdWpsGo("ja", false);
            int vertical = Languages.LanguageCodeToOcrIdWpsGo("ja", true);
            Assert.NotEqual(horizontal, vertical);
            Assert.Equal("ja", Languages.OcrIdToLanguageCodeWpsGo(horizontal.ToString()).code);
            Assert.Equal("ja", Languages.OcrIdToLanguageCodeWpsGo(vertical.ToString()).code);

            // A language without a vertical id is sent as its horizontal one, with its region tag.
            int french = Languages.LanguageCodeToOcrIdWpsGo("fr", true);
            Assert.Equal(("fr", "WESA"), Languages.OcrIdToLanguageCodeWpsGo(french.ToString(), true));
        }

        [Fact]
        public void UnknownIdAndCode()
        {
            Assert.Equal(((string)null, (string)null), Languages.OcrIdToLanguageCodeWpsGo("999999"));
            Assert.Equal(((string)null, (string)null), Languages.OcrIdToLanguageCodeWpsGo(""));
            // A code the pen cannot scan is sent as English, on both pens.
            Assert.Equal(Languages.LanguageCodeToOcrIdWpsGo("en", false), Languages.LanguageCodeToOcrIdWpsGo("xx", false));
            Assert.Equal(Languages.LanguageCodeToOcrId("en", false), Languages.LanguageCodeToOcrId("xx", true));
            Assert.NotEqual(Languages.LanguageCodeToOcrId("zh-TW", false), Languages.LanguageCodeToOcrId("zh-TW", true));
        }

        // Needs Properties/LangNames.resx embedded as MideRia.Properties.LangNames.
        [Fact]
        public void LanguageCodeToStringGivesLangNamesName()
        {
            CultureInfo saved = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("Japanese", Languages.LanguageCodeToString("ja", Orientation.Default));
                Assert.Equal("Japanese_V", Languages.LanguageCodeToString("ja", Orientation.Vertical));
                Assert.Equal("Chinese-Simplified_H", Languages.LanguageCodeToString("zh-CN", Orientation.Horizontal));
                // No _V name: the plain one. A PPLangID name spelled otherwise in LangNames.
                Assert.Equal("French", Languages.LanguageCodeToString("fr", Orientation.Vertical));
                Assert.Equal("Corsican", Languages.LanguageCodeToString("co", Orientation.Default));
                // A code without a name gives itself.
                Assert.Equal("BAIDU_WYW", Languages.LanguageCodeToString("BAIDU_WYW", Orientation.Default));
                Assert.Equal("Region-ASIA", Languages.OcrIdToLanguageCodeWpsGo(
                    Languages.LanguageCodeToOcrIdWpsGo("en", false).ToString()).variant);
            }
            finally
            {
                CultureInfo.CurrentUICulture = saved;
            }
        }
    }
}
