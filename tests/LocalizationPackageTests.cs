using System;
using Xunit;

namespace Genesis.Localization.Tests
{
    public class LocalizationPackageTests
    {
        private readonly LocalizationPackage package;

        public LocalizationPackageTests()
        {
            var manager = new LocalizationManager { BasePath = Packs.Write(null, "en", "en-US") };
            manager.DetectAllLocalizations();
            package = manager.Load("en-US");
        }

        [Fact]
        public void QuotedTextKeepsCommasParenthesesAndDoubledQuotes()
        {
            Assert.Equal("Hi, there", package.GetFormattedString("%Random(\"Hi, there\")%"));
            Assert.Equal("A)B", package.GetFormattedString("%Upper(\"a)b\")%"));
            Assert.Equal("say \"hi\"", package.GetFormattedString("%Lower(\"SAY \"\"HI\"\"\")%"));
        }

        [Fact]
        public void InjectedLambdaIsCalledOnItsTarget()
        {
            package.InjectFormatterFunction(new Func<String, String>(s => s + "!"), "Bang");

            Assert.Equal("hi!", package.GetFormattedString("%Bang(\"hi\")%"));
        }
    }
}
