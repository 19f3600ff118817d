/*
 * Exercises the Posnet driver built by DrukarkaZastepcza.TworzSterownik on a printer connection
 * from the same DrukarkaZastepcza, calling it directly. Calls go in this order:
 * RozpocznijFiskalizacje, then FiskalizujPozycje, Storno or the packaging calls, then
 * ZakonczFiskalizacje. Each test owns its printer and driver through nested using blocks, so both
 * are disposed even when an assertion fails. Results are checked as substrings of drukarka.Wydruk,
 * the text the printer logged. Faults such as missing paper are switched on and off by name with
 * Przelacz.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using Xunit;
using static Welvaza.Fiskalizacja.Testy.DrukarkaZastepcza;

namespace Welvaza.Fiskalizacja.Testy
{
    /// <summary>
    /// Sterownik Posnet utworzony tak jak w serwisie, na drukarce zastępczej
    /// (stubs/drukarka/posnet.py, stawki A=23, B=8, C=5, D=0, E=zw). Sumy i resztę liczy drukarka
    /// sama i zapisuje w logu wydruku.
    /// </summary>
    public class PosnetTesty
    {
        /// <summary>
        /// Driver name passed to TworzSterownik; the server tests expect the same text as a key of
        /// SlownikNazwSterownikow.
        /// </summary>
        private const string Nazwa = "Zgodny z protokołem POSNET";

        [Fact]
        public void ParagonZRabatemNarzutemStornemOpakowaniemIOplataDajePoprawnaReszte()
        {
            using (var drukarka = new DrukarkaZastepcza("posnet"))
            using (var sterownik = drukarka.TworzSterownik(Nazwa))
            {
                var woda = Towar("Woda", 2.00M, 1, 0.23M);
                var butelka = new OpakowanieDokumentFiskalny { Nazwa = "Butelka", Cena = 0.50M, Ilosc = 2 };
                sterownik.RozpocznijFiskalizacje(null, 7);
                // 9.00 - 1.00 (A) + 3.20 + 0.30 (B) = 11.50; opakowania +1.00 -0.50; do zapłaty 12.00
                sterownik.FiskalizujPozycje(Towar("Chleb", 4.50M, 2, 0.23M, TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy, 1.00M));
                sterownik.FiskalizujPozycje(Towar("Mleko", 3.20M, 1, 0.08M, TowarDokumentFiskalny.RodzajRabatuEnum.Narzut, 0.30M));
                sterownik.FiskalizujPozycje(woda);
                // Storno is given the same woda object, so the 2.00 water line is cancelled and
                // stays out of the 11.50 sum.
                sterownik.Storno(woda);
                sterownik.SprzedazOpakowania(butelka);
                // One bottle is returned against two sold, which leaves the net packaging of 1.00
                // - 0.50 in the amount due.
                sterownik.ZwrotOpakowania(new OpakowanieDokumentFiskalny { Nazwa = "Butelka", Cena = 0.50M, Ilosc = 1 });
                // opłata recyklingowa bez stawki na drukarce: na liście niefiskalnej, 0.40 z wpłaty
                sterownik.FiskalizujPozycje(new TowarDokumentFiskalny { Nazwa = "Opłata", Cena = 0.40M, Ilosc = 1, StawkaVAT = new StawkaOplatyRecyklingowej() });
                // The receipt is closed with the same number 7 used at the start, a payment of
                // 20.00 and a buyer NIP that must appear on the printout.
                sterownik.ZakonczFiskalizacje(7, 20.00M, new NumerIdentNabywcyFiskalizacja(TypNumeruIdNabywcy.NIP, "5250001009"));

                string wydruk = drukarka.Wydruk;
                Assert.Contains("SUMA PLN 11.50", wydruk);
                Assert.Contains("Razem do zapłaty 12.00", wydruk);
                // The 0.40 fee is taken from the 20.00 first, leaving 19.60 in cash toward the
                // receipt, and 19.60 - 12.00 = 7.60 is the change.
                Assert.Contains("Gotówka 19.60", wydruk);
                Assert.Contains("Reszta 7.60", wydruk);
                Assert.Contains("NIP nabywcy: 5250001009", wydruk);
                Assert.Contains("Opłata 0.40", wydruk);
                Assert.Contains("Zapłacono PLN: 20.00", wydruk);
            }
        }

        [Fact]
        public void FakturaZDanymiNabywcy()
        {
            using (var drukarka = new DrukarkaZastepcza("posnet"))
            using (var sterownik = drukarka.TworzSterownik(Nazwa))
            {
                // Invoice document with buyer data; the first DaneNabywcy line is expected on the
                // printout after "Nabywca:".
                var dokument = new DokumentFiskalny { Faktura = true, Nr = "FV/1/2024", Nip = "5250001009", RozbicieFormPlatnosci = "gotówka", DaneNabywcy = new List<string> { "Firma Sp. z o.o.", "ul. Polna 1" } };
                sterownik.RozpocznijFiskalizacje(dokument, 1);
                sterownik.FiskalizujPozycje(Towar("Chleb", 4.50M, 2, 0.23M, TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy, 1.00M));
                sterownik.ZakonczFiskalizacje(1, 0, null);

                string wydruk = drukarka.Wydruk;
                Assert.Contains("Nabywca: Firma Sp. z o.o.", wydruk);
                // 4.50 x 2 = 9.00, less the 1.00 discount, gives 8.00.
                Assert.Contains("SUMA PLN 8.00", wydruk);
                Assert.Contains("FAKTURA VAT nr 1 - koniec", wydruk);
            }
        }

        [Fact]
        public void FakturaStojacaBezPapieruKonczySieBledemZamiastCzekac()
        {
            using (var drukarka = new DrukarkaZastepcza("posnet"))
            using (var sterownik = drukarka.TworzSterownik(Nazwa))
            {
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny { Faktura = true, Nr = "FV/2/2024", Nip = "5250001009", RozbicieFormPlatnosci = "gotówka", DaneNabywcy = new List<string> { "Firma" } }, 1);
                sterownik.FiskalizujPozycje(Towar("Chleb", 4.50M, 1, 0.23M));
                // papier kończy się w trakcie wydruku faktury, a drukarka czeka na użytkownika
                drukarka.Przelacz("konczy-sie-papier", true);
                // Closing runs on a separate task, so a driver that blocks while waiting for the
                // user cannot hang the test.
                var zakonczenie = Task.Run(() => sterownik.ZakonczFiskalizacje(1, 0, null));
                // Wait(20000) throws AggregateException only when the task has faulted. If the
                // task is still running after 20 seconds, Wait returns false and Assert.Throws
                // fails, so the driver must give up on its own within that time.
                var blad = Assert.Throws<AggregateException>(() => zakonczenie.Wait(20000));
                // The driver's failure arrives as the inner exception and must be a transmission
                // error, not BrakPapieruException.
                Assert.IsType<BladTransmisjiException>(blad.InnerException);
            }
        }

        [Fact]
        public void BrakPapieruIStawkaSpozaDrukarkiKonczaSieWyjatkiem()
        {
            using (var drukarka = new DrukarkaZastepcza("posnet"))
            using (var sterownik = drukarka.TworzSterownik(Nazwa))
            {
                drukarka.Przelacz("brak-papieru", true);
                // With paper missing, the start itself throws before any line is sent.
                Assert.Throws<BrakPapieruException>(() => sterownik.RozpocznijFiskalizacje(null, 1));
                drukarka.Przelacz("brak-papieru", false);

                // Once paper is back, a new receipt starts with number 2.
                sterownik.RozpocznijFiskalizacje(null, 2);
                // 0.07 is none of the printer's rates, so the line is refused with the general
                // FiskalizacjaException.
                Assert.Throws<FiskalizacjaException>(() => sterownik.FiskalizujPozycje(Towar("Cukier", 3.00M, 1, 0.07M)));
            }
        }
    }
}
