/*
 * Fiscal exception for a lack of paper; it adds no data beyond message and inner exception.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne.Wyjatki
{
    [Serializable]
    public class BrakPapieruException : FiskalizacjaException
    {
        public BrakPapieruException()
        {
        }

        public BrakPapieruException(string message) : base(message)
        {
        }

        public BrakPapieruException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt after serialization across a boundary.
        /// </summary>
        public BrakPapieruException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }


}
