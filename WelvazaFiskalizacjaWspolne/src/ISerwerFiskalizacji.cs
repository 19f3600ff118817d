using System;
using System.Collections.Generic;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Server contract used by point-of-sale stations: devices are reserved with a token, tasks run
    /// online per item or offline as a whole list.
    /// </summary>
    public interface ISerwerFiskalizacji
    {
        /// <summary>
        /// Wykonuje operację fiskalizacji.
        /// </summary>
        /// <param name="listaPozycji">lista zleceń do zrealizowania</param>
        int FiskalizujOffline(IEnumerable<PozycjaOfflineDokumentuFiskalnego> listaPozycji, string nazwaUrzadzenia, string nazwaStanowiska);


        /// <summary>
        /// Offline overloads add, in order, the receipt identifier, the amount paid and extra
        /// document lines; shorter overloads omit the later arguments.
        /// </summary>
        int FiskalizujOffline(IEnumerable<PozycjaOfflineDokumentuFiskalnego> listaPozycji, string nazwaUrzadzenia, string nazwaStanowiska, int idParagonu);

        int FiskalizujOffline(IEnumerable<PozycjaOfflineDokumentuFiskalnego> listaPozycji, string nazwaUrzadzenia, string nazwaStanowiska, int idParagonu, decimal wplaconaKwota);

        int FiskalizujOffline(IEnumerable<PozycjaOfflineDokumentuFiskalnego> listaPozycji, string nazwaUrzadzenia, string nazwaStanowiska, int idParagonu, decimal wplaconaKwota, DokumentFiskalny dokument);

        /// <summary>
        /// Czyści kolejkę zadań dla urządzenia o podanej nazwie.
        /// </summary>
        /// <param name="nazwaUrzadzenia">nazwa urządzenia</param>
        void WyczyscKolejkeUrzadzenia(string nazwaUrzadzenia);

        /// <summary>
        /// Wznawia wątki obsługujące zadania fiskalizacji paragonów.
        /// </summary>
        void WznowPetleUrzadzen();

        /// <summary>
        /// Opens an online fiscal task on a device already reserved with this token and returns the
        /// task identifier used by the item calls.
        /// </summary>
        int RozpocznijFiskalizacje(int tokenRezerwacji, int idParagonu);

        /// <summary>
        /// Same as the two-argument form, but also passes the document data (invoice, buyer, extra
        /// lines) to print.
        /// </summary>
        int RozpocznijFiskalizacje(int tokenRezerwacji, int idParagonu, DokumentFiskalny dokument);

        /// <summary>
        /// Registers one item within an online task started by RozpocznijFiskalizacje.
        /// </summary>
        void FiskalizujPozycje(IElementDokumentFiskalny pozycja, int idZadania);


        /// <summary>
        /// Cancels one item within an open online task.
        /// </summary>
        void StornoPozycji(IElementDokumentFiskalny pozycjaDokumentuFiskalnego, int idZadaniaOnline);

        /// <summary>
        /// Abandons an open online task without closing the receipt.
        /// </summary>
        void AnulujFiskalizacje(int idZadania);

        /// <summary>
        /// Closes an online task; longer overloads add the receipt identifier, the amount paid and
        /// the buyer identification number.
        /// </summary>
        void ZakonczFiskalizacje(int idZadania);

        void ZakonczFiskalizacje(int idZadania, int idParagonu);

        void ZakonczFiskalizacje(int idZadania, int idParagonu, decimal wplaconaKwota);

        void ZakonczFiskalizacje(int idZadania, int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja idNabywcy);


        /// <summary>
        /// Rezerwuje sterownik fiskalny dla wskazanego stanowiska.
        /// </summary>
        /// <param name="nazwaUrzadzenia">nazwa urządzenia</param>
        /// <returns>token rezerwacji</returns>
        int ZarezerwujUrzadzenie(string nazwaUrzadzenia,string nazwaStanowiska);

        /// <summary>
        /// Zwalnia rezerwację urządzenia.
        /// </summary>
        /// <param name="tokenRezerwacji">token otrzymany przez wywołanie metody ZarezerwujUrzadzenie()</param>
        void ZwolnijUrzadzenie(int tokenRezerwacji);

        /// <summary>
        /// Wykonuje raport dobowy.
        /// </summary>
        int WykonajRaportDobowy(string nazwaUrzadzenia, string nazwaStanowiska);


        /// <summary>
        /// Pobiera obiekty informacji o zadaniach fiskalizacyjnych znajdujących się w kolejce do realizacji lub będących
        /// aktualnie obsługiwanymi.
        /// </summary>
        /// <returns>
        /// Zwraca informacje o zadaniach fiskalizacyjnych.
        /// </returns>
        System.Collections.Generic.IList<ZadanieFiskalizacjiInfo> PobierzInformacjeOZadaniachFiskalizacji();

        /// <summary>
        /// Zwraca stan fiskalizacji o danym identyfikatorze.
        /// </summary>
        /// <param name="idZadania">identyfikator zadania fiskalizacji</param>
        StanFiskalizacjiClass SprawdzStanZadania(int idZadania);

        /// <summary>
        /// Wykonuje nadanie nagłówka wydruku na sterowniku.
        /// </summary>
        /// <param name="nazwaUrzadzenia">nazwa urządzenia</param>
        /// <param name="linieNaglowka">linie nagłówka</param>
        /// <param name="nazwaStanowiska">nazwa stanowiska</param>
        void ProgramujNaglowek(string nazwaUrzadzenia, IEnumerable<string> linieNaglowka,string nazwaStanowiska);

        /// <summary>
        /// Otwiera szufladę lub wysyła impuls do urządzenia sterującego szufladą.
        /// </summary>
        /// <param name="nazwaUrzadzenia">nazwa urządzenia</param>
        void OtworzSzuflade(string nazwaUrzadzenia);

        /// <summary>
        /// Ustawia drukarkę w taki sposób, aby zakupy mogły być kontynuowane.
        /// Jeżeli operacja się powiedzie to metoda zwróci true
        /// </summary>
        /// <param name="nazwaStanowiska">nazwa stanowiska</param>
        bool PrzywrocPoBledzie(string nazwaUrzadzenia, string nazwaStanowiska);
        /// <summary>
        /// Ustawia drukarkę w taki sposób, aby zakupy mogły być kontynuowane.
        /// </summary>
        /// <param name="nazwaStanowiska">nazwa stanowiska</param>
        WynikPrzywracaniaPoBledzie PrzywrocPoBledzieEnum(string nazwaUrzadzenia, string nazwaStanowiska);

        /// <summary>
        /// Metoda testująca serwer
        /// </summary>
        /// <returns>
        /// Zwraca true, jeżeli wszystko przebiegło prawidłowo
        /// </returns>
        bool TestujSerwer();

        /// <summary>
        /// Metoda testująca sterownik fiskalny
        /// </summary>
        /// <param name="nazwaUrzadzenia">nazwa sterownika fiskalnego
        /// </param>
        /// <returns>
        /// Zwraca true, jeżeli wszystko przebiegło prawidłowo
        /// </returns>
        bool TestujUrzadzenie(string nazwaUrzadzenia);

        /// <summary>
        /// Returns the protocol name reported by the driver of the named device.
        /// </summary>
        string ZwrocNazweProtokolu(string nazwaUrzadzenia);

        /// <summary>
        /// Tells whether a reservation token is still held, so a station can check its reservation
        /// before using it.
        /// </summary>
        bool TokenRezerwacjiUzywany(int tokenRezerwacji);

        /// <summary>
        /// Tells whether a task identifier still refers to a live task.
        /// </summary>
        bool ZadanieUzywane(int idZadania);

        /// <summary>
        /// Takes over an existing reservation of the device for the given station and returns the
        /// token to use from then on.
        /// </summary>
        int PrzejmijRezerwacje(string nazwaUrzadzenia, string nazwaStanowiska);
    }

    /// <summary>
    /// Flag Enum określające wynik przywracania drukarki fiskalnej po błędzie.
    /// </summary>
    [Flags]
    [Serializable]
    public enum WynikPrzywracaniaPoBledzie
    {
        /// <summary>
        /// Nie można kontynuować pracy z drukarką.
        /// </summary>
        NieMoznaFiskalizowac = 0,
        /// <summary>
        /// Można kontynuować fiskalizację.
        /// </summary>
        MoznaFiskalizowac = 1,
        /// <summary>
        /// Ostatnia transakcja została poprawnie zakończona.
        /// </summary>
        OstatniaFiskalizacjaPoprawna = 2,
    }
}
