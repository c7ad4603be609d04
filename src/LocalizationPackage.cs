/*
 * Base class for a localization package that lives in its own AppDomain and is used through a
 * remoting proxy. It keeps a table of strings keyed by text or by integer, read from and saved
 * back to strings.xml in DataPath, plus a table of formatter functions built from
 * [Function]-marked methods for StringFormatter. The manager calls LoadInfo, sets DataPath, then
 * calls Initialize and Load; the indexers need the table Load creates, and formatting needs the
 * functions Initialize prepares. Looking up an unknown key records it, so Save writes it out for
 * translation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Xml;

namespace Genesis.Localization
{
    public abstract class LocalizationPackage : MarshalByRefObject, ILocalizationInfo
    {
        /// <summary>
        /// Save flushes the writer after every 1000 items.
        /// </summary>
        private const int FLUSH_INTERVAL = 1000;

        protected Hashtable _hash;
        protected Hashtable _funcs;
        protected Random _rnd;

        #region Properties

        public virtual String Name
        {
            get;
            set;
        }

        public virtual String Culture
        {
            get;
            set;
        }

        public virtual Image Flag
        {
            get;
            set;
        }

        public virtual String DataPath
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the live table, so changes made through it bypass Changed.
        /// </summary>
        public Hashtable Hash
        {
            get { return _hash; }
        }

        public Int32 Count
        {
            get { return _hash.Count; }
        }

        /// <summary>
        /// Set by indexer writes and by lookups of unknown keys; cleared by Load and Save.
        /// </summary>
        public Boolean Changed
        {
            get;
            private set;
        }

        #endregion

        #region Construction

        public LocalizationPackage()
        {
            _rnd = new Random();
        }

        #endregion

        #region Methods

        [Function]
        protected virtual Object Random(params Object[] variants)
        {
            // Picks one argument with equal chance; no arguments gives null.
            if (variants.Length == 0)
                return null;

            return variants[_rnd.Next(variants.Length)];
        }

        [Function]
        protected virtual String Upper(String value)
        {
            return (value ?? "").ToUpperInvariant();
        }

        [Function]
        protected virtual String Lower(String value)
        {
            return (value ?? "").ToLowerInvariant();
        }

        [Function]
        protected virtual String UpperF(String value)
        {
            // Only the first character changes, so "hello world" becomes "Hello world"; null,
            // empty or whitespace-only input gives "".
            if (String.IsNullOrWhiteSpace(value))
                return "";
            return value[0].ToString().ToUpperInvariant() + value.Substring(1);
        }

        [Function]
        protected virtual String LowerF(String value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return "";
            return value[0].ToString().ToLowerInvariant() + value.Substring(1);
        }

        /// <summary>
        /// Each subclass supplies the plural rule; it is reachable as "P" and as "Plural", and,
        /// since lookup ignores case, as "p".
        /// </summary>
        [Function("P")]
        protected abstract Object Plural(Int32 count, params Object[] forms);

        protected virtual void OnPrepareFunctions()
        {
            // The table is rebuilt on each call, dropping anything injected earlier, and names are
            // matched without regard to case.
            _funcs = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

            // assign formatter functions
            var funcAttrType = typeof(FunctionAttribute);
            // Instance methods of the runtime type are scanned, protected ones included; inherit
            // true keeps an override of a marked method registered.
            foreach (var method in
                    GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                var funcAttrs = method.GetCustomAttributes(funcAttrType, true);
                if (funcAttrs.Length == 0)
                    continue;

                var attr = funcAttrs[0] as FunctionAttribute;
                var fd = FunctionDescriptor.FromMethod(method, this);
                foreach (var alias in attr.Aliases)
                {
                    // A name already in the table is overwritten, so the last registration under a
                    // name wins.
                    _funcs[alias] = fd;
                }
                if (attr.IncludeMethodName)
                {
                    _funcs[method.Name] = fd;
                }
            }
        }

        protected virtual IStringFormatter OnCreateFormatter()
        {
            return new StringFormatter(_funcs);
        }

        protected virtual String OnFormatString(String format, params Object[] args)
        {
            // A new formatter is made for every call because StringFormatter keeps the string
            // being parsed in fields.
            var formatter = OnCreateFormatter();
            return formatter.Format(format, args);
        }

        public virtual void Initialize()
        {
            OnPrepareFunctions();
        }

        public virtual void LoadInfo(ILocalizationInfo info)
        {
            // Copies the three values; Culture is what the manager's Unload(package) later uses to
            // find the descriptor.
            Name = info.Name;
            Culture = info.Culture;
            Flag = info.Flag;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease keeps the remoting proxy valid until the domain is unloaded.
            return null; // live forever for now
        }

        public virtual void InjectFormatterFunction(MethodInfo method,
                                                    object target,
                                                    Boolean includeMethodName = true,
                                                    params String[] aliases)
        {
            // Needs the table built by Initialize, and a later Initialize discards the functions
            // injected here.
            var fd = FunctionDescriptor.FromMethod(method, target);
            foreach (var alias in aliases)
            {
                _funcs[alias] = fd;
            }
            if (includeMethodName)
            {
                _funcs[method.Name] = fd;
            }
        }

        public virtual void InjectFormatterFunction(Delegate @delegate, params String[] aliases)
        {
            // Only the aliases are registered, not the method name. The delegate's own Target is
            // passed on, so a delegate to an instance method or a lambda can be called.
            InjectFormatterFunction(@delegate.Method, @delegate.Target, false, aliases);
        }

        public String this[String key]
        {
            get
            {
                // A missing key is added with a null value and sets Changed, so Save writes it out
                // as an empty item to be filled in.
                if (_hash.ContainsKey(key))
                {
                    return _hash[key] as String;
                }
                else
                {
                    _hash[key] = null;
                    Changed = true;
                    return null;
                }
            }
            set
            {
                _hash[key] = value;
                Changed = true;
            }
        }

        public String this[Int32 key]
        {
            get
            {
                // Integer and string keys are separate entries: this[7] and this["7"] differ, and
                // Load stores a numeric key such as "7" as the integer 7.
                if (_hash.ContainsKey(key))
                {
                    return _hash[key] as String;
                }
                else
                {
                    _hash[key] = null;
                    Changed = true;
                    return null;
                }
            }
            set
            {
                _hash[key] = value;
                Changed = true;
            }
        }

        public String this[String key, params Object[] args]
        {
            get
            {
                // The stored string serves as the format and args fill it through StringFormatter;
                // a missing key is recorded just as in the plain indexer.
                if (_hash.ContainsKey(key))
                {
                    return OnFormatString(_hash[key] as String, args);
                }
                else
                {
                    _hash[key] = null;
                    Changed = true;
                    return null;
                }
            }
        }

        public String this[Int32 key, params Object[] args]
        {
            get
            {
                if (_hash.ContainsKey(key))
                {
                    return OnFormatString(_hash[key] as String, args);
                }
                else
                {
                    _hash[key] = null;
                    Changed = true;
                    return null;
                }
            }
        }

        public String GetFormattedString(String format, params Object[] args)
        {
            if (format == null)
                throw new ArgumentNullException("format");

            return OnFormatString(format, args);
        }

        public virtual String GetResourceFilePath(String filename)
        {
            return Path.Combine(DataPath, filename);
        }

        public virtual Image GetImage(String filename)
        {
            return Image.FromFile(Path.Combine(DataPath, filename));
        }

        public virtual void Load()
        {
            // Load replaces the whole table, so unsaved changes are lost; without strings.xml the
            // table stays empty.
            _hash = new Hashtable(new KeyComparer());
            var filename = Path.Combine(DataPath, "strings.xml");
            if (File.Exists(filename))
            {
                var settings = new XmlReaderSettings
                {
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    IgnoreWhitespace = true,
                };

                using (var reader = XmlReader.Create(filename, settings))
                {
                    int index;
                    string key = null;
                    string value = null;
                    // MoveToContent stops on the root element and the first Read steps past it, so
                    // the root's attributes are never read as a key.
                    reader.MoveToContent();
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Each item's first attribute is its key, whatever it is named; an
                                // element without attributes makes GetAttribute throw.
                                key = reader.GetAttribute(0);
                                value = null;
                                break;
                            case XmlNodeType.Text:
                                // Text inside an item becomes its value; an item with no text gets
                                // "".
                                value = reader.Value;
                                break;
                            case XmlNodeType.EndElement:
                                if (key != null)
                                {
                                    // "12" is stored as the integer 12 and "title" as a string; a
                                    // repeated key keeps the last value.
                                    if (Int32.TryParse(key, out index))
                                        _hash[index] = value ?? "";
                                    else
                                        _hash[key] = value ?? "";
                                    // Clearing the key makes the root's closing tag add nothing.
                                    key = null;
                                }
                                break;
                        }
                    }
                }
            }

            Changed = false;
        }

        public virtual void Save()
        {
            if (!Changed)
                return;

            var filename = Path.Combine(DataPath, "strings.xml");
            var settings = new XmlWriterSettings
            {
                CheckCharacters = true,
                Indent = true,
            };

            // XmlWriter.Create replaces any existing file.
            using (var writer = XmlWriter.Create(filename, settings))
            {
                var writeCounter = 0;
                writer.WriteStartDocument();
                writer.WriteStartElement("Strings");
                foreach (DictionaryEntry e in _hash)
                {
                    writer.WriteStartElement("Item");
                    // Integer keys are written as digits, so Load turns them back into integers.
                    writer.WriteAttributeString("key", e.Key.ToString());
                    // A recorded missing key is saved as an empty item and reloads as "", after
                    // which lookups find it and no longer set Changed.
                    writer.WriteValue(e.Value ?? "");
                    writer.WriteEndElement();
                    if (++writeCounter == FLUSH_INTERVAL)
                    {
                        writer.Flush();
                        writeCounter = 0;
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }

            Changed = false;
        }

        #endregion

        [Serializable]
        private class KeyComparer : IEqualityComparer
        {
            /// <summary>
            /// Strings equal strings by ordinal value and integers equal integers, but a string
            /// never equals an integer, so "1" and 1 stay apart.
            /// </summary>
            bool IEqualityComparer.Equals(object x, object y)
            {
                if (x is String)
                {
                    if (y is String)
                        return Object.Equals(x, y);
                    else
                        return false;
                }
                else
                {
                    if (y is Int32)
                        return (Int32)x == (Int32)y;
                    else
                        return false;
                }
            }

            int IEqualityComparer.GetHashCode(object obj)
            {
                // Hash codes come from the key itself, which matches the equality above.
                return obj.GetHashCode();
            }
        }
    }
}
