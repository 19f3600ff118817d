/*
 * Fiscal exception for an offline printer, with the four standard exception constructors and no
 * added state.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne.Wyjatki
{
    [Serializable]
    public class DrukarkaOfflineException : FiskalizacjaException
    {
        public DrukarkaOfflineException()
        {
        }

        public DrukarkaOfflineException(string message) : base(message)
        {
        }

        public DrukarkaOfflineException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Required so the serialized exception can be reconstructed.
        /// </summary>
        public DrukarkaOfflineException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }


}
