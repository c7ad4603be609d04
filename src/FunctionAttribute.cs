/*
 * Marks a method as a formatter function; LocalizationPackage registers it under each alias and,
 * while IncludeMethodName is true, under its own method name too.
 */
using System;
using System.Collections.Generic;

namespace Genesis.Localization
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class FunctionAttribute : Attribute
    {
        public List<String> Aliases { get; private set; }

        public Boolean IncludeMethodName { get; set; }

        public FunctionAttribute()
        {
            Aliases = new List<String>();
            IncludeMethodName = true;
        }

        /// <summary>
        /// The aliases are copied into a new list.
        /// </summary>
        public FunctionAttribute(params String[] aliases)
        {
            Aliases = new List<String>(aliases);
            IncludeMethodName = true;
        }
    }
}
