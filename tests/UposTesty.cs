/*
 * Drives the UPOS driver built by DrukarkaZastepcza.TworzSterownik on a printer connection that
 * speaks that protocol, and checks both the printout text and the driver's own state. Each test
 * gets a fresh printer and driver, disposed by its using blocks. Calls go in this order:
 * RozpocznijFiskalizacje, then FiskalizujPozycje, Storno or the packaging calls, then
 * ZakonczFiskalizacje or AnulujFiskalizacje. Printouts are compared after Wydruk collapses spaces.
 * SprawdzCzyMoznaFiskalizowac reports flags that depend on the paper state and on whether the last
 * fiscalization completed.
 */
using System;
using System.Text.RegularExpressions;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using Xunit;
using static Welvaza.Fiskalizacja.Testy.DrukarkaZastepcza;

namespace Welvaza.Fiskalizacja.Testy
{
    /// <summary>
    /// Sterownik UPOS utworzony tak, jak robi to serwis, na drukarce zastępczej
    /// mówiącej protokołem UPOS (stubs/drukarka/upos.py); wynik sprawdza log wydruku.
    /// </summary>
    public class UposTesty
    {
        /// <summary>
        /// Driver name looked up by TworzSterownik.
        /// </summary>
        private const string Sterownik = "UPOS FP-T260FVA";
        /// <summary>
        /// Rates shared by the tests; a rate the printer lacks, such as 0.07 further down, is
        /// refused.
        /// </summary>
        private static readonly ProcentowaStawkaVAT A23 = new ProcentowaStawkaVAT(0.23m);
        private static readonly ProcentowaStawkaVAT B8 = new ProcentowaStawkaVAT(0.08m);

        /// <summary>
        /// Replaces every run of spaces with one space, so assertions do not depend on the column
        /// padding of printed lines.
        /// </summary>
        private static string Wydruk(DrukarkaZastepcza drukarka)
        {
            return Regex.Replace(drukarka.Wydruk, " +", " ");
        }

        [Fact]
        public void ParagonZRabatemNarzutemStornemIOpakowaniami()
        {
            using (var drukarka = new DrukarkaZastepcza("upos"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                // The receipt starts with number 1 but is closed with 7, and the NR SYSTEMOWY line
                // shows the 7.
                sterownik.RozpocznijFiskalizacje(null, 1);
                sterownik.FiskalizujPozycje(Towar("Chleb", 3.50m, 2, B8, TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy, 0.50m));
                sterownik.FiskalizujPozycje(Towar("Kawa", 12.00m, 1, A23, TowarDokumentFiskalny.RodzajRabatuEnum.Narzut, 1.00m));
                var sok = Towar("Sok", 5.00m, 1, A23, TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy, 0.50m);
                sterownik.FiskalizujPozycje(sok);
                // Storno is given the same sok object. The printout shows the undiscounted 5.00
                // cancelled at rate A, and neither that amount nor its discount enters the 19.50
                // sum.
                sterownik.Storno(sok);
                sterownik.ZakonczFiskalizacje(7, 20.00m, null);

                // 7.00 - 0.50 + 12.00 + 1.00 = 19.50; reszta z 20.00 to 0.50.
                string wydruk = Wydruk(drukarka);
                Assert.Contains("STORNO SOK -5.00 A", wydruk);
                Assert.Contains("SUMA PLN 19.50", wydruk);
                Assert.Contains("WPŁATA GOTÓWKA 20.00", wydruk);
                Assert.Contains("RESZTA 0.50", wydruk);
                Assert.Contains("NR SYSTEMOWY: 7", wydruk);
                // After a completed receipt both flags are set: fiscalization is possible and the
                // last one succeeded.
                Assert.Equal(WynikPrzywracaniaPoBledzie.MoznaFiskalizowac | WynikPrzywracaniaPoBledzie.OstatniaFiskalizacjaPoprawna, sterownik.SprawdzCzyMoznaFiskalizowac());

                // Opakowania: 2 x 3.00 sprzedane, 3 x 0.50 zwrócone, do zapłaty 4.00 + 4.50 z 10.00.
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 2);
                sterownik.FiskalizujPozycje(Towar("Woda", 2.00m, 2, A23));
                sterownik.SprzedazOpakowania(new OpakowanieDokumentFiskalny { Nazwa = "Skrzynka", Cena = 3.00m, Ilosc = 2 });
                sterownik.ZwrotOpakowania(new OpakowanieDokumentFiskalny { Nazwa = "Butelka", Cena = 0.50m, Ilosc = 3 });
                sterownik.ZakonczFiskalizacje(8, 10.00m, null);
                wydruk = Wydruk(drukarka);
                // 4.00 for water plus 6.00 for crates minus 1.50 for returned bottles gives 8.50,
                // and 10.00 - 8.50 = 1.50 change.
                Assert.Contains("RAZEM DO ZAPŁATY 8.50", wydruk);
                Assert.Contains("RESZTA 1.50", wydruk);
                // The log must not contain NAK anywhere across both receipts.
                Assert.DoesNotContain("NAK", wydruk);
            }
        }

