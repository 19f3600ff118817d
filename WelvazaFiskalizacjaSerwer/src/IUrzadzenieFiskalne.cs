using System;
using System.Collections.Generic;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego;
using log4net;
using System.Collections.Concurrent;

namespace Welvaza.Fiskalizacja.Serwer
{
    /// <summary>
    /// Reprezentuje pojedyncze urządzenie fiskalne.
    /// </summary>
    public interface IUrzadzenieFiskalne
    {
        String NazwaUrzadzenia { get; }

        ISterownikFiskalizacji SterownikFiskalizacji { get; }

        IStanUrzadzeniaFiskalnego Stan { get; set; }

        /// <summary>
        /// Metoda służąca do zlecania wykonania zadań na urządzeniu fiskalnym. Zadania są wykonywane w kolejności dodania.
        /// </summary>
        /// <param name="zadanie">Zadanie do wykonania na urządzeniu.</param>
        void DodajZadanieDoKolejki(IZadanieFiskalizacji zadanie);

        /// <summary>
        /// Polecenie otwarcia szuflady kasowej urządzenia.
        /// </summary>
        void OtworzSzuflade();

        /// <summary>
        /// Polecenie wykonania raportu dobowego.
        /// </summary>
        void WykonajRaportDobowy();

        /// <summary>
        /// Polecenie rozpoczęcia fiskalizacji usługi/towaru.
        /// </summary>
        void RozpocznijFiskalizacje(DokumentFiskalny dokument, int idParagonu);

        /// <summary>
        /// Polecenie fiskalizacji pozycji.
        /// </summary>
        /// <param name="pozycja">Pozycja paragonu.</param>
        void FiskalizujPozycje(IElementDokumentFiskalny pozycja);

        /// <summary>
        /// Polecenie stornowania pozycji.
        /// </summary>
        /// <param name="pozycja">Pozycja paragonu.</param>
        void StornoPozycji(IElementDokumentFiskalny pozycja);

        /// <summary>
        /// Programuje dane nagłówka drukarki.
        /// </summary>
        /// <param name="linieNaglowka">Nowa treść nagłówka</param>
        void ProgramujNaglowek(IEnumerable<string> linieNaglowka);

        /// <summary>
        /// Następuje anulowanie fiskalizacji.
        /// </summary>
        void AnulujFiskalizacje();

        /// <summary>
        /// Called by the error mapping for no paper, a missing daily report and transmission
        /// errors.
        /// </summary>
        void BladObslugowy();

        /// <summary>
        /// Called by the error mapping for buyer data errors and general fiscal errors.
        /// </summary>
        void BladBezobslugowy();

        WynikPrzywracaniaPoBledzie WznowPoBledzie();

        void Wstrzymaj();

        void Wznow();

        void WyczyscKolejkeZadan();

        /// <summary>
        /// The buyer id may be null, as the offline job passes null when it has no document.
        /// </summary>
        void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy);

        /// <summary>
        /// Sprawdza połączenie z urządzeniem.
        /// </summary>
        bool TestujUrzadzenie();
    }
}
