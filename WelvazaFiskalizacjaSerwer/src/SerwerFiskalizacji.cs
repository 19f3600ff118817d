/*
 * Exposes a set of named fiscal devices to remote clients as one long-lived object, turning most
 * operations into tasks that a device runs. A client reserves a device and gets a token, starts an
 * online task with that token, sends items to it by task id, then ends the task and releases the
 * device. Offline receipts, daily reports and header programming skip the reservation and are
 * queued straight on a device. Every registered task sits in one dictionary keyed by its id, which
 * is shared with a sweeper that drops finished tasks; both sides lock on that dictionary itself.
 * Start must be called before devices or the sweeper do any work.
 */
using System;
using System.Collections.Generic;
using Welvaza.Fiskalizacja.Wspolne;
using System.Reflection;
using System.Security.Permissions;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;
using log4net;
using Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego;
using System.Runtime.Remoting.Lifetime;


namespace Welvaza.Fiskalizacja.Serwer
{
    public class SerwerFiskalizacji : MarshalByRefObject,ISerwerFiskalizacji
    {
		/// <summary>
		/// Shortest offline overload: passes -1 as the receipt id, then the chain below adds 0.0M
		/// as the paid amount and a null document.
		/// </summary>
		public int FiskalizujOffline(
			IEnumerable<PozycjaOfflineDokumentuFiskalnego> listaPozycji,
			string nazwaUrzadzenia, string nazwaStanowiska)
		{
			return this.FiskalizujOffline(listaPozycji, nazwaUrzadzenia, 
				nazwaStanowiska, -1);
		}

		/// <summary>
		/// Keyed by device name; it is replaced as a whole by AktualizujUstawieniaUrzadzen, so
		/// every lookup goes through this field.
		/// </summary>
		private IDictionary<string, UrzadzenieFiskalne> urzadzeniaFiskalne;
        /// <summary>
        /// Used whenever a caller passes a null or empty device name; it stays null when no device
        /// is flagged Domyslne.
        /// </summary>
        private UrzadzenieFiskalne urzadzenieDomyslne;
        private SprzataczZadan sprzataczZadan;
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Ten minutes: a finished task stays queryable this long before the sweeper may remove it.
        /// </summary>
        private static readonly TimeSpan maksymalnyCzasZyciaZadania = 
            new TimeSpan(0, 10, 0);
        /// <summary>
        /// Task id to task, for online, offline, report and header tasks alike; the sweeper gets
        /// this same instance, so every access locks on it.
        /// </summary>
        private IDictionary<int, IDostawcaStanuZadaniaFiskalizacji> zadaniaFiskalizacji =
            new Dictionary<int, IDostawcaStanuZadaniaFiskalizacji>();
        /// <summary>
        /// Reservation token to station and device; guarded by locking on the dictionary itself.
        /// </summary>
        private IDictionary<int, InformacjeORezerwacji> rezerwacjeUrzadzen =
            new Dictionary<int,InformacjeORezerwacji>();

        /// <summary>
        /// The default device is resolved once here; the sweeper's thread starts at once but does
        /// no sweeping until Start.
        /// </summary>
        public SerwerFiskalizacji(IDictionary<string, UrzadzenieFiskalne> urzadzeniaFiskalne)
        {
            if (urzadzeniaFiskalne == null)
            {
                throw new ArgumentNullException("urzadzeniaFiskalne");
            }
            this.urzadzeniaFiskalne = urzadzeniaFiskalne;
            this.urzadzenieDomyslne = ZwrocUrzadzenieDomyslne(urzadzeniaFiskalne.Values);
            this.sprzataczZadan = new SprzataczZadan(this.zadaniaFiskalizacji, 
                maksymalnyCzasZyciaZadania);
        }

