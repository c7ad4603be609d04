using System;
using System.Runtime.Serialization;

namespace Genesis.Localization
{
    /// <summary>
    /// Thrown when no language pack is found or a pack's library is missing. It is serializable, so
    /// when thrown inside a pack's AppDomain it reaches the caller's domain as itself.
    /// </summary>
    [Serializable]
    public class LocalizationException : Exception
    {
        #region Construction

        public LocalizationException(String message)
            : base(message)
        {
        }

        public LocalizationException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected LocalizationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
