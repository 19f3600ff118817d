/*
 * Prints a whole receipt in one task from a prepared list of positions. It opens the receipt,
 * sends each position as a sale or a void in list order, and closes it with the paid amount. The
 * base Wykonaj catches any exception thrown here, after the finally block has already set the
 * finish time.
 */
using Welvaza.Fiskalizacja.Wspolne;
using log4net;
using System.Collections.Generic;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    /// <summary>
    /// Zaawansowane zadanie fiskalizacji, które pobiera dane o dokumencie fiskalnym. Rozbija je na
    /// indywidualne operacje na urządzeniu fiskalnym.
    /// </summary>
    public class ZadanieFiskalizacjiOffline : AbstrakcyjneZadanieFiskalizacjiZObslugaBledow
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Enumerated only when the task runs, not when it is built.
        /// </summary>
        private readonly IEnumerable<PozycjaOfflineDokumentuFiskalnego> pozycje;
        private readonly int idParagonu;
        private readonly decimal wplaconaKwota;
        private readonly DokumentFiskalny dokument;

        /// <summary>
        /// Without a document, null is passed to RozpocznijFiskalizacje and as the buyer
        /// identification number.
        /// </summary>
        public ZadanieFiskalizacjiOffline(IEnumerable<PozycjaOfflineDokumentuFiskalnego> pozycje,
            string nazwaStanowiska, int idParagonu, decimal wplaconaKwota)
            : base(null, nazwaStanowiska)
        {
            log.Info("Tworzenie zadania fiskalizacji offline");
            this.pozycje = pozycje;
            this.nazwaStanowiska = nazwaStanowiska;
            this.idParagonu = idParagonu;
            this.wplaconaKwota = wplaconaKwota;
            this.dokument = null;
        }

        public ZadanieFiskalizacjiOffline(IEnumerable<PozycjaOfflineDokumentuFiskalnego> pozycje,
            string nazwaStanowiska, int idParagonu, decimal wplaconaKwota, DokumentFiskalny dokument)
            : base(null, nazwaStanowiska)
        {
            log.Info("Tworzenie zadania fiskalizacji offline");
            this.pozycje = pozycje;
            this.nazwaStanowiska = nazwaStanowiska;
            this.idParagonu = idParagonu;
            this.wplaconaKwota = wplaconaKwota;
            this.dokument = dokument;
        }


        public override void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie)
        {
            log.Info("Wykonywanie zadania fiskalizacji offline");
            log.Debug(urzadzenie);
            try
            {
                // The device name is null after construction and is taken from the device that
                // runs the task.
                this.nazwaUrzadzenia = urzadzenie.NazwaUrzadzenia;
                stanFiskalizacji = StanFiskalizacjiClass.Fiskalizowanie;
                urzadzenie.RozpocznijFiskalizacje(dokument, idParagonu);
                foreach (PozycjaOfflineDokumentuFiskalnego pozycja in pozycje)
                {
                    // Any kind other than Normalna is sent as a void.
                    if (pozycja.RodzajPozycji == PozycjaOfflineDokumentuFiskalnego.RodzajPozycjiEnum.Normalna)
                        urzadzenie.FiskalizujPozycje(pozycja.Element);
                    else
                        urzadzenie.StornoPozycji(pozycja.Element);
                }
                urzadzenie.ZakonczFiskalizacje(idParagonu, wplaconaKwota, dokument != null ? dokument.NrIdentNabywcy : null);
                // Reached only if every device call succeeded; otherwise the state stays
                // Fiskalizowanie until the base handler replaces it.
                stanFiskalizacji = StanFiskalizacjiClass.Zafiskalizowany;
                log.Info("Fiskalizacja offline zakończona sukcesem");
            }
            finally
            {
                // Runs on success and on failure, so a failed receipt also gets a finish time.
                czasZakonczenia = System.DateTime.Now;
            }
        }
    }
}
