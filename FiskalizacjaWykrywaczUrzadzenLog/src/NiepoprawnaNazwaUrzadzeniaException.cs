/*
 * Thrown when device settings are null, unnamed, or use a name already taken.
 */
using System;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
    public class NiepoprawnaNazwaUrzadzeniaException : Exception
    {
        public NiepoprawnaNazwaUrzadzeniaException() : base() { }
    }
}
