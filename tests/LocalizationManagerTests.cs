/*
 * Tests how LocalizationManager finds pack folders under BasePath, describes each pack, and loads
 * and unloads packages in separate AppDomains. Each test builds a new base folder with Packs.Write
 * and calls DetectAllLocalizations before any lookup or Load. It then checks the descriptors, the
 * loaded packages or the domains they were loaded into.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace Genesis.Localization.Tests
{
    public class LocalizationManagerTests
    {
        /// <summary>
        /// Keeps the domain returned by the most recent CreateDomain call, so a test can check
        /// afterwards whether that domain was unloaded.
        /// </summary>
        private class DomainRecordingManager : LocalizationManager
        {
            public AppDomain LastDomain;

            protected override AppDomain CreateDomain()
            {
                return LastDomain = base.CreateDomain();
            }
        }

        [Fact]
        public void DetectAllLocalizationsFindsEveryPackWhateverTheCase()
        {
            // The inner Write creates a random base folder and returns it, so the outer Write puts
            // the second pack beside the first.
            var basePath = Packs.Write(Packs.Write(null, "en", "en-US"), "ru", "ru-RU");
            var manager = new LocalizationManager { BasePath = basePath };

            manager.DetectAllLocalizations();

            Assert.Equal(new[] { "en-US", "ru-RU" }, manager.Localizations.Select(d => d.Info.Culture).OrderBy(c => c));
            // Looking up a descriptor by culture ignores case, so "RU-ru" finds the ru-RU pack.
            Assert.Equal("ru-RU", manager["RU-ru"].Info.Culture);
            var empty = Directory.CreateDirectory(Path.Combine(basePath, "empty")).FullName;
            // An existing base folder that holds no packs throws, as does a base folder that does
            // not exist.
            Assert.Throws<LocalizationException>(() => new LocalizationManager { BasePath = empty }.DetectAllLocalizations());
            Assert.Throws<LocalizationException>(() => new LocalizationManager { BasePath = Path.Combine(basePath, "missing") }.DetectAllLocalizations());
        }

        [Fact]
        public void DetectAllLocalizationsSkipsSecondCultureBrokenInfoAndFoldersWithoutInfo()
        {
            // The en2 pack repeats en-US in other letter case, the broken pack's info is cut-off
            // XML, and plain has no info at all.
            var basePath = Packs.Write(Packs.Write(Packs.Write(null, "en", "en-US"), "en2", "EN-us"), "broken", "de-DE");
            File.WriteAllText(Path.Combine(basePath, "broken", "localization.info"), "<LocalizationInfo><Culture>");
            Directory.CreateDirectory(Path.Combine(basePath, "plain"));
            var manager = new LocalizationManager { BasePath = basePath };

            manager.DetectAllLocalizations();

            // Of the two en-US packs, the one in the folder GetDirectories lists first must be the
            // only descriptor left.
            var firstFound = new DirectoryInfo(basePath).GetDirectories().First(d => d.Name.StartsWith("en")).FullName;
            Assert.Equal(firstFound, manager.Localizations.Single().DataPath);
        }

        [Fact]
        public void DescriptorDescribesPackAndItsFlag()
        {
            // The ru pack is written without package.dll, so its descriptor reports no library.
            var basePath = Packs.Write(Packs.Write(null, "en", "en-US"), "ru", "ru-RU", library: false);
            // A 2 by 1 PNG saved as flag.png; its width of 2 shows that Info.Flag was read from
            // this file, while ru, which has no flag.png, gets null.
            new Bitmap(2, 1).Save(Path.Combine(basePath, "en", "flag.png"), ImageFormat.Png);
            var manager = new LocalizationManager { BasePath = basePath };
            manager.DetectAllLocalizations();

            var en = manager["en-US"];
            var ru = manager["ru-RU"];

            Assert.Equal("en-US", en.Info.Name);
            Assert.Equal(Path.Combine(basePath, "en"), en.DataPath);
            Assert.Equal(Path.Combine(basePath, "en", "package.dll"), en.AssemblyPath);
            Assert.True(en.IsPackageLibraryExists);
            Assert.Equal(2, en.Info.Flag.Width);
            Assert.False(ru.IsPackageLibraryExists);
            Assert.Null(ru.Info.Flag);
        }

        [Fact]
        public void LoadCreatesThePackageInItsOwnDomainOnce()
        {
            var basePath = Packs.Write(Packs.Write(null, "en", "en-US", "<Item key=\"hello\">Hello</Item>"), "ru", "ru-RU", library: false);
            var manager = new DomainRecordingManager { BasePath = basePath };
            manager.DetectAllLocalizations();

            var package = manager.Load("EN-us");

            // The package's domain differs from the test's own domain.
            Assert.NotSame(AppDomain.CurrentDomain, manager["en-US"].Domain);
            Assert.Equal("en-US", package.Culture);
            Assert.Equal(Path.Combine(basePath, "en"), package.DataPath);
            Assert.Equal("Hello", package["hello"]);
            // A second Load of an already loaded culture returns the same package.
            Assert.Same(package, manager.Load("en-US"));
            Assert.Null(manager.Load("fr-FR"));
            // Loading a pack without its library throws and leaves the pack unloaded. The test
            // expects that the domain created for this attempt has been unloaded.
            Assert.Throws<LocalizationException>(() => manager.Load("ru-RU"));
            Assert.False(manager["ru-RU"].IsLoaded);
            Assert.Throws<AppDomainUnloadedException>(() => manager.LastDomain.GetAssemblies());
        }

        [Fact]
        public void UnloadDropsTheDomainAndLoadMakesAFreshPackage()
        {
            var manager = new LocalizationManager { BasePath = Packs.Write(null, "en", "en-US", "<Item key=\"hello\">Hello</Item>") };
            manager.DetectAllLocalizations();
            var package = manager.Load("en-US");
            Assert.Same(package, manager.GetLoadedPackages().Single());

            manager.Unload("en-US");

            // The old package belongs to the unloaded domain, so any call on it throws.
            Assert.Throws<AppDomainUnloadedException>(() => package["hello"]);
            Assert.Empty(manager.GetLoadedPackages());
            // Loading again after Unload gives a new package, which is not the old one.
            var fresh = manager.Load("en-US");
            Assert.NotSame(package, fresh);
            Assert.Equal("Hello", fresh["hello"]);
            // Unload also accepts the package itself instead of its culture.
            manager.Unload(fresh);
            Assert.Empty(manager.GetLoadedPackages());
            Assert.Throws<AppDomainUnloadedException>(() => fresh["hello"]);
        }
    }
}
