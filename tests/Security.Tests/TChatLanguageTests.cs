using LLMTasksHelper;
using MideRia.Translate;
using Xunit;

namespace Security.Tests
{
    public class TChatLanguageTests
    {
        [Fact]
        public void LanguageCodeToTChatId_GivesTheServiceIdOrNull()
        {
            Assert.Equal(Lang.ZhHK, Languages.LanguageCodeToTChatId("zh-HK"));
            Assert.Equal(Lang.ja, Languages.LanguageCodeToTChatId("ja"));
            Assert.Null(Languages.LanguageCodeToTChatId("th"));
            Assert.Null(Languages.LanguageCodeToTChatId(null));
        }
    }
}
