/*
 * Runs inside the localization domain and inspects a package library without executing its code.
 * LoadAssembly loads the library into the reflection-only context, then FindPackageTypeName scans
 * it for the first concrete type derived from LocalizationPackage while a temporary handler
 * resolves its dependencies. The base type is taken from the reflection-only copy of this library,
 * because reflection-only types do not match normally loaded ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;

namespace Genesis.Localization
{
    sealed class LocalizationPackageFactory : MarshalByRefObject
    {
        private readonly String ASSEMBLY_NAME = typeof(LocalizationPackage).Assembly.FullName;
        private readonly String PACKAGE_TYPE_NAME = typeof(LocalizationPackage).FullName;
        /// <summary>
        /// Set by the resolver when it loads this library's assembly reflection-only; while it is
        /// null, no type can match.
        /// </summary>
        private Type packageType;

        internal String BasePath
        {
            get;
            set;
        }

        private Assembly OnReflectionOnlyResolve(ResolveEventArgs args, DirectoryInfo directory)
        {
            // An assembly already loaded reflection-only under the same full name, ignoring case,
            // is reused.
            var a = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().FirstOrDefault(
                    asm => String.Equals(asm.FullName, args.Name, StringComparison.OrdinalIgnoreCase));

            if (a != null)
                return a;

            var name = new AssemblyName(args.Name);
            // Dependencies are looked for as their simple name plus .dll in BasePath, the host's
            // base directory.
            var asmFilename = Path.Combine(BasePath, name.Name + ".dll");
            if (File.Exists(asmFilename))
            {
                var assembly = Assembly.ReflectionOnlyLoadFrom(asmFilename);
                if (packageType == null && name.FullName == ASSEMBLY_NAME)
                {
                    packageType = assembly.GetType(PACKAGE_TYPE_NAME);
                }

                return assembly;
            }
            else
            {
                // Otherwise the runtime's own probing resolves the name.
                return Assembly.ReflectionOnlyLoad(args.Name);
            }
        }

        internal String FindPackageTypeName(String filename)
        {
            Type pkgType = null;

            // search package type in assembly
            var directory = new DirectoryInfo(Path.GetDirectoryName(filename));
            ResolveEventHandler resolveFunc =
                (s, e) => OnReflectionOnlyResolve(e, directory);

            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += resolveFunc;
            try
            {
                // Relies on LoadAssembly having loaded the package library first in this fresh
                // domain; with no reflection-only assembly, First throws.
                var mainAssembly = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().First();

                // Listing types makes the runtime resolve referenced assemblies, including the one
                // that defines LocalizationPackage, through the handler.
                foreach (var type in mainAssembly.GetTypes())
                {
                    if (!type.IsAbstract && packageType != null && packageType.IsAssignableFrom(type))
                    {
                        pkgType = type;
                        break;
                    }
                }
            }
            finally
            {
                // The handler is removed even when the search throws.
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= resolveFunc;
            }

            if (pkgType == null)
                throw new LocalizationException("Класс пакета локализации не найден");
            return pkgType.FullName;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null; // live forever for now
        }

        internal void LoadAssembly(string filename)
        {
            try
            {
                // A missing file becomes a LocalizationException; other load failures pass through
                // unchanged.
                Assembly.ReflectionOnlyLoadFrom(filename);
            }
            catch (FileNotFoundException)
            {
                throw new LocalizationException("Библиотека пакета локализации не найдена");
            }
        }
    }
}
