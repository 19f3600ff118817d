using System;

namespace Welvaza.Fiskalizacja.SterownikiUF.Elzab
{
    /// <summary>
    /// Each member is one bit of the 32-bit value decoded from the first four reply bytes. On
    /// little-endian machines, 0x01–0x08 come from byte 0, 0x100–0x8000 from byte 1,
    /// 0x10000–0x800000 from byte 2, and 0x08000000 and 0x40000000 from byte 3. Nieznany is zero
    /// and is not a bit, so FlagaUstawiona reports it only when the whole value is zero. Undefined
    /// bits, for example 0x10–0x80, stay in Flagi but get no name in ElzabStatus.ToString. A value
    /// must stay a single bit, or ToString would list it only when all of its bits are set.
    /// </summary>
    [Flags]
    public enum ElzabFlagiEnum : int
    {
        /// <summary>
        /// Aktualny poprawny status (miejsce na różne sygnalizacje)
        /// </summary>
        Nieznany = 0x00000000,
        /// <summary>
        /// Wpisane dane o producencie, 
        /// </summary>
        WpisaneDaneOProducencie = 0x00000001,
        /// <summary>
        /// Wpisanie danych o użytkowniku fiskalizowanego modułu
        /// </summary>
        WpisaneDaneOUzytkowniku = 0x00000002,
        /// <summary>
        /// Moduł  w trybie tylko do odczytu
        /// </summary>
        ModulWTrybieTylkoDoOdczytu = 0x00000004,
        /// <summary>
        /// Moduł  w trybie fiskalnym
        /// </summary>
        ModulWTrybieFiskalnym = 0x00000008,
        /// <summary>
        /// Brak miejsca w bazie kontrolnej nazw i stawek
        /// </summary>
        BrakMiejscaWBazieKontrolnejNazwIStawek = 0x00000100,
        /// <summary>
        /// Dokument do wydrukowania w pamięci
        /// </summary>
        DokumentDoWydrukowaniaWPamieci = 0x00000200,
        /// <summary>
        /// Mało miejsca w pamięci fiskalnej
        /// </summary>
        MaloMiejscaWPamieciFiskalnej = 0x00000400,
        /// <summary>
        /// Niewykonany raport dobowy
        /// </summary>
        NiewykonanyRaportDobowy = 0x00000800,
        /// <summary>
        /// Błąd w pamięci RAM
        /// </summary>
        BladWPamieciRAM = 0x00001000,
        /// <summary>
        /// Zablokowanie nazwy towaru w paragonie
        /// </summary>
        ZablokowanieNazwyTowaruWParagonie = 0x00002000,
        /// <summary>
        /// Brak wyswietlacza klienta
        /// </summary>
        BrakWyswietlaczaKlienta = 0x00004000,
        /// <summary>
        /// Brak komunikacji z kontrolerem drukarki (0x94)
        /// </summary>
        BrakKomunikacjiZKontroleremDrukarki0x94 = 0x00008000,
        /// <summary>
        /// Znaki w buforze drukowania
        /// </summary>
        ZnakiWBuforzeDrukowania = 0x00010000,
        /// <summary>
        /// Brak papieru lub podniesiona głowica
        /// </summary>
        BrakPapieruLubPodniesionaGlowica = 0x00020000,
        /// <summary>
        /// Awaria drukarki
        /// </summary>
        AwariaDrukarki = 0x00040000,
        /// <summary>
        /// Niskie napięcie akumulatora
        /// </summary>
        NiskieNapiecieAkumulatora = 0x00080000,
        /// <summary>
        /// Unieważnienie paragonu
        /// </summary>
        UniewaznienieParagonu = 0x00100000,
        /// <summary>
        /// Mało miejsca w pamięci paragonu
        /// </summary>
        MaloMiejscaWPamieciParagonu = 0x00200000,
        /// <summary>
        /// Wydruk zatrzymany z powodu braku papieru
        /// </summary>
        WydrukZatrzymanyZPowoduBrakuPapieru = 0x00400000,
        /// <summary>
        /// Brak komunikacji z kontrolerem drukarki (0x95)
        /// </summary>
        BrakKomunikacjiZKontroleremDrukarki0x95 = 0x00800000,
        /// <summary>
        /// Szuflada zamknięta lub niepodłączona
        /// </summary>
        SzufladaZamknietaLubNiepodlaczona = 0x08000000,
        /// <summary>
        /// Zwora serwisowa w pozycji serwisowej (uaktywnione przed paragonem - nie blokuje wydruku tego paragonu)
        /// </summary>
        ZworaSerwisowaWPozycjiSerwisowej = 0x40000000
    }
}
