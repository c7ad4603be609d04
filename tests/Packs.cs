using System;
using System.IO;
using Xunit;

// Packs are loaded into AppDomains and unloaded one test at a time, as a host does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Genesis.Localization.Tests
{
    /// <summary>
    /// Writes language pack folders for the tests.
    /// </summary>
    static class Packs
    {
        /// <summary>
        /// Writes folder under basePath, a new folder in the test output when it is null, with a
        /// localization.info for culture, a strings.xml holding items and, unless library is false,
        /// the example's package.dll. Returns basePath.
        /// </summary>
        public static String Write(String basePath, String folder, String culture, String items = "", Boolean library = true)
        {
            basePath = basePath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "packs", Path.GetRandomFileName());
            var path = Directory.CreateDirectory(Path.Combine(basePath, folder)).FullName;
            File.WriteAllText(Path.Combine(path, "localization.info"),
                String.Format("<LocalizationInfo><Name>{0}</Name><Culture>{0}</Culture></LocalizationInfo>", culture));
            File.WriteAllText(Path.Combine(path, "strings.xml"), "<Strings>" + items + "</Strings>");
            if (library)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pack", "package.dll"), Path.Combine(path, LocalizationDescriptor.LIBRARY_FILENAME));
            return basePath;
        }
    }
}
