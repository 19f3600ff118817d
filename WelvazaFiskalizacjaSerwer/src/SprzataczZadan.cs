/*
 * Runs a thread that periodically removes finished tasks from a dictionary it shares with the
 * server, once they have been finished for longer than a set lifetime. The thread starts in the
 * constructor but blocks on a manual-reset event until Start sets it. Each pass then sweeps and
 * sleeps for half the lifetime. Stop resets the event and interrupts the thread, which ends it
 * permanently.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;
using log4net;

namespace Welvaza.Fiskalizacja.Serwer
{
    internal class SprzataczZadan
    {
        private readonly IDictionary<int, IDostawcaStanuZadaniaFiskalizacji> zadania;
        private readonly TimeSpan maksymalnyCzasZyciaZadania;
        private readonly ManualResetEvent flagaDzialaniaSprzataczaZadan =
            new ManualResetEvent(false);
        /// <summary>
        /// Half the lifetime: with ten minutes, a pass runs every five, so a task finished at
        /// minute 0 goes at the first pass after minute 10, by about minute 15.
        /// </summary>
        private readonly TimeSpan czasOczekiwania;
        private readonly Thread watekSprzatacza;
        /// <summary>
        /// Milliseconds Stop waits for the thread before interrupting it.
        /// </summary>
        private const int TIMEOUT_ZAKONCZENIA = 200;

        internal SprzataczZadan(IDictionary<int,IDostawcaStanuZadaniaFiskalizacji> zadania,
            TimeSpan maksymalnyCzasZyciaZadania)
        {
            log.Info("Tworzenie sprzątacza zadań");
            this.zadania = zadania;
            this.maksymalnyCzasZyciaZadania = maksymalnyCzasZyciaZadania;
            this.czasOczekiwania = new TimeSpan(
                maksymalnyCzasZyciaZadania.Ticks / 2);
            this.watekSprzatacza = new Thread(Run);
            this.watekSprzatacza.Start();
        }

        internal void Start()
        {
            log.Info("Uruchamianie sprzątacza zadań");
            this.flagaDzialaniaSprzataczaZadan.Set();
        }

        private void Run()
        {
            try
            {
                // WaitOne returns at once while the event is set; after Stop resets it, the thread
                // blocks here at its next check.
                while (this.flagaDzialaniaSprzataczaZadan.WaitOne())
                {
                    this.Sprzataj();
                    Thread.Sleep(this.czasOczekiwania);
                }
            }
            catch (ThreadInterruptedException exc)
            {
                // Interrupt surfaces here from Sleep or WaitOne, and leaving the loop ends the
                // thread.
                log.Warn("Przerwany wątek sprzątacza zadań", exc);
            }
        }

        private void Sprzataj()
        {
            log.Info("Sprzątanie zadań");
            List<int> kluczeDoUsuniecia = new List<int>();
            // Local time is read once, so every task in a pass is compared against the same
            // moment.
            DateTime czasTeraz = DateTime.Now;
            lock (zadania)
            {
                foreach (var pozycja in zadania)
                {
                    IDostawcaStanuZadaniaFiskalizacji zadanie = pozycja.Value;
                    // Tasks without an end time are never removed, however old they are.
                    if (zadanie.CzasZakonczenia.HasValue)
                    {
                        if (czasTeraz - zadanie.CzasZakonczenia.Value > this.maksymalnyCzasZyciaZadania)
                        {
                            kluczeDoUsuniecia.Add(pozycja.Key);
                        }
                    }
                }
                // Keys are removed after the enumeration ends, because changing a Dictionary while
                // enumerating it throws.
                foreach (int klucz in kluczeDoUsuniecia)
                {
                    this.zadania.Remove(klucz);
                }
            }
            log.DebugFormat("Usunięto {0} zadań", kluczeDoUsuniecia.Count);
        }

        internal void Stop()
        {
            log.Info("Zatrzymywanie sprzątacza zadań");
            this.flagaDzialaniaSprzataczaZadan.Reset();
            this.watekSprzatacza.Join(TIMEOUT_ZAKONCZENIA);
            this.watekSprzatacza.Interrupt();
        }

        private static readonly ILog log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);


    }
}
