/*
 * Tests how LocalizationMapper fills an object's string members from a loaded package. Keys are
 * built from the type's full name and the member name, or given explicitly as text or numbers. A
 * key the pack lacks yields the mapper's NullValue.
 */
using System;
using Genesis.Localization.Mappings;
using Xunit;

namespace Genesis.Localization.Tests
{
    /// <summary>
    /// The class-level attributes name the members Title and Caption. Caption is given the key
    /// "caption", and Title gets the built key Genesis.Localization.Tests.Window.Title.
    /// </summary>
    [Localizable]
    [LocalizableClass("Title")]
    [LocalizableClass("Caption", "caption")]
    public class Window
    {
        public String Title { get; set; }

        public String Caption { get; set; }

        [Localizable]
        public String Greeting { get; set; }

        /// <summary>
        /// Numeric key 7, stored in the pack as item "7".
        /// </summary>
        [Localizable(7)]
        public String Seven { get; set; }

        /// <summary>
        /// "absent" is not in the pack, so the mapper writes NullValue "?".
        /// </summary>
        [Localizable("absent")]
        public String Missing { get; set; }

        /// <summary>
        /// The nested Text is looked up under the key Window.Ok_Text, where an underscore joins the
        /// member name to the inner property name.
        /// </summary>
        [LocalizableClass("Text")]
        public Button Ok { get; set; } = new Button();

        /// <summary>
        /// Left null, so the test expects it to stay null and not be created.
        /// </summary>
        [LocalizableClass("Text")]
        public Button Cancel { get; set; }
    }

    public class Button
    {
        public String Text { get; set; }
    }

    public class LocalizationMapperTests
    {
        private readonly LocalizationMapper mapper;

        public LocalizationMapperTests()
        {
            var manager = new LocalizationManager
            {
                BasePath = Packs.Write(null, "en", "en-US",
                    "<Item key=\"Genesis.Localization.Tests.Window.Title\">Main</Item><Item key=\"caption\">Caption</Item>" +
                    "<Item key=\"Genesis.Localization.Tests.Window.Greeting\">Welcome</Item><Item key=\"7\">Seven</Item>" +
                    "<Item key=\"Genesis.Localization.Tests.Window.Ok_Text\">OK</Item>")
            };
            manager.DetectAllLocalizations();
            mapper = new LocalizationMapper { Current = manager.Load("en-US"), NullValue = "?" };
        }

        [Fact]
        public void LocalizeWritesTextByBuiltAndGivenKeys()
        {
            var window = new Window();

            mapper.Localize(window);

            Assert.Equal("Main", window.Title);
            Assert.Equal("Caption", window.Caption);
            Assert.Equal("Welcome", window.Greeting);
            Assert.Equal("Seven", window.Seven);
            Assert.Equal("?", window.Missing);
            Assert.Equal("OK", window.Ok.Text);
            Assert.Null(window.Cancel);
        }

        [Fact]
        public void LocalizeRejectsValueTypesAndIgnoresNull()
        {
            // A value type is rejected with ArgumentException, while null is ignored without an
            // error.
            Assert.Throws<ArgumentException>(() => mapper.Localize(5));
            mapper.Localize(null);
        }
    }
}
