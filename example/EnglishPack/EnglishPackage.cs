using System;

namespace Genesis.Localization.Example
{
    /// <summary>
    /// The English language pack: a string has one form for a count of 1 and another for the rest.
    /// </summary>
    public class EnglishPackage : LocalizationPackage
    {
        protected override Object Plural(Int32 count, params Object[] forms)
        {
            return count == 1 ? forms[0] : forms[1];
        }
    }
}
