/*
 * Runs the driver named in Sterownik against the printer script in elzab mode and checks the
 * printed text line by line. Each test builds a new printer and driver, follows the service's call
 * order of RozpocznijFiskalizacje, item calls, then ZakonczFiskalizacje or AnulujFiskalizacje, and
 * asserts on totals and markers in Wydruk. Fault tests flip a printer switch and check both the
 * exception and what SprawdzCzyMoznaFiskalizowac reports before and after the fault clears.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using Xunit;
using static Welvaza.Fiskalizacja.Testy.DrukarkaZastepcza;

namespace Welvaza.Fiskalizacja.Testy
{
    /// <summary>
    /// Sterownik Elzab utworzony tak jak w serwisie, na drukarce zastępczej z protokołem
    /// elzab (stubs/drukarka/elzab.py, stawki A=23, B=8, C=5, D=0, E=zw).
    /// </summary>
    public class ElzabTesty
    {
        private const string Sterownik = "Elzab Mera";

        /// <summary>
        /// Multiline makes ^ and $ match at each printed line, so patterns ending in $ fail if
        /// anything follows the amount on that line.
        /// </summary>
        private static void ZawieraLinie(string wydruk, string wzorzec)
        {
            Assert.Matches(new Regex(wzorzec, RegexOptions.Multiline), wydruk);
        }

        [Fact]
        public void ParagonZRabatemNarzutemStornemOpakowaniemWplataINipem()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                // The number passed here must match the one given to ZakonczFiskalizacje; the
                // receipt prints it as Nr: 17.
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 17);
                var chleb = Towar("Chleb razowy", 4.50m, 2, 0.08m);
                chleb.RodzajRabatu = TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy;
                chleb.RabatKwotowy = 1.00m;
                sterownik.FiskalizujPozycje(chleb);
                var kawa = Towar("Kawa ziarnista", 25.99m, 1, 0.23m);
                kawa.RodzajRabatu = TowarDokumentFiskalny.RodzajRabatuEnum.Narzut;
                kawa.RabatKwotowy = 0.50m;
                sterownik.FiskalizujPozycje(kawa);
                var woda = Towar("Woda mineralna", 1.99m, 3, 0.23m);
                sterownik.FiskalizujPozycje(woda);
                // Voiding the water cancels its 3 × 1.99 = 5.97, so it adds nothing to the A total
                // of 26.49.
                sterownik.Storno(woda);
                // Deposits sit outside the fiscal total: 2 × 0.50 taken minus 1 × 0.50 returned
                // gives the 0.50 KAUCJE line, numbered 1 and 2 in call order.
                sterownik.SprzedazOpakowania(new OpakowanieDokumentFiskalny { Nazwa = "Butelka", Cena = 0.50m, Ilosc = 2 });
                sterownik.ZwrotOpakowania(new OpakowanieDokumentFiskalny { Nazwa = "Butelka", Cena = 0.50m, Ilosc = 1 });
                sterownik.ZakonczFiskalizacje(17, 50.00m, new NumerIdentNabywcyFiskalizacja(TypNumeruIdNabywcy.NIP, "5260250274"));

                // 9.00 - 1.00 (B) + 25.99 + 0.50 (A) = 34.49; kaucje 1.00 - 0.50; reszta 50 - 34.49 - 0.50
                string wydruk = drukarka.Wydruk;
                // Bread 4.50 × 2 = 9.00 less the 1.00 discount gives 8.00 at rate B.
                ZawieraLinie(wydruk, @"SUMA PTU B 8%\s+8\.00$");
                ZawieraLinie(wydruk, @"SUMA PTU A 23%\s+26\.49$");
                ZawieraLinie(wydruk, @"SUMA PLN\s+34\.49$");
                ZawieraLinie(wydruk, @"KAUCJE\s+0\.50$");
                ZawieraLinie(wydruk, @"KAUCJA POBRANA nr 1:");
                ZawieraLinie(wydruk, @"KAUCJA ZWRÓCONA nr 2:");
                ZawieraLinie(wydruk, @"WPŁATA GOTÓWKA\s+50\.00$");
                ZawieraLinie(wydruk, @"RESZTA\s+15\.01$");
                ZawieraLinie(wydruk, @"NIP NABYWCY: 5260250274$");
                ZawieraLinie(wydruk, @"Nr: 17$");
                ZawieraLinie(wydruk, @"KONIEC PARAGONU");
            }
        }

        [Fact]
        public void FakturaZNipemIDanymiNabywcy()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                var dokument = new DokumentFiskalny
                {
                    Faktura = true, Nr = "FV/12/2024", Nip = "5260250274", TerminPlatnosci = "2024-06-30",
                    DaneNabywcy = new List<string> { "Hurtownia Zbożowa Sp. z o.o.", "ul. Polna 5", "00-001 Warszawa" }
                };
                // An invoice document makes the printer switch to invoice layout, which the
                // FAKTURA and KONIEC FAKTURY lines confirm.
                sterownik.RozpocznijFiskalizacje(dokument, 5);
                var monitor = Towar("Monitor 24 cale", 123.00m, 1, 0.23m);
                monitor.RodzajRabatu = TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy;
                monitor.RabatKwotowy = 3.00m;
                sterownik.FiskalizujPozycje(monitor);
                sterownik.ZakonczFiskalizacje(5, 150.00m, null);

                string wydruk = drukarka.Wydruk;
                ZawieraLinie(wydruk, @"FAKTURA nr FV/12/2024");
                ZawieraLinie(wydruk, @"Nabywca: Hurtownia Zbożowa Sp. z o.o.$");
                ZawieraLinie(wydruk, @"NIP nabywcy: 5260250274$");
                // The 3.00 discount is folded into the unit price, 123.00 − 3.00 = 120.00 for one
                // piece, so no separate discount line is expected.
                ZawieraLinie(wydruk, @"Monitor 24 cale .* 120\.00 = +120\.00 A$");
                ZawieraLinie(wydruk, @"SUMA PLN\s+120\.00$");
                ZawieraLinie(wydruk, @"Termin:2024-06-30$");
                // Change line: 150.00 paid − 120.00 total = 30.00; \S+ leaves the label's wording
                // open.
                ZawieraLinie(wydruk, @"^\S+ PLN 30\.00$");
                ZawieraLinie(wydruk, @"KONIEC FAKTURY");
            }
        }

        [Fact]
        public void AnulowanieParagonu()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 1);
                sterownik.FiskalizujPozycje(Towar("Mleko 2%", 3.49m, 1, 0.05m));
                sterownik.AnulujFiskalizacje();

                Assert.Contains("*** PARAGON ANULOWANY ***", drukarka.Wydruk);
                Assert.DoesNotContain("KONIEC PARAGONU", drukarka.Wydruk);
            }
        }

        [Fact]
        public void OplataRecyklingowaPozaParagonem()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 2);
                sterownik.FiskalizujPozycje(Towar("Pralka automatyczna", 1000.00m, 1, 0.23m));
                // StawkaOplatyRecyklingowej is not among the printer's rates, so
                // JestOplataPozaParagonem records 5.00 under the item's name instead of sending it
                // to the receipt.
                sterownik.FiskalizujPozycje(Towar("Opłata recyklingowa", 5.00m, 1, new StawkaOplatyRecyklingowej()));
                sterownik.ZakonczFiskalizacje(2, 1010.00m, null);

                // Opłata nie trafia na paragon fiskalny; reszta 1010 - 1000 - 5.
                string wydruk = drukarka.Wydruk;
                // Only the washing machine counts toward the fiscal sum; the fee appears in a
                // non-fiscal list after it, together giving 1005.00.
                ZawieraLinie(wydruk, @"SUMA PLN\s+1000\.00$");
                ZawieraLinie(wydruk, @"Opłata recyklingowa 5\.00$");
                ZawieraLinie(wydruk, @"Razem PLN 1005\.00$");
                // The paid amount 1010.00 and the change 1010 − 1000 − 5 = 5.00, the fee having
                // been taken out of the payment.
                ZawieraLinie(wydruk, @"^\S+ PLN 1010\.00$");
                ZawieraLinie(wydruk, @"^\S+ PLN 5\.00$");
            }
        }

        [Fact]
        public void RaportDobowySzufladaITestPolaczenia()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                // These calls need no open document and work straight after the driver is created.
                Assert.True(sterownik.TestujPolaczenie());
                Assert.Equal("Elzab", sterownik.ZwrocNazweProtokolu());
                sterownik.OtworzSzuflade();
                sterownik.WykonajRaportDobowy();

                Assert.Contains("[szuflada otwarta]", drukarka.Wydruk);
                Assert.Contains("RAPORT DOBOWY", drukarka.Wydruk);
            }
        }

        [Fact]
        public void BrakPapieruPrzyOtwarciuIPrzywrocenie()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                // With the switch on the printer reports no paper, so opening a receipt must fail
                // before anything is printed.
                drukarka.Przelacz("brak-papieru", true);
                Assert.Throws<BrakPapieruException>(() => sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 3));
                // While the fault lasts the driver reports it cannot fiscalize; once the switch
                // file is removed the same check reports that it can.
                Assert.Equal(WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac, sterownik.SprawdzCzyMoznaFiskalizowac());

                drukarka.Przelacz("brak-papieru", false);
                Assert.Equal(WynikPrzywracaniaPoBledzie.MoznaFiskalizowac, sterownik.SprawdzCzyMoznaFiskalizowac());
            }
        }

        [Fact]
        public void BrakPapieruPrzyZamknieciuDokanczaWydrukPoPrzywroceniu()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 4);
                sterownik.FiskalizujPozycje(Towar("Herbata czarna", 7.80m, 1, 0.23m));
                drukarka.Przelacz("brak-papieru", true);
                // Paper runs out at the closing step, so no total is printed yet and the exception
                // reaches the caller.
                Assert.Throws<BrakPapieruException>(() => sterownik.ZakonczFiskalizacje(4, 10.00m, null));
                Assert.DoesNotContain("SUMA PLN", drukarka.Wydruk);

                drukarka.Przelacz("brak-papieru", false);
                Assert.Equal(WynikPrzywracaniaPoBledzie.MoznaFiskalizowac, sterownik.SprawdzCzyMoznaFiskalizowac());
                // After paper returns, SprawdzCzyMoznaFiskalizowac also finishes the pending
                // receipt: the total 7.80 must follow the resume marker, and change is 10.00 −
                // 7.80 = 2.20.
                ZawieraLinie(drukarka.Wydruk, @"\[dokończenie wydruku\]\n(.*\n)*.*SUMA PLN\s+7\.80$");
                ZawieraLinie(drukarka.Wydruk, @"RESZTA\s+2\.20$");
            }
        }

        [Fact]
        public void NiewykonanyRaportDobowyBlokujeParagonDoRaportu()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                drukarka.Przelacz("brak-raportu", true);
                // An outstanding daily report blocks opening a receipt in the same way as missing
                // paper.
                Assert.Throws<NiewykonanyRaportDobowyException>(() => sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 6));
                Assert.Equal(WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac, sterownik.SprawdzCzyMoznaFiskalizowac());

                // The switch file stays in place; the test expects that running the report alone
                // lets the same receipt number open.
                sterownik.WykonajRaportDobowy();
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 6);
                Assert.Contains("PARAGON FISKALNY", drukarka.Wydruk);
            }
        }

        [Fact]
        public void NieznanaStawkaVAT()
        {
            using (var drukarka = new DrukarkaZastepcza("elzab"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 7);
                // 7% matches none of the printer's rates A=23, B=8, C=5, D=0 or E=zw, so the item
                // is refused with that message.
                var wyjatek = Assert.Throws<FiskalizacjaException>(() => sterownik.FiskalizujPozycje(Towar("Gazeta", 4.00m, 1, 0.07m)));
                Assert.Contains("Niepoprawna stawka VAT", wyjatek.Message);
            }
        }
    }
}
