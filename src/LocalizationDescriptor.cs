/*
 * Holds what the manager knows about one localization: its info, its data folder, and, once
 * loaded, the package and the AppDomain it lives in. IsLoaded is true exactly while Package is
 * set.
 */
using System;
using System.IO;

namespace Genesis.Localization
{
    public sealed class LocalizationDescriptor
    {
        public const string LIBRARY_FILENAME = "package.dll";
        private bool _isPackageLibraryExists;

        public ILocalizationInfo Info { get; set; }

        public String DataPath { get; set; }

        public LocalizationPackage Package { get; set; }

        public AppDomain Domain { get; set; }

        public String AssemblyPath
        {
            get { return Path.Combine(DataPath, LIBRARY_FILENAME); }
        }

        public Boolean IsPackageLibraryExists
        {
            get { return _isPackageLibraryExists; }
        }

        public Boolean IsLoaded
        {
            get { return Package != null; }
        }

        public LocalizationDescriptor()
        {

        }

        public LocalizationDescriptor(LocalizationInfo info, String dataPath)
        {
            Info = info;
            DataPath = dataPath;
            CheckLibraryExistance();
        }

        public Boolean CheckLibraryExistance()
        {
            // Stores the result for IsPackageLibraryExists, which reports only the last check made
            // here or by the constructor.
            return _isPackageLibraryExists = File.Exists(AssemblyPath);
        }
    }
}
