/*
 * Base class for the device states. Each state object holds the device it belongs to and answers
 * the calls the device forwards to its current state, so what an operation means depends on which
 * state is installed. By default most operations are rejected with an InvalidOperationException
 * carrying the state's type name, and the device's wrapper methods turn that into
 * FiskalizacjaException for most calls. Subclasses override only what their state allows, and they
 * switch the device by assigning urzadzenie.Stan. A few defaults let calls through: queued jobs
 * run directly, opening the drawer and pausing go straight to the device, and an empty queue is
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;

using log4net;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    public abstract class AbstrakcyjnyStanUrzadzeniaFiskalnego : IStanUrzadzeniaFiskalnego
    {

        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Subclasses switch the device to another state by writing Stan through this reference.
        /// </summary>
        protected readonly IUrzadzenieFiskalne urzadzenie;

        /// <summary>
        /// There is no default, so every concrete state must decide how to react to an error that
        /// needs operator attention.
        /// </summary>
        public abstract void BladObslugowy();

        public AbstrakcyjnyStanUrzadzeniaFiskalnego(IUrzadzenieFiskalne urzadzenie)
        {
            this.urzadzenie = urzadzenie;
        }

        #region IStanUrzadzeniaFiskalnego Members

        public IUrzadzenieFiskalne Urzadzenie
        {
            get { return urzadzenie; }
        }

        /// <summary>
        /// -1 means no reservation was granted; the free state overrides this to hand out a real
        /// token.
        /// </summary>
        public virtual int Zarezerwuj()
        {
            return -1;
        }

        public virtual void Zwolnij(int token)
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual void FiskalizujPozycje(IElementDokumentFiskalny pozycja)
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual void RozpocznijFiskalizacje(DokumentFiskalny dokument, int idParagonu)
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual string ZwrocNazweProtokolu()
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual void AnulujFiskalizacje()
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual void StornoPozycji(IElementDokumentFiskalny pozycja)
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual void WykonajRaportDobowy()
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual void SprzedajOpakowanie(OpakowanieDokumentFiskalny opakowanie)
        {
            throw new InvalidOperationException(GetType().Name);
        }

        /// <summary>
        /// Does nothing by default; offline mode overrides this to fall back to free once the
        /// worker drains the queue.
        /// </summary>
        public virtual void PustaKolejkaZadan()
        {
        }

        /// <summary>
        /// Any job runs in a state that does not override this; the free state overrides it to
        /// filter by job type.
        /// </summary>
        public virtual void WykonajZadanie(IWykonawcaZadaniaFiskalizacji zadanie)
        {
            zadanie.Wykonaj(urzadzenie);
        }

        public virtual void ProgramujNaglowek(IEnumerable<string> linieNaglowka)
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual void ZwrocOpakowanie(OpakowanieDokumentFiskalny opakowanie)
        {
            throw new InvalidOperationException(GetType().Name);
        }

        /// <summary>
        /// Only signals the worker thread to pause; the state object is not replaced, so Wznow on
        /// this base still throws.
        /// </summary>
        public virtual void Wstrzymaj()
        {
            log.Info("Wstrzymywanie wykonania");
            urzadzenie.Wstrzymaj();
        }

        public virtual void Wznow()
        {
            throw new InvalidOperationException(GetType().Name);
        }

        public virtual void OtworzSzuflade()
        {
            urzadzenie.SterownikFiskalizacji.OtworzSzuflade();
        }

        public virtual void PrzejmijRezerwacje()
        {
            throw new InvalidOperationException(GetType().Name);
        }

        /// <summary>
        /// The device goes fatal only on an exact NieMoznaFiskalizowac; any other result keeps
        /// the state. Subclasses set their next state before calling this, so the fatal state wins.
        /// </summary>
        public virtual void BladBezobslugowy()
        {
            if (urzadzenie.SterownikFiskalizacji.SprawdzCzyMoznaFiskalizowac() ==
                WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac)
            {
                urzadzenie.Stan = new BladKrytycznyStanUrzadzeniaFiskalnego();
            }
        }

        /// <summary>
        /// Reports success without touching the printer; the paused state overrides this to reopen
        /// the port and actually probe the driver.
        /// </summary>
        public virtual WynikPrzywracaniaPoBledzie WznowPoBledzie()
        {
            return WynikPrzywracaniaPoBledzie.MoznaFiskalizowac;
        }

        public virtual void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            throw new InvalidOperationException(GetType().Name);
        }
        #endregion
    }
}
