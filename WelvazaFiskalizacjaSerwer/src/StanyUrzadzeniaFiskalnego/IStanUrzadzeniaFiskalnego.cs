using System.Collections.Generic;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    /// <summary>
    /// State of one device. Most calls register jobs in that device's queue rather than running
    /// them at once.
    /// </summary>
    public interface IStanUrzadzeniaFiskalnego
    {
        IUrzadzenieFiskalne Urzadzenie { get; }
        /// <summary>
        /// Rezerwuje stanowisko na urządzeniu fiskalnym. Jeśli stanowisko jest już zarezerwowane to wywołanie zwraca
        ///  -1, w przeciwnym razie zwraca token służący do zwolnienia stanowiska.
        /// </summary>
        /// <returns>-1 lub token służący do zwolnienia zarezerwowanego stanowiska.</returns>
        int Zarezerwuj();
        /// <summary>
        /// Zwolnienie stanowiska do wykorzystania przez innego klienta.
        /// </summary>
        /// <param name="token">Token nadany przez metodę Zarezerwuj.</param>
        void Zwolnij(int token);
        /// <summary>
        /// Wymuszenie pozostania w stanie wykonywania operacji fiskalnych. Jeśli wykonujemy operację wieloetapową, którą
        /// chcemy wykonać bez przeszkód, najpierw wykonujemy polecenie Zarezerwuj a po jego udanym wykonaniu operacji fiskalnej
        /// zwalniamy stanowisko poleceniem Zwolnij.
        /// </summary>
        void PrzejmijRezerwacje();
        /// <summary>
        /// Rejestruje w kolejce zadań zadanie fiskalizacji pozycji.
        /// </summary>
        /// <param name="pozycja">Pozycja, która ma zostać zafiskalizowana.</param>
        void FiskalizujPozycje(IElementDokumentFiskalny pozycja);
        /// <summary>
        /// Rejestruje w kolejce zadań zadanie rozpoczęcia fiskalizacji. Dotyczy to odpowiedniego stanowiska.
        /// </summary>
        void RozpocznijFiskalizacje(DokumentFiskalny dokument, int idParagonu);
        /// <summary>
        /// Rejestruje zadanie anulowania fiskalizacji.
        /// </summary>
        void AnulujFiskalizacje();
        /// <summary>
        /// Rejestruje zadanie stornowania pozycji.
        /// </summary>
        /// <param name="pozycja">Pozycja, pozycja do stornowania.</param>
        void StornoPozycji(IElementDokumentFiskalny pozycja);
        /// <summary>
        /// Rejestruje zadanie wykonania raportu dobowego.
        /// </summary>
        void WykonajRaportDobowy();

        /// <summary>
        /// Rejestruje sprzedaż opakowania.
        /// </summary>
        /// <param name="opakowanie">Dane o opakowaniu.</param>
        void SprzedajOpakowanie(OpakowanieDokumentFiskalny opakowanie);

        /// <summary>
        /// Loguje w log fakt zakończenia wykonywania zadań fiskalizacji. Niestety jest to implementacyjnie wystawianie 
        /// w URZĄDZENIE FISKALNE pustej kolejki zadań
        /// </summary>
        void PustaKolejkaZadan();

        /// <summary>
        /// Accepts any job implementing IWykonawcaZadaniaFiskalizacji, which is run against
        /// Urzadzenie.
        /// </summary>
        void WykonajZadanie(IWykonawcaZadaniaFiskalizacji zadanie);
        /// <summary>
        /// Zaprogramowanie nagłówka drukarki.
        /// </summary>
        /// <param name="linieNaglowka">nowy nagłówek.</param>
        void ProgramujNaglowek(IEnumerable<string> linieNaglowka);

        /// <summary>
        /// Zwrócenie opakowania
        /// </summary>
        void ZwrocOpakowanie(OpakowanieDokumentFiskalny opakowanie);

        void Wstrzymaj();

        void Wznow();

        void OtworzSzuflade();

        /// <summary>
        /// These mirror the device's error paths used by the job error mapping.
        /// </summary>
        void BladBezobslugowy();

        void BladObslugowy();

        WynikPrzywracaniaPoBledzie WznowPoBledzie();

        /// <summary>
        /// The buyer id may be null, as on the device method of the same name.
        /// </summary>
        void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy);
    }
}