        [Fact]
        public void FakturaUproszczonaIPelna()
        {
            using (var drukarka = new DrukarkaZastepcza("upos"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                // The simplified invoice prints its Nr in the header. The full invoice below is
                // asserted with its Nr and with the number 2 passed when it is closed.
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny { Faktura = true, Uproszczony = true, Nr = "FS/1", Nip = "5260250274" }, 1);
                sterownik.FiskalizujPozycje(Towar("Kawa", 10.00m, 1, A23, TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy, 1.00m));
                sterownik.ZakonczFiskalizacje(1, 0, null);

                var pelna = new DokumentFiskalny { Faktura = true, Nr = "FV/2", Nip = "5260250274", RozbicieFormPlatnosci = "Przelew", TerminPlatnosci = "14 dni" };
                pelna.DaneNabywcy.AddRange(new[] { "Firma Sp. z o.o.", "ul. Prosta 1, Warszawa" });
                sterownik.RozpocznijFiskalizacje(pelna, 2);
                // 3 x 3.00 = 9.00 plus a 0.30 markup, spread over the three units on the invoice.
                sterownik.FiskalizujPozycje(Towar("Chleb", 3.00m, 3, B8, TowarDokumentFiskalny.RodzajRabatuEnum.Narzut, 0.30m));
                sterownik.ZakonczFiskalizacje(2, 0, null);

                // Na fakturze rabat jest wliczony w cenę: 10.00 - 1.00 = 9.00; (9.00 + 0.30) / 3 = 3.10.
                string wydruk = Wydruk(drukarka);
                Assert.Contains("FAKTURA VAT nr FS/1", wydruk);
                // The quantity is printed with three decimals.
                Assert.Contains("1.000 szt * 9.00", wydruk);
                Assert.Contains("NABYWCA: Firma Sp. z o.o.", wydruk);
                Assert.Contains("3.000 szt * 3.10", wydruk);
                Assert.Contains("SUMA PLN 9.30", wydruk);
                // The payment line carries TerminPlatnosci after "Termin:".
                Assert.Contains("FORMA PŁATNOŚCI: Termin:14 dni", wydruk);
                Assert.Contains("FAKTURA FV/2 nr 2", wydruk);
                Assert.DoesNotContain("NAK", wydruk);
            }
        }

        [Fact]
        public void AnulowanieParagonu()
        {
            using (var drukarka = new DrukarkaZastepcza("upos"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 1);
                sterownik.FiskalizujPozycje(Towar("Kawa", 12.00m, 1, A23));
                sterownik.AnulujFiskalizacje();
                // Cancellation prints the cancelled banner and never reaches the sum line.
                Assert.Contains("*** PARAGON ANULOWANY ***", drukarka.Wydruk);
                Assert.DoesNotContain("SUMA PLN", drukarka.Wydruk);
            }
        }

        [Fact]
        public void SamaOplataRecyklingowaDrukujeListeNiefiskalna()
        {
            using (var drukarka = new DrukarkaZastepcza("upos"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 1);
                // The recycling fee is the only line, so there is no fiscal sale on this receipt.
                sterownik.FiskalizujPozycje(Towar("Opłata recyklingowa", 0.20m, 1, new StawkaOplatyRecyklingowej()));
                sterownik.ZakonczFiskalizacje(1, 1.00m, null);

                string wydruk = Wydruk(drukarka);
                // With no fiscal sale, the receipt is cancelled and the fee goes on a nonfiscal
                // list with its own total and the 1.00 paid.
                Assert.Contains("*** PARAGON ANULOWANY ***", wydruk);
                Assert.Contains("Opłata recyklingowa PLN 0.20", wydruk);
                Assert.Contains("Razem do zapłaty PLN 0.20", wydruk);
                Assert.Contains("ZAPŁACONO PLN 1.00", wydruk);
                Assert.Contains("NIEFISKALNY KONIEC", wydruk);
                Assert.DoesNotContain("SUMA PLN", wydruk);
            }
        }

