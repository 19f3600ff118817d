/*
 * Idle device. It is the state that grants reservations, and from the queue it accepts only three
 * job kinds. It also allows header programming and daily reports.
 */
using System;
using System.Collections.Generic;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    class WolnyStanUrzadzeniaFiskalnego : AbstrakcyjnyStanUrzadzeniaFiskalnego
    {
        public WolnyStanUrzadzeniaFiskalnego(IUrzadzenieFiskalne urzadzenie)
            : base(urzadzenie)
        {
        }

        public override int Zarezerwuj()
        {
            // The new reserved state takes the next token in its constructor; the token is read
            // back after the state is installed.
            var stanZarezerwowany = new ZarezerwowaneStanUrzadzeniaFiskalnego(this);
            urzadzenie.Stan = stanZarezerwowany;
            return stanZarezerwowany.TokenRezerwacji;
        }

        public override void WykonajRaportDobowy()
        {
            urzadzenie.SterownikFiskalizacji.WykonajRaportDobowy();
        }

        public override void WykonajZadanie(IWykonawcaZadaniaFiskalizacji zadanie)
        {
            // Offline jobs switch the device to offline mode before they run, so the job's calls
            // meet a state that accepts a receipt; that mode reverts to free when the queue
            // drains.
            if (zadanie is ZadanieFiskalizacjiOffline)
            {
                var stanOffline = new TrybOfflineStanUrzadzeniaFiskalnego(this);
                urzadzenie.Stan = stanOffline;
                zadanie.Wykonaj(urzadzenie);
            }
            else if (zadanie is ZadanieWykonaniaRaportuDobowego)
            {
                zadanie.Wykonaj(urzadzenie);
            }
            else if (zadanie is ZadanieOtwarciaSzuflady)
            {
                zadanie.Wykonaj(urzadzenie);
            }
            else
            {
                // Any other job type is rejected; on the worker thread this ends the main loop and
                // leaves the device in the critical state.
                throw new InvalidOperationException();
            }
        }

        public override void ProgramujNaglowek(IEnumerable<string> linieNaglowka)
        {
            urzadzenie.SterownikFiskalizacji.ProgramujNaglowek(linieNaglowka);
        }

        public override void BladObslugowy()
        {
            urzadzenie.Stan = new WstrzymaneStanUrzadzeniaFiskalnego(this);
            urzadzenie.Wstrzymaj();
        }
    }
}
