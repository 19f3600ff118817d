/*
 * Terminal state for a device that can no longer fiscalize. It holds no device reference, and none
 * of its members moves the device to another state. It also rejects operator-attention errors.
 */
using System;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    public class BladKrytycznyStanUrzadzeniaFiskalnego : AbstrakcyjnyStanUrzadzeniaFiskalnego
    {
        public BladKrytycznyStanUrzadzeniaFiskalnego() : base(null)
        {
        }

        #region AbstrakcyjnyStanUrzadzeniaFiskalnego Members

        public override void BladObslugowy()
        {
            throw new InvalidOperationException(GetType().Name);
        }
        #endregion
    }
}
