/*
 * Finds localizations under BasePath and loads each one's package into its own AppDomain on
 * demand. DetectAllLocalizations scans subfolders for localization.info files and builds one
 * descriptor per culture. Load then creates a domain, has a factory inside it locate the package
 * class in package.dll by reflection-only inspection, and creates, initializes and loads the
 * package there. Unload tears that domain down and clears the descriptor. The table starts empty,
 * so DetectAllLocalizations must run before Load can find anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Linq;

namespace Genesis.Localization
{
    public class LocalizationManager
    {
        protected Dictionary<String, LocalizationDescriptor> _localizations;

        public virtual String BasePath
        {
            get;
            set;
        }

        public virtual String DomainName
        {
            get;
            set;
        }

        public virtual IEnumerable<LocalizationDescriptor> Localizations
        {
            get { return _localizations.Values; }
        }

        #region Construction

        public LocalizationManager()
        {
            DomainName = "Localization";
            // Culture keys ignore case, so "en-US" and "EN-us" name the same localization.
            _localizations = new Dictionary<string, LocalizationDescriptor>(StringComparer.InvariantCultureIgnoreCase);
        }

        #endregion

        #region Methods

        private LocalizationPackageFactory CreateFactory(AppDomain domain)
        {
            LocalizationPackageFactory factoryObject = null;
            var factoryType = typeof(LocalizationPackageFactory);
            // The factory is created inside the given domain from this library's own assembly and
            // comes back as a proxy; its BasePath is the host's base directory, where it resolves
            // dependencies.
            if (factoryType.Assembly != null)
            {
                factoryObject = domain.CreateInstanceFrom(
                    factoryType.Assembly.Location,
                    factoryType.FullName).Unwrap() as LocalizationPackageFactory;

                factoryObject.BasePath = AppDomain.CurrentDomain.BaseDirectory;
            }

            return factoryObject;
        }

        protected virtual AppDomain CreateDomain()
        {
            var evidence = AppDomain.CurrentDomain.Evidence;
            // The new domain shares the host's evidence and base directory, so it probes the same
            // folder for assemblies; each call creates a fresh domain under the same DomainName.
            var setup = new AppDomainSetup()
                            {
                                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                            };

            return AppDomain.CreateDomain(DomainName, evidence, setup);
        }

        protected virtual void OnLoadPackage(LocalizationDescriptor desc)
        {
            // create domain
            var domain = CreateDomain();

            // create and setup package factory
            var factory = CreateFactory(domain);

            var asmPath = desc.AssemblyPath;
            try
            {
                // LoadAssembly must run first, because FindPackageTypeName takes the first
                // reflection-only assembly in the domain as the package library.
                factory.LoadAssembly(asmPath);
                var typeName = factory.FindPackageTypeName(asmPath);

                // create instance of package class in created domain
                var pkgObj = domain.CreateInstanceFromAndUnwrap(asmPath, typeName) as LocalizationPackage;

                // and initialize it
                pkgObj.LoadInfo(desc.Info);
                // DataPath must be set before Load, which reads strings.xml from it; Initialize
                // builds the function table that formatting uses.
                pkgObj.DataPath = desc.DataPath;
                pkgObj.Initialize();
                pkgObj.Load();

                // The descriptor changes only after every step succeeds. On any failure the new
                // domain is unloaded, both stay null and the exception is rethrown.
                desc.Domain = domain;
                desc.Package = pkgObj;
            }
            catch
            {
                AppDomain.Unload(domain);
                desc.Domain = null;
                desc.Package = null;
                throw;
            }
        }

        public virtual void Initialize()
        {

        }

        public virtual LocalizationDescriptor this[String culture]
        {
            get
            {
                LocalizationDescriptor desc;
                // An unknown culture gives null rather than an exception; a null culture makes
                // TryGetValue throw ArgumentNullException.
                return _localizations.TryGetValue(culture, out desc) ? desc : null;
            }
        }

        public virtual LocalizationPackage Load(String culture)
        {
            var desc = this[culture];
            if (desc == null)
                return null;

            // A loaded package is returned as is, without creating another domain.
            if (desc.IsLoaded)
                return desc.Package;

            // load it in another domain
            OnLoadPackage(desc);

            return desc.Package;
        }

        public virtual void Unload(String culture)
        {
            var desc = this[culture];
            if (desc != null && desc.IsLoaded)
            {
                // Unloading the domain ends the package, and any proxy a caller still holds stops
                // working.
                AppDomain.Unload(desc.Domain);
                desc.Domain = null;
                desc.Package = null;
            }
        }

        public virtual void Unload(LocalizationPackage package)
        {
            if (package != null)
            {
                // Culture is read from the package while its domain is still alive; it matches the
                // descriptor key because LoadInfo copied it from the descriptor's info.
                Unload(package.Culture);
            }
        }

        public IEnumerable<LocalizationPackage> GetLoadedPackages()
        {
            // The query is lazy, so it reflects the table at the time it is enumerated.
            return _localizations.Values.Where(e => e.IsLoaded).Select(e => e.Package);
        }

        public virtual void DetectAllLocalizations()
        {
            // Loaded packages are unloaded first, as their descriptors are dropped here.
            foreach (var culture in _localizations.Keys.ToList())
                Unload(culture);
            _localizations.Clear();

            try
            {
                var sw = new Stopwatch();
                sw.Start();

                // A missing BasePath folder leaves the table empty, which ends in the exception
                // below; a null BasePath is wrapped as an unknown error.
                var dirInfo = new DirectoryInfo(BasePath);
                if (dirInfo.Exists)
                {
                    foreach (var di in dirInfo.GetDirectories())
                    {
                        // find localization info file
                        var infoFile = di.EnumerateFiles("localization.info").FirstOrDefault();
                        if (infoFile != null)
                        {
                            try
                            {
                                var info = LocalizationInfo.FromFile(infoFile.FullName);
                                var desc = new LocalizationDescriptor(info, di.FullName);
                                // A folder whose info cannot be read, or whose culture is null or
                                // already taken, throws here and is skipped without notice.
                                _localizations.Add(info.Culture, desc);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                sw.Stop();
            }
            catch (LocalizationException)
            {
                // LocalizationException passes through as is; any other exception is wrapped in
                // one that keeps it as the inner exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new LocalizationException(String.Format("Неизвестная ошибка: {0}", ex.Message), ex);
            }

            // So a call that returns normally always leaves at least one localization in the
            // table.
            if (_localizations.Count == 0)
                throw new LocalizationException("Локализации не обнаружены");
        }

        #endregion
    }
}
