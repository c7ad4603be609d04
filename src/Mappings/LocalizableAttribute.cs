/*
 * Markers that tell the localization mapper what to localize and which lookup key to use.
 * LocalizableAttribute makes the marked member receive the string itself.
 * LocalizableClassAttribute names a member, Field, of the marked object that receives it instead.
 */
using System;

namespace Genesis.Localization.Mappings
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface, AllowMultiple = false)]
    public class LocalizableAttribute : Attribute
    {
        /// <summary>
        /// Explicit lookup key, either a string or an int; the mapper uses it only when AutoMapping
        /// is false.
        /// </summary>
        public object Key { get; private set; }
        public bool AutoMapping { get; private set; }

        public LocalizableAttribute()
        {
            Key = null;
            AutoMapping = true;
        }

        /// <summary>
        /// Supplying a key turns automatic key building off.
        /// </summary>
        public LocalizableAttribute(object key)
        {
            Key = key;
            AutoMapping = false;
        }

        public LocalizableAttribute(object key, bool autoMapping)
        {
            Key = key;
            AutoMapping = autoMapping;
        }

        public override string ToString()
        {
            return
                string.Format("Key = '{0}', AutoMapping = {1}", Key, AutoMapping);
        }
    }

    /// <summary>
    /// Unlike the base marker, this one may be repeated, so one member can name several fields to
    /// fill.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface, AllowMultiple = true)]
    public class LocalizableClassAttribute : LocalizableAttribute
    {
        public string Field { get; private set; }

        public LocalizableClassAttribute()
        {
            // Targets "Text" by default; the base constructor leaves Key null and AutoMapping
            // true.
            Field = "Text";
        }

        public LocalizableClassAttribute(string field)
        {
            Field = field;
        }

        public LocalizableClassAttribute(string field, object key)
            : base(key)
        {
            Field = field;
        }

        public LocalizableClassAttribute(string field, object key, bool autoMapping)
            : base(key, autoMapping)
        {
            Field = field;
        }

        public override string ToString()
        {
            return
                string.Format("Key = '{0}', Field = '{1}', AutoMapping = {2}", Key, Field, AutoMapping);
        }
    }
}
