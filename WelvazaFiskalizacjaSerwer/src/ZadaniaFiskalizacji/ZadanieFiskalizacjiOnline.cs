/*
 * Parent of a receipt printed step by step. Each method wraps one step in a subtask that refers
 * back to this object and adds it to the device queue. Because the device runs queued tasks in the
 * order added, the order of calls here becomes the order of commands on the device: start, then
 * positions or voids, then finish or cancel.
 */
using Welvaza.Fiskalizacja.Wspolne;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieFiskalizacjiOnline : DostawcaStanuZadania
    {
        private readonly IUrzadzenieFiskalne urzadzenie;
        private int idParagonu;
        private DokumentFiskalny m_dok;

        /// <summary>
        /// Uses the parameterless base constructor, so the device name in the status stays null.
        /// </summary>
        public ZadanieFiskalizacjiOnline(IUrzadzenieFiskalne urzadzenie, string nazwaStanowiska, int idParagonu)
        {
            this.urzadzenie = urzadzenie;
            this.nazwaStanowiska = nazwaStanowiska;
            this.idParagonu = idParagonu;
        }

        public ZadanieFiskalizacjiOnline(IUrzadzenieFiskalne urzadzenie, string nazwaStanowiska, int idParagonu, DokumentFiskalny dokFisk)
        {
            this.urzadzenie = urzadzenie;
            this.nazwaStanowiska = nazwaStanowiska;
            this.idParagonu = idParagonu;
            this.m_dok = dokFisk;
        }

        public void RozpocznijFiskalizacje()
        {
            // m_dok is null when the three-argument constructor was used.
            var zadanie = new ZadanieRozpoczeciaFiskalizacjiOnline(this, idParagonu, m_dok);
            urzadzenie.DodajZadanieDoKolejki(zadanie);
        }

        /// <summary>
        /// Uses its own receipt id argument rather than the one given at construction.
        /// </summary>
        internal void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            var zadanie = new ZadanieZakonczeniaFiskalizacjiOnline(this, idParagonu, wplaconaKwota, nrIdNabywcy);
            urzadzenie.DodajZadanieDoKolejki(zadanie);
        }

        internal void FiskalizujPozycje(IElementDokumentFiskalny pozycja)
        {
            var zadanie = new ZadanieWyslaniaPozycjiFiskalizacjiOnline(this, pozycja);
            urzadzenie.DodajZadanieDoKolejki(zadanie);
        }

        internal void StornoPozycji(IElementDokumentFiskalny pozycja)
        {
            var zadanie = new ZadanieStornaPozycjiFiskalnejOnline(this, pozycja);
            urzadzenie.DodajZadanieDoKolejki(zadanie);
        }

        internal void AnulujFiskalizacje()
        {
            var zadanie = new ZadanieAnulowaniaFiskalizacjiOnline(this);
            urzadzenie.DodajZadanieDoKolejki(zadanie);
        }
    }
}
