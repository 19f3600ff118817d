/*
 * An exception type derived from FiskalizacjaException that adds no members of its own. Each
 * constructor passes its arguments straight to the matching base constructor, and the
 * SerializationInfo constructor lets it be rebuilt during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Welvaza.Fiskalizacja.Wspolne.Wyjatki
{
    [Serializable]
    public class BladDanychNabywcyException : FiskalizacjaException
    {
        #region Constructors
        public BladDanychNabywcyException() { }
        public BladDanychNabywcyException(string message) : base(message) { }
        public BladDanychNabywcyException(string message,Exception innerException) : base(message, innerException) { }
        public BladDanychNabywcyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
