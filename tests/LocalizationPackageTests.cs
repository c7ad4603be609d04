/*
 * Tests a loaded LocalizationPackage. Lookup keeps number and text keys apart and records each
 * missed key. The format language uses %n% arguments, named functions and quoted text. Functions
 * can be injected, strings are saved and loaded, and resource paths point into the pack folder.
 * Each test gets its own pack from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Genesis.Localization.Tests
{
    public class LocalizationPackageTests
    {
        private readonly LocalizationPackage package;

        public LocalizationPackageTests()
        {
            // "%%" in item 8 stands for a literal percent sign, so formatting it with 50 gives
            // "50%".
            var manager = new LocalizationManager
            {
                BasePath = Packs.Write(null, "en", "en-US",
                    "<Item key=\"hello\">Hello</Item><Item key=\"7\">Seven</Item>" +
                    "<Item key=\"files\">%0% %P(%0,\"file\",\"files\")%</Item><Item key=\"8\">%0%%%</Item>")
            };
            manager.DetectAllLocalizations();
            package = manager.Load("en-US");
        }

        [Fact]
        public void LookupKeepsNumberAndTextKeysApartAndRemembersMissedKeys()
        {
            Assert.Equal("Hello", package["hello"]);
            Assert.Equal("Seven", package[7]);
            Assert.Equal(4, package.Count);
            Assert.False(package.Changed);

            // Text key "7" is not number key 7. The miss adds an entry, raising Count from 4 to 5,
            // and sets Changed.
            Assert.Null(package["7"]);

            Assert.Equal(5, package.Count);
            Assert.True(package.Changed);
            Assert.Null(package[70]);
            Assert.Equal(6, package.Count);
        }

        [Fact]
        public void FormatsArgumentsAndFunctionsWhateverTheNameCase()
        {
            // Inside a function, %0 without a closing percent is argument 0. With 3, P picks the
            // "files" form, because the package's Plural takes the first form only for a count of
            // 1.
            Assert.Equal("3 files", package["files", 3]);
            Assert.Equal("50%", package[8, 50]);
            // Traced: Upper "ab" gives "AB", UpperF "ab" gives "Ab", lowerf "AB" gives "aB", p
            // with 1 gives "x", PLURAL with 2 gives "xs", and Random with the single choice "r"
            // gives "r". The nested call turns "HELLO" into "Hello". Function names match in any
            // letter case.
            Assert.Equal("AB ab Ab aB x xs r Hello",
                package.GetFormattedString("%upper(\"ab\")% %LOWER(\"AB\")% %UpperF(\"ab\")% %lowerf(\"AB\")% " +
                    "%p(1,\"x\",\"xs\")% %PLURAL(2,\"x\",\"xs\")% %Random(%0)% %UpperF(Lower(\"HELLO\"))%", "r"));
        }

        [Fact]
        public void FormatErrorsAreThrown()
        {
            Assert.Throws<KeyNotFoundException>(() => package.GetFormattedString("%Nothing(1)%"));
            // Format "%1%" needs two arguments, but only one is passed.
            Assert.Throws<ArgumentOutOfRangeException>(() => package.GetFormattedString("%0% %1%", "a"));
            Assert.Throws<ArgumentNullException>(() => package.GetFormattedString(null));
        }

        [Fact]
        public void QuotedTextKeepsCommasParenthesesAndDoubledQuotes()
        {
            Assert.Equal("Hi, there", package.GetFormattedString("%Random(\"Hi, there\")%"));
            Assert.Equal("A)B", package.GetFormattedString("%Upper(\"a)b\")%"));
            // A doubled quote inside quoted text stands for one quote character.
            Assert.Equal("say \"hi\"", package.GetFormattedString("%Lower(\"SAY \"\"HI\"\"\")%"));
        }

        [Fact]
        public void InjectedMethodIsFoundUnderItsAliasesAndItsNameUnlessLeftOut()
        {
            // Join takes params Object[], so the format's extra arguments 1, 2 and 3 are passed to
            // it as that array.
            var join = typeof(String).GetMethod("Join", new[] { typeof(String), typeof(Object[]) });
            var concat = typeof(String).GetMethod("Concat", new[] { typeof(String), typeof(String) });

            package.InjectFormatterFunction(join, null, false, "J", "Glue");
            package.InjectFormatterFunction(concat, null);

            // With false, Join is registered only as J and Glue, and not under its own name.
            // Concat, given no aliases, is found as Concat.
            Assert.Equal("1-2-3 a", package.GetFormattedString("%J(\"-\",1,2,3)% %Glue(\"-\",\"a\")%"));
            Assert.Throws<KeyNotFoundException>(() => package.GetFormattedString("%Join(\"-\",1)%"));
            Assert.Equal("ab", package.GetFormattedString("%Concat(\"a\",\"b\")%"));
        }

        [Fact]
        public void InjectedLambdaIsCalledOnItsTarget()
        {
            package.InjectFormatterFunction(new Func<String, String>(s => s + "!"), "Bang");

            // The lambda is registered under the name Bang.
            Assert.Equal("hi!", package.GetFormattedString("%Bang(\"hi\")%"));
        }

        [Fact]
        public void SaveWritesChangesOnceAndLoadReadsNumberKeysBack()
        {
            var filename = Path.Combine(package.DataPath, "strings.xml");
            package["hello"] = "Hi";
            package[9] = "Nine";
            // Reading a missing key records it, so Save writes it with empty text.
            Assert.Null(package["missed"]);

            package.Save();

            var items = XDocument.Load(filename).Root.Elements("Item").ToDictionary(e => e.Attribute("key").Value, e => e.Value);
            Assert.Equal("Hi", items["hello"]);
            Assert.Equal("Nine", items["9"]);
            Assert.Equal("", items["missed"]);
            // Save clears Changed, so the next Save with nothing changed does not write the file
            // again, even after it was deleted.
            Assert.False(package.Changed);
            File.Delete(filename);
            package.Save();
            Assert.False(File.Exists(filename));
        }

        [Fact]
        public void LoadReadsSavedNumberKeysAsNumbers()
        {
            package[9] = "Nine";
            package.Save();
            package[9] = "Changed";

            package.Load();

            // Load replaces the unsaved "Changed" with the saved "Nine". Key "9" is read back as a
            // number, so the text key "9" stays missing.
            Assert.Equal("Nine", package[9]);
            Assert.False(package.Changed);
            Assert.Null(package["9"]);
        }

        [Fact]
        public void ResourcesAreFoundInThePackFolder()
        {
            new Bitmap(3, 1).Save(Path.Combine(package.DataPath, "flag.png"), ImageFormat.Png);

            // The path is built inside DataPath even for a file that does not exist.
            Assert.Equal(Path.Combine(package.DataPath, "logo.png"), package.GetResourceFilePath("logo.png"));
            Assert.Equal(3, package.GetImage("flag.png").Width);
        }
    }
}