        /// <summary>
        /// Returns the first device flagged Domyslne in the collection's enumeration order, or null
        /// when none is; if several are flagged, only that first one is used.
        /// </summary>
        private UrzadzenieFiskalne ZwrocUrzadzenieDomyslne(
            ICollection<UrzadzenieFiskalne> urzadzenia)
        {
            foreach (var urzadzenie in urzadzenia)
            {
                if (urzadzenie.Domyslne)
                {
                    return urzadzenie;
                }
            }
            return null;
        }

        /// <summary>
        /// A null or empty name maps to the default device, which may itself be null, so callers
        /// must handle a null result.
        /// </summary>
        private UrzadzenieFiskalne ZwrocUrzadzenie(string nazwaUrzadzenia)
        {
            if (string.IsNullOrEmpty(nazwaUrzadzenia))
            {
                return this.urzadzenieDomyslne;
            }
            if (nazwaUrzadzenia == null)
            {
                throw new ArgumentNullException("nazwaUrzadzenia");
            }
            // A non-empty name that is not a key throws instead of falling back to the default.
            if (!this.urzadzeniaFiskalne.ContainsKey(nazwaUrzadzenia))
            {
                throw new ArgumentException("nazwaUrzadzenia");
            }
            return this.urzadzeniaFiskalne[nazwaUrzadzenia];
        }

        /// <summary>
        /// Unknown ids, including ids the sweeper has already removed, report Nieznany rather than
        /// throwing.
        /// </summary>
        public StanFiskalizacjiClass SprawdzStanZadania(int idZadania)
        {
            lock (this.zadaniaFiskalizacji)
            {
                if (this.zadaniaFiskalizacji.ContainsKey(idZadania))
                {
                    return this.zadaniaFiskalizacji[idZadania].StanFiskalizacji;
                }
                return StanFiskalizacjiClass.Nieznany;
            }
        }

        /// <summary>
        /// Returns -1 when no device resolves or the device refuses the reservation; any other
        /// value is a token used by the calls that follow.
        /// </summary>
        public int ZarezerwujUrzadzenie(string nazwaUrzadzenia, string nazwaStanowiska)
        {
            log.InfoFormat("Rezerwowanie urzadzenia {0} przez {1}", nazwaUrzadzenia,
                nazwaStanowiska);
            UrzadzenieFiskalne urzadzenie = ZwrocUrzadzenie(nazwaUrzadzenia);
            int tokenRezerwacji = urzadzenie != null ?
                urzadzenie.Zarezerwuj() : -1;
            if (tokenRezerwacji != -1)
            {
                lock (this.rezerwacjeUrzadzen)
                {
                    // Stored by indexer, so a token the device hands out again replaces the
                    // earlier entry rather than throwing.
                    this.rezerwacjeUrzadzen[tokenRezerwacji] =
                        new InformacjeORezerwacji(nazwaStanowiska, urzadzenie);
                }
            }
            return tokenRezerwacji;

        }

        /// <summary>
        /// The id must belong to a task started by RozpocznijFiskalizacje; an unknown id throws
        /// ArgumentException.
        /// </summary>
        public void FiskalizujPozycje(IElementDokumentFiskalny pozycja, int idZadania)
        {
            log.Info("Fiskalizowanie pozycji");
            log.Debug(pozycja);
            if (pozycja == null)
            {
                throw new ArgumentNullException("pozycja");
            }
            // The cast requires an online task; an id from an offline, report or header task
            // throws InvalidCastException here.
            IDostawcaStanuZadaniaFiskalizacji zadanie = 
                this.ZwrocZadanieFiskalizacji(idZadania);
            ((ZadanieFiskalizacjiOnline)zadanie).FiskalizujPozycje(pozycja);
        }

        /// <summary>
        /// Unlike SprawdzStanZadania, an unknown id throws here, so every operation on an existing
        /// task fails fast for ids the sweeper has removed.
        /// </summary>
        private IDostawcaStanuZadaniaFiskalizacji ZwrocZadanieFiskalizacji(int idZadania)
        {
            lock (this.zadaniaFiskalizacji)
            {
                if (!this.zadaniaFiskalizacji.ContainsKey(idZadania))
                {
                    throw new ArgumentException("idZadania");
                }
                return this.zadaniaFiskalizacji[idZadania];
            }
        }

