using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Genesis.Localization.Tests
{
    public class LocalizationManagerTests
    {
        [Fact]
        public void DetectAllLocalizationsFindsEveryPackWhateverTheCase()
        {
            var basePath = Packs.Write(Packs.Write(null, "en", "en-US"), "ru", "ru-RU");
            var manager = new LocalizationManager { BasePath = basePath };

            manager.DetectAllLocalizations();

            Assert.Equal(new[] { "en-US", "ru-RU" }, manager.Localizations.Select(d => d.Info.Culture).OrderBy(c => c));
            Assert.Equal("ru-RU", manager["RU-ru"].Info.Culture);
            var empty = Directory.CreateDirectory(Path.Combine(basePath, "empty")).FullName;
            Assert.Throws<LocalizationException>(() => new LocalizationManager { BasePath = empty }.DetectAllLocalizations());
        }
    }
}
