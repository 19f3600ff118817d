/*
 * Fiscal exception for a daily report that was not done; it carries only message and inner
 * exception.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne.Wyjatki
{
    [Serializable]
    public class NiewykonanyRaportDobowyException : FiskalizacjaException
    {
        public NiewykonanyRaportDobowyException()
        {
        }

        public NiewykonanyRaportDobowyException(string message) : base(message)
        {
        }

        public NiewykonanyRaportDobowyException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor forwarding to the base so message and inner exception
        /// survive.
        /// </summary>
        public NiewykonanyRaportDobowyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }


}