        /// <summary>
        /// An unknown token throws ArgumentException before the device is touched.
        /// </summary>
        public void ZwolnijUrzadzenie(int tokenRezerwacji)
        {
            log.Info("Zwalnianie urządzenia");
            // The device is released first; the token is dropped only if Zwolnij returns without
            // throwing.
            this.ZwrocRezerwacje(tokenRezerwacji).Urzadzenie.Zwolnij(tokenRezerwacji);
            lock (this.rezerwacjeUrzadzen)
            {
                this.rezerwacjeUrzadzen.Remove(tokenRezerwacji);
            }
        }

        /// <summary>
        /// Starts an online task without a prepared document.
        /// </summary>
        public int RozpocznijFiskalizacje(int tokenRezerwacji, int idParagonu)
        {
            return this.RozpocznijFiskalizacje(tokenRezerwacji, idParagonu,
                null);
        }

        /// <summary>
        /// The token must come from ZarezerwujUrzadzenie or PrzejmijRezerwacje and still be held;
        /// the task takes the reserved device and the station name recorded with that token.
        /// </summary>
        public int RozpocznijFiskalizacje(int tokenRezerwacji, int idParagonu,
            DokumentFiskalny dok)
        {
            log.Info("Rozpoczynanie fiskalizacji");
            InformacjeORezerwacji info = this.ZwrocRezerwacje(tokenRezerwacji);
            UrzadzenieFiskalne urzadzenie = info.Urzadzenie;
            string nazwaStanowiska = info.NazwaStanowiska;
            ZadanieFiskalizacjiOnline zadanie = new ZadanieFiskalizacjiOnline(urzadzenie, nazwaStanowiska, idParagonu, dok);
            // The task is registered before it starts, so its id is known to SprawdzStanZadania
            // while it runs.
            lock (this.zadaniaFiskalizacji)
            {
                this.zadaniaFiskalizacji[zadanie.IdZadania] = zadanie;
            }
            zadanie.RozpocznijFiskalizacje();
            return zadanie.IdZadania;
        }

        /// <summary>
        /// Throws ArgumentException for a token that was never issued, was released, or was cleared
        /// by AktualizujUstawieniaUrzadzen.
        /// </summary>
        private InformacjeORezerwacji ZwrocRezerwacje(int tokenRezerwacji)
        {
            lock (this.rezerwacjeUrzadzen)
            {
                if (!this.rezerwacjeUrzadzen.ContainsKey(tokenRezerwacji))
                {
                    throw new ArgumentException("tokenRezerwacji");
                }
                return this.rezerwacjeUrzadzen[tokenRezerwacji];
            }
        }

        /// <summary>
        /// Ends the task with receipt id -1, paid amount 0.0M and no buyer id, through the overload
        /// chain.
        /// </summary>
        public void ZakonczFiskalizacje(int idZadania)
        {
            this.ZakonczFiskalizacje(idZadania, -1);
        }

        /// <summary>
        /// The task is registered before it is queued, so its id is known before the device can
        /// work on it.
        /// </summary>
        private void DodajZadanieFiskalizacji(IZadanieFiskalizacji zadanie, UrzadzenieFiskalne urzadzenie)
        {
            lock (this.zadaniaFiskalizacji)
            {
                this.zadaniaFiskalizacji[zadanie.IdZadania] = zadanie;
            }
            urzadzenie.DodajZadanieDoKolejki(zadanie);
        }

        /// <summary>
        /// Devices are started before the sweeper's flag is set.
        /// </summary>
        public void Start()
        {
            log.Info("Start");
            foreach (var urzadzenie in this.urzadzeniaFiskalne.Values)
            {
                urzadzenie.Start();
            }
            this.sprzataczZadan.Start();
        }

