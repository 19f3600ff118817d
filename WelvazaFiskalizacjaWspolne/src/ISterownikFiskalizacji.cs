/*
 * Shared fiscal types: VAT rate symbols, buyer identification number kinds, and the contract every
 * fiscal driver implements. A driver exposes its SerialPort and is IDisposable. It receives the
 * document start, then item, storno and packaging calls, and then either a finish carrying the
 * receipt id, paid amount and buyer number, or a cancel. It also offers daily reports, header
 * programming, drawer opening, connection tests and a recovery check.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml.Serialization;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Reprezentuje poszczególne stawki VAT
    /// </summary>
    public enum SymbolStawkiVAT
    {
        /// <summary>
        /// Explicit values 0 to 6 keep each symbol's integer stable when cast or serialized,
        /// independent of declaration order.
        /// </summary>
        A=0,
        B=1,
        C=2,
        D=3,
        E=4,
        F=5,
        G=6
    }

    /// <summary>
    /// Definiuje rodzaje numerów identyfikacyjnych nabywcy
    /// </summary>
    public enum TypNumeruIdNabywcy
    {
        /// <summary>
        /// Numer identyfikacyjny nie został określony
        /// </summary>
        Brak,
        NIP,
        REGON,
        PESEL
    }

    /// <summary>
    /// Drivers own a port and resources, so callers are expected to Dispose them when finished.
    /// </summary>
    public interface ISterownikFiskalizacji:IDisposable
    {
        SerialPort Port { get; }
        string ZwrocNazweProtokolu();
        void FiskalizujPozycje(TowarDokumentFiskalny pozycja);
        void RozpocznijFiskalizacje(DokumentFiskalny dokument, int idParagonu);
        void AnulujFiskalizacje();
        void Storno(TowarDokumentFiskalny pozycja);
        void SprzedazOpakowania(OpakowanieDokumentFiskalny opakowanie);
        void ZwrotOpakowania(OpakowanieDokumentFiskalny opakowanie);
        void WykonajRaportDobowy();
        void ProgramujNaglowek(IEnumerable<string> linieNaglowka);
        bool TestujPolaczenie();
        void OtworzSzuflade();
        /// <summary>
        /// Returns flag values, so both MoznaFiskalizowac and OstatniaFiskalizacjaPoprawna can be
        /// set at once (value 3).
        /// </summary>
        WynikPrzywracaniaPoBledzie SprawdzCzyMoznaFiskalizowac();

        void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy);
    }
}
