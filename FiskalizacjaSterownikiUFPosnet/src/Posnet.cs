/*
 * Drives a fiscal printer over a serial port with POSNET-style commands. Most commands follow one
 * pattern: PosnetTools builds the frame, a readiness check clears stale input and requires a ready
 * device and a fault-free mechanism, the frame is written to the port, and the reply is read up to
 * ETX. A nonzero error code in that reply is turned into an exception by ObslugaBledu. A
 * transaction starts with RozpocznijFiskalizacje, which loads the printer's VAT rate table once
 * and opens a receipt or an invoice, then takes sale lines, stornos and packaging records, and
 * ends with ZakonczFiskalizacje. The instance fields hold the running totals in grosze
 * (hundredths), the packaging queue and the item count that these calls share; packaging is only
 * queued until closing, which also prints footer lines and a nonfiscal summary of extra fees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;

namespace Fiskalizacja.SterownikiUF.Posnet
{
    /// <summary>
    /// Instances keep per-transaction state in fields, so one driver serves one transaction at a
    /// time over its port. The totals, the packaging queue and the item count are reset only by
    /// RozpocznijFiskalizacje. The VAT rate table, once loaded, stays for the life of the instance
    /// and is never reloaded.
    /// </summary>
    [SterownikFiskalizacji("Zgodny z protokołem POSNET")]
    public class Posnet : SterownikFiskalizacjiBase, ISterownikFiskalizacji, IDisposable
    {
        #region Atrybuty
        /// <summary>
        /// Port received from the caller; every command and every reply goes through it. Dispose
        /// closes it, so the driver ends the port's life even though it did not create it.
        /// </summary>
        private readonly SerialPort port;

        /// <summary>
        /// Running total of sale lines in grosze. Each fiscalised line adds its rounded gross
        /// amount times 100 and then adjusts for its discount or surcharge; each storno subtracts
        /// the same way. A zero here at closing selects the fee-only or packaging-only paths.
        /// </summary>
        private decimal sumaSprzedazy = 0.0M;
        /// <summary>
        /// Grosze total of packaging issued to the customer, filled by SprzedazOpakowania; at
        /// closing it raises the amount the payment must cover.
        /// </summary>
        private decimal sumaOpakowanWydanych = 0.0M;
        /// <summary>
        /// Grosze total of packaging taken back, filled by ZwrotOpakowania; at closing it lowers
        /// the amount due, so it raises the change computed from the payment.
        /// </summary>
        private decimal sumaOpakowanPrzyjetych = 0.0M;
        /// <summary>
        /// Maps each VAT rate the printer reported to the printer's slot number for it. It is
        /// loaded once by InicjalizujStawkiVAT and must be filled before any line or storno is
        /// sent, because both read its keys before anything else.
        /// </summary>
        private Dictionary<AbstrakcyjnaStawkaVAT, int> slownikStawekVat;

        /// <summary>
        /// Document of the current transaction, or null for a plain receipt. Its Faktura flag
        /// switches closing, footer, price recalculation and error messages between the invoice and
        /// receipt paths.
        /// </summary>
        private DokumentFiskalny m_dokumentFiskalny;
        /// <summary>
        /// Packaging operations queued in call order. They are not sent when recorded but at
        /// closing, and their position in the queue gives the identifiers 1, 2, 3 sent to the
        /// printer.
        /// </summary>
        private List<OperacjaNaOpakowaniu> cacheOperacjiNaOpakowaniu;
        /// <summary>
        /// Count of accepted lines and recorded packaging operations since the transaction began.
        /// For invoices it sizes the wait for the printout at closing: one second per item plus
        /// one.
        /// </summary>
        private int liczbaZafiskalizowanychPozycji;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Only stores the port and creates the packaging queue; no command is sent here. The port
        /// is never opened by this class, so it must already be open and configured before the
        /// first command.
        /// </summary>
        public Posnet(SerialPort port)
        {
            PosnetTools.LogujInfo("Tworzenie sterownika Posnet");
            this.port = port;
            cacheOperacjiNaOpakowaniu = new List<OperacjaNaOpakowaniu>();
        }
        #endregion

        #region Metody prywatne
        #region Komendy
        /// <summary>
        /// Lazy accessor that recreates the queue when the field is null, so code going through it
        /// never sees null. Code that reads the field directly does not get this guard.
        /// </summary>
        private List<OperacjaNaOpakowaniu> CacheOpakowan
        {
            get
            {
                if (cacheOperacjiNaOpakowaniu == null)
                {
                    cacheOperacjiNaOpakowaniu = new List<OperacjaNaOpakowaniu>();
                }
                return cacheOperacjiNaOpakowaniu;
            }
        }

        /// <summary>
        /// Queries the general SCOMM status and turns the named reply fields into a
        /// PosnetStatusSCOMM. Unlike the SDEV and mechanism queries, it first runs
        /// SprawdzMozliwoscOdbioru, so a busy or faulty device fails here before the query is even
        /// sent.
        /// </summary>
        private PosnetStatusSCOMM SprawdzStatusSCOMM()
        {
            Dictionary<PosnetTools.ParametrPolecenia, string> parametryOdpowiedzi = null;

            const PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.StatusOgolnyScomm;

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);
            // The out overload also returns the reply fields keyed by parameter, which are read
            // below. A nonzero code raises BladTransmisjiException directly rather than going
            // through ObslugaBledu, so the printer's error table is not applied to status queries.
            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji, out parametryOdpowiedzi);

            if (blad != 0)
            {
                throw new BladTransmisjiException(String.Format("Wystąpił błąd o numerze {0} podczas sprawdzania statusu SCOMM", blad));
            }

            // These defaults stand for any field the reply omits: not fiscal, totals not zero, no
            // started transaction (0), no header and an empty unique number. A missing field is
            // therefore never an error.
            bool statusFiskalny = false;
            bool totalizeryZerowe = false;
            int typRozpoczetejTransakcji = 0;
            bool zaprogramowanyNaglowek = false;
            string numerUnikatowy = string.Empty;

            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.TrybFiskalny))
            {
                statusFiskalny = PosnetTools.ParsujBool(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.TrybFiskalny]);
            }
            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.TotalizeryZerowe))
            {
                totalizeryZerowe = PosnetTools.ParsujBool(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.TotalizeryZerowe]);
            }
            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.TypRozpoczetejTransakcji))
            {
                typRozpoczetejTransakcji = PosnetTools.ParsujInteger(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.TypRozpoczetejTransakcji]);
            }
            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.ZaprogramowanyNaglowek))
            {
                zaprogramowanyNaglowek = PosnetTools.ParsujBool(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.ZaprogramowanyNaglowek]);
            }
            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.NumerUnikatowy))
            {
                numerUnikatowy = parametryOdpowiedzi[PosnetTools.ParametrPolecenia.NumerUnikatowy];
            }

            return new PosnetStatusSCOMM(statusFiskalny, totalizeryZerowe, typRozpoczetejTransakcji, zaprogramowanyNaglowek, numerUnikatowy);
        }

        /// <summary>
        /// Shorthand that sends the plain, non-async status command.
        /// </summary>
        private PosnetStatusDev SprawdzStatusSDEV() => SprawdzStatusSDEV(false);
        /// <summary>
        /// Asks for the general device status; when async is set, it sends the async variant of the
        /// command. Like the mechanism query, it does not call SprawdzMozliwoscOdbioru, which
        /// itself calls this method, so there is no recursion between the two.
        /// </summary>
        private PosnetStatusDev SprawdzStatusSDEV(bool async)
        {
            Dictionary<PosnetTools.ParametrPolecenia, string> parametryOdpowiedzi = null;

            PosnetTools.TypOperacjiPosnet typOperacji = async ? PosnetTools.TypOperacjiPosnet.AsyncStatusOgolnySdev : PosnetTools.TypOperacjiPosnet.StatusOgolnySdev;

            PosnetTools.WyslijNaPort(PosnetTools.BudujPolecenie(typOperacji), port);

            List<byte> odpowiedz = PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX);

            // The reply is always parsed against the plain status type, whichever variant was
            // sent. Both requests therefore share one reply layout as far as the parser is
            // concerned.
            typOperacji = PosnetTools.TypOperacjiPosnet.StatusOgolnySdev;
            int blad = PosnetTools.ParsujOdpowiedz(odpowiedz, typOperacji, out parametryOdpowiedzi);

            if (blad != 0)
            {
                throw new BladTransmisjiException(String.Format("Wystąpił błąd o numerze {0} podczas sprawdzania statusu SDEV", blad));
            }

            // Any field missing from the reply keeps its default: status 0, no charger, and a
            // queue not reported empty.
            int statusUrzadzenia = 0;
            bool podlaczonaLadowarka = false;
            bool kolejkaRozkazowPusta = false;

            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.StatusUrzadzenia))
            {
                statusUrzadzenia = PosnetTools.ParsujInteger(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.StatusUrzadzenia]);
            }
            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.CzyPodlaczonaLadowarka))
            {
                podlaczonaLadowarka = PosnetTools.ParsujBool(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.CzyPodlaczonaLadowarka]);
            }
            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.CzyKolejkaRozkazowPusta))
            {
                kolejkaRozkazowPusta = PosnetTools.ParsujBool(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.CzyKolejkaRozkazowPusta]);
            }
            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.CzyKonczySiePapier))
            {
                bool czyKonczySiePapier = PosnetTools.ParsujBool(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.CzyKonczySiePapier]);
            }

            return new PosnetStatusDev(statusUrzadzenia, podlaczonaLadowarka, kolejkaRozkazowPusta);
        }

        /// <summary>
        /// Shorthand that sends the plain, non-async mechanism query.
        /// </summary>
        private PosnetStatusMechanizm SprawdzStatusMechanizmu() => SprawdzStatusMechanizmu(false);
        /// <summary>
        /// Same pattern as the SDEV query, applied to the printing mechanism. The async variant is
        /// optional, the reply is always parsed as the plain mechanism status, and a missing field
        /// reads as 0.
        /// </summary>
        private PosnetStatusMechanizm SprawdzStatusMechanizmu(bool async)
        {
            Dictionary<PosnetTools.ParametrPolecenia, string> parametryOdpowiedzi = null;

            PosnetTools.TypOperacjiPosnet typOperacji = async ? PosnetTools.TypOperacjiPosnet.AsyncStatusMechanizmu : PosnetTools.TypOperacjiPosnet.StatusMechanizmu;

            PosnetTools.WyslijNaPort(PosnetTools.BudujPolecenie(typOperacji), port);

            List<byte> odpowiedz = PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX);

            typOperacji = PosnetTools.TypOperacjiPosnet.StatusMechanizmu;
            int blad = PosnetTools.ParsujOdpowiedz(odpowiedz, typOperacji, out parametryOdpowiedzi);

            if (blad != 0)
            {
                throw new BladTransmisjiException(String.Format("Wystąpił błąd o numerze {0} podczas sprawdzania statusu mechanizmu", blad));
            }

            int statusMechanizmu = 0;

            if (parametryOdpowiedzi.ContainsKey(PosnetTools.ParametrPolecenia.StatusMechanizmu))
            {
                statusMechanizmu = PosnetTools.ParsujInteger(parametryOdpowiedzi[PosnetTools.ParametrPolecenia.StatusMechanizmu]);
            }

            return new PosnetStatusMechanizm(statusMechanizmu);
        }

        /// <summary>
        /// Runs all three status queries, logs them in readable form, and throws when the device
        /// reports not ready or the mechanism reports a fault. The SCOMM query runs its own
        /// readiness check first, so that check can fail before anything is logged.
        /// </summary>
        private void SprawdzStatus()
        {
            PosnetStatusSCOMM scomm          = SprawdzStatusSCOMM();
            PosnetStatusDev   statusUrzadzen = SprawdzStatusSDEV(true);
            PosnetStatusMechanizm statusMechanizmu = SprawdzStatusMechanizmu(true);

            PosnetTools.LogujInfo("Status SCOMM drukarki:");
            PosnetTools.LogujInfo(string.Format("Tryb fiskalny: {0}, Totalizery zerowe: {1}, {2}, Zaprogramowany nagłówek: {3}, Numer unikatowy: {4}",
                                                 scomm.TrybFiskalny                    ? "Tak" : "Nie",
                                                 scomm.TotalizeryZerowe                ? "Tak" : "Nie",
                                                 scomm.TypRozpoczetejTransakcji != 0   ? string.Format("Typ rozpoczetej transakcji: {0}", scomm.TypRozpoczetejTransakcji) : "Brak rozpoczętej transakcji",
                                                 scomm.NaglowekZaprogramowany          ? "Tak" : "Nie",
                                                 scomm.NumerUnikatowy));

            PosnetTools.LogujInfo(statusUrzadzen.OpisStatusu);
            PosnetTools.LogujInfo(statusMechanizmu.StatusMechanizmuOpis);

            if (!statusUrzadzen.CzyUrzadzenieGotowe)
            {
                throw new FiskalizacjaException(statusUrzadzen.OpisStatusu);
            }

            if (statusMechanizmu.BladMechanizmu)
            {
                throw new FiskalizacjaException(statusMechanizmu.StatusMechanizmuOpis);
            }
        }

        /// <summary>
        /// Turns a mechanism fault into an exception. Missing paper on either the copy or the
        /// original gives BrakPapieruException, so callers can handle that case apart; any other
        /// fault gives FiskalizacjaException. The fault is logged before throwing.
        /// </summary>
        private void SprawdzMechanizm()
        {
            PosnetStatusMechanizm statusMechanizmu = SprawdzStatusMechanizmu(true);
            if (statusMechanizmu.BladMechanizmu)
            {
                PosnetTools.LogujError(statusMechanizmu.StatusMechanizmuOpis);
                if (statusMechanizmu.StatusMechanizmu == StatusMechanizmuEnum.BrakPapieruKopia ||
                    statusMechanizmu.StatusMechanizmu == StatusMechanizmuEnum.BrakPapieruOryginal)
                {
                    throw new BrakPapieruException(statusMechanizmu.StatusMechanizmuOpis);
                }
                else
                {
                    throw new FiskalizacjaException(statusMechanizmu.StatusMechanizmuOpis);
                }
            }
        }


        /// <summary>
        /// Requires the exact Gotowosc device status; any other status is logged and thrown. A busy
        /// printer therefore blocks every command whose readiness check calls this method.
        /// </summary>
        private void SprawdzGotowosc()
        {
            PosnetStatusDev statusUrzadzen = SprawdzStatusSDEV(true);

            if (statusUrzadzen.StatusUrzadzenia == StatusUrzadzeniaEnum.Gotowosc)
            {
                PosnetTools.LogujInfo("Urządzenie gotowe do zakończenia transakcji");
            }
            else
            {
                PosnetTools.LogujError(statusUrzadzen.OpisStatusu);
                throw new FiskalizacjaException(statusUrzadzen.OpisStatusu);
            }
        }

        /// <summary>
        /// Discards whatever unread bytes are waiting on the port, so a late or stray reply is not
        /// taken as the answer to the next command. A timeout is only logged. I/O and access errors
        /// become BladTransmisjiException, with the original kept as the inner exception.
        /// </summary>
        private void WyczyscBuforRecznie()
        {
            try
            {
                if (port.BytesToRead > 0)
                {
                    port.ReadExisting();
                }
            }
            catch (TimeoutException)
            {
                PosnetTools.LogujError("Błąd przekroczenia czasu oczekiwania na odpowiedź od drukarki");
            }
            catch (IOException e)
            {
                throw new BladTransmisjiException("Błąd komunikacji", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BladTransmisjiException("Błąd komunikacji", e);
            }
        }

        /// <summary>
        /// Readiness check run before each command other than the SDEV and mechanism status
        /// queries. Stale input is cleared first, so the two status queries that follow start from
        /// an empty input buffer; then the ready status is demanded, then a fault-free mechanism.
        /// </summary>
        private void SprawdzMozliwoscOdbioru()
        {
            WyczyscBuforRecznie();
            SprawdzGotowosc();
            SprawdzMechanizm();
        }
        #endregion

        #region PTU
        /// <summary>
        /// Loads the rate table only while the field is still null, so the printer is asked once
        /// per driver instance. Later documents reuse the same mapping, including the recycling-fee
        /// classification made with the first document passed here.
        /// </summary>
        private void InicjalizujStawkiVAT(DokumentFiskalny dokument)
        {
            PosnetTools.LogujInfo("Inicjalizacja stawek VAT");
            if (slownikStawekVat == null)
            {
                slownikStawekVat = PobierzStawkiVAT(dokument);
            }
            PosnetTools.LogujInfo("Poprawnie zainicjalizowano stawki");
        }

        /// <summary>
        /// Reads the printer's rate table and classifies each value. A value of 100 or 99, in any
        /// of the listed spellings, becomes the exempt rate. A slot that
        /// SprawdzStawkeOplatyRecyklingowej matches for the document becomes the recycling-fee
        /// rate. Any other value is a percentage, parsed as described at the percentage branch.
        /// </summary>
        private Dictionary<AbstrakcyjnaStawkaVAT, int> PobierzStawkiVAT(DokumentFiskalny dokument)
        {
            Dictionary<PosnetTools.ParametrPolecenia, string> parametryOdpowiedzi = null;
            Dictionary<AbstrakcyjnaStawkaVAT, int> slownikStawek = new Dictionary<AbstrakcyjnaStawkaVAT, int>();
            const PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.OdczytStawekPTU;

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji, out parametryOdpowiedzi);

            // ObslugaBledu always throws, so on error nothing is returned. A null field dictionary
            // with code 0 yields an empty table; after that, every line fails in
            // ZwrocNumerStawkiVat.
            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił błąd o numerze {0} podczas pobierania stawek VAT", blad));
            }
            else if (parametryOdpowiedzi != null)
            {
                foreach (var param in parametryOdpowiedzi)
                {
                    // The reply's parameter key identifies the slot, so the slot number comes from
                    // the key and the rate from the value.
                    int numerStawki = PosnetTools.ZwrocNumerStawki(param.Key);
                    string wartosc = param.Value;
                    AbstrakcyjnaStawkaVAT stawka;
                    if (wartosc == "100" || wartosc == "99" || wartosc == "99,99" || wartosc == "99.99" || wartosc == "100,00" || wartosc == "100.00")
                    {
                        stawka = new ZwolnionaStawkaVAT();
                    }
                    else if (dokument != null && PosnetTools.SprawdzStawkeOplatyRecyklingowej(param.Key, dokument))
                    {
                        stawka = new StawkaOplatyRecyklingowej();
                    }
                    else
                    {
                        // Commas are replaced by dots and the value is parsed with the invariant
                        // culture, so both decimal spellings work regardless of the machine's
                        // culture. Example: "23,00" becomes "23.00", which parses to 23.00 and is
                        // divided by 100 to give 0.23.
                        stawka = new ProcentowaStawkaVAT(decimal.Parse(wartosc.Replace(",", "."), CultureInfo.InvariantCulture) / 100);
                    }

                    PosnetTools.LogujInfo(String.Format("Pobrano stawkę: {0}", stawka));
                    // Rates are dictionary keys compared by their equality. When two slots map to
                    // equal rates, such as two exempt slots, only the first slot's number in reply
                    // order is kept.
                    if (!slownikStawek.ContainsKey(stawka))
                    {
                        slownikStawek.Add(stawka, numerStawki);
                    }
                }
            }

            return slownikStawek;
        }

        /// <summary>
        /// Looks up the printer slot number for a line's rate, using the rate's equality. A rate
        /// the printer did not report stops the line with FiskalizacjaException before any command
        /// is built or sent.
        /// </summary>
        private int ZwrocNumerStawkiVat(AbstrakcyjnaStawkaVAT abstrakcyjnaStawkaVAT)
        {
            if (slownikStawekVat.ContainsKey(abstrakcyjnaStawkaVAT))
            {
                return slownikStawekVat[abstrakcyjnaStawkaVAT];
            }
            else
            {
                throw new FiskalizacjaException(String.Format("Niepoprawna stawka VAT {0}", abstrakcyjnaStawkaVAT));
            }
        }
        #endregion
        #endregion

        #region ISterownikFiskalizacji Members

        /// <summary>
        /// Exposes the same port instance the driver sends through and Dispose closes.
        /// </summary>
        public SerialPort Port
        {
            get { return port; }
        }

        public string ZwrocNazweProtokolu()
        {
            return "Posnet";
        }

        /// <summary>
        /// Sends one sale line. Precondition: RozpocznijFiskalizacje has run, because the rate
        /// table's keys are read first. When FiskalizowacPozycje returns false, the line is skipped
        /// with no command and no change to the totals.
        /// </summary>
        public void FiskalizujPozycje(TowarDokumentFiskalny pozycja)
        {
            PosnetTools.LogujInfo(String.Format("Fiskalizacja pozycji: {0}", pozycja));
            if (!FiskalizowacPozycje(pozycja, slownikStawekVat.Keys))
            {
                return;
            }

            TowarDokumentFiskalny towar = pozycja;
            // On invoices, PrzeliczCenePoRabacie replaces the line before any amount is taken.
            // Receipts send the line's own price together with the discount fields.
            if (m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura)
            {
                towar = towar.PrzeliczCenePoRabacie();
            }

            // Amounts go to the printer as whole grosze: each is rounded to 2 places away from
            // zero, then multiplied by 100. Example: a price of 12.345 rounds to 12.35, becomes
            // 1235.00 and is formatted by {0:0} as 1235. Quantity is sent with three decimals,
            // such as 1.500.
            decimal cena            = Math.Round(towar.Cena,               2, MidpointRounding.AwayFromZero) * 100;
            decimal brutto          = Math.Round(towar.BruttoPrzedRabatem, 2, MidpointRounding.AwayFromZero) * 100;
            decimal wartoscRabatu   = towar.RabatKwotowy * 100;

            // The gross amount here is taken before any discount; the discount adjustment below
            // then brings the total to the net line value. Example: a gross of 20.00 gives 2000
            // and a value discount of 2.50 gives 250, so 1750 is added in all.
            sumaSprzedazy += brutto;
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.LiniaTransakcji;
            Dictionary<PosnetTools.ParametrPolecenia, string> parametry = new Dictionary<PosnetTools.ParametrPolecenia, string>();
            // The name is cut to 40 characters and the unit to 4 by PrzytnijString, and the storno
            // flag is sent as 0 for a sale.
            parametry.Add(PosnetTools.ParametrPolecenia.NazwaTowaru,          PosnetTools.PrzytnijString(towar.Nazwa, 40));
            parametry.Add(PosnetTools.ParametrPolecenia.StawkaVat,            ZwrocNumerStawkiVat(towar.StawkaVAT).ToString());
            parametry.Add(PosnetTools.ParametrPolecenia.Cena,                 string.Format("{0:0}", cena));
            parametry.Add(PosnetTools.ParametrPolecenia.FlagaStorno,          "0");
            parametry.Add(PosnetTools.ParametrPolecenia.KwotaTotal,           string.Format("{0:0}", brutto));
            parametry.Add(PosnetTools.ParametrPolecenia.IloscTowaru,          string.Format("{0:0.000}", towar.Ilosc));
            parametry.Add(PosnetTools.ParametrPolecenia.Jednostka,            PosnetTools.PrzytnijString(towar.JednostkaMiary, 4));

            if (towar.RodzajRabatu != TowarDokumentFiskalny.RodzajRabatuEnum.BrakRabatu)
            {
                // Flag "0" means a value discount and "1" means a surcharge. For a value discount
                // the running total is decreased by its amount; otherwise it is increased.
                parametry.Add(PosnetTools.ParametrPolecenia.RabatNarzut,                    towar.RodzajRabatu==TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy?"0":"1");
                parametry.Add(PosnetTools.ParametrPolecenia.WartoscRabatuNarzutuKwotowego,  string.Format("{0:0}",wartoscRabatu));
                sumaSprzedazy += towar.RodzajRabatu==TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy? -wartoscRabatu : wartoscRabatu;
            }

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji, parametry);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            // The plain overload returns only the error code. ObslugaBledu throws on any nonzero
            // code, so the counter below counts only lines the printer accepted.
            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił błąd o numerze {0} podczas fiskalizowania pozycji {1}.", blad, pozycja));
            };

            liczbaZafiskalizowanychPozycji++;
        }

        /// <summary>
        /// Starts a transaction. It runs the base class hook, clears the totals, counter and
        /// packaging queue, and loads the rate table if needed. It then opens an invoice when the
        /// document is marked as one, and a receipt otherwise, including when the document is null.
        /// </summary>
        public void RozpocznijFiskalizacje(DokumentFiskalny dokument, int idParagonu)
        {
            base.WykonajPrzedRozpoczeciemFiskalizacji();

            liczbaZafiskalizowanychPozycji = 0;

            sumaSprzedazy = 0.00M;
            sumaOpakowanWydanych = 0.00M;
            sumaOpakowanPrzyjetych = 0.00M;
            CacheOpakowan.Clear();
            InicjalizujStawkiVAT(dokument);

            m_dokumentFiskalny = dokument;

            if (m_dokumentFiskalny != null && dokument.Faktura)
            {
                RozpocznijFakture();
            }
            else
            {
                // The receipt id is used here only for the log line, and only when it is positive.
                PosnetTools.LogujInfo(idParagonu > 0 ? String.Format("Rozpoczynanie paragonu nr {0}",idParagonu) : "Rozpoczynanie paragonu");
                RozpocznijParagon();
            }
        }

        /// <summary>
        /// Opens a receipt with a parameterless command after the readiness check; a nonzero code
        /// throws through ObslugaBledu.
        /// </summary>
        private void RozpocznijParagon()
        {
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.RozpoczecieParagonu;
            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas rozpoczynania paragonu.", blad));
            }
        }

        /// <summary>
        /// Opens an invoice from the stored document. It sends the number, the buyer identifier, up
        /// to three buyer lines, the payment term and the payment-form breakdown. Because payment
        /// forms go out here, closing sends no separate payment or change for invoices.
        /// </summary>
        private void RozpocznijFakture()
        {
            PosnetTools.LogujInfo(String.Format("Rozpoczynanie faktury nr {0}",m_dokumentFiskalny.Nr));
            string numerFV         = m_dokumentFiskalny.Nr;
            string NIP             = m_dokumentFiskalny.IdentyfikatorDlaFSu;
            // A simplified document replaces each buyer line with a single space, which the
            // trimming below empties. The name sent is then just two line breaks.
            string liniaImieNazwa1 = m_dokumentFiskalny.Uproszczony ? " " : PosnetTools.PrzytnijString(m_dokumentFiskalny.ZwrocLinieNabywcy(0), 40);
            string liniaImieNazwa2 = m_dokumentFiskalny.Uproszczony ? " " : PosnetTools.PrzytnijString(m_dokumentFiskalny.ZwrocLinieNabywcy(1), 40);
            string liniaImieNazwa3 = m_dokumentFiskalny.Uproszczony ? " " : PosnetTools.PrzytnijString(m_dokumentFiskalny.ZwrocLinieNabywcy(2), 40);
            // Each line is first cut to 40 characters and then trimmed, and the three are joined
            // with \n. Trailing spaces left by the cut are dropped, and empty lines stay as empty
            // segments between the breaks.
            string imieNazwisko    = string.Format("{0}\n{1}\n{2}", liniaImieNazwa1.Trim(), liniaImieNazwa2.Trim(), liniaImieNazwa3.Trim());

            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.RozpoczecieFaktury;
            Dictionary<PosnetTools.ParametrPolecenia, string> parametry = new Dictionary<PosnetTools.ParametrPolecenia, string>();
            parametry.Add(PosnetTools.ParametrPolecenia.NumerFVat,      numerFV);
            parametry.Add(PosnetTools.ParametrPolecenia.NIP,            NIP);
            parametry.Add(PosnetTools.ParametrPolecenia.NazwaNabywcy,   imieNazwisko);
            // An empty payment term falls back to today's date, as DateTime.ToShortDateString
            // formats it in the current culture.
            parametry.Add(PosnetTools.ParametrPolecenia.TerminPlatnosci,string.IsNullOrEmpty(m_dokumentFiskalny.TerminPlatnosci) ? DateTime.Now.ToShortDateString() : m_dokumentFiskalny.TerminPlatnosci);
            parametry.Add(PosnetTools.ParametrPolecenia.FormaPlatnosci, m_dokumentFiskalny.RozbicieFormPlatnosci);

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji, parametry);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);
            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas rozpoczynania faktury VAT.", blad));
            }
        }

        /// <summary>
        /// Sends the cancel-transaction command after the readiness check. It is also used inside
        /// this class to drop a transaction the printer reports as started, before fee-only or
        /// packaging-only printing.
        /// </summary>
        public void AnulujFiskalizacje()
        {
            PosnetTools.LogujInfo("Anulowanie fiskalizacji");
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.AnulowanieTransakcji;
            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas anulowania transakcji.", blad));
            }
        }

        /// <summary>
        /// Voids a line. It uses the same amounts as the sale path, but sets the storno flag to 1
        /// and reverses the totals. The same skip check, rate lookup and invoice price
        /// recalculation apply, in the same order.
        /// </summary>
        public void Storno(TowarDokumentFiskalny pozycja)
        {
            PosnetTools.LogujInfo(String.Format("Storno pozycji: {0}", pozycja));
            if (!StornowacPozycje(pozycja, slownikStawekVat.Keys))
            {
                return;
            }

            TowarDokumentFiskalny towar = pozycja;
            // As in the sale path, a receipt started without a document is voided at its own price.
            if (m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura)
            {
                towar = towar.PrzeliczCenePoRabacie();
            }

            decimal cena            = Math.Round(towar.Cena,               2, MidpointRounding.AwayFromZero) * 100;
            decimal brutto          = Math.Round(towar.BruttoPrzedRabatem, 2, MidpointRounding.AwayFromZero) * 100;
            decimal wartoscRabatu   = towar.RabatKwotowy * 100;

            // The gross before discount is subtracted here. The discount branch below reverses its
            // own adjustment, so a storno of a line sold earlier brings the total back to where it
            // was.
            sumaSprzedazy -= brutto;
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.LiniaTransakcji;
            Dictionary<PosnetTools.ParametrPolecenia, string> parametry = new Dictionary<PosnetTools.ParametrPolecenia, string>();
            parametry.Add(PosnetTools.ParametrPolecenia.NazwaTowaru,          PosnetTools.PrzytnijString(towar.Nazwa,40));
            parametry.Add(PosnetTools.ParametrPolecenia.StawkaVat,            ZwrocNumerStawkiVat(towar.StawkaVAT).ToString());
            parametry.Add(PosnetTools.ParametrPolecenia.Cena,                 string.Format("{0:0}", cena));
            parametry.Add(PosnetTools.ParametrPolecenia.FlagaStorno,          "1");
            parametry.Add(PosnetTools.ParametrPolecenia.KwotaTotal,           string.Format("{0:0}", brutto));
            parametry.Add(PosnetTools.ParametrPolecenia.IloscTowaru,          string.Format("{0:0.000}", towar.Ilosc));
            parametry.Add(PosnetTools.ParametrPolecenia.Jednostka,            PosnetTools.PrzytnijString(towar.JednostkaMiary,4));
            if (towar.RodzajRabatu != TowarDokumentFiskalny.RodzajRabatuEnum.BrakRabatu)
            {
                parametry.Add(PosnetTools.ParametrPolecenia.RabatNarzut, towar.RodzajRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy ? "0" : "1");
                parametry.Add(PosnetTools.ParametrPolecenia.WartoscRabatuNarzutuKwotowego, string.Format("{0:0}", wartoscRabatu));
                // Example: a gross of 2000 with a value discount of 250 subtracts 2000 and adds
                // back 250. This undoes exactly the 1750 that the sale added.
                sumaSprzedazy -= towar.RodzajRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy ? -wartoscRabatu : wartoscRabatu;
            }

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji, parametry);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił błąd o numerze {0} podczas stornowania pozycji {1}.", blad, pozycja));
            }
        }

        /// <summary>
        /// Only records issued packaging; nothing reaches the printer until closing. It adds the
        /// rounded value in grosze to the issued total, counts it and queues it as a sale. Example:
        /// a price of 0.50 times a quantity of 3 gives 1.50, so 150 is added.
        /// </summary>
        public void SprzedazOpakowania(OpakowanieDokumentFiskalny opakowanie)
        {
            sumaOpakowanWydanych += Math.Round(opakowanie.Cena * opakowanie.Ilosc, 2, MidpointRounding.AwayFromZero) * 100;
            liczbaZafiskalizowanychPozycji++;
            CacheOpakowan.Add(new OperacjaNaOpakowaniu(opakowanie, RodzajOperacjiNaOpakowaniu.Sprzedaz));
        }

        /// <summary>
        /// Mirror of SprzedazOpakowania for returned packaging. The rounded value in grosze goes to
        /// the received total, and the operation is queued as a return.
        /// </summary>
        public void ZwrotOpakowania(OpakowanieDokumentFiskalny opakowanie)
        {
            sumaOpakowanPrzyjetych += Math.Round(opakowanie.Cena * opakowanie.Ilosc, 2, MidpointRounding.AwayFromZero) * 100;
            liczbaZafiskalizowanychPozycji++;
            CacheOpakowan.Add(new OperacjaNaOpakowaniu(opakowanie, RodzajOperacjiNaOpakowaniu.Zwrot));
        }

        /// <summary>
        /// Sends an extra footer line with line identifier 24 and a 40-character limit.
        /// </summary>
        private void WyslijDodatkowaLinie(string linia)
        {
            WyslijDodatkowaLinie(linia, 24, 40);
        }

        /// <summary>
        /// Sends one extra line of the given type, cut to maxDlugosc characters, after the
        /// readiness check. It serves both the system number and the document's additional lines in
        /// the receipt footer.
        /// </summary>
        private void WyslijDodatkowaLinie(string linia, int typLinii, int maxDlugosc)
        {
            PosnetTools.LogujInfo(String.Format("Wysylanie dodatkowej linii: {0}", linia));
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.DodatkoweLinie;

            Dictionary<PosnetTools.ParametrPolecenia, string> parametry = new Dictionary<PosnetTools.ParametrPolecenia, string>();
            parametry.Add(PosnetTools.ParametrPolecenia.IdentyfikatorLinii, typLinii.ToString());
            parametry.Add(PosnetTools.ParametrPolecenia.TrescLinii,         PosnetTools.PrzytnijString(linia, maxDlugosc));

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji, parametry);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, string.Format("Wystąpił nieznany błąd o kodzie {0} podczas przesyłania dodatkowej linii {1}", blad, linia));
            }
        }

        /// <summary>
        /// The system number goes out as extra line type 0, with the same 40-character limit.
        /// </summary>
        private void WyslijNumerSystemowy(string numer)
        {
            WyslijDodatkowaLinie(numer,0,40);
        }
        /// <summary>
        /// Integer form, used when the document has no number; the id is sent as its decimal text.
        /// </summary>
        private void WyslijNumerSystemowy(int numer)
        {
            WyslijNumerSystemowy(numer.ToString());
        }

        /// <summary>
        /// Sends the queued packaging. With no sale lines the printer gets a packaging-only
        /// transaction: any started transaction that SCOMM reports is cancelled first, and a new
        /// one is opened. Otherwise the packaging lines join the open transaction. Identifiers are
        /// numbered from 1 in queue order.
        /// </summary>
        private void WyslijOpakowania()
        {
            PosnetTools.LogujInfo("Wysyłanie opakowań");

            if (sumaSprzedazy == 0.00M)
            {
                int typTransakcji = SprawdzStatusSCOMM().TypRozpoczetejTransakcji;
                if (typTransakcji != 0)
                {
                    AnulujFiskalizacje();
                }

                RozpocznijObrotOpakowaniami();
            }

            int idOpakowania = 1;
            foreach (OperacjaNaOpakowaniu operacja in CacheOpakowan)
            {
                WyslijOpakowanie(operacja, idOpakowania++);
            }
        }

        /// <summary>
        /// Sends every queued operation again, this time with the at-the-end print command,
        /// numbered from 1 in the same queue order as WyslijOpakowania. It is reached only from the
        /// footer step, and only when there were sale lines.
        /// </summary>
        private void WyslijOpakowaniaNaKoncu()
        {
            int idOpakowania = 1;
            foreach (OperacjaNaOpakowaniu operacja in cacheOperacjiNaOpakowaniu)
            {
                WyslijOpakowanie(operacja, idOpakowania++, true);
            }
        }

        /// <summary>
        /// Opens a transaction that carries only packaging. It is used when the sales total is zero
        /// at the time the packaging is sent.
        /// </summary>
        private void RozpocznijObrotOpakowaniami()
        {
            PosnetTools.LogujInfo("Brak pozycji sprzedaży - wysyłanie komendy rozpoczynającej obrót samymi opakowaniami.");
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.RozpoczecieTransakcjiOpakowan;
            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);
            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas rozpoczynania obrotu opakowaniami.", blad));
            }
        }

        /// <summary>
        /// Sends a packaging line within the transaction, not with the at-the-end command.
        /// </summary>
        private void WyslijOpakowanie(OperacjaNaOpakowaniu operacjaOpakowanie, int idOpakowania)
        {
            WyslijOpakowanie(operacjaOpakowanie, idOpakowania, false);
        }

        /// <summary>
        /// Builds one packaging command. The queue position is sent as the packaging name, the kind
        /// flag is 0 for issued and 1 for returned, the price goes in grosze, and the total is
        /// price times quantity. Example: a price of 0.50 becomes 50, and a quantity of 3 gives a
        /// total of 150, with quantity text 3.000.
        /// </summary>
        private void WyslijOpakowanie(OperacjaNaOpakowaniu operacjaOpakowanie, int idOpakowania, bool czyNaKoncu)
        {
            PosnetTools.LogujInfo(String.Format("{0} opakowania: {1}", operacjaOpakowanie.Rodzaj == RodzajOperacjiNaOpakowaniu.Sprzedaz ? "Sprzedaż" : "Zwrot", operacjaOpakowanie.Opakowanie));

            decimal cena = Math.Round(operacjaOpakowanie.Opakowanie.Cena, 2, MidpointRounding.AwayFromZero) * 100;
            decimal brutto = cena * operacjaOpakowanie.Opakowanie.Ilosc;

            PosnetTools.TypOperacjiPosnet typOperacji = czyNaKoncu ? PosnetTools.TypOperacjiPosnet.WydrukOpakowaniaNaKoncu : PosnetTools.TypOperacjiPosnet.LiniaOpakowan;
            Dictionary<PosnetTools.ParametrPolecenia, string> parametry = new Dictionary<PosnetTools.ParametrPolecenia, string>();
            parametry.Add(PosnetTools.ParametrPolecenia.NazwaOpakowania,         string.Format("{0}", idOpakowania));
            parametry.Add(PosnetTools.ParametrPolecenia.OpakowanieWydaneZwrocone
                                                           , operacjaOpakowanie.Rodzaj == RodzajOperacjiNaOpakowaniu.Sprzedaz ? "0" : "1");
            parametry.Add(PosnetTools.ParametrPolecenia.CenaOpakowania,          string.Format("{0:0}",   cena));
            parametry.Add(PosnetTools.ParametrPolecenia.IloscOpakowan,           string.Format("{0:0.000}", operacjaOpakowanie.Opakowanie.Ilosc));
            parametry.Add(PosnetTools.ParametrPolecenia.TotalCenaIlosc,          string.Format("{0:0}",   brutto));

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji, parametry);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, string.Format(operacjaOpakowanie.Rodzaj == RodzajOperacjiNaOpakowaniu.Sprzedaz ? "Wystąpił błąd o numerze {0} podczas sprzedaży opakowania {1}." : "Wystąpił błąd o numerze {0} podczas zwrotu opakowania {1}.", blad, operacjaOpakowanie.Opakowanie));
            };
        }

        /// <summary>
        /// Prints the receipt footer; for invoices it returns at once. With sale lines and queued
        /// packaging, it first sends the packaging at-the-end lines. Then, when a document exists,
        /// it sends the system number and the document's first two additional lines when they are
        /// non-empty. Finally it sends the closing footer command.
        /// </summary>
        private void ZakonczStopkeNiefiskalna(int idParagonu)
        {
            if (m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura)
            {
                return;
            }

            if (sumaSprzedazy > 0.00M && cacheOperacjiNaOpakowaniu.Count > 0)
            {
                WyslijOpakowaniaNaKoncu();
            }

            if (m_dokumentFiskalny != null)
            {
                string linia1 = m_dokumentFiskalny.ZwrocLinieDodatkowa(0);
                string linia2 = m_dokumentFiskalny.ZwrocLinieDodatkowa(1);

                // The system number is sent only for a positive receipt id. The document number is
                // preferred, and the id itself is used when that number is empty.
                if (idParagonu > 0)
                {
                    if (!String.IsNullOrEmpty(m_dokumentFiskalny.Nr))
                    {
                        WyslijNumerSystemowy(m_dokumentFiskalny.Nr);
                    }
                    else
                    {
                        WyslijNumerSystemowy(idParagonu);
                    }
                }
                if (!String.IsNullOrEmpty(linia1))
                {
                    WyslijDodatkowaLinie(linia1);
                }
                if (!String.IsNullOrEmpty(linia2))
                {
                    WyslijDodatkowaLinie(linia2);
                }
            }

            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.ZakonczenieStopki;
            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);
            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas zamykania stopki niefiskalnej dokumentu.", blad));
            }
        }

        /// <summary>
        /// Runs the daily report. The reply is read with Timeout.Infinite, so the read blocks until
        /// the printer answers. The previous timeout is restored in finally, even when reading or
        /// ObslugaBledu throws.
        /// </summary>
        public void WykonajRaportDobowy()
        {
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.RaportDobowy;
            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);
            int oldReadTimeout = port.ReadTimeout;
            try
            {
                port.ReadTimeout = Timeout.Infinite;
                int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

                if (blad != 0)
                {
                    ObslugaBledu(blad, string.Format("Wystąpił nieznany błąd o kodzie {0} podczas wykonywania raportu dobowego.", blad));
                }
            }
            finally
            {
                port.ReadTimeout = oldReadTimeout;
            }
        }

        /// <summary>
        /// Header programming is not supported by this driver; every call throws
        /// NotSupportedException.
        /// </summary>
        public void ProgramujNaglowek(IEnumerable<string> linieNaglowka)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asks for the device type and firmware version. It reports success only when the reply
        /// parses with code 0 into exactly two fields; an empty reply gives false. Every exception,
        /// including a not-ready device from the readiness check, is logged and turned into false,
        /// so this method does not throw.
        /// </summary>
        public bool TestujPolaczenie()
        {
            try
            {
                PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.TypWersjaOprogramowania;
                List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
                SprawdzMozliwoscOdbioru();
                PosnetTools.WyslijNaPort(polecenie, port);

                List<byte> odpowiedz = PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX);
                Dictionary<PosnetTools.ParametrPolecenia, string> slownik = null;
                if (odpowiedz.Count > 0)
                {
                    return (PosnetTools.ParsujOdpowiedz(odpowiedz, typOperacji, out slownik) == 0 && slownik != null && slownik.Count == 2);
                }
                else
                {
                    return false;
                }
            }
            catch (TimeoutException)
            {
                PosnetTools.LogujError("TimeoutException przy testowaniu połączenia.");
                return false;
            }
            catch (IOException)
            {
                PosnetTools.LogujError("Input/Output Exception przy testowaniu połączenia.");
                return false;
            }
            catch
            {
                PosnetTools.LogujError("Nieznany błąd przy testowaniu połączenia.");
                return false;
            }
        }

        /// <summary>
        /// Sends the open-drawer command after the readiness check; a nonzero code throws through
        /// ObslugaBledu.
        /// </summary>
        public void OtworzSzuflade()
        {
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.OtwieranieSzuflady;
            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas próby otwarcia szuflady.", blad));
            }
        }

        /// <summary>
        /// Reports whether printing can resume. It requires both the ready flag and the exact
        /// Gotowosc status, plus no mechanism fault. Exceptions from the two status queries
        /// propagate; they are not turned into NieMoznaFiskalizowac.
        /// </summary>
        public WynikPrzywracaniaPoBledzie SprawdzCzyMoznaFiskalizowac()
        {
            WynikPrzywracaniaPoBledzie wynik = WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac;
            PosnetStatusDev statusUrzadzen = SprawdzStatusSDEV(true);
            PosnetStatusMechanizm statusMechanizmu = SprawdzStatusMechanizmu(true);

            if (statusUrzadzen.CzyUrzadzenieGotowe && statusUrzadzen.StatusUrzadzenia == StatusUrzadzeniaEnum.Gotowosc && !statusMechanizmu.BladMechanizmu)
            {
                wynik = WynikPrzywracaniaPoBledzie.MoznaFiskalizowac;
            }

            return wynik;
        }

        /// <summary>
        /// Sends the subtotal command after the readiness check; a nonzero code throws through
        /// ObslugaBledu.
        /// </summary>
        private void PokazPodsume()
        {
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.PokazPodsume;
            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas drukowania podsumy.", blad));
            }
        }

        /// <summary>
        /// Sends one payment-form command: the form type as its number, the amount in grosze
        /// without decimals, and a flag of 1 for change or 0 for a payment. Example: a payment of
        /// 45.00 arrives here as 4500 and is sent as "4500".
        /// </summary>
        private void WyslijPlatnosc(int typ, decimal wplata, bool czyReszta)
        {
            string wplataStr    = string.Format("{0:0}", wplata);
            string flagaReszty  = czyReszta ? "1" : "0";
            string typStr       = typ.ToString();

            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.FormaPlatnosci;
            Dictionary<PosnetTools.ParametrPolecenia, string> parametry = new Dictionary<PosnetTools.ParametrPolecenia, string>();
            parametry.Add(PosnetTools.ParametrPolecenia.TypFormyPlatnosci,  typStr);
            parametry.Add(PosnetTools.ParametrPolecenia.WartoscWplaty,      wplataStr);
            parametry.Add(PosnetTools.ParametrPolecenia.FlagaReszty,        flagaReszty);

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji, parametry);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);

            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas {1}.", blad, czyReszta ? "wysyłania reszty" : "wysyłania płatności"));
            }
        }

        /// <summary>
        /// Payment and change both use form type 0 and differ only in the change flag.
        /// </summary>
        private void WyslijWplate(decimal wplata)
        {
            WyslijPlatnosc(0, wplata, false);
        }

        private void WyslijReszte(decimal reszta)
        {
            WyslijPlatnosc(0, reszta, true);
        }

        /// <summary>
        /// Closes the transaction in a fixed order. It takes extra fees out of the payment and
        /// handles the fee-only case. It then sends queued packaging, payment and change, and the
        /// buyer identifier on receipts. Next comes the closing command with all totals, a wait
        /// while an invoice prints, and the closing reply. Finally it prints the footer or the
        /// packaging-only close, then the fee summary.
        /// </summary>
        public void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            bool odpowiedzOdebrana = false;
            PosnetTools.LogujInfo("Zakończenie transakcji");

            bool fakturujemy = m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura;
            // Fees are taken out of the amount paid, and a negative remainder is clamped to 0.
            // Example: 50.00 paid with 5.00 in fees leaves 45.00; 3.00 paid with 5.00 in fees
            // leaves 0.
            decimal oplaty = SumaWplaconychOplat();
            wplaconaKwota -= oplaty;
            if (wplaconaKwota < 0)
            {
                wplaconaKwota = 0;

            }
            // Fee-only case: no sale lines, no packaging, and fees above zero. Any started
            // transaction that SCOMM reports is cancelled, only the fee summary prints, and the
            // method returns without a fiscal close. The amount due passed is just the fees,
            // because the sales total is zero.
            if (sumaSprzedazy == 0.00M && CacheOpakowan.Count == 0 && oplaty > 0.0M)
            {
                int typTransakcji = SprawdzStatusSCOMM().TypRozpoczetejTransakcji;
                if (typTransakcji != 0)
                {
                    AnulujFiskalizacje();
                }

                WyslijPodsumowanieOplat(wplaconaKwota + oplaty, sumaSprzedazy/100 + oplaty);
                return;
            }

            // Queued packaging is sent before the payment, because its totals enter the amount due
            // computed next.
            if (CacheOpakowan.Count > 0)
            {
                WyslijOpakowania();
            }
            // The payment is converted to grosze, and the change is what remains after sales plus
            // issued minus received packaging. Example: payment 4500, sales 4000, issued 300,
            // received 100 give a due amount of 4200 and change of 300. Change is sent only when
            // positive.
            decimal wplata    = Math.Round(wplaconaKwota, 2, MidpointRounding.AwayFromZero) * 100;
            decimal reszta    = wplata - (sumaSprzedazy + sumaOpakowanWydanych - sumaOpakowanPrzyjetych);

            string wplataStr  = string.Format("{0:0}", wplata);
            string wydaneStr  = string.Format("{0:0}", sumaOpakowanWydanych);
            string przyjeteStr= string.Format("{0:0}", sumaOpakowanPrzyjetych);
            string sumaStr    = string.Format("{0:0}", sumaSprzedazy);
            string resztaStr  = string.Format("{0:0}", reszta);
            string stopkaStr  = "0";

            // Invoices send no payment or change here. Their payment forms went out with the
            // invoice header, and the closing command below also omits these values for them.
            if (!fakturujemy)
            {
                WyslijWplate(wplata);
                if (reszta > 0)
                {
                    WyslijReszte(reszta);
                }
            }

            if (!fakturujemy)
            {
                // The buyer identifier passed in takes precedence; otherwise the document's
                // identifier is used. It prints only when its type is not Brak and its text is
                // non-empty, and it is cut to 20 characters.
                NumerIdentNabywcyFiskalizacja numerNabywcy = nrIdNabywcy ?? (m_dokumentFiskalny != null ? m_dokumentFiskalny.NrIdentNabywcy : null);
                if (numerNabywcy != null && numerNabywcy.TypNumeruIdentNabywcy != TypNumeruIdNabywcy.Brak && !string.IsNullOrEmpty(numerNabywcy.NumerIdentNabywcy))
                {
                    int bladNip = 0;
                    PosnetTools.TypOperacjiPosnet typOperacjiNip = PosnetTools.TypOperacjiPosnet.DrukowanieNipuNabywcy;
                    Dictionary<PosnetTools.ParametrPolecenia, string> parametryNip = new Dictionary<PosnetTools.ParametrPolecenia, string>();
                    parametryNip.Add(PosnetTools.ParametrPolecenia.NIP, numerNabywcy.NumerIdentNabywcy.Length > 20 ? numerNabywcy.NumerIdentNabywcy.Substring(0, 20) : numerNabywcy.NumerIdentNabywcy);

                    List<byte> polecenieNip = PosnetTools.BudujPolecenie(typOperacjiNip, parametryNip);
                    SprawdzMozliwoscOdbioru();
                    PosnetTools.WyslijNaPort(polecenieNip, port);
                    // The reply is read before the try, so a failure while reading propagates
                    // unchanged. Only a transmission error raised while parsing is reworded into a
                    // message suggesting the printer may not support buyer identifiers.
                    List<byte> odpowiedzNip = PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX);
                    try
                    {
                        bladNip = PosnetTools.ParsujOdpowiedz(odpowiedzNip, typOperacjiNip);
                    }
                    catch (BladTransmisjiException)
                    {
                        throw new FiskalizacjaException("Wystąpił nieznany błąd podczas wydruku identyfikatora nabywcy. Prawdopodobnie drukarka nie obsługuje tej funkcjonalności. Wyłącz wydruk identyfikatora nabywcy w Zarządzaniu.");
                    }

                    if (bladNip != 0)
                    {
                        ObslugaBledu(bladNip, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas zamykania transakcji.", bladNip));
                    }
                }
            }

            // The closing command carries the sales total and both packaging totals in grosze. It
            // adds the payment and change only for receipts, and the footer flag is always 0.
            PosnetTools.TypOperacjiPosnet typOperacji = PosnetTools.TypOperacjiPosnet.ZakonczenieTransakcji;
            Dictionary<PosnetTools.ParametrPolecenia, string> parametry = new Dictionary<PosnetTools.ParametrPolecenia, string>();

            PosnetTools.LogujInfo(String.Format("Wartosc fiskalna: {0}; Wartosc opakowan wydanych: {1}; Wartosc opakowan przyjetych {2}" +
                    "; Wplacona kwota grosze: {3}; Reszta: {4}", sumaStr, wydaneStr, przyjeteStr, wplata, resztaStr));
            parametry.Add(PosnetTools.ParametrPolecenia.WartoscFiskalna,  sumaStr);
            parametry.Add(PosnetTools.ParametrPolecenia.WartoscOpakowanPlus, wydaneStr);
            parametry.Add(PosnetTools.ParametrPolecenia.WartoscOpakowanMinus, przyjeteStr);
            if (!fakturujemy)
            {
                parametry.Add(PosnetTools.ParametrPolecenia.WartoscFormPlatnosci, wplataStr);
                parametry.Add(PosnetTools.ParametrPolecenia.WartoscReszt, resztaStr);
            }
            parametry.Add(PosnetTools.ParametrPolecenia.FlagaZakonczeniaStopki, stopkaStr);

            List<byte> polecenie = PosnetTools.BudujPolecenie(typOperacji, parametry);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);

                // An invoice can take long enough to print that the closing reply arrives late.
                // The code first waits, up to (lines + 1) seconds, for the device to turn busy,
                // then polls, again up to (lines + 1) seconds, until it is ready again. Example:
                // 4 lines give a 5000 ms wait. A device still not ready after that leaves the
                // reply read below to time out.
                if (fakturujemy)
                {
                    PosnetStatusDev statusUrzadzen = SprawdzStatusSDEV(true);
                    // Example of the window size: 4 accepted lines plus 1 give 5000 ms for each of
                    // the two waits.
                    int timeoutWMilisekundach = (liczbaZafiskalizowanychPozycji + 1) * 1000;
                    DateTime czasTimeouta = DateTime.Now.AddMilliseconds(timeoutWMilisekundach);
                    try
                    {
                        while (DateTime.Now < czasTimeouta && statusUrzadzen.CzyUrzadzenieGotowe)
                        {
                            Thread.Sleep(100);
                            statusUrzadzen = SprawdzStatusSDEV(true);
                        }

                        // If the device never reported busy during the first window, an extra
                        // second passes before the wait for ready begins.
                        if (statusUrzadzen.CzyUrzadzenieGotowe)
                        {
                            Thread.Sleep(1000);
                        }

                        czasTimeouta = DateTime.Now.AddMilliseconds(timeoutWMilisekundach);
                        while (DateTime.Now < czasTimeouta && !statusUrzadzen.CzyUrzadzenieGotowe)
                        {
                            Thread.Sleep(500);
                            statusUrzadzen = SprawdzStatusSDEV(true);
                        }
                    }
                    catch (BladTransmisjiException e)
                    {
                        // A status poll can read the closing reply in place of a status reply, and
                        // the parser then raises this exact message. Matching it marks the closing
                        // reply as received, so it is not read a second time. The match depends on
                        // that wording; any other transmission error is rethrown.
                        if (e.Message.Equals("Błędna ramka odpowiedzi drukarki - nieprawidłowy mnemonik polecenia - trend"))
                        {
                            odpowiedzOdebrana = true;
                            PosnetTools.LogujInfo("Podczas sprawdzania statusu SDEV odebrano odpowiedź kończącą transakcję");
                        }
                        else
                        {
                            throw e;
                        }
                    }
                }

                // Reads the closing reply unless the polling loop already consumed it; a nonzero
                // code throws through ObslugaBledu.
                if (!odpowiedzOdebrana)
                {
                    int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), typOperacji);
                    if (blad != 0)
                    {
                        ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas zamykania transakcji.", blad));
                    }
                    odpowiedzOdebrana = true;
                }

                // With sale lines, the receipt footer follows, and it returns at once for
                // invoices. With none, the packaging-only transaction is closed instead.
                if (sumaSprzedazy > 0.00M)
                {
                    ZakonczStopkeNiefiskalna(idParagonu);
                }
                else
                {
                    ZakonczSameOpakowania();
                }

                Thread.Sleep(500);
                // The summary gets the amount paid with the fees added back, and the sales total
                // converted from grosze plus the fees. Example: sales of 4000 grosze with 5.00 in
                // fees give 45.00 due.
                WyslijPodsumowanieOplat(wplaconaKwota + oplaty, sumaSprzedazy / 100 + oplaty);
        }

        /// <summary>
        /// Prints a nonfiscal summary of extra fees, and only when some were sent. It prints a
        /// heading, one line per fee with its key and its amount to two decimals, the total due and
        /// the amount paid, all on form 22. Each of these steps runs its own readiness check.
        /// </summary>
        private void WyslijPodsumowanieOplat(decimal zaplacono, decimal razemDoZaplaty)
        {
            if (WyslaneOplatyDodatkowe.Any())
            {
                RozpocznijWydrukNiefiskalny(22, 2);
                WyslijLinieWydrukuNiefiskalnego(22, 14, string.Format("Dodatkowe opłaty"));
                foreach (var oplata in WyslaneOplatyDodatkowe)
                {
                    WyslijLinieWydrukuNiefiskalnego(22, 14, string.Format("{0} {1:0.00}", oplata.Key, oplata.Value));
                }
                WyslijLinieWydrukuNiefiskalnego(22, 16, string.Format("{0:0.00}", razemDoZaplaty));
                WyslijLinieWydrukuNiefiskalnego(22, 14, string.Format("Zapłacono PLN: {0:0.00}", zaplacono));
                ZakonczWydrukNiefiskalny(22);
            }
        }


        /// <summary>
        /// Closes a transaction that carried only packaging, after the readiness check; a nonzero
        /// code throws through ObslugaBledu.
        /// </summary>
        private void ZakonczSameOpakowania()
        {
            List<byte> polecenie = PosnetTools.BudujPolecenie(PosnetTools.TypOperacjiPosnet.SameOpakowania);
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(polecenie, port);
            int blad = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), PosnetTools.TypOperacjiPosnet.SameOpakowania);
            if (blad != 0)
            {
                ObslugaBledu(blad, String.Format("Wystąpił nieznany błąd o kodzie {0} podczas zamykania transakcji opakowań.", blad));
            }
        }

        #endregion

        /// <summary>
        /// Zwalnianie zasobów niezarządzalnych (port).
        /// </summary>
        public void Dispose()
        {
            // Closes the port given to the constructor, so any further command through this driver
            // or the port fails.
            port.Close();
        }

        /// <summary>
        /// Turns a printer error code into a FiskalizacjaException with a Polish message; codes not
        /// listed keep the caller's default message. Every path throws, so a call ends the calling
        /// method. Code 383 throws NiewykonanyRaportDobowyException instead, which lets callers
        /// tell a missing daily report apart from other errors.
        /// </summary>
        private void ObslugaBledu(int kodBledu, string domyslnyKomunikat)
        {
            string komunikat = domyslnyKomunikat;
            PosnetTools.LogujError(String.Format("Wystąpił błąd nr: {0}", kodBledu));
            switch (kodBledu)
            {
                case 10:
                    komunikat = string.Format("Błąd nietypowy - rezygnacja, przerwanie funkcji (kod błędu {0})", kodBledu);
                    break;
                case 50: case 51: case 52: case 53:case 54: case 55: case 56:
                    komunikat = string.Format("Błąd wykonywania operacji przez kasę (kod błędu {0}).", kodBledu);
                    break;
                case 323:
                    komunikat = string.Format("Funkcja zablokowana w konfiguracji (kod błędu {0})", kodBledu);
                    break;
                case 360:
                    komunikat = string.Format("Znaleziono zworę serwisową (kod błędu {0})", kodBledu);
                    break;
                case 361:
                    komunikat = string.Format("Nie znaleziono zwory (kod błędu {0})", kodBledu);
                    break;
                case 362:
                    komunikat = string.Format("Błąd weryfikacji danych klucza (kod błędu {0})", kodBledu);
                    break;
                case 363:
                    komunikat = string.Format("Upłynął czas na odpowiedź od klucza (kod błędu {0})", kodBledu);
                    break;
                case 382:
                    komunikat = string.Format("Próba wykonania raportu zerowego (kod błędu {0})", kodBledu);
                    break;
                case 383:
                    komunikat = string.Format("Brak raportu dobowego (kod błędu {0})", kodBledu);
                    throw new NiewykonanyRaportDobowyException(komunikat);
                case 384:
                    komunikat = string.Format("Brak rekordu w pamięci (kod błędu {0})", kodBledu);
                    break;
                case 400:
                    komunikat = string.Format("Błędna wartość (kod błędu {0})", kodBledu);
                    break;
                case 460:
                    komunikat = string.Format("Błąd zegara w trybie fiskalnym (kod błędu {0})", kodBledu);
                    break;
                case 461:
                    komunikat = string.Format("Błąd zegara w trybie niefiskalnym  (kod błędu {0})", kodBledu);
                    break;
                case 480:
                    komunikat = string.Format("Drukarka już autoryzowana, bezterminowo (kod błędu {0})", kodBledu);
                    break;
                case 481:
                    komunikat = string.Format("Nie rozpoczęto jeszcze autoryzacji (kod błędu {0})", kodBledu);
                    break;
                case 482:
                    komunikat = string.Format("Kod już wprowadzony (kod błędu {0})", kodBledu);
                    break;
                case 483:
                    komunikat = string.Format("Próba wprowadzenia błędnych wartości (kod błędu {0})", kodBledu);
                    break;
                case 484:
                    komunikat = string.Format("Minął czas pracy kasy, sprzedaż zablokowana (kod błędu {0})", kodBledu);
                    break;
                case 485:
                    komunikat = string.Format("Błędny kod autoryzacji (kod błędu {0})", kodBledu);
                    break;
                case 486:
                    komunikat = string.Format("Blokada autoryzacji. Wprowadź kod z klawiatury. (kod błędu {0})", kodBledu);
                    break;
                case 703:
                    komunikat = string.Format("Błąd stawki VAT (kod błędu {0})", kodBledu);
                    break;
                case 713:
                    komunikat = string.Format("Błędne parametry konfiguracji (kod błędu {0})", kodBledu);
                    break;
                case 717:
                    komunikat = string.Format("Za długa linia nagłówka albo stopki (kod błędu {0})", kodBledu);
                    break;
                case 721:
                    komunikat = string.Format("Błędny numer tekstu reklamowego (kod błędu {0})", kodBledu);
                    break;
                case 820:
                    komunikat = string.Format("Negatywny wynik testu (kod błędu {0})", kodBledu);
                    break;
                case 857:
                    komunikat = string.Format("Brak pamięci na inicjalizację bazy drukarkowej (kod błędu {0})", kodBledu);
                    break;
                case 1000:
                    komunikat = string.Format("Błąd fatalny modułu fiskalnego (kod błędu {0})", kodBledu);
                    break;
                case 1001:
                    komunikat = string.Format("Wypięta pamięc fiskalna (kod błędu {0})", kodBledu);
                    break;
                case 1002:
                    komunikat = string.Format("Błąd zapisu (kod błędu {0})", kodBledu);
                    break;
                case 1951:
                    komunikat = string.Format("Wpłata formą płatności przekracza max. wpłatę (kod błędu {0})", kodBledu);
                    break;
                case 1952:
                    komunikat = string.Format("Suma form płatności przekracza max. wpłatę (kod błędu {0})", kodBledu);
                    break;
                case 1953:
                    komunikat = string.Format("Formy płatności pokrywają już do zapłaty (kod błędu {0})", kodBledu);
                    break;
                case 1954:
                    komunikat = string.Format("Wpłata reszty przekracza max. wpłatę (kod błędu {0})", kodBledu);
                    break;
                case 1955:
                    komunikat = string.Format("Suma form płatności przekracza max.wpłatę (kod błędu {0})", kodBledu);
                    break;
                case 1957:
                    komunikat = string.Format("Przekroczony maksymalny zakres paragonu (kod błędu {0})", kodBledu);
                    break;
                case 1958:
                    komunikat = string.Format("Przekroczony zakres wartości opakowań (kod błędu {0})", kodBledu);
                    break;
                case 1959:
                    komunikat = string.Format("Przekroczony zakres wartości opakowań przy stornowaniu (kod błędu {0})", kodBledu);
                    break;
                case 1961:
                    komunikat = string.Format("Wpłata reszty zbyt duża (kod błędu {0})", kodBledu);
                    break;
                case 1962:
                    komunikat = string.Format("Wpłata formą płatności wartości 0 (kod błędu {0})", kodBledu);
                    break;
                case 1983:
                    komunikat = string.Format("Wartość bazowa ujemna lub równa 0 (kod błędu {0})", kodBledu);
                    break;
                case 1990:
                    komunikat = string.Format("Niedozwolone stornowanie towaru. Błędny stan transakcji (kod błędu {0})", kodBledu);
                    break;
                case 2000:
                    komunikat = string.Format("Błąd pola VAT (kod błędu {0})", kodBledu);
                    break;
                case 2002:
                    komunikat = string.Format("Brak nagłówka (kod błędu {0})", kodBledu);
                    break;
                case 2004:
                    komunikat = string.Format("Brak aktywnych stawek VAT (kod błędu {0})", kodBledu);
                    break;
                case 2005:
                    komunikat = string.Format("Brak trybu transakcji (kod błędu {0})", kodBledu);
                    break;
                case 2006:
                    komunikat = string.Format("Błąd pola cena (cena <= 0) (kod błędu {0})", kodBledu);
                    break;
                case 2007:
                    komunikat = string.Format("Błąd pola ilość (ilość <= 0) (kod błędu {0})", kodBledu);
                    break;
                case 2008:
                    komunikat = string.Format("Błąd kwoty total (kod błędu {0})", kodBledu);
                    break;
                case 2009:
                    komunikat = string.Format("Błąd kwoty total, równa 0 (kod błędu {0})", kodBledu);
                    break;
                case 2010:
                    komunikat = string.Format("Przekroczony zakres totalizerów dobowych (kod błędu {0})", kodBledu);
                    break;
                case 2021:
                    komunikat = string.Format("Próba ponownego ustawienia zegara (kod błędu {0})", kodBledu);
                    break;
                case 2022:
                    komunikat = string.Format("Zbyt duża różnica dat (kod błędu {0})", kodBledu);
                    break;
                case 2023:
                    komunikat = string.Format("Różnica większa niż godzina w trybie użytkownika w trybie fiskalnym (kod błędu {0})", kodBledu);
                    break;
                case 2026:
                    komunikat = string.Format("Błąd zegara (kod błędu {0})", kodBledu);
                    break;
                case 2031:
                    komunikat = string.Format("Błąd pola NIP (kod błędu {0})", kodBledu);
                    break;
                case 2038:
                    komunikat = string.Format("Urządzenie w trybie transakcji (kod błędu {0})", kodBledu);
                    break;
                case 2041:
                    komunikat = string.Format("Próba zakończenia pozytywnego paragonu z wartością 0 (kod błędu {0})", kodBledu);
                    break;
                case 2054:
                    komunikat = string.Format("Formy płatności nie pokrywają kwoty do zapłaty lub reszty (kod błędu {0})", kodBledu);
                    break;
                case 2055:
                    komunikat = string.Format("Błędna linia (kod błędu {0})", kodBledu);
                    break;
                case 2056:
                    komunikat = string.Format("Tekst pusty (kod błędu {0})", kodBledu);
                    break;
                case 2057:
                    komunikat = string.Format("Przekroczony rozmiar (kod błędu {0})", kodBledu);
                    break;
                case 2058:
                    komunikat = string.Format("Błędna liczba linii (kod błędu {0})", kodBledu);
                    break;
                // Code 2060 gets a specific message when an invoice has queued packaging, pointing
                // to the invoice printing setting. Otherwise it gets the generic transaction-state
                // message.
                case 2060:
                    if (m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura && CacheOpakowan.Count > 0)
                    {
                        komunikat = string.Format("Podczas wydruku faktur nie ma możliwości obrotu opakowaniami, zmień parametr \"Drukuj faktury na drukarce fiskalnej\" (kod błędu {0})", kodBledu);
                    } else
                    {
                        komunikat = string.Format("Błędny stan transakcji (kod błędu {0})", kodBledu);
                    }
                    break;
                case 2062:
                    komunikat = string.Format("Jest wydrukowana część innego dokumentu (kod błędu {0})", kodBledu);
                    break;
                case 2063:
                    komunikat = string.Format("Błąd parametru (kod błędu {0})", kodBledu);
                    break;
                case 2064:
                    komunikat = string.Format("Brak rozpoczęcia wydruku lub transakcji (kod błędu {0})", kodBledu);
                    break;
                case 2067:
                    komunikat = string.Format("Błąd ustawień konfiguracyjnych wydruków / drukarki (kod błędu {0})", kodBledu);
                    break;
                case 2070:
                    komunikat = string.Format("Data przeglądu wcześniejsza od systemowej (kod błędu {0})", kodBledu);
                    break;
                case 2102:
                    komunikat = string.Format("Stawka nieaktywna (kod błędu {0})", kodBledu);
                    break;
                case 2103:
                    komunikat = string.Format("Nieprawidłowa stawka VAT (kod błędu {0})", kodBledu);
                    break;
                case 2104:
                    komunikat = string.Format("Błąd nazwy (kod błędu {0})", kodBledu);
                    break;
                case 2105:
                    komunikat = string.Format("Błąd przypisania stawki (kod błędu {0})", kodBledu);
                    break;
                case 2106:
                    komunikat = string.Format("Towar został zablokowany ze względu na zmianę stawki VAT - skontaktuj się z serwisantem (kod błędu {0})", kodBledu);
                    break;
                case 2523:
                    komunikat = string.Format("Błędna stawka VAT (kod błędu {0})", kodBledu);
                    break;
                case 2701:
                    komunikat = string.Format("Błąd identyfikatora stawki podatkowej (kod błędu {0})", kodBledu);
                    break;
                case 2702:
                    komunikat = string.Format("Błędny identyfiaktor dodatkowej stopki (kod błędu {0})", kodBledu);
                    break;
                case 2703:
                    komunikat = string.Format("Przekroczona liczba dodatkowych stopek (kod błędu {0})", kodBledu);
                    break;
                case 2704:
                    komunikat = string.Format("Zbyt słaby akumulator (kod błędu {0})", kodBledu);
                    break;
                case 2705:
                    komunikat = string.Format("Błędny identyfikator typu formy płatności (kod błędu {0})", kodBledu);
                    break;
                case 2802:
                    komunikat = string.Format("Błąd weryfikacji wartości linii sprzedaży (kod błędu {0})", kodBledu);
                    break;
                case 2803:
                    komunikat = string.Format("Błąd weryfikacji wartości opakowania (kod błędu {0})", kodBledu);
                    break;
                case 2804:
                    komunikat = string.Format("Błąd weryfikacji watości formy płatności (kod błędu {0})", kodBledu);
                    break;
                case 2805:
                    komunikat = string.Format("Błąd weryfikacji wartości fiskalnej (kod błędu {0})", kodBledu);
                    break;
                case 2806:
                    komunikat = string.Format("Błąd weryfikacji wartości opakowań dodatnich (kod błędu {0})", kodBledu);
                    break;
                case 2807:
                    komunikat = string.Format("Błąd weryfikacji wartości opakowań ujemnych (kod błędu {0})", kodBledu);
                    break;
                case 2808:
                    komunikat = string.Format("Błąd weryfikacji wartości wpłaconych form płatności (kod błędu {0})", kodBledu);
                    break;
                case 2809:
                    komunikat = string.Format("Błąd weryfikacji wartości reszt (kod błędu {0})", kodBledu);
                    break;
                case 2851:
                    komunikat = string.Format("Błąd stornowania - błędna ilość (kod błędu {0})", kodBledu);
                    break;
                case 2852:
                    komunikat = string.Format("Błąd stornowania - błędna wartość (kod błędu {0})", kodBledu);
                    break;
            }

            PosnetTools.LogujError(komunikat);
            throw new FiskalizacjaException(komunikat);
        }

        /// <summary>
        /// Opens a nonfiscal printout with the given form and header numbers, after the readiness
        /// check; a nonzero code throws through ObslugaBledu.
        /// </summary>
        private void RozpocznijWydrukNiefiskalny(int nrFormatki, int nrNaglowka)
        {
            int kodBledu = 0;
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(PosnetTools.BudujPolecenie(PosnetTools.TypOperacjiPosnet.RozpoczecieFormatki,
            new Dictionary<PosnetTools.ParametrPolecenia, string>()
            {
                {PosnetTools.ParametrPolecenia.NumerFormatki, nrFormatki.ToString()},
                {PosnetTools.ParametrPolecenia.NumerNaglowkaFormatki, nrNaglowka.ToString()}
            }),
            port);
            kodBledu = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), PosnetTools.TypOperacjiPosnet.RozpoczecieFormatki);
            if (kodBledu != 0)
            {
                ObslugaBledu(kodBledu, string.Format("Wystąpił nieznany błąd o kodzie {0} podczas rozpoczynania niefiskalnego wydruku.", kodBledu));
            }
        }

        /// <summary>
        /// Prints one line of an open nonfiscal printout, sending the form number, the line number
        /// and its text parameter.
        /// </summary>
        private void WyslijLinieWydrukuNiefiskalnego(int nrFormatki, int nrLinii, string parametr)
        {
            int kodBledu = 0;
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(PosnetTools.BudujPolecenie(PosnetTools.TypOperacjiPosnet.LiniaFormatki,
            new Dictionary<PosnetTools.ParametrPolecenia, string>()
            {
                {PosnetTools.ParametrPolecenia.NumerFormatki, nrFormatki.ToString()},
                {PosnetTools.ParametrPolecenia.NumerLiniiFormatki, nrLinii.ToString()},
                {PosnetTools.ParametrPolecenia.ParametrLiniiFormatki, parametr}
            }),
            port);
            kodBledu = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), PosnetTools.TypOperacjiPosnet.LiniaFormatki);
            if (kodBledu != 0)
            {
                ObslugaBledu(kodBledu, string.Format("Wystąpił nieznany błąd o kodzie {0} podczas drukowania linii niefiskalnego wydruku.", kodBledu));
            }
        }

        /// <summary>
        /// Closes the nonfiscal printout for the given form. In this class it follows
        /// RozpocznijWydrukNiefiskalny and the lines for the same form.
        /// </summary>
        private void ZakonczWydrukNiefiskalny(int nrFormatki)
        {
            int kodBledu = 0;
            SprawdzMozliwoscOdbioru();
            PosnetTools.WyslijNaPort(PosnetTools.BudujPolecenie(PosnetTools.TypOperacjiPosnet.ZakonczenieFormatki,
            new Dictionary<PosnetTools.ParametrPolecenia, string>()
            {
                {PosnetTools.ParametrPolecenia.NumerFormatki, nrFormatki.ToString()},
            }),
            port);
            kodBledu = PosnetTools.ParsujOdpowiedz(PosnetTools.OdbierzOdpowiedz(port, PosnetTools.ETX), PosnetTools.TypOperacjiPosnet.ZakonczenieFormatki);
            if (kodBledu != 0)
            {
                ObslugaBledu(kodBledu, string.Format("Wystąpił nieznany błąd o kodzie {0} podczas zamykania niefiskalnego wydruku.", kodBledu));
            }
        }

        /// <summary>
        /// Kind of a queued packaging operation. WyslijOpakowanie sends Sprzedaz as flag 0 and
        /// Zwrot as flag 1.
        /// </summary>
        private enum RodzajOperacjiNaOpakowaniu
        {
            Sprzedaz,
            Zwrot
        }

        /// <summary>
        /// Pairs a packaging item with its kind while it waits in the queue until closing; both
        /// fields are set only in the constructor.
        /// </summary>
        private class OperacjaNaOpakowaniu
        {
            private OpakowanieDokumentFiskalny opakowanie;
            private RodzajOperacjiNaOpakowaniu rodzaj;

            public OpakowanieDokumentFiskalny Opakowanie
            {
                get { return opakowanie; }
            }

            public RodzajOperacjiNaOpakowaniu Rodzaj
            {
                get { return rodzaj; }
            }

            public OperacjaNaOpakowaniu(OpakowanieDokumentFiskalny opakowanie, RodzajOperacjiNaOpakowaniu rodzaj)
            {
                this.opakowanie = opakowanie;
                this.rodzaj = rodzaj;
            }
        }
    }
}