		/// <summary>
		/// Stops every device, then the sweeper; the sweeper's thread ends for good, so a later
		/// Start on the same sweeper does not revive it.
		/// </summary>
		public void Stop()
		{
			log.Info("Stop");
			foreach (var urzadzenie in urzadzeniaFiskalne.Values)
			{
				urzadzenie.Stop();
			}
			sprzataczZadan.Stop();
		}

		/// <summary>
		/// Same preconditions as FiskalizujPozycje: the id must name a registered online task.
		/// </summary>
		public void StornoPozycji(IElementDokumentFiskalny pozycjaDokumentuFiskalnego,
            int idZadaniaOnline)
        {
            log.Info("Storno pozycji");
            log.Debug(pozycjaDokumentuFiskalnego);
            if (pozycjaDokumentuFiskalnego == null)
            {
                throw new ArgumentNullException("pozycjaDokumentuFiskalnego");
            }
            (ZwrocZadanieFiskalizacji(idZadaniaOnline)as ZadanieFiskalizacjiOnline).StornoPozycji(pozycjaDokumentuFiskalnego);
        }

        /// <summary>
        /// Builds a snapshot under the lock; finished tasks are included until the sweeper removes
        /// them.
        /// </summary>
        public IList<ZadanieFiskalizacjiInfo> PobierzInformacjeOZadaniachFiskalizacji()
        {
            log.Info("Pobieranie informacji o zadaniach fiskalizacji");
            IList<ZadanieFiskalizacjiInfo> infos = new List<ZadanieFiskalizacjiInfo>();
            lock(this.zadaniaFiskalizacji)
            {
                foreach(IDostawcaStanuZadaniaFiskalizacji zadanie in this.zadaniaFiskalizacji.Values)
                {
                    ZadanieFiskalizacjiInfo info = new ZadanieFiskalizacjiInfo();
                    info.IdZadania = zadanie.IdZadania;
                    info.StanFiskalizacji = zadanie.StanFiskalizacji;
                    info.NazwaDrukarki = zadanie.NazwaUrzadzenia;
                    info.NazwaStanowiska = zadanie.NazwaStanowiska;
                    infos.Add(info);
                }
            }
            return infos;
        }

        /// <summary>
        /// Overrides the .NET Remoting lifetime lease; the link demand limits direct callers to
        /// code holding the Infrastructure permission.
        /// </summary>
        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand,
            Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting infrastructure never expires this server object.
            return null;
        }

        /// <summary>
        /// A task id is returned even when no device resolves; that task is never registered, so
        /// SprawdzStanZadania reports Nieznany for it.
        /// </summary>
        public int WykonajRaportDobowy(string nazwaUrzadzenia, string nazwaStanowiska)
        {
            log.Info("Wykonywanie raportu dobowego");
            UrzadzenieFiskalne urzadzenie = this.ZwrocUrzadzenie(nazwaUrzadzenia);
            ZadanieWykonaniaRaportuDobowego zadanie = new
                ZadanieWykonaniaRaportuDobowego(nazwaStanowiska);
            if (urzadzenie != null)
            {
                // A paused device runs the report at once on the caller's thread, bypassing its
                // queue; otherwise the report waits in the queue.
                if (urzadzenie.Stan is WstrzymaneStanUrzadzeniaFiskalnego)
                {
                    lock (this.zadaniaFiskalizacji)
                    {
                        this.zadaniaFiskalizacji[zadanie.IdZadania] = zadanie;
                    }
                    zadanie.Wykonaj(urzadzenie);
                }
                else
                {
                    DodajZadanieFiskalizacji(zadanie, urzadzenie);
                }
            }
            return zadanie.IdZadania;
        }

