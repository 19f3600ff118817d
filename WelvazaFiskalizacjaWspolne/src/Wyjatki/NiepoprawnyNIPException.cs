/*
 * An exception type derived from FiskalizacjaException that adds nothing. Its four constructors
 * forward directly to the base, and the serialization constructor restores it from
 * SerializationInfo when deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Welvaza.Fiskalizacja.Wspolne.Wyjatki
{
    [Serializable]
    public class NiepoprawnyNIPException : FiskalizacjaException
    {
        #region Constructors
        public NiepoprawnyNIPException() { }
        public NiepoprawnyNIPException(string message) : base(message) { }
        public NiepoprawnyNIPException(string message,Exception innerException) : base(message, innerException) { }
        public NiepoprawnyNIPException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
