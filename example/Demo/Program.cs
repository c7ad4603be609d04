using System;
using System.IO;
using Genesis.Localization.Mappings;

namespace Genesis.Localization.Example
{
    /// <summary>
    /// A window whose title, greeting and button text come from the language pack.
    /// </summary>
    [LocalizableClass("Title")]
    class MainWindow
    {
        public String Title { get; set; }

        [Localizable]
        public String Greeting { get; set; }

        [LocalizableClass("Text")]
        public Button OkButton = new Button();
    }

    /// <summary>
    /// A control holding a text.
    /// </summary>
    class Button
    {
        public String Text { get; set; }
    }

    /// <summary>
    /// Does what a host does with the library: finds the packs, loads one, reads and formats its
    /// strings, localizes an object and unloads the pack.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var manager = new LocalizationManager { BasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Packs") };
            manager.DetectAllLocalizations();
            foreach (var desc in manager.Localizations)
                Console.WriteLine("Found {0} ({1}) in {2}", desc.Info.Name, desc.Info.Culture, desc.DataPath);

            var package = manager.Load("en-US");
            Console.WriteLine(package["hello"]);
            Console.WriteLine(package[7]);
            Console.WriteLine(package["files", 3]);

            var window = new MainWindow();
            new LocalizationMapper { Current = package }.Localize(window);
            Console.WriteLine("{0}: {1} [{2}]", window.Title, window.Greeting, window.OkButton.Text);

            manager.Unload(package);
        }
    }
}