        /// <summary>
        /// Null header lines throw; when no device resolves, nothing is queued and the call returns
        /// silently.
        /// </summary>
        public void ProgramujNaglowek(string nazwaUrzadzenia, IEnumerable<string> linieNaglowka, 
            string nazwaStanowiska)
        {
            log.Info("Programowanie nagłówka");
            if (linieNaglowka == null)
            {
                throw new ArgumentNullException("linieNaglowka");
            }
            UrzadzenieFiskalne urzadzenie = this.ZwrocUrzadzenie(nazwaUrzadzenia);
            if (urzadzenie != null)
            {
                ZadanieProgramowaniaNaglowka zadanie = new
                    ZadanieProgramowaniaNaglowka(linieNaglowka, nazwaStanowiska);
                DodajZadanieFiskalizacji(zadanie, urzadzenie);
            }
        }

        /// <summary>
        /// Takes a whole new device dictionary and re-resolves the default device from it.
        /// </summary>
        public void AktualizujUstawieniaUrzadzen(IDictionary<string, UrzadzenieFiskalne> slownikUrzadzen)
        {
            if (slownikUrzadzen == null)
            {
                throw new ArgumentNullException("slownikUrzadzen");
            }
            // All known tasks and reservations are discarded, so earlier ids and tokens become
            // unknown. The dictionaries are cleared, not replaced, so their locks stay the same;
            // Stop ended the old sweeper's thread, so a new sweeper takes over.
            lock (this.zadaniaFiskalizacji)
            {
                this.zadaniaFiskalizacji.Clear();
            }
            lock (this.rezerwacjeUrzadzen)
            {
                this.rezerwacjeUrzadzen.Clear();
            }
            this.sprzataczZadan = new SprzataczZadan(this.zadaniaFiskalizacji,
                maksymalnyCzasZyciaZadania);
            // The old devices are not stopped here, and the new sweeper waits for Start before it
            // sweeps.
            this.urzadzeniaFiskalne = slownikUrzadzen;
            this.urzadzenieDomyslne = ZwrocUrzadzenieDomyslne(slownikUrzadzen.Values);
        }

        /// <summary>
        /// The id must name a registered online task.
        /// </summary>
        public void AnulujFiskalizacje(int idZadania)
        {
            log.Info("Anulowanie fiskalizacji online");
            (this.ZwrocZadanieFiskalizacji(idZadania) as 
                ZadanieFiskalizacjiOnline).AnulujFiskalizacje();
        }

        /// <summary>
        /// The drawer task is queued without being registered, so it has no id to query; nothing
        /// happens when no device resolves.
        /// </summary>
        public void OtworzSzuflade(string nazwaUrzadzenia)
        {
            log.InfoFormat("Otwieranie szuflady urządzenia {0}", nazwaUrzadzenia);
            UrzadzenieFiskalne urzadzenie = this.ZwrocUrzadzenie(nazwaUrzadzenia);
            if (urzadzenie != null)
            {
                ZadanieOtwarciaSzuflady zadanie = new ZadanieOtwarciaSzuflady();
                urzadzenie.DodajZadanieDoKolejki(zadanie);
            }
        }

        /// <summary>
        /// Returns the existing token that this station holds on the resolved device, or -1 when
        /// none matches or no device resolves.
        /// </summary>
        public int PrzejmijRezerwacje(string nazwaUrzadzenia, string nazwaStanowiska)
        {
            UrzadzenieFiskalne urzadzenie = this.ZwrocUrzadzenie(nazwaUrzadzenia);
            if (urzadzenie != null)
            {
                try
                {
                    lock (this.rezerwacjeUrzadzen)
                    {
                        // The first entry matching both station and device wins; its token is
                        // returned unchanged after the device takes the reservation over.
                        foreach (KeyValuePair<int, InformacjeORezerwacji> pozycja
                            in this.rezerwacjeUrzadzen)
                        {
                            InformacjeORezerwacji info = pozycja.Value;
                            if (info.NazwaStanowiska == nazwaStanowiska &&
                                info.Urzadzenie == urzadzenie)
                            {
                                urzadzenie.PrzejmijRezerwacje();
                                return pozycja.Key;
                            }
                        }
                    }
                }
                catch (InvalidOperationException exc)
                {
                    // An InvalidOperationException from inside the search or from the device is
                    // logged and turned into -1.
                    log.Error("Nieudane przejęcie rezerwacji", exc);
                    return -1;
                }
            }
            return -1;
        }

