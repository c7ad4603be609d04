using System;
using System.IO;

namespace Genesis.Localization.Tests
{
    /// <summary>
    /// Writes language pack folders for the tests.
    /// </summary>
    static class Packs
    {
        /// <summary>
        /// Writes folder with a localization.info for culture under basePath, a new temporary
        /// folder when it is null, and returns basePath.
        /// </summary>
        public static String Write(String basePath, String folder, String culture)
        {
            basePath = basePath ?? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var path = Directory.CreateDirectory(Path.Combine(basePath, folder)).FullName;
            File.WriteAllText(Path.Combine(path, "localization.info"),
                String.Format("<LocalizationInfo><Name>{0}</Name><Culture>{0}</Culture></LocalizationInfo>", culture));
            return basePath;
        }
    }
}
