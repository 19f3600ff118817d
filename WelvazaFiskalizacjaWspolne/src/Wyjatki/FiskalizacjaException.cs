/*
 * Common base of the fiscal exceptions, so callers can catch every one with a single handler.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne.Wyjatki
{
    [Serializable]
    public class FiskalizacjaException:Exception
    {
        public FiskalizacjaException()
        {
        }

        public FiskalizacjaException(string message) : base(message)
        {
        }

        public FiskalizacjaException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Protected so only derived classes and deserialization use it; subclasses expose their
        /// own version.
        /// </summary>
        protected FiskalizacjaException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