        public bool PrzywrocPoBledzie(string nazwaUrzadzenia, string nazwaStanowiska)
        {
            // True whenever the MoznaFiskalizowac bit is set, regardless of any other
            // bits in the result.
            return (PrzywrocPoBledzieEnum(nazwaUrzadzenia, nazwaStanowiska) &
                WynikPrzywracaniaPoBledzie.MoznaFiskalizowac) ==
                WynikPrzywracaniaPoBledzie.MoznaFiskalizowac;
        }

        /// <summary>
        /// Always true; answers as soon as the remote object is reachable.
        /// </summary>
        public bool TestujSerwer()
        {
            return true;
        }

        /// <summary>
        /// Unlike ZwrocUrzadzenie this never throws: an unknown name, or no default device for an
        /// empty name, gives false.
        /// </summary>
        public bool TestujUrzadzenie(string nazwaUrzadzenia)
        {
            if ((string.IsNullOrEmpty(nazwaUrzadzenia)) && (this.urzadzenieDomyslne != null)
                && this.urzadzenieDomyslne.TestujUrzadzenie())
            {
                return true;
            }
            // An empty name whose default test failed still reaches here and is looked up as the
            // key "", which normally gives false.
            if (nazwaUrzadzenia != null && this.urzadzeniaFiskalne.ContainsKey(nazwaUrzadzenia))
            {
                return this.urzadzeniaFiskalne[nazwaUrzadzenia].TestujUrzadzenie();
            }
            return false;
        }

		/// <summary>
		/// Adds 0.0M as the paid amount.
		/// </summary>
		public int FiskalizujOffline(
                    IEnumerable<PozycjaOfflineDokumentuFiskalnego> listaPozycji,
                    string nazwaUrzadzenia, string nazwaStanowiska, int idParagonu)
        {
            return this.FiskalizujOffline(listaPozycji, nazwaUrzadzenia, nazwaStanowiska,
                idParagonu, 0.0M); 
        }

        /// <summary>
        /// Adds a null document.
        /// </summary>
        public int FiskalizujOffline(
            IEnumerable<PozycjaOfflineDokumentuFiskalnego> listaPozycji,
            string nazwaUrzadzenia, string nazwaStanowiska, int idParagonu,
            decimal wplaconaKwota)
        {
            return this.FiskalizujOffline(listaPozycji, nazwaUrzadzenia, nazwaStanowiska,
                idParagonu, wplaconaKwota, null);
        }

        /// <summary>
        /// Adds 0.0M as the paid amount.
        /// </summary>
        public void ZakonczFiskalizacje(int idZadania, int idParagonu)
        {
            this.ZakonczFiskalizacje(idZadania, idParagonu, 0.0M);
        }
        
        /// <summary>
        /// Adds a null buyer id.
        /// </summary>
        public void ZakonczFiskalizacje(int idZadania, int idParagonu, decimal wplaconaKwota)
        {
            this.ZakonczFiskalizacje(idZadania, idParagonu, wplaconaKwota,
                null);
        }

        /// <summary>
        /// Null items throw; a null or empty device name uses the default device, and when that is
        /// null the id is returned without the task being registered or queued.
        /// </summary>
        public int FiskalizujOffline(
            IEnumerable<PozycjaOfflineDokumentuFiskalnego> listaPozycji,
            string nazwaUrzadzenia, string nazwaStanowiska, int idParagonu, 
            decimal wplaconaKwota, DokumentFiskalny dokument)
        {
            log.Info("Fiskalizowanie offline");
            if (listaPozycji == null)
            {
                throw new ArgumentNullException("listaPozycji");
            }
            UrzadzenieFiskalne urzadzenie = this.ZwrocUrzadzenie(nazwaUrzadzenia);
            ZadanieFiskalizacjiOffline zadanie =
                new ZadanieFiskalizacjiOffline(listaPozycji, nazwaStanowiska, idParagonu,
                    wplaconaKwota, dokument);
            if (urzadzenie != null)
            {
                this.DodajZadanieFiskalizacji(zadanie, urzadzenie);
            }
            
            return zadanie.IdZadania;
        }

