/*
 * Empty serializable root for the VAT rate type hierarchy.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne.StawkiVAT
{
    [Serializable]
    public abstract class AbstrakcyjnaStawkaVAT
    {
    }
}
