/*
 * Drives one fiscal printer through a replaceable state object and a worker thread. Client calls
 * are forwarded to the current state, which either uses the driver or throws
 * InvalidOperationException; most forwarding methods rewrap that as FiskalizacjaException. Queued
 * jobs run on the worker, which waits on end, pause and new-job events, takes one job per wake-up
 * and passes it to the state while holding the same lock that reservation takes. States replace
 * themselves by writing Stan. Start must run before queued jobs are processed, and Stop sets an
 * event, so it has to come before Dispose closes the events.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using log4net;

using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;


namespace Welvaza.Fiskalizacja.Serwer
{
    public class UrzadzenieFiskalne : IUrzadzenieFiskalne, IDisposable
    {
        /// <summary>
        /// Milliseconds Stop waits for the worker to finish before aborting it.
        /// </summary>
        private const int TIMEOUT_ZAKONCZENIA = 3000;
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly string nazwaUrzadzenia;
        private readonly ISterownikFiskalizacji sterownikFiskalizacji;

        /// <summary>
        /// Pause and resume are auto-reset, so each Set releases one wait. A Wznow issued while the
        /// worker is not paused stays set, so the next pause passes straight through.
        /// </summary>
        private readonly EventWaitHandle flagaWstrzymania = new AutoResetEvent(false);
        private readonly EventWaitHandle flagaKontynuacji = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset so that one Set covers every queued job; only the worker clears it, after
        /// finding the queue empty.
        /// </summary>
        private readonly EventWaitHandle flagaNowegoZadania = new ManualResetEvent(false);
        private readonly EventWaitHandle flagaKonca = new AutoResetEvent(false);
        /// <summary>
        /// Positions inside flagi, looked up once so the loop's tests follow whatever order the
        /// array is built in.
        /// </summary>
        private readonly int indeksFlagiNowegoZadania;
        private readonly int indeksFlagiWstrzymania;
        private readonly int indeksFlagiKonca;
        /// <summary>
        /// WaitAny reports the lowest signalled index, so with this order an end request wins over
        /// a pause, and a pause wins over a new job.
        /// </summary>
        private readonly EventWaitHandle[] flagi;

        private readonly Queue<IWykonawcaZadaniaFiskalizacji> kolejkaZadanFiskalizacji
            = new Queue<IWykonawcaZadaniaFiskalizacji>();

        /// <summary>
        /// Guards only the job queue, not the state.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Held while a reservation is granted and while the worker runs a job, so the two cannot
        /// both switch the state away from free.
        /// </summary>
        private readonly object syncStanu = new object();

        private bool domyslne;
        private Thread watekWykonania;
        /// <summary>
        /// Current state; the state objects replace it through Stan, and the worker replaces it
        /// when it fails unexpectedly.
        /// </summary>
        private IStanUrzadzeniaFiskalnego stan;

        #region Properties

        public bool Domyslne
        {
            get { return domyslne; }
        }

        public string NazwaUrzadzenia
        {
            get { return nazwaUrzadzenia; }
        }

        public IStanUrzadzeniaFiskalnego Stan
        {
            get { return stan; }
            set { stan = value; }
        }

        public ISterownikFiskalizacji SterownikFiskalizacji
        {
            get { return sterownikFiskalizacji; }
        }

        #endregion Properties

        #region Constructors

        public UrzadzenieFiskalne(ISterownikFiskalizacji sterownikFiskalizacji, string nazwaUrzadzenia)
            : this(sterownikFiskalizacji, nazwaUrzadzenia, false)
        {
        }

        /// <summary>
        /// Driver and name are required; the device starts free, and no jobs are processed until
        /// Start creates the worker.
        /// </summary>
        public UrzadzenieFiskalne(ISterownikFiskalizacji sterownikFiskalizacji, string nazwaUrzadzenia, bool
                                                                                                             domyslne)
        {
            if (sterownikFiskalizacji == null)
            {
                throw new ArgumentNullException("sterownikFiskalizacji");
            }
    
            if (nazwaUrzadzenia == null)
            {
                throw new ArgumentNullException("nazwaUrzadzenia");
            }

            this.domyslne = domyslne;
            this.sterownikFiskalizacji = sterownikFiskalizacji;
            this.flagi = new EventWaitHandle[] { flagaKonca, flagaWstrzymania, flagaNowegoZadania };
            this.indeksFlagiKonca = Array.IndexOf(flagi, flagaKonca);
            this.indeksFlagiNowegoZadania = Array.IndexOf(flagi, flagaNowegoZadania);
            this.indeksFlagiWstrzymania = Array.IndexOf(flagi, flagaWstrzymania);
            this.nazwaUrzadzenia = nazwaUrzadzenia;
            this.stan = new WolnyStanUrzadzeniaFiskalnego(this);
        }

        #endregion Constructors

        #region Public Methods

        public void Start()
        {
            watekWykonania = new Thread(GlownaPetla);
            // For a device named Kasa1 the thread is named WatekPracyUrzadzenia:Kasa1; an empty
            // name leaves nothing after the colon.
            watekWykonania.Name = string.Format("WatekPracyUrzadzenia:{0}", string.IsNullOrEmpty(nazwaUrzadzenia) ?
                                                                                string.Empty : nazwaUrzadzenia);
            watekWykonania.Start();
        }

        public void Stop()
        {
            log.Debug("Zatrzymywanie urządzenia");
            // This ends a worker that is waiting in WaitAny; a paused worker waits only on the
            // resume flag, so it is aborted once the timeout expires.
            flagaKonca.Set();
            if (!watekWykonania.Join(TIMEOUT_ZAKONCZENIA))
            {
                watekWykonania.Abort();
            }
            log.Debug("Zwalnianie sterownika");
            // The driver is disposed whether the worker ended by itself or was aborted.
            sterownikFiskalizacji.Dispose();
        }

        #endregion Public Methods

        #region Private methods

        private void GlownaPetla()
        {
            try
            {
                while (true)
                {
                    // While the new-job flag stays set this returns at once, so the loop keeps
                    // draining the queue.
                    int indeks = WaitHandle.WaitAny(flagi);
                    if (indeks == indeksFlagiNowegoZadania)
                    {
                        if (!KolejkaPusta())
                        {
                            log.Debug("Wykonywanie zadania");
                            IWykonawcaZadaniaFiskalizacji zadanie = PobierzZadanieZKolejki();
                            // One job per wake-up. The still-set flag brings the loop straight
                            // back for the next one. A queue cleared since the check gives null.
                            if (zadanie != null)
                            {
                                lock (syncStanu)
                                {
                                    // The state may replace itself during the job, and the next
                                    // job then runs against the new state.
                                    stan.WykonajZadanie(zadanie);
                                }
                            }
                        }
                        else
                        {
                            log.Debug("Zakończono wykonywanie zadań");
                            // Lets offline mode fall back to free; the flag is then cleared, so
                            // the loop sleeps until another job is added.
                            stan.PustaKolejkaZadan();
                            flagaNowegoZadania.Reset();
                        }
                        continue;
                    }
                    if (indeks == indeksFlagiWstrzymania)
                    {
                        log.Info("Wstrzymany");
                        // Only a Wznow releases this wait; end and new-job signals stay pending
                        // until then.
                        flagaKontynuacji.WaitOne();
                        log.Info("Kontynuowanie");
                        continue;
                    }
                    if (indeks == indeksFlagiKonca)
                    {
                        break;
                    }
                }
            }
            catch (ThreadAbortException e)
            {
                log.Warn("Wątek urządzenia został przerwany", e);
            }
            catch (Exception e)
            {
                log.Error("Niespodziewane zakończenie wątka urządzenia fiskalnego", e);
                // Any other exception ends the worker for good and leaves the critical state in
                // place, which rejects most later calls.
                stan = new BladKrytycznyStanUrzadzeniaFiskalnego();
            }
        }

        private void UruchomPonownieWatekWykonania()
        {
        }

        /// <summary>
        /// Only InvalidOperationException, which is how a state refuses an operation, is converted;
        /// other exceptions from the driver reach the caller unchanged. The overload below does the
        /// same for parameterless actions.
        /// </summary>
        private void Wykonaj(AkcjaWithParam akcja, DokumentFiskalny dokument, int idParagonu)
        {
            try
            {
                akcja(dokument, idParagonu);
            }
            catch (InvalidOperationException ex)
            {
                throw new FiskalizacjaException("Nie udało się wykonać akcji", ex);
            }
        }

        private void Wykonaj(Akcja akcja)
        {
            try
            {
                akcja();
            }
            catch (InvalidOperationException ex)
            {
                throw new FiskalizacjaException("Nie udało się wykonać akcji", ex);
            }
        }

        #endregion Private methods

        #region IUrzadzenieFiskalne Members

        /// <summary>
        /// Reservation holds syncStanu, so it cannot interleave with a job the worker is running;
        /// any state other than free returns -1.
        /// </summary>
        public int Zarezerwuj()
        {
            try
            {
                lock (syncStanu)
                {
                    return stan.Zarezerwuj();
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new FiskalizacjaException("Nie udało się wykonać akcji", ex);
            }
        }

        public void Zwolnij(int token)
        {
            // The anonymous delegate reads stan when it runs, so whichever state is current at
            // that moment answers.
            Wykonaj(delegate { stan.Zwolnij(token); });
        }

        public void FiskalizujPozycje(IElementDokumentFiskalny pozycja)
        {
            Wykonaj(delegate { stan.FiskalizujPozycje(pozycja); });
        }

        private IWykonawcaZadaniaFiskalizacji PobierzZadanieZKolejki()
        {
            IWykonawcaZadaniaFiskalizacji zadanie;
            lock (syncRoot)
            {
                zadanie = kolejkaZadanFiskalizacji.Count > 0 ? kolejkaZadanFiskalizacji.Dequeue() : null;
            }
            return zadanie;
        }

        private bool KolejkaPusta()
        {
            int licznik = 0;
            lock (syncRoot)
            {
                licznik = kolejkaZadanFiskalizacji.Count;
            }
            return licznik == 0;
        }

        public void RozpocznijFiskalizacje(DokumentFiskalny dokument, int idParagonu)
        {
            // The method group binds to the state that is current when the delegate is built, just
            // before Wykonaj runs it.
            Wykonaj(stan.RozpocznijFiskalizacje, dokument, idParagonu);
        }

        public void DodajZadanieDoKolejki(IZadanieFiskalizacji zadanie)
        {
            log.DebugFormat("Dodawanie do kolejki zadania {0}", zadanie);
            lock (syncRoot)
            {
                // The flag is set after the lock is released.
                kolejkaZadanFiskalizacji.Enqueue(zadanie);
            }
            // If the worker is busy, the flag is already set, and it stays set until the queue is
            // drained.
            flagaNowegoZadania.Set();
        }

        public void AnulujFiskalizacje()
        {
            Wykonaj(stan.AnulujFiskalizacje);
        }

        public void StornoPozycji(IElementDokumentFiskalny pozycja)
        {
            Wykonaj(delegate { stan.StornoPozycji(pozycja); });
        }

        public void WykonajRaportDobowy()
        {
            Wykonaj(stan.WykonajRaportDobowy);
        }

        public void SprzedajOpakowanie(OpakowanieDokumentFiskalny opakowanie)
        {
            log.InfoFormat("Sprzedawanie opakowania {0}", opakowanie);
            Wykonaj(delegate { stan.SprzedajOpakowanie(opakowanie); });
        }

        /// <summary>
        /// Leaves the new-job flag alone; the worker then finds the queue empty and runs the
        /// empty-queue hook.
        /// </summary>
        public void WyczyscKolejkeZadan()
        {
            lock (syncRoot)
            {
                kolejkaZadanFiskalizacji.Clear();
            }
        }

        public void ProgramujNaglowek(IEnumerable<string> linieNaglowka)
        {
            Wykonaj(delegate() { stan.ProgramujNaglowek(linieNaglowka); });
        }

        public void ZwrocOpakowanie(OpakowanieDokumentFiskalny opakowanie)
        {
            Wykonaj(delegate { stan.ZwrocOpakowanie(opakowanie); });
        }

        public void Wstrzymaj()
        {
            // Takes effect only when the worker next waits; a job that is already running finishes
            // first.
            flagaWstrzymania.Set();
        }

        public void Wznow()
        {
            flagaKontynuacji.Set();
        }

        /// <summary>
        /// Ustawia flagę nowego zadania, budząc wątek wykonania.
        /// </summary>
        public void SymulujPojawienieSieZadania()
        {
            // With an empty queue, this makes the worker call PustaKolejkaZadan on the current
            // state.
            flagaNowegoZadania.Set();
        }

        public void OtworzSzuflade()
        {
            Wykonaj(stan.OtworzSzuflade);
        }

        public void PrzejmijRezerwacje()
        {
            // This call and the error calls below go to the state without Wykonaj, so a refusal
            // reaches the caller as InvalidOperationException.
            stan.PrzejmijRezerwacje();
        }

        public void BladObslugowy()
        {
            stan.BladObslugowy();
        }

        public void BladBezobslugowy()
        {
            stan.BladBezobslugowy();
        }

        public WynikPrzywracaniaPoBledzie WznowPoBledzie()
        {
            return stan.WznowPoBledzie();
        }

        public string ZwrocNazweProtokolu()
        {
            // Asks the driver directly and bypasses the state, so the answer does not depend on
            // which state is installed.
            return sterownikFiskalizacji.ZwrocNazweProtokolu();
        }

        /// <summary>
        /// Closes the events only; Stop is what disposes the driver.
        /// </summary>
        public void Dispose()
        {
            // Zamknięcie wszystkich flag
            flagaWstrzymania.Close();
            flagaNowegoZadania.Close();
            flagaKontynuacji.Close();
            flagaKonca.Close();
        }

        public void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            try
            {
                // Same conversion as Wykonaj, written inline.
                stan.ZakonczFiskalizacje(idParagonu, wplaconaKwota, nrIdNabywcy);
            }
            catch (InvalidOperationException ex)
            {
                throw new FiskalizacjaException("Nie udało się wykonać akcji", ex);
            }
        }

        public bool TestujUrzadzenie()
        {
            // Also bypasses the state.
            return sterownikFiskalizacji.TestujPolaczenie();
        }

        #endregion IUrzadzenieFiskalne Members
    }
}