        /// <summary>
        /// The id must name a registered online task; the receipt id, paid amount and buyer id are
        /// passed to the task unchanged.
        /// </summary>
        public void ZakonczFiskalizacje(int idZadania, int idParagonu,
            decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            log.Info("Kończenie fiskalizacji");
            (this.ZwrocZadanieFiskalizacji(idZadania) as 
                ZadanieFiskalizacjiOnline).ZakonczFiskalizacje(idParagonu, wplaconaKwota,
                nrIdNabywcy);      
        }

        /// <summary>
        /// Resumes the resolved device after an error; an unknown non-empty name throws
        /// ArgumentException.
        /// </summary>
        public WynikPrzywracaniaPoBledzie PrzywrocPoBledzieEnum(string nazwaUrzadzenia,
            string nazwaStanowiska)
        {
            log.Info("Przywracanie po błędzie");
            UrzadzenieFiskalne urzadzenie = this.ZwrocUrzadzenie(nazwaUrzadzenia);
            // NieMoznaFiskalizowac is returned when there is no device to resume.
            WynikPrzywracaniaPoBledzie wynik = WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac;
            if (urzadzenie != null)
            {
                wynik = urzadzenie.WznowPoBledzie();
                log.DebugFormat("Wynik przywracania po błędzie: {0}", wynik);
            }
            return wynik;
        }

        /// <summary>
        /// Returns an empty string when no device resolves; an unknown non-empty name throws
        /// ArgumentException.
        /// </summary>
        public string ZwrocNazweProtokolu(string nazwaUrzadzenia)
        {
            UrzadzenieFiskalne urzadzenie = this.ZwrocUrzadzenie(nazwaUrzadzenia);
            if (urzadzenie == null)
            {
                return "";
            }
            return urzadzenie.ZwrocNazweProtokolu();
        }

        /// <summary>
        /// For each device, Wznow is called first and SymulujPojawienieSieZadania second.
        /// </summary>
        public void WznowPetleUrzadzen()
        {
            foreach (UrzadzenieFiskalne urzadzenie in this.urzadzeniaFiskalne.Values)
            {
                urzadzenie.Wznow();
                urzadzenie.SymulujPojawienieSieZadania();
            }
        }

        /// <summary>
        /// Matches on each device's own name with case-sensitive Equals, not on the dictionary key;
        /// an unknown name clears nothing.
        /// </summary>
        public void WyczyscKolejkeUrzadzenia(string nazwaUrzadzenia)
        {
            foreach (UrzadzenieFiskalne urzadzenie in this.urzadzeniaFiskalne.Values)
            {
                // Devices with a null or empty name never match, so this does not reach the
                // default device through an empty name.
                if (!string.IsNullOrEmpty(urzadzenie.NazwaUrzadzenia)
                    && urzadzenie.NazwaUrzadzenia.Equals(nazwaUrzadzenia))
                {
                    urzadzenie.WyczyscKolejkeZadan();
                }

            }
        }

        /// <summary>
        /// True only while the token is held; false after ZwolnijUrzadzenie or after
        /// AktualizujUstawieniaUrzadzen.
        /// </summary>
        public bool TokenRezerwacjiUzywany(int tokenRezerwacji)
        {
            lock (this.rezerwacjeUrzadzen)
            {
                return this.rezerwacjeUrzadzen.ContainsKey(tokenRezerwacji);
            }
        }

        /// <summary>
        /// False once the sweeper has removed a finished task, or if the task was never registered.
        /// </summary>
        public bool ZadanieUzywane(int idZadania)
        {
            lock (this.zadaniaFiskalizacji)
            {
                return this.zadaniaFiskalizacji.ContainsKey(idZadania);
            }
        }
    }
        
}
