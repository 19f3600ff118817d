/*
 * Fiscal exception for transmission errors; it adds no members and keeps only the standard
 * exception constructors.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne.Wyjatki
{
    [Serializable]
    public class BladTransmisjiException:FiskalizacjaException
    {
        public BladTransmisjiException()
        {
        }

        public BladTransmisjiException(string message) : base(message)
        {
        }

        public BladTransmisjiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by the runtime when the exception is deserialized.
        /// </summary>
        public BladTransmisjiException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
