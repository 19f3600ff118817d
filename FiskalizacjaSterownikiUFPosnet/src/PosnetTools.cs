using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Fiskalizacja.SterownikiUF.Posnet
{
    /// <summary>
    /// Klasa udostępniająca stałe oraz metody pomocnicze do komunikacji z drukarkami Thermal P.O.S oraz Thermal II K firmy POSNET
    /// </summary>
    public static class PosnetTools
    {
        #region Pola prywatne statyczne

        static private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly byte STX = 0x02;
        public static readonly byte TAB = 0x09;
        public static readonly byte HASH = 0x23;
        public static readonly byte ETX = 0x03;

        #region Stałe do obliczania CRC

        // Tabela do wyliczania wyższego bajtu CRC-16
        static private byte[] crc16htab = new byte[] { 
            0x00, 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70, 0x81, 0x91, 0xA1, 0xB1, 0xC1, 0xD1, 0xE1, 0xF1, 
            0x12, 0x02, 0x32, 0x22, 0x52, 0x42, 0x72, 0x62, 0x93, 0x83, 0xB3, 0xA3, 0xD3, 0xC3, 0xF3, 0xE3, 
            0x24, 0x34, 0x04, 0x14, 0x64, 0x74, 0x44, 0x54, 0xA5, 0xB5, 0x85, 0x95, 0xE5, 0xF5, 0xC5, 0xD5, 
            0x36, 0x26, 0x16, 0x06, 0x76, 0x66, 0x56, 0x46, 0xB7, 0xA7, 0x97, 0x87, 0xF7, 0xE7, 0xD7, 0xC7, 
            0x48, 0x58, 0x68, 0x78, 0x08, 0x18, 0x28, 0x38, 0xC9, 0xD9, 0xE9, 0xF9, 0x89, 0x99, 0xA9, 0xB9, 
            0x5A, 0x4A, 0x7A, 0x6A, 0x1A, 0x0A, 0x3A, 0x2A, 0xDB, 0xCB, 0xFB, 0xEB, 0x9B, 0x8B, 0xBB, 0xAB, 
            0x6C, 0x7C, 0x4C, 0x5C, 0x2C, 0x3C, 0x0C, 0x1C, 0xED, 0xFD, 0xCD, 0xDD, 0xAD, 0xBD, 0x8D, 0x9D, 
            0x7E, 0x6E, 0x5E, 0x4E, 0x3E, 0x2E, 0x1E, 0x0E, 0xFF, 0xEF, 0xDF, 0xCF, 0xBF, 0xAF, 0x9F, 0x8F, 
            0x91, 0x81, 0xB1, 0xA1, 0xD1, 0xC1, 0xF1, 0xE1, 0x10, 0x00, 0x30, 0x20, 0x50, 0x40, 0x70, 0x60, 
            0x83, 0x93, 0xA3, 0xB3, 0xC3, 0xD3, 0xE3, 0xF3, 0x02, 0x12, 0x22, 0x32, 0x42, 0x52, 0x62, 0x72, 
            0xB5, 0xA5, 0x95, 0x85, 0xF5, 0xE5, 0xD5, 0xC5, 0x34, 0x24, 0x14, 0x04, 0x74, 0x64, 0x54, 0x44, 
            0xA7, 0xB7, 0x87, 0x97, 0xE7, 0xF7, 0xC7, 0xD7, 0x26, 0x36, 0x06, 0x16, 0x66, 0x76, 0x46, 0x56, 
            0xD9, 0xC9, 0xF9, 0xE9, 0x99, 0x89, 0xB9, 0xA9, 0x58, 0x48, 0x78, 0x68, 0x18, 0x08, 0x38, 0x28, 
            0xCB, 0xDB, 0xEB, 0xFB, 0x8B, 0x9B, 0xAB, 0xBB, 0x4A, 0x5A, 0x6A, 0x7A, 0x0A, 0x1A, 0x2A, 0x3A, 
            0xFD, 0xED, 0xDD, 0xCD, 0xBD, 0xAD, 0x9D, 0x8D, 0x7C, 0x6C, 0x5C, 0x4C, 0x3C, 0x2C, 0x1C, 0x0C, 
            0xEF, 0xFF, 0xCF, 0xDF, 0xAF, 0xBF, 0x8F, 0x9F, 0x6E, 0x7E, 0x4E, 0x5E, 0x2E, 0x3E, 0x0E, 0x1E
        };

        // Tabela do wyliczania niższego bajtu CRC-16
        static private byte[] crc16ltab = new byte[]{
            0x00, 0x21, 0x42, 0x63, 0x84, 0xA5, 0xC6, 0xE7, 0x08, 0x29, 0x4A, 0x6B, 0x8C, 0xAD, 0xCE, 0xEF, 
            0x31, 0x10, 0x73, 0x52, 0xB5, 0x94, 0xF7, 0xD6, 0x39, 0x18, 0x7B, 0x5A, 0xBD, 0x9C, 0xFF, 0xDE, 
            0x62, 0x43, 0x20, 0x01, 0xE6, 0xC7, 0xA4, 0x85, 0x6A, 0x4B, 0x28, 0x09, 0xEE, 0xCF, 0xAC, 0x8D, 
            0x53, 0x72, 0x11, 0x30, 0xD7, 0xF6, 0x95, 0xB4, 0x5B, 0x7A, 0x19, 0x38, 0xDF, 0xFE, 0x9D, 0xBC, 
            0xC4, 0xE5, 0x86, 0xA7, 0x40, 0x61, 0x02, 0x23, 0xCC, 0xED, 0x8E, 0xAF, 0x48, 0x69, 0x0A, 0x2B, 
            0xF5, 0xD4, 0xB7, 0x96, 0x71, 0x50, 0x33, 0x12, 0xFD, 0xDC, 0xBF, 0x9E, 0x79, 0x58, 0x3B, 0x1A, 
            0xA6, 0x87, 0xE4, 0xC5, 0x22, 0x03, 0x60, 0x41, 0xAE, 0x8F, 0xEC, 0xCD, 0x2A, 0x0B, 0x68, 0x49, 
            0x97, 0xB6, 0xD5, 0xF4, 0x13, 0x32, 0x51, 0x70, 0x9F, 0xBE, 0xDD, 0xFC, 0x1B, 0x3A, 0x59, 0x78, 
            0x88, 0xA9, 0xCA, 0xEB, 0x0C, 0x2D, 0x4E, 0x6F, 0x80, 0xA1, 0xC2, 0xE3, 0x04, 0x25, 0x46, 0x67, 
            0xB9, 0x98, 0xFB, 0xDA, 0x3D, 0x1C, 0x7F, 0x5E, 0xB1, 0x90, 0xF3, 0xD2, 0x35, 0x14, 0x77, 0x56, 
            0xEA, 0xCB, 0xA8, 0x89, 0x6E, 0x4F, 0x2C, 0x0D, 0xE2, 0xC3, 0xA0, 0x81, 0x66, 0x47, 0x24, 0x05, 
            0xDB, 0xFA, 0x99, 0xB8, 0x5F, 0x7E, 0x1D, 0x3C, 0xD3, 0xF2, 0x91, 0xB0, 0x57, 0x76, 0x15, 0x34, 
            0x4C, 0x6D, 0x0E, 0x2F, 0xC8, 0xE9, 0x8A, 0xAB, 0x44, 0x65, 0x06, 0x27, 0xC0, 0xE1, 0x82, 0xA3, 
            0x7D, 0x5C, 0x3F, 0x1E, 0xF9, 0xD8, 0xBB, 0x9A, 0x75, 0x54, 0x37, 0x16, 0xF1, 0xD0, 0xB3, 0x92, 
            0x2E, 0x0F, 0x6C, 0x4D, 0xAA, 0x8B, 0xE8, 0xC9, 0x26, 0x07, 0x64, 0x45, 0xA2, 0x83, 0xE0, 0xC1, 
            0x1F, 0x3E, 0x5D, 0x7C, 0x9B, 0xBA, 0xD9, 0xF8, 0x17, 0x36, 0x55, 0x74, 0x93, 0xB2, 0xD1, 0xF0
        };

        #endregion Stałe do obliczania CRC

        #endregion Pola prywatne statyczne

        #region Enumeratory

        /// <summary>
        /// Typ wyliczeniowy parametrów dla poleceń dla drukarki Posnet Thermal
        /// </summary>
        public enum ParametrPolecenia
        {
            /// <summary>
            /// Data aktualna w postaci rrmmdd (opcjonalnie rrmmddgghhss – drukarka zapamięta datę i czas rozpoczęcia paragonu)
            /// </summary>
            DataAktualna,
            /// <summary>
            /// Flaga włączenia/wyłączenia trybu blokowego: 0- wyłączony, 1 - włączony
            /// </summary>
            TrybBlokowy,
            /// <summary>
            /// Numer faktury VAT – maksymalnie 15 znaków; wymagane!
            /// </summary>
            NumerFVat,
            /// <summary>
            /// NIP kontrahenta w postaci –xxx-xxx-xx-xx; wymagane!
            /// </summary>
            NIP,
            /// <summary>
            /// Nazwa firmy kontrahenta – 36 znaków
            /// </summary>
            NazwaNabywcy,
            /// <summary>
            /// Termin płatności w postaci rrmmdd 
            /// </summary>
            TerminPlatnosci,
            /// <summary>
            /// Forma płatności – tekst 15 znaków
            /// </summary>
            FormaPlatnosci,
            /// <summary>
            /// Imię i nazwisko klienta – tekst do znaku ‘;’ 
            /// </summary>
            ImieNazwiskoKlienta,
            /// <summary>
            /// Imię i nazwisko sprzedawcy – tekst do znaku ‘;’
            /// </summary>
            ImieNazwiskoSprzedawcy,
            /// <summary>
            /// Liczba kopii – dotyczy wszystkich dokumentów w danej operacji 
            /// </summary>
            LiczbaKopii,
            /// <summary>
            /// Flaga włączenia/wyłączenia druku linii z ODP i z ODS (”0”-włączony,”1” – wyłączony)
            /// </summary>
            DrukowanieOsobUprawnionych,
            /// <summary>
            /// Nazwa towaru (18 znaków)
            /// </summary>
            NazwaTowaru,
            /// <summary>
            /// Symbol stawki VAT (1 znak: a,b,c,d,e,f,g)
            /// </summary>
            StawkaVat,
            /// <summary>
            /// Cena jednostkowa towaru
            /// </summary>
            Cena,
            /// <summary>
            /// Czy anulować pozycję (tak/nie)
            /// </summary>
            FlagaStorno,
            /// <summary>
            /// Wartość sprzedaży (cena*ilość)
            /// </summary>
            KwotaTotal,
            /// <summary>
            /// Ilość jednostek sprzedaży
            /// </summary>
            IloscTowaru,
            /// <summary>
            /// Opis pozycji
            /// </summary>
            Opis,
            /// <summary>
            /// Jednostka miary
            /// </summary>
            Jednostka,
            /// <summary>
            /// Kwota rabatu/narzutu
            /// </summary>
            RabatNarzut,
            /// <summary>
            /// Nazwa rabatu/narzutu
            /// </summary>
            NazwaRabatuNarzutu,
            /// <summary>
            /// Wartość rabatu/narzutu kwotowego na pozycji
            /// </summary>
            WartoscRabatuNarzutuKwotowego,
            /// <summary>
            /// Nazwa opakowania zwrotnego
            /// </summary>
            NazwaOpakowania,
            /// <summary>
            /// Forma rozliczenia opakowania (tak=wydane/nie=zwrócone)
            /// </summary>
            OpakowanieWydaneZwrocone,
            /// <summary>
            /// Cena jednostkowa opakowania
            /// </summary>
            CenaOpakowania,
            /// <summary>
            /// Ilość opakowań
            /// </summary>
            IloscOpakowan,
            /// <summary>
            /// Wartość ceny*ilości pozycji
            /// </summary>
            TotalCenaIlosc,
            /// <summary>
            /// Wartość sumy fiskalnej
            /// </summary>
            WartoscFiskalna,
            /// <summary>
            /// Wartość sumy wydanych opakowań
            /// </summary>
            WartoscOpakowanPlus,
            /// <summary>
            /// Wartość sumy zwróconych opakowań
            /// </summary>
            WartoscOpakowanMinus,
            /// <summary>
            /// Wartość wpłaty w danej formie płatności
            /// </summary>
            WartoscFormPlatnosci,
            /// <summary>
            /// Wartość reszt (różnica między umownym terminem płatności a wartością wpłaty)
            /// </summary>
            WartoscReszt,
            /// <summary>
            /// Flaga zakończenia stopki faktury: ‘t’- prawda/’n’- fałsz
            /// </summary>
            FlagaZakonczeniaStopki,
            /// <summary>
            /// Identyfikator linii faktury VAT
            /// </summary>
            IdentyfikatorLinii,
            /// <summary>
            /// Treść linii dodatkowej
            /// </summary>
            TrescLinii,
            /// <summary>
            /// Wartość sprzedaży ze stawką ‘A’
            /// </summary>
            StawkaA,
            /// <summary>
            /// Wartość sprzedaży ze stawką ‘B’
            /// </summary>
            StawkaB,
            /// <summary>
            /// Wartość sprzedaży ze stawką ‘C’
            /// </summary>
            StawkaC,
            /// <summary>
            /// Wartość sprzedaży ze stawką ‘D’
            /// </summary>
            StawkaD,
            /// <summary>
            /// Wartość sprzedaży ze stawką ‘E’
            /// </summary>
            StawkaE,
            /// <summary>
            /// Wartość sprzedaży ze stawką ‘F’
            /// </summary>
            StawkaF,
            /// <summary>
            /// Wartość sprzedaży ze stawką ‘G’
            /// </summary>
            StawkaG,
            /// <summary>
            /// Tryb fiskalny urządzenia
            /// </summary>
            TrybFiskalny,
            /// <summary>
            /// Wartość totalizerów od ostatniego zerowania (wartość statystyczna - pole nieistotne)
            /// </summary>
            TotalizeryZerowe,
            /// <summary>
            /// Typ rozpoczętej transakcji
            /// </summary>
            TypRozpoczetejTransakcji,
            /// <summary>
            /// Zaprogramowany nagłówek na drukarce
            /// </summary>
            ZaprogramowanyNaglowek,
            /// <summary>
            /// 11 cyfrowy numer unikatowy urządzenia
            /// </summary>
            NumerUnikatowy,
            /// <summary>
            /// Status mechanizmu drukującego: old, chk rdy, rcpt rdy
            /// </summary>
            StatusMechanizmu,
            /// <summary>
            /// Kod ralizacji polecania od ostatniego wykonania
            /// </summary>
            StatusUrzadzenia,
            /// <summary>
            /// Czy ładowarka akumulatora jest włączona
            /// </summary>
            CzyPodlaczonaLadowarka,
            /// <summary>
            /// Czy kolejka rozkazów jest pusta
            /// </summary>
            CzyKolejkaRozkazowPusta,
            /// <summary>
            /// Czy kończy się papier
            /// </summary>
            CzyKonczySiePapier,
            /// <summary>
            /// Krótka nazwa urządzenia, fma Posnet, Thermal P.O.S  - “TPPOS”
            /// </summary>
            TypUrzadzenia,
            /// <summary>
            /// 4-znakowa nazwa wersji
            /// </summary>
            WersjaOprogramowania,
            /// <summary>
            /// Typ formy płatnosci
            /// </summary>
            TypFormyPlatnosci,
            /// <summary>
            /// Wartość wpłaty w danej formie płatności
            /// </summary>
            WartoscWplaty,
            /// <summary>
            /// Czy wystąpiła reszta
            /// </summary>
            FlagaReszty,
            /// <summary>
            /// Numer formatki
            /// </summary>
            NumerFormatki,
            /// <summary>
            /// Numer nagłówka formatki
            /// </summary>
            NumerNaglowkaFormatki,
            /// <summary>
            /// Parametry linii formatki
            /// </summary>
            ParametrLiniiFormatki,
            /// <summary>
            /// Numer linii formatki
            /// </summary>
            NumerLiniiFormatki
        }

        /// <summary>
        /// Typ wyliczeniowy dla wszystkich możliwych do wykonania na drukarce znakową operacji
        /// </summary>
        public enum TypOperacjiPosnet
        {
            /// <summary>
            /// Polecenie otwierania szuflady
            /// </summary>
            OtwieranieSzuflady,

            /// <summary>
            /// Polecenie zerowania totlizerów
            /// </summary>
            RaportDobowy,

            /// <summary>
            /// Polecenie rozpoczecia paragonu
            /// </summary>
            RozpoczecieParagonu,

            /// <summary>
            /// Polecenie inicjujące wydruk faktury
            /// </summary>
            RozpoczecieFaktury,

            /// <summary>
            /// Polecenie dodania pozycji do paragonu
            /// </summary>
            LiniaTransakcji,

            /// <summary>
            /// Polecenie rozpoczecia transakcji opkaowań
            /// </summary>
            RozpoczecieTransakcjiOpakowan,

            /// <summary>
            /// Polecenie dodania pozycji do transakcji opkaowań
            /// </summary>
            LiniaOpakowan,

            /// <summary>
            /// Polecenie wydruku opkaowań na koniec dokumentu
            /// </summary>
            WydrukOpakowaniaNaKoncu,

            /// <summary>
            /// Polecenie zakonczenia rejestrowania transakcji
            /// </summary>
            ZakonczenieTransakcji,

            /// <summary>
            /// Polecenie anulowania transakcji
            /// </summary>
            AnulowanieTransakcji,

            /// <summary>
            /// Polecenie wydruku dodatkowej linii stopki faktury
            /// </summary>
            DodatkoweLinie,

            /// <summary>
            /// Polecanie wysylania stopki faktury na nastepna strone
            /// </summary>
            ZakonczenieStopki, 
            
            /// <summary>
            /// Odczyt stanu synchronicznego porcji danych na porcie COM
            /// </summary>
            StatusOgolnyScomm,

            /// <summary>
            /// Odczyt statusu synchronicznego urządzenia fiskalnego
            /// </summary>
            StatusOgolnySdev,

            /// <summary>
            /// Odczczyt statusu asynchronicznego urzadzenia fiskalnego
            /// </summary>
            AsyncStatusOgolnySdev,

            /// <summary>
            /// Odczczyt stanu synchronicznego modułu drukującego
            /// </summary>
            StatusMechanizmu,

            /// <summary>
            /// Asynchroniczny Odczyt stanu modułu drukującego
            /// </summary>
            AsyncStatusMechanizmu,

            /// <summary>
            /// Odczyt stawek PTU
            /// </summary>
            OdczytStawekPTU,

            /// <summary>
            /// Typ i wersja oprogramowania
            /// </summary>
            TypWersjaOprogramowania,

            /// <summary>
            /// Odczyt wartosci wpłaconej od klienta
            /// </summary>
            PokazPodsume,

            /// <summary>
            /// Polecenie informujące drukarkę o formie zapłaty
            /// </summary>
            FormaPlatnosci,

            /// <summary>
            /// Polecenie włączające drukowanie NIPu nabywcy
            /// </summary>
            DrukowanieNipuNabywcy,

            /// <summary>
            /// Polecenie anulowania rejestracji sprzedaży z paragonu opakowań zwrotnych
            /// </summary>
            SameOpakowania,

            /// <summary>
            /// Polecenie rozpoczecia formatki
            /// </summary>
            RozpoczecieFormatki,

            /// <summary>
            /// Polecenie wysłania linii formatki
            /// </summary>
            LiniaFormatki,

            /// <summary>
            /// Polecenie zakończenia i wydrukowania formatki
            /// </summary>
            ZakonczenieFormatki
        }

        #endregion Enumeratory

        #region Metody publiczne statyczne

        /// <summary>
        /// Metoda loguje informację
        /// </summary>
        /// <param name="info"></param>
        public static void LogujInfo(string info)
        {
            log.Info(info);
        }

        /// <summary>
        /// Metoda loguje błedy
        /// </summary>
        /// <param name="error"></param>
        public static void LogujError(string error)
        {
            log.Error(error);
        }

        /// <summary>
        /// Metoda loguje błąd transmisji 
        /// </summary>
        /// <param name="wiadomosc"></param>
        public static void ObsluzBladTransmisji(string wiadomosc)
        {
            log.Error(wiadomosc);
            throw new BladTransmisjiException(wiadomosc);
        }

        /// <summary>
        /// Metoda zwraca mnemonik polecenia dla podanego typu operacji
        /// </summary>
        /// <param name="typOperacji">Typ operacji dla kórej chcemy otrzymac mnemonik polecenia</param>
        /// <returns></returns>
        public static string MnemonikPolecenia(TypOperacjiPosnet typOperacji)
        {
            string mnemonik = string.Empty;

            switch (typOperacji)
            {
                case TypOperacjiPosnet.OtwieranieSzuflady: mnemonik = "opendrwr"; break;
                case TypOperacjiPosnet.RaportDobowy: mnemonik = "dailyrep"; break;
                case TypOperacjiPosnet.RozpoczecieParagonu: mnemonik = "trinit"; break;
                case TypOperacjiPosnet.RozpoczecieFaktury: mnemonik = "trfvinit"; break;
                case TypOperacjiPosnet.LiniaTransakcji: mnemonik = "trline"; break;
                case TypOperacjiPosnet.RozpoczecieTransakcjiOpakowan: mnemonik = "trpackinit"; break;
                case TypOperacjiPosnet.LiniaOpakowan: mnemonik = "trpack"; break;
                case TypOperacjiPosnet.WydrukOpakowaniaNaKoncu: mnemonik = "trpackprnend"; break;
                case TypOperacjiPosnet.ZakonczenieTransakcji: mnemonik = "trend"; break;
                case TypOperacjiPosnet.AnulowanieTransakcji: mnemonik = "prncancel"; break;
                case TypOperacjiPosnet.DodatkoweLinie: mnemonik = "trftrln"; break;
                case TypOperacjiPosnet.ZakonczenieStopki: mnemonik = "trftrend"; break;
                case TypOperacjiPosnet.StatusOgolnyScomm: mnemonik = "scomm"; break;
                case TypOperacjiPosnet.StatusOgolnySdev: mnemonik = "sdev"; break;
                case TypOperacjiPosnet.StatusMechanizmu: mnemonik = "sprn"; break;
                case TypOperacjiPosnet.OdczytStawekPTU: mnemonik = "vatget"; break;
                case TypOperacjiPosnet.TypWersjaOprogramowania: mnemonik = "sid"; break;
                case TypOperacjiPosnet.PokazPodsume: mnemonik = "showsubtotal"; break;
                case TypOperacjiPosnet.FormaPlatnosci: mnemonik = "trpayment"; break;
                case TypOperacjiPosnet.AsyncStatusOgolnySdev: mnemonik = "!sdev"; break;
                case TypOperacjiPosnet.AsyncStatusMechanizmu: mnemonik = "!sprn"; break;
                case TypOperacjiPosnet.DrukowanieNipuNabywcy: mnemonik = "trnipset"; break; 
                case TypOperacjiPosnet.SameOpakowania: mnemonik = "trcancel"; break;
                case TypOperacjiPosnet.RozpoczecieFormatki: mnemonik = "formstart"; break;
                case TypOperacjiPosnet.LiniaFormatki: mnemonik = "formline"; break;
                case TypOperacjiPosnet.ZakonczenieFormatki: mnemonik = "formend"; break;
            }

            return mnemonik;
        }

        /// <summary>
        /// Metoda zwraca typ wyliczeniowy na podstawie otrzymanego mnemonika
        /// </summary>
        /// <param name="mnemonik">Mnemonik dla ktorego chcemy otrzymać nazwe mnemonika w postaci przyjaznej developerom</param>
        /// <returns></returns>
        public static TypOperacjiPosnet TypPoleceniaEnum(string mnemonik)
        {
            // Any mnemonic not listed below, including an empty one, maps to RozpoczecieParagonu.
            // A reply with an unknown mnemonic therefore passes the check in ParsujOdpowiedz when
            // the operation is RozpoczecieParagonu. A null mnemonic throws NullReferenceException
            // on Equals.
            TypOperacjiPosnet typOperacji = TypOperacjiPosnet.RozpoczecieParagonu;

            if (mnemonik.Equals("opendrwr"))
            {
                typOperacji = TypOperacjiPosnet.OtwieranieSzuflady;
            }
            else if (mnemonik.Equals("dailyrep"))
            {
                typOperacji = TypOperacjiPosnet.RaportDobowy;
            }
            else if (mnemonik.Equals("trinit"))
            {
                typOperacji = TypOperacjiPosnet.RozpoczecieParagonu;
            }
            else if (mnemonik.Equals("trfvinit"))
            {
                typOperacji = TypOperacjiPosnet.RozpoczecieFaktury;
            }
            else if (mnemonik.Equals("trline"))
            {
                typOperacji = TypOperacjiPosnet.LiniaTransakcji;
            }
            else if (mnemonik.Equals("trpackinit"))
            {
                typOperacji = TypOperacjiPosnet.RozpoczecieTransakcjiOpakowan;
            }
            else if (mnemonik.Equals("trpack"))
            {
                typOperacji = TypOperacjiPosnet.LiniaOpakowan;
            }
            else if (mnemonik.Equals("trpackprnend"))
            {
                typOperacji = TypOperacjiPosnet.WydrukOpakowaniaNaKoncu;
            }
            else if (mnemonik.Equals("trend"))
            {
                typOperacji = TypOperacjiPosnet.ZakonczenieTransakcji;
            }
            else if (mnemonik.Equals("prncancel"))
            {
                typOperacji = TypOperacjiPosnet.AnulowanieTransakcji;
            }
            else if (mnemonik.Equals("trftrln"))
            {
                typOperacji = TypOperacjiPosnet.DodatkoweLinie;
            }
            else if (mnemonik.Equals("trftrend"))
            {
                typOperacji = TypOperacjiPosnet.ZakonczenieStopki;
            }
            else if (mnemonik.Equals("scomm"))
            {
                typOperacji = TypOperacjiPosnet.StatusOgolnyScomm;
            }
            else if (mnemonik.Equals("sdev"))
            {
                typOperacji = TypOperacjiPosnet.StatusOgolnySdev;
            }
            else if (mnemonik.Equals("sprn"))
            {
                typOperacji = TypOperacjiPosnet.StatusMechanizmu;
            }
            else if (mnemonik.Equals("vatget"))
            {
                typOperacji = TypOperacjiPosnet.OdczytStawekPTU;
            }
            else if (mnemonik.Equals("sid"))
            {
                typOperacji = TypOperacjiPosnet.TypWersjaOprogramowania;
            }
            else if (mnemonik.Equals("showsubtotal"))
            {
                typOperacji = TypOperacjiPosnet.PokazPodsume;
            }
            else if (mnemonik.Equals("trpayment"))
            {
                typOperacji = TypOperacjiPosnet.FormaPlatnosci;
            }
            else if (mnemonik.Equals("!sdev"))
            {
                typOperacji = TypOperacjiPosnet.AsyncStatusOgolnySdev;
            }
            else if (mnemonik.Equals("!sprn"))
            {
                typOperacji = TypOperacjiPosnet.AsyncStatusMechanizmu;
            }
            else if (mnemonik.Equals("trnipset"))
            {
                typOperacji = TypOperacjiPosnet.DrukowanieNipuNabywcy;
            }
            else if (mnemonik.Equals("trcancel"))
            {
                typOperacji = TypOperacjiPosnet.SameOpakowania;
            }
            else if (mnemonik.Equals("formstart"))
            {
                typOperacji = TypOperacjiPosnet.RozpoczecieFormatki;
            }
            else if (mnemonik.Equals("formline"))
            {
                typOperacji = TypOperacjiPosnet.LiniaFormatki;
            }
            else if (mnemonik.Equals("formend"))
            {
                typOperacji = TypOperacjiPosnet.ZakonczenieFormatki;
            }

            return typOperacji;
        }

        /// <summary>
        /// Metoda zwraca mnemonik parametru dla podanej enumeracji
        /// </summary>
        /// <param name="parametr">Parametr dla kórego chcemy otrzymac mnemonik</param>
        /// <returns></returns>
        public static string MnemonikParametru(ParametrPolecenia parametr)
        {
            string mnemonik = string.Empty;

            switch (parametr)
            {
                // Several parameters share a mnemonic ("pr", "il", "wa", "na", "op", "re"), so
                // MnemonikParametru cannot be inverted one to one.
                case ParametrPolecenia.Cena:
                case ParametrPolecenia.CenaOpakowania: mnemonik = "pr"; break;
                case ParametrPolecenia.DataAktualna: mnemonik = "da"; break;
                case ParametrPolecenia.DrukowanieOsobUprawnionych: mnemonik = "ps"; break;
                case ParametrPolecenia.FlagaStorno: mnemonik = "st"; break;
                case ParametrPolecenia.FlagaZakonczeniaStopki: mnemonik = "fe"; break;
                case ParametrPolecenia.FormaPlatnosci: mnemonik = "pt"; break;
                case ParametrPolecenia.IdentyfikatorLinii: mnemonik = "id"; break;
                case ParametrPolecenia.IloscTowaru:
                case ParametrPolecenia.IloscOpakowan: mnemonik = "il"; break;
                case ParametrPolecenia.ImieNazwiskoKlienta: mnemonik = "sc"; break;
                case ParametrPolecenia.ImieNazwiskoSprzedawcy: mnemonik = "ss"; break;
                case ParametrPolecenia.Jednostka: mnemonik = "jm"; break;
                case ParametrPolecenia.KwotaTotal:
                case ParametrPolecenia.TotalCenaIlosc: mnemonik = "wa"; break;
                case ParametrPolecenia.LiczbaKopii: mnemonik = "cc"; break;
                case ParametrPolecenia.NazwaNabywcy:
                case ParametrPolecenia.NazwaTowaru:
                case ParametrPolecenia.NazwaOpakowania: mnemonik = "na"; break;
                case ParametrPolecenia.NazwaRabatuNarzutu: mnemonik = "rn"; break;
                case ParametrPolecenia.NIP: mnemonik = "ni"; break;
                case ParametrPolecenia.NumerFVat: mnemonik = "nb"; break;
                case ParametrPolecenia.OpakowanieWydaneZwrocone: mnemonik = "ne"; break;
                case ParametrPolecenia.Opis: mnemonik = "op"; break;
                case ParametrPolecenia.RabatNarzut: mnemonik = "rd"; break;
                case ParametrPolecenia.StawkaVat: mnemonik = "vt"; break;
                case ParametrPolecenia.TerminPlatnosci: mnemonik = "pd"; break;
                case ParametrPolecenia.TrescLinii: mnemonik = "na"; break;
                case ParametrPolecenia.TrybBlokowy: mnemonik = "bm"; break;
                case ParametrPolecenia.WartoscFiskalna: mnemonik = "to"; break;
                case ParametrPolecenia.WartoscFormPlatnosci: mnemonik = "fp"; break;
                case ParametrPolecenia.WartoscOpakowanMinus: mnemonik = "om"; break;
                case ParametrPolecenia.WartoscOpakowanPlus: mnemonik = "op"; break;
                case ParametrPolecenia.WartoscRabatuNarzutuKwotowego: mnemonik = "rw"; break;
                case ParametrPolecenia.WartoscReszt: mnemonik = "re"; break;
                case ParametrPolecenia.StawkaA: mnemonik = "va"; break;
                case ParametrPolecenia.StawkaB: mnemonik = "vb"; break;
                case ParametrPolecenia.StawkaC: mnemonik = "vc"; break;
                case ParametrPolecenia.StawkaD: mnemonik = "vd"; break;
                case ParametrPolecenia.StawkaE: mnemonik = "ve"; break;
                case ParametrPolecenia.StawkaF: mnemonik = "vf"; break;
                case ParametrPolecenia.StawkaG: mnemonik = "vg"; break;
                case ParametrPolecenia.TrybFiskalny: mnemonik = "fs"; break;
                case ParametrPolecenia.TotalizeryZerowe: mnemonik = "tz"; break;
                case ParametrPolecenia.TypRozpoczetejTransakcji: mnemonik = "ts"; break;
                case ParametrPolecenia.ZaprogramowanyNaglowek: mnemonik = "hr"; break;
                case ParametrPolecenia.NumerUnikatowy: mnemonik = "nu"; break;
                case ParametrPolecenia.StatusMechanizmu: mnemonik = "pr"; break;
                case ParametrPolecenia.StatusUrzadzenia: mnemonik = "ds"; break;
                case ParametrPolecenia.CzyPodlaczonaLadowarka: mnemonik = "cp"; break;
                case ParametrPolecenia.CzyKolejkaRozkazowPusta: mnemonik = "qe"; break;
                case ParametrPolecenia.CzyKonczySiePapier: mnemonik = "pe"; break;
                case ParametrPolecenia.TypUrzadzenia: mnemonik = "nm"; break;
                case ParametrPolecenia.WersjaOprogramowania: mnemonik = "vr"; break;
                case ParametrPolecenia.TypFormyPlatnosci: mnemonik = "ty"; break;
                case ParametrPolecenia.WartoscWplaty: mnemonik = "wa"; break;
                case ParametrPolecenia.FlagaReszty: mnemonik = "re"; break;
                case ParametrPolecenia.NumerFormatki: mnemonik = "fn"; break;
                case ParametrPolecenia.NumerNaglowkaFormatki: mnemonik = "fh"; break;
                case ParametrPolecenia.NumerLiniiFormatki: mnemonik = "fl"; break;
                case ParametrPolecenia.ParametrLiniiFormatki: mnemonik = "s1"; break;
            }

            return mnemonik;
        }

        /// <summary>
        /// Metoda zwraca typ parametru na podstawie jego mnemonika
        /// </summary>
        /// <param name="mnemonik"></param>
        /// <returns></returns>
        public static ParametrPolecenia TypParametruEnum(string mnemonik)
        {
            // Unknown or empty mnemonics fall back to StawkaA. The lookup covers only the status
            // and VAT-rate keys that come back in replies.
            ParametrPolecenia typ = ParametrPolecenia.StawkaA;

            if (!string.IsNullOrEmpty(mnemonik))
            {
                switch (mnemonik)
                {
                    case "va": typ = ParametrPolecenia.StawkaA; break;
                    case "vb": typ = ParametrPolecenia.StawkaB; break;
                    case "vc": typ = ParametrPolecenia.StawkaC; break;
                    case "vd": typ = ParametrPolecenia.StawkaD; break;
                    case "ve": typ = ParametrPolecenia.StawkaE; break;
                    case "vf": typ = ParametrPolecenia.StawkaF; break;
                    case "vg": typ = ParametrPolecenia.StawkaG; break;
                    case "fs": typ = ParametrPolecenia.TrybFiskalny; break;
                    case "tz": typ = ParametrPolecenia.TotalizeryZerowe; break;
                    case "ts": typ = ParametrPolecenia.TypRozpoczetejTransakcji; break;
                    case "hr": typ = ParametrPolecenia.ZaprogramowanyNaglowek; break;
                    case "nu": typ = ParametrPolecenia.NumerUnikatowy; break;
                    // "pr" is shared with Cena and CenaOpakowania in MnemonikParametru; on the way
                    // back it always means StatusMechanizmu.
                    case "pr": typ = ParametrPolecenia.StatusMechanizmu; break;
                    case "ds": typ = ParametrPolecenia.StatusUrzadzenia; break;
                    case "cp": typ = ParametrPolecenia.CzyPodlaczonaLadowarka; break;
                    case "qe": typ = ParametrPolecenia.CzyKolejkaRozkazowPusta; break;
                    case "pe": typ = ParametrPolecenia.CzyKonczySiePapier; break;
                    case "nm": typ = ParametrPolecenia.TypUrzadzenia; break;
                    case "vr": typ = ParametrPolecenia.WersjaOprogramowania; break;
                }
            }

            return typ;
        }

        /// <summary>
        /// Metoda zwraca numer stawki na podstawie parametru stawki
        /// </summary>
        /// <param name="parametr"></param>
        /// <returns></returns>
        public static int ZwrocNumerStawki(ParametrPolecenia parametr)
        {
            // Parameters other than StawkaA..StawkaG also return 0, which is the same as StawkaA.
            int nrStawki = 0;

            switch (parametr)
            {
                case ParametrPolecenia.StawkaA: nrStawki = 0; break;
                case ParametrPolecenia.StawkaB: nrStawki = 1; break;
                case ParametrPolecenia.StawkaC: nrStawki = 2; break;
                case ParametrPolecenia.StawkaD: nrStawki = 3; break;
                case ParametrPolecenia.StawkaE: nrStawki = 4; break;
                case ParametrPolecenia.StawkaF: nrStawki = 5; break;
                case ParametrPolecenia.StawkaG: nrStawki = 6; break;
            }

            return nrStawki;
        }

        /// <summary>
        /// Returns true only when the parameter is a VAT-rate key and the document's recycling-fee
        /// rate is exactly that upper-case letter; any other parameter gives false.
        /// </summary>
        public static bool SprawdzStawkeOplatyRecyklingowej(ParametrPolecenia parametr, DokumentFiskalny dokument)
        {
            bool StawkaOplatyRecyklingowejUstawiona = false;

            switch (parametr)
            {
                case ParametrPolecenia.StawkaA: StawkaOplatyRecyklingowejUstawiona = dokument.StawkaOplatyRecyklingowej == "A"; ; break;
                case ParametrPolecenia.StawkaB: StawkaOplatyRecyklingowejUstawiona = dokument.StawkaOplatyRecyklingowej == "B"; ; break;
                case ParametrPolecenia.StawkaC: StawkaOplatyRecyklingowejUstawiona = dokument.StawkaOplatyRecyklingowej == "C"; ; break;
                case ParametrPolecenia.StawkaD: StawkaOplatyRecyklingowejUstawiona = dokument.StawkaOplatyRecyklingowej == "D"; ; break;
                case ParametrPolecenia.StawkaE: StawkaOplatyRecyklingowejUstawiona = dokument.StawkaOplatyRecyklingowej == "E"; ; break;
                case ParametrPolecenia.StawkaF: StawkaOplatyRecyklingowejUstawiona = dokument.StawkaOplatyRecyklingowej == "F"; ; break;
                case ParametrPolecenia.StawkaG: StawkaOplatyRecyklingowejUstawiona = dokument.StawkaOplatyRecyklingowej == "G"; ; break;
            }

            return StawkaOplatyRecyklingowejUstawiona;
        }

        /// <summary>
        /// Metoda obliuczająca sume kontrolną CRC
        /// </summary>
        /// <param name="ramkaDoCRC">Lista bajtów które będą brane pod uwagę przy liczeniu CRC</param>
        /// <returns>hex</returns>
        public static string CRC16(List<byte> ramkaDoCRC)
        {
            byte prefix = 0;
            byte postfix = 0;
            byte crc = 0;

            for (int i = 0; i < ramkaDoCRC.Count; i++)
            {
                crc = (byte)(prefix ^ ramkaDoCRC[i]);
                prefix = (byte)(postfix ^ crc16htab[crc]);
                postfix = crc16ltab[crc];
            }

            // Combines the two bytes and prints them as four upper-case hex digits, e.g. prefix
            // 0x1A and postfix 0x2B give "1A2B"; the leading zeros are kept.
            int liczba = (prefix << 8) + postfix;

            return string.Format("{0:X4}", liczba);
        }

        /// <summary>
        /// Metoda buduje ramke danych dla polecenia
        /// </summary>
        /// <param name="typOperacji">Typ operacji dla jakiej zbudować ramkę polecenia</param>
        /// <returns>Ramka w postaci listy bajtów</returns>
        public static List<byte> BudujPolecenie(TypOperacjiPosnet typOperacji)
        {
            return BudujPolecenie(typOperacji, null);
        }

        /// <summary>
        /// Metoda buduje ramke danych dla polecenia
        /// </summary>
        /// <param name="typOperacji">Typ operacji dla jakiej zbudować ramkę polecenia</param>
        /// <param name="parametry">Mapa parametrów dla danego polecenia</param>
        /// <returns>Ramka w postaci listy bajtów</returns>
        public static List<byte> BudujPolecenie(TypOperacjiPosnet typOperacji, Dictionary<ParametrPolecenia, string> parametry)
        {
            // Frames are encoded in code page 1250, but replies are decoded byte by byte as
            // (char)b, so non-ASCII text in a reply does not come back as the same characters.
            Encoding enkod = Encoding.GetEncoding(1250);
            List<byte> bajty = new List<byte>();
            
            // An operation missing from MnemonikPolecenia yields an empty mnemonic, so the frame
            // starts straight with TAB.
            string mnemonik = MnemonikPolecenia(typOperacji);     
            bajty.AddRange(enkod.GetBytes(mnemonik));
            bajty.Add(TAB);
            if (parametry != null)
            {
                // Parameters are written in the dictionary's enumeration order; each one is its
                // two-letter mnemonic glued directly to its value, then a TAB.
                foreach (KeyValuePair<ParametrPolecenia, string> parametr in parametry)
                {
                    string mnemParametru = MnemonikParametru(parametr.Key);
                    string wartoscParametru = parametr.Value;

                    bajty.AddRange(enkod.GetBytes(mnemParametru));
                    // A null value makes Encoding.GetBytes throw ArgumentNullException; an empty
                    // value still writes the mnemonic and the TAB.
                    bajty.AddRange(enkod.GetBytes(wartoscParametru));
                    bajty.Add(TAB);
                }
            }
            // The CRC covers only the mnemonic, the parameters and their TABs: it is computed
            // before STX is inserted and before '#', the CRC digits and ETX are appended, so this
            // order must stay.
            List<byte> bajtyCRC = new List<byte>(enkod.GetBytes(CRC16(bajty)));
            bajty.Insert(0, STX);
            bajty.Add(HASH);
            bajty.AddRange(bajtyCRC);
            bajty.Add(ETX);

            return bajty;
        }

        /// <summary>
        /// Metoda parsuje otrzyamna od drukarki odpowiedź na obsługiwane polecenia
        /// Metoda przyjmuje, że wszystkie polecenia poza SID zakończone sa kodem błedu, który jest 4 znakową liczbą parsowaną na typ całkowity
        /// </summary>
        /// <param name="odpowiedz">Tablica bajtów otrzymany od drukarki</param>
        /// <param name="typOperacji">Typ polecenia na ktore otrzymano odpowiedź urzadzenia</param>
        /// <returns>Kod błedu otzrymany od drukarki</returns>
        public static int ParsujOdpowiedz(List<byte> odpowiedz, TypOperacjiPosnet typOperacji)
        {
            // jesli pusta odpowiedz to niepowodzenie komunikacji (mozliwe ze nie wykryto portu badz jest uzywany)
            if (odpowiedz != null && odpowiedz.Count == 0)
            {
                throw new BladTransmisjiException("Odebrano pusta odpowiedź od drukarki.");
            }

            // A null reply skips the emptiness check above and throws NullReferenceException here.
            if (odpowiedz[0] == STX)
            {
                StringBuilder mnemonikPolecenia = new StringBuilder();

                // odczytywanie nazwy polecenia
                int i = 1;
                while (i < odpowiedz.Count && odpowiedz[i] != TAB)
                {
                    mnemonikPolecenia.Append((char)odpowiedz[i++]);
                }
                // The reply must echo the mnemonic of the command sent; this is how a reply is
                // paired with its command.
                if (typOperacji == TypPoleceniaEnum(mnemonikPolecenia.ToString()))
                {
                    if (i < odpowiedz.Count)
                    {
                        if (odpowiedz[i++] == TAB) // przechodzenie do kolejnego znaku po TAB
                        {
                            // odczytywanie kodu błedu
                            StringBuilder kodBleduSB = new StringBuilder();
                            // Everything after the first TAB up to '#' is treated as the error
                            // field; when there is no '#', it runs to the end of the reply.
                            while (i < odpowiedz.Count && odpowiedz[i] != HASH)
                            {
                                kodBleduSB.Append((char)odpowiedz[i++]);
                            }

                            if (kodBleduSB.Length == 0)
                            {
                                // An empty error field means success and returns 0.
                                return 0;
                            }

                            // wszystkie drukarki maja kod błedu rozny od 0 jesli operacja nie powiodła się, inaczej powinny zwracac pusty łańcuch
                            //jesli pierwszy znak jest pytajnikiem to operacja nie powiodła się
                            int kodBledu = 0;
                            // The error code is "?" followed by four digits anywhere in the field,
                            // e.g. "?0032" gives 32. Only the first match is used.
                            Regex regexErrCode = new Regex(@"\?(?<errcode>\d{4})");
                            Match match = regexErrCode.Match(kodBleduSB.ToString());
                            if (match.Success)
                            {
                                string kod = match.Groups["errcode"].Value;
                                try
                                {
                                    kodBledu = int.Parse(kod,
                                        CultureInfo.InvariantCulture);
                                }
                                catch (FormatException)
                                {
                                    // ObsluzBladTransmisji always throws, so no code after these
                                    // calls runs.
                                    ObsluzBladTransmisji("Niepoprawny format kodu błedu - błąd parsowania liczby całkowitej");
                                }
                            }
                            else
                            {
                                ObsluzBladTransmisji("Niepoprawny format kodu błędu - brak znaku '?'");
                            }

                            return kodBledu;
                        }
                        else
                        {
                            ObsluzBladTransmisji("Błędna ramka odpowiedzi drukarki - brak znaku TAB");
                        }
                    }
                    else
                    {
                        ObsluzBladTransmisji("Błędna ramka odpowiedzi drukarki - brak znaku TAB");
                    }
                }
                else
                {
                    String debug = string.Empty;
                    foreach (var item in odpowiedz)
                    {
                        debug = debug + ((char)item).ToString();
                    }
                    // A reply that carries "ERR", "trfvinit" and "nb" is reported to the user as a
                    // too-long invoice number (limit 15 characters) rather than as a transmission
                    // error.
                    if (debug.Contains("ERR") && debug.Contains("trfvinit") && debug.Contains("nb"))
                    {
                        throw new FiskalizacjaException("Błąd podczas otwierania faktury - zbyt długi numer systemowy faktury (maksymalnie 15 znaków).");
                    }
                    else
                    {
                        ObsluzBladTransmisji(string.Format("Błędna ramka odpowiedzi drukarki - nieprawidłowy mnemonik polecenia ({0})", debug));
                    }
                }
            }
            else
            {
                ObsluzBladTransmisji("Błędna ramka odpowiedzi drukarki - brak znaku STX");
            }

            // Not reached, because every branch above either returns or throws; the line is needed
            // only so that every path returns a value.
            return int.MaxValue;
        }

        /// <summary>
        /// Metoda parsuje otrzyamna od drukarki odpowiedź na obsługiwane polecenia
        /// Metoda przyjmuje, że wszystkie polecenia poza SID zakończone sa kodem błedu, który jest 4 znakową liczbą parsowaną na typ całkowity
        /// </summary>
        /// <param name="odpowiedz">Tablica bajtów otrzymany od drukarki</param>
        /// <param name="typOperacji">Typ polecenia na ktore otrzymano odpowiedź urzadzenia</param>
        /// <param name="parametryOdpowiedzi">Mapa parametrów statusu</param>
        /// <returns>Kod błedu otzrymany od drukarki</returns>
        public static int ParsujOdpowiedz(List<byte> odpowiedz, TypOperacjiPosnet typOperacji, out Dictionary<ParametrPolecenia, string> parametryOdpowiedzi)
        {
            // Always assigned first, so the caller gets an empty map even when this method throws.
            parametryOdpowiedzi = new Dictionary<ParametrPolecenia, string>();

            // jesli pusta odpowiedz to niepowodzenie komunikacji (mozliwe ze nie wykryto portu badz jest uzywany)
            if (odpowiedz != null && odpowiedz.Count == 0)
            {
                throw new BladTransmisjiException("Odebrano pusta odpowiedź od drukarki.");
            }

            if (odpowiedz[0] == STX)
            {
                StringBuilder mnemonikPolecenia = new StringBuilder();

                // odczytywanie nazwy polecenia
                int i = 1;
                while (i < odpowiedz.Count && odpowiedz[i] != TAB)
                {
                    mnemonikPolecenia.Append((char)odpowiedz[i++]);
                }
                if (typOperacji == TypPoleceniaEnum(mnemonikPolecenia.ToString()))
                {
                    if (i < odpowiedz.Count)
                    {
                        if (odpowiedz[i++] == TAB) // przechodzenie do kolejnego znaku po TAB
                        {
                            // odczytywanie zwróconych parametrów polecenia wraz z kodem błędu
                            StringBuilder mnemonikParametru = new StringBuilder();
                            StringBuilder wartosc = new StringBuilder();
                            // Each field has a two-character mnemonic followed by its value and
                            // ends at a TAB; '#' ends the data. Whatever is collected when '#'
                            // arrives is read as the error code.
                            while (i < odpowiedz.Count)
                            {
                                if (odpowiedz[i] != TAB && odpowiedz[i] != HASH)
                                {
                                    // The first two characters of a field always go to the
                                    // mnemonic, even when the field is shorter. A field such as
                                    // "?0012" splits into "?0" and "012" and is joined again
                                    // before matching.
                                    if (mnemonikParametru.Length < 2)
                                    {
                                        mnemonikParametru.Append((char)odpowiedz[i++]);
                                    }
                                    else
                                    {
                                        wartosc.Append((char)odpowiedz[i++]);
                                    }
                                }
                                else
                                {
                                    if (odpowiedz[i] == HASH)
                                    {
                                        // odczytany kod poleceania
                                        if (mnemonikParametru.Length + wartosc.Length > 0)
                                        {
                                            //wszystkie drukarki maja kod błedu rozny od 0 jesli operacja nie powiodła się, inaczej powinny zwracac pusty łańcuch
                                            int kodBledu = 0;
                                            mnemonikParametru.Append(wartosc.ToString());
                                            Regex regexErrCode = new Regex(@"\?(?<errcode>\d{4})");
                                            Match match = regexErrCode.Match(mnemonikParametru.ToString());
                                            if (match.Success)
                                            {
                                                string kod = match.Groups["errcode"].Value;
                                                try
                                                {
                                                    kodBledu = int.Parse(kod,
                                                        CultureInfo.InvariantCulture);
                                                }
                                                catch (FormatException)
                                                {
                                                    throw new BladTransmisjiException("Niepoprawny format kodu błedu - błąd parsowania liczby całkowitej");
                                                }
                                            }
                                            else
                                            {
                                                throw new BladTransmisjiException("Niepoprawny format kodu błędu - brak znaku '?'");
                                            }

                                            return kodBledu;
                                        }

                                        // Nothing pending before '#' means success; the parameters
                                        // read so far stay in parametryOdpowiedzi.
                                        return 0;
                                    }
                                    else if (odpowiedz[i] == TAB)
                                    {
                                        // A field is stored only when its mnemonic has two
                                        // characters and its value is non-empty. A field like "qe"
                                        // followed by TAB and nothing else is kept, and its
                                        // characters become the start of the next field.
                                        if (mnemonikParametru.Length == 2 && wartosc.Length > 0)
                                        {
                                            // odczytany parametr
                                            parametryOdpowiedzi.Add(TypParametruEnum(mnemonikParametru.ToString()), wartosc.ToString());
                                            mnemonikParametru = new StringBuilder();
                                            wartosc = new StringBuilder();
                                        }
                                    }

                                    i++;
                                }
                            }

                            // The data ran out without '#', so the frame is treated as incomplete.
                            throw new BladTransmisjiException("Błędna ramka odpowiedzi - brak znaku '#'");
                        }
                        else
                        {
                            throw new BladTransmisjiException("Błędna ramka odpowiedzi drukarki - brak znaku TAB");
                        }
                    }
                    else
                    {
                        throw new BladTransmisjiException("Błędna ramka odpowiedzi drukarki - brak znaku TAB");
                    }
                }
                else
                {
                    throw new BladTransmisjiException(string.Format("Błędna ramka odpowiedzi drukarki - nieprawidłowy mnemonik polecenia - {0}", mnemonikPolecenia.ToString()));
                }
            }
            else
            {
                throw new BladTransmisjiException("Błędna ramka odpowiedzi drukarki - brak znaku STX");
            }
        }

        /// <summary>
        /// Metoda parsujaca odebrany od drukarki ciag znakow na typ bool
        /// Metoda rozpoznaje dwa formaty: [true,false] lub [t,n]
        /// </summary>
        /// <param name="wartoscBool">odebrany od drukarki bool w postaci ciagu znakow</param>
        /// <returns>true jesli ciag oznaczal true lub false jesli ciag oznaczal false</returns>
        public static bool ParsujBool(string wartoscBool)
        {
            bool wynik = false;
                
            // bool.TryParse accepts "true" or "false" in any letter case. Otherwise only "t" or
            // "T" counts as true; "n", null, empty or anything else gives false.
            if (!bool.TryParse(wartoscBool, out wynik))
            {
                if (!string.IsNullOrEmpty(wartoscBool))
                {
                    wynik = wartoscBool.ToLower().Equals("t");
                }
            }

            return wynik;
        }

        /// <summary>
        /// Metoda parsujaca odebrany od drukarki ciag znakow na typ decimal
        /// </summary>
        /// <param name="wartoscDecimal">odebrany od drukarki decimal w postaci ciagu znakow</param>
        /// <returns>wartosc reprezentowana przez decimal jesli ciag znakow nie byl w poprawnym formacie to zwracana jest wartosc 0.0</returns>
        public static decimal ParsujDecimal(string wartoscDecimal)
        {
            decimal wartosc = 0.0M;
            // Either decimal separator is accepted and parsed with the invariant culture, so
            // "12.50" and "12,50" both read as 12.50 whatever the machine's culture. Unparsable
            // text gives 0.
            decimal.TryParse(wartoscDecimal?.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out wartosc);

            return wartosc;
        }

        /// <summary>
        /// Metoda parsujaca odebrany od drukarki ciag znakow na typ integer
        /// </summary>
        /// <param name="wartoscInteger">odebrany od drukarki integer w postaci ciagu znakow</param>
        /// <returns>wartoscjesli ciag znakow nie byl w poprawnym formacie to zwracana jest wartosc 0</returns>
        public static int ParsujInteger(string wartoscInteger)
        {
            int wartosc = 0;
            // Unparsable, null or out-of-range text gives 0, which cannot be told apart from a
            // real zero.
            int.TryParse(wartoscInteger, out wartosc);

            return wartosc;
        }

        /// <summary>
        /// Metoda przycinająca napis do okreslonej dlugosci
        /// </summary>
        /// <param name="napis">Napis do przycięcia</param>
        /// <param name="dlugosc">Dlugość przycięcia</param>
        /// <returns>string</returns>
        public static string PrzytnijString(string napis, int dlugosc)
        {
            if (napis == null)
            {
                napis = "";
            }

            // Cuts or pads to exactly dlugosc characters: ("abc", 5) gives "abc  " and ("abcdef",
            // 3) gives "abc". A null input becomes all spaces, and a negative length throws
            // ArgumentOutOfRangeException.
            napis = napis.Substring(0, Math.Min(dlugosc, napis.Length));
            napis += new string(' ', dlugosc - napis.Length);

            return napis;
        }

        /// <summary>
        /// Metoda wysyłająca na port szeregowy polecenie wraz z jego parametrami
        /// </summary>
        /// <param name="komenda">Komenda (polecenie wraz z paramaterami) dla urzadzenia na port szeregowy</param>
        public static void WyslijNaPort(List<byte> komenda, SerialPort port)
        {
            // Returns without sending anything when the port is null or closed, or when the
            // command is null or empty.
            if (port == null || komenda == null || !port.IsOpen || komenda.Count == 0)
            {
                return;
            }

            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                }
                port.Write(komenda.ToArray(), 0, komenda.Count);
            }
            catch (TimeoutException e)
            {
                throw new BladTransmisjiException("Błąd przekroczenia czasu komunikacji podczas wysyłania polecenia", e);
            }
            catch (System.IO.IOException e)
            {
                throw new BladTransmisjiException("Błąd komunikacji podczas wysyłania polecenia", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BladTransmisjiException("Błąd komunikacji podczas wysyłania polecenia", e);
            }
        }

        /// <summary>
        /// Metoda odbierająca odpowiedź z portu szeregowego
        /// </summary>
        /// <param name="port">Port z ktorego ma zostac odebrana odpowiedź</param>
        /// <returns>Tablica bajtów odebrana od drukarki</returns>
        public static List<byte> OdbierzOdpowiedz(SerialPort port)
        {
            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                }
                List<byte> bajty = new List<byte>();
                if (port != null && port.IsOpen)
                {
                    // Takes only the bytes already buffered and does not wait, so it can return an
                    // empty or partial frame when the printer has not answered yet.
                    while (port.BytesToRead > 0)
                    {
                        bajty.Add((byte)port.ReadByte());
                    }
                }
                return bajty;
            }
            catch (TimeoutException e)
            {
                throw new BladTransmisjiException("Błąd przekroczenia czasu oczekiwania na odpowiedź urządzenia.", e);
            }
            catch (System.IO.IOException e)
            {
                throw new BladTransmisjiException("Błąd urządzenia wejścia / wyjścia (portu szeregowego).", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BladTransmisjiException("Brak dostępu do urządzenia.", e);
            }
        }

        /// <summary>
        /// Metoda odbierająca odpowiedź z portu szeregowego
        /// </summary>
        /// <param name="port">Port z ktorego ma zostac odebrana odpowiedź</param>
        /// <param name="ostatniZnak">Ostatni bajt/wartość decymalna odpowiedzi</param>
        /// <returns>Tablica bajtów odebrana od drukarki</returns>
        public static List<byte> OdbierzOdpowiedz(SerialPort port, int ostatniZnak)
        {
            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                }
                List<byte> odpowiedz = new List<byte>();
                if (port == null || !port.IsOpen)
                {
                    return odpowiedz;
                }
                int odebranyZnak = 0;
                // Blocks until the terminator byte arrives; a read timeout surfaces as
                // TimeoutException and is rethrown as BladTransmisjiException.
                while ((odebranyZnak = port.ReadByte()) != ostatniZnak)
                {
                    // Bytes before the first STX are dropped, so any noise before the frame is
                    // skipped.
                    if (odpowiedz.Count != 0 || odebranyZnak == STX)
                    {
                        odpowiedz.Add((byte)odebranyZnak);
                    }
                }
                // The terminator is appended even when no STX was seen, so the result can be a
                // single byte.
                odpowiedz.Add((byte)odebranyZnak);
                return odpowiedz;
            }
            catch (TimeoutException e)
            {
                throw new BladTransmisjiException("Błąd przekroczenia czasu oczekiwania na odpowiedź urządzenia.", e);
            }
            catch (System.IO.IOException e)
            {
                throw new BladTransmisjiException("Błąd urządzenia wejścia / wyjścia (portu szeregowego).", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BladTransmisjiException("Brak dostępu do urządzenia.", e);
            }
        }

        #endregion Metody publiczne statyczne
    }
}