        [Fact]
        public void RaportDobowySzufladaITestPolaczenia()
        {
            using (var drukarka = new DrukarkaZastepcza("upos"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                // The connection test and the protocol name need no open receipt.
                Assert.True(sterownik.TestujPolaczenie());
                Assert.Equal("Upos", sterownik.ZwrocNazweProtokolu());
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 1);
                sterownik.FiskalizujPozycje(Towar("Kawa", 12.00m, 1, A23));
                sterownik.ZakonczFiskalizacje(1, 0, null);
                sterownik.WykonajRaportDobowy();
                sterownik.OtworzSzuflade();

                string wydruk = Wydruk(drukarka);
                // The daily report shows the 12.00 sale at rate A and counts one fiscal document
                // with none cancelled.
                Assert.Contains("SPRZEDAŻ A 23% 12.00", wydruk);
                Assert.Contains("DOKUMENTY FISKALNE 1, ANULOWANE 0", wydruk);
                Assert.Contains("[szuflada otwarta]", wydruk);
            }
        }

        [Fact]
        public void BrakPapieruPrzyRozpoczeciuIWTrakcieParagonu()
        {
            using (var drukarka = new DrukarkaZastepcza("upos"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                drukarka.Przelacz("brak-papieru", true);
                // Paper missing at the start throws, and afterwards the driver reports only
                // NieMoznaFiskalizowac.
                Assert.Throws<BrakPapieruException>(() => sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 1));
                Assert.Equal(WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac, sterownik.SprawdzCzyMoznaFiskalizowac());

                drukarka.Przelacz("brak-papieru", false);
                // With paper back the driver may fiscalize again, but OstatniaFiskalizacjaPoprawna
                // stays unset after the failed start.
                Assert.Equal(WynikPrzywracaniaPoBledzie.MoznaFiskalizowac, sterownik.SprawdzCzyMoznaFiskalizowac());
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 1);
                sterownik.FiskalizujPozycje(Towar("Kawa", 12.00m, 1, A23));

                // Papier kończy się w trakcie paragonu: drukarka odrzuca pozycję, sterownik czyta status.
                drukarka.Przelacz("brak-papieru", true);
                // The refused Woda line is not part of the receipt, so the sum below is the 12.00
                // for Kawa alone.
                Assert.Throws<BrakPapieruException>(() => sterownik.FiskalizujPozycje(Towar("Woda", 2.00m, 1, A23)));
                drukarka.Przelacz("brak-papieru", false);
                // After paper returns, the same receipt can still be finished.
                sterownik.ZakonczFiskalizacje(1, 0, null);
                Assert.Contains("SUMA PLN 12.00", Wydruk(drukarka));

                // Po poprawnej sprzedaży nieudany start następnej nie jest poprawną fiskalizacją.
                drukarka.Przelacz("brak-papieru", true);
                Assert.Throws<BrakPapieruException>(() => sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 2));
                drukarka.Przelacz("brak-papieru", false);
                Assert.Equal(WynikPrzywracaniaPoBledzie.MoznaFiskalizowac, sterownik.SprawdzCzyMoznaFiskalizowac());
            }
        }

        [Fact]
        public void NieznanaStawkaVATIParagonBezSprzedazy()
        {
            using (var drukarka = new DrukarkaZastepcza("upos"))
            using (var sterownik = drukarka.TworzSterownik(Sterownik))
            {
                sterownik.RozpocznijFiskalizacje(new DokumentFiskalny(), 1);
                // The line with the unknown rate is refused, but the receipt stays open.
                var ex = Assert.Throws<FiskalizacjaException>(() => sterownik.FiskalizujPozycje(Towar("Kawa", 12.00m, 1, new ProcentowaStawkaVAT(0.07m))));
                Assert.Contains("Niepoprawna stawka VAT", ex.Message);

                // Closing a receipt that holds no accepted line fails, and the receipt is still
                // open, so AnulujFiskalizacje can close it.
                ex = Assert.Throws<FiskalizacjaException>(() => sterownik.ZakonczFiskalizacje(1, 0, null));
                Assert.Contains("brak pozycji sprzedaży", ex.Message);
                sterownik.AnulujFiskalizacje();
                Assert.Contains("*** PARAGON ANULOWANY ***", drukarka.Wydruk);
            }
        }
    }
}
