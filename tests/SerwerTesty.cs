/*
 * Runs the fiscalization service in-process through SerwisDoTestu and drives it as a .NET Remoting
 * client. The tests cover device reservation, online and offline receipts, the daily report,
 * paper-out recovery and settings changes. SerwisZDrukarka writes sfisk.conf with one default
 * Posnet device backed by DrukarkaZastepcza, starts the service and obtains server and controller
 * proxies. xUnit builds that fixture once for all SerwerTesty and disposes it after the last test,
 * so every test shares one service, one printer log and one device. For that reason tests release
 * the tokens they take and restore renamed settings. Asynchronous work is followed by polling the
 * task state through Czekaj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Serwis;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;
using Xunit;
using static Welvaza.Fiskalizacja.Testy.DrukarkaZastepcza;

namespace Welvaza.Fiskalizacja.Testy
{
    /// <summary>
    /// Serwis uruchomiony jak przez mono-service: konstruktor otwiera kanał TCP 3542, OnStart
    /// publikuje serwer i kontroler. Testy serwisu i kreatora używają jednego portu i jednego
    /// sfisk.conf obok testów, więc idą po kolei.
    /// </summary>
    [CollectionDefinition("Serwis", DisableParallelization = true)]
    public class KolekcjaSerwisu { }

    /// <summary>
    /// Exposes the protected OnStart and OnStop of the service so tests can start and stop it like
    /// the host does. It also holds helpers for the shared settings file and for client proxies.
    /// </summary>
    internal class SerwisDoTestu : SerwisFiskalizacji
    {
        /// <summary>
        /// The path is the same for every test in the run, so each call to ZapiszUstawienia
        /// overwrites the settings left by the one before.
        /// </summary>
        public static readonly string PlikUstawien = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sfisk.conf");

        public void Uruchom() { OnStart(new[] { "false" }); }
        public void Zatrzymaj() { OnStop(); }

        public static void ZapiszUstawienia(UstawieniaSerweraFiskalizacji ustawienia)
        {
            // FileMode.Create truncates an existing file, so the saved settings fully replace the
            // old content.
            using (var strumien = new FileStream(PlikUstawien, FileMode.Create))
                UstawieniaSerweraFiskalizacji.ZapiszDoStrumienia(ustawienia, strumien);
        }

        public static T Klient<T>(string adres)
        {
            // Activator.GetObject returns a Remoting proxy for the URL without contacting the
            // server; a wrong address or a stopped service shows up only on the first call through
            // the proxy.
            return (T)Activator.GetObject(typeof(T), adres);
        }
    }

    /// <summary>
    /// Serwis z jednym urządzeniem Posnet na drukarce zastępczej, widziany przez klienta Remoting.
    /// </summary>
    public sealed class SerwisZDrukarka : IDisposable
    {
        /// <summary>
        /// Device name used in the settings and in the server calls; the settings test renames this
        /// device for a while and restores the name in finally.
        /// </summary>
        public const string Urzadzenie = "Drukarka1";
        public readonly DrukarkaZastepcza Drukarka = new DrukarkaZastepcza("posnet");
        public readonly ISerwerFiskalizacji Serwer;
        public readonly IKontrolerSerweraFiskalizacji Kontroler;
        private readonly SerwisDoTestu serwis;

        public SerwisZDrukarka()
        {
            var ustawienia = new UstawieniaSerweraFiskalizacji();
            ustawienia.UstawieniaUrzadzen.Add(new UstawieniaUrzadzeniaFiskalnego
            {
                NazwaUrzadzenia = Urzadzenie,
                FabrykaPolaczenia = Drukarka.FabrykaPolaczenia,
                FabrykaSterownikow = DrukarkaZastepcza.FabrykaSterownika("Zgodny z protokołem POSNET"),
                CzyDomyslna = true
            });
            // Settings are saved before the service is created and started, so it comes up with
            // this single default device.
            SerwisDoTestu.ZapiszUstawienia(ustawienia);
            serwis = new SerwisDoTestu();
            serwis.Uruchom();
            // Both proxy addresses are derived from the loopback host by
            // AdresSerwisuFiskalizacji.Parsuj.
            var adres = AdresSerwisuFiskalizacji.Parsuj("127.0.0.1");
            Serwer = SerwisDoTestu.Klient<ISerwerFiskalizacji>(adres.AdresSerweraFiskalizacji);
            Kontroler = SerwisDoTestu.Klient<IKontrolerSerweraFiskalizacji>(adres.AdresKontroleraSerweraFiskalizacji);
        }

        /// <summary>
        /// Polls the task state every 100 ms for at most 100 attempts, about 10 seconds, and
        /// returns as soon as the task has left Oczekuje and Fiskalizowanie. On timeout it returns
        /// the last state read, so a caller expecting a final state fails its assertion instead of
        /// waiting longer.
        /// </summary>
        public StanFiskalizacjiClass.StanFiskalizacjiEnum Czekaj(int idZadania)
        {
            var stan = StanFiskalizacjiClass.StanFiskalizacjiEnum.Oczekuje;
            for (int i = 0; i < 100; i++)
            {
                stan = Serwer.SprawdzStanZadania(idZadania).StanFiskalizacji;
                if (stan != StanFiskalizacjiClass.StanFiskalizacjiEnum.Oczekuje && stan != StanFiskalizacjiClass.StanFiskalizacjiEnum.Fiskalizowanie)
                    break;
                Thread.Sleep(100);
            }
            return stan;
        }

        public void Dispose()
        {
            // The service is stopped before the printer it talks to is disposed.
            serwis.Zatrzymaj();
            Drukarka.Dispose();
        }
    }

    [Collection("Serwis")]
    public class SerwerTesty : IClassFixture<SerwisZDrukarka>
    {
        private const string U = SerwisZDrukarka.Urzadzenie;
        private readonly SerwisZDrukarka f;
        /// <summary>
        /// Server proxy of the shared fixture.
        /// </summary>
        private ISerwerFiskalizacji S { get { return f.Serwer; } }

        public SerwerTesty(SerwisZDrukarka f) { this.f = f; }

        /// <summary>
        /// Wraps each item as a normal offline line; callers append storno lines themselves after
        /// the list is built.
        /// </summary>
        private static List<PozycjaOfflineDokumentuFiskalnego> Pozycje(params TowarDokumentFiskalny[] towary)
        {
            return towary.Select(t => new PozycjaOfflineDokumentuFiskalnego(t, PozycjaOfflineDokumentuFiskalnego.RodzajPozycjiEnum.Normalna)).ToList();
        }

        [Fact]
        public void RezerwacjaTokenPrzejecieIZwolnienie()
        {
            // -1 is the refusal value: the first station gets a token, and a second station is
            // refused while the device is reserved.
            int token = S.ZarezerwujUrzadzenie(U, "Kasa1");
            Assert.NotEqual(-1, token);
            Assert.Equal(-1, S.ZarezerwujUrzadzenie(U, "Kasa2"));
            // Takeover returns the existing token only to the station that holds the reservation.
            Assert.Equal(token, S.PrzejmijRezerwacje(U, "Kasa1"));
            Assert.Equal(-1, S.PrzejmijRezerwacje(U, "Kasa2"));
            // A token number that was not issued is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => S.ZwolnijUrzadzenie(token + 1000));
            S.ZwolnijUrzadzenie(token);
            Assert.False(S.TokenRezerwacjiUzywany(token));
            // After release, another station can reserve the same device.
            int token2 = S.ZarezerwujUrzadzenie(U, "Kasa2");
            Assert.NotEqual(-1, token2);
            S.ZwolnijUrzadzenie(token2);
        }

        [Fact]
        public void ParagonOnlineIParagonAnulowany()
        {
            int token = S.ZarezerwujUrzadzenie(U, "Kasa1");
            // RozpocznijFiskalizacje returns a task id that the later calls and Czekaj use; the
            // document number 101 is passed again to ZakonczFiskalizacje.
            int zadanie = S.RozpocznijFiskalizacje(token, 101, new DokumentFiskalny { Nr = "PA/101" });
            var piwo = Towar("Piwo", 6.99M, 3, 0.23M);
            piwo.RodzajRabatu = TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy;
            piwo.RabatKwotowy = 0.97M;
            var mleko = Towar("Mleko", 3.20M, 1, 0.05M);
            S.FiskalizujPozycje(Towar("Chleb", 4.50M, 2, 0.08M), zadanie);
            S.FiskalizujPozycje(piwo, zadanie);
            S.FiskalizujPozycje(mleko, zadanie);
            S.StornoPozycji(mleko, zadanie);
            S.FiskalizujPozycje(new OpakowanieDokumentFiskalny { Nazwa = "Butelka", Cena = 0.50M, Ilosc = 2 }, zadanie);
            S.ZakonczFiskalizacje(zadanie, 101, 50M, new NumerIdentNabywcyFiskalizacja(TypNumeruIdNabywcy.NIP, "5260250274"));
            Assert.Equal(StanFiskalizacjiClass.StanFiskalizacjiEnum.Zafiskalizowany, f.Czekaj(zadanie));
            // The task is still known to the server after it reached its final state.
            Assert.True(S.ZadanieUzywane(zadanie));
            // 9.00 (B) + 20.97 - 0.97 (A) = 29.00, kaucja 1.00, reszta 50 - 30 = 20.00
            Assert.Contains("SUMA PLN 29.00", f.Drukarka.Wydruk);
            Assert.Contains("Reszta 20.00", f.Drukarka.Wydruk);

            // A second receipt on the same token is cancelled after one line, and its task must
            // end in Anulowany.
            int anulowane = S.RozpocznijFiskalizacje(token, 102);
            S.FiskalizujPozycje(Towar("Kawa", 12M, 1, 0.23M), anulowane);
            S.AnulujFiskalizacje(anulowane);
            Assert.Equal(StanFiskalizacjiClass.StanFiskalizacjiEnum.Anulowany, f.Czekaj(anulowane));
            // Released so later tests sharing the fixture can reserve the device.
            S.ZwolnijUrzadzenie(token);
        }

        [Fact]
        public void ParagonOfflineIPowrotDoWolnegoPoOproznieniuKolejki()
        {
            var cukier = Towar("Cukier", 4M, 2, 0.08M);
            var pozycje = Pozycje(Towar("Herbata", 8M, 1, 0.23M), cukier);
            // The storno line repeats the cukier item, so 8.00 + 8.00 - 8.00 = 8.00 is paid out of
            // 20.00, which leaves the 12.00 change checked below.
            pozycje.Add(new PozycjaOfflineDokumentuFiskalnego(cukier, PozycjaOfflineDokumentuFiskalnego.RodzajPozycjiEnum.Stornowana));
            // Offline fiscalization takes the whole list and the payment in one call and returns a
            // task id without using a token.
            int zadanie = S.FiskalizujOffline(pozycje, U, "Kasa1", 103, 20M);
            Assert.Equal(StanFiskalizacjiClass.StanFiskalizacjiEnum.Zafiskalizowany, f.Czekaj(zadanie));
            Assert.Contains("Reszta 12.00", f.Drukarka.Wydruk);
            // The device becomes free only after the offline task has left the queue, so
            // reservation is retried up to 50 times with a 100 ms pause after each try.
            int token = -1;
            for (int i = 0; i < 50 && token == -1; i++, Thread.Sleep(100))
                token = S.ZarezerwujUrzadzenie(U, "Kasa3");
            Assert.NotEqual(-1, token);
            S.ZwolnijUrzadzenie(token);
        }

        [Fact]
        public void RaportDobowySzufladaIDiagnostyka()
        {
            // The daily report runs as a task, so its final state is awaited through Czekaj.
            Assert.Equal(StanFiskalizacjiClass.StanFiskalizacjiEnum.Zafiskalizowany, f.Czekaj(S.WykonajRaportDobowy(U, "Kasa1")));
            S.OtworzSzuflade(U);
            // Opening the drawer returns no task id, so the printout is polled for its line for up
            // to about 5 seconds.
            for (int i = 0; i < 50 && !f.Drukarka.Wydruk.Contains("Otwarcie szuflady"); i++)
                Thread.Sleep(100);
            Assert.Contains("RAPORT DOBOWY", f.Drukarka.Wydruk);
            Assert.Contains("Otwarcie szuflady", f.Drukarka.Wydruk);
            Assert.True(S.TestujSerwer());
            Assert.True(S.TestujUrzadzenie(U));
            Assert.Equal("Posnet", S.ZwrocNazweProtokolu(U));
            // At least one task entry must belong to this device.
            Assert.Contains(S.PobierzInformacjeOZadaniachFiskalizacji(), z => z.NazwaDrukarki == U);
        }

        [Fact]
        public void BrakPapieruWstrzymujeRaportDzialaPrzywrocenieWznawia()
        {
            int token = S.ZarezerwujUrzadzenie(U, "Kasa1");
            // Paper goes missing after the token is taken, so the next task stops in BrakPapieru
            // instead of finishing.
            f.Drukarka.Przelacz("brak-papieru", true);
            int zadanie = S.RozpocznijFiskalizacje(token, 201);
            Assert.Equal(StanFiskalizacjiClass.StanFiskalizacjiEnum.BrakPapieru, f.Czekaj(zadanie));
            // While paper is still missing, recovery reports that fiscalization is not possible.
            Assert.Equal(WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac, S.PrzywrocPoBledzieEnum(U, "Kasa1"));
            f.Drukarka.Przelacz("brak-papieru", false);
            // Wstrzymane urządzenie wykonuje raport od razu, poza kolejką.
            Assert.Equal(StanFiskalizacjiClass.StanFiskalizacjiEnum.Zafiskalizowany, f.Czekaj(S.WykonajRaportDobowy(U, "Kasa1")));
            // With paper back, recovery succeeds, and the reservation survives the pause, as the
            // token check shows.
            Assert.True(S.PrzywrocPoBledzie(U, "Kasa1"));
            Assert.True(S.TokenRezerwacjiUzywany(token));
            int nastepne = S.RozpocznijFiskalizacje(token, 202);
            S.FiskalizujPozycje(Towar("Sok", 3.30M, 1, 0.05M), nastepne);
            // 3.30 paid out of 5.00 leaves 1.70 change.
            S.ZakonczFiskalizacje(nastepne, 202, 5M);
            Assert.Equal(StanFiskalizacjiClass.StanFiskalizacjiEnum.Zafiskalizowany, f.Czekaj(nastepne));
            Assert.Contains("Reszta 1.70", f.Drukarka.Wydruk);
            S.ZwolnijUrzadzenie(token);
        }

        [Fact]
        public void ZmianaUstawienZapisujePlikIPrzebudowujeUrzadzenia()
        {
            // The driver registry is keyed by the same name the fixture used to build the device.
            Assert.Contains("Zgodny z protokołem POSNET", f.Kontroler.SlownikNazwSterownikow.Keys);
            var ustawienia = f.Kontroler.PobierzUstawienia();
            ustawienia.UstawieniaUrzadzen[0].NazwaUrzadzenia = "Kasa-Glowna";
            // ZmienUstawienia both saves the renamed device to sfisk.conf and rebuilds the
            // devices, which the file check and the name check below confirm.
            f.Kontroler.ZmienUstawienia(ustawienia);
            try
            {
                Assert.Contains("<nazwa-urzadzenia>Kasa-Glowna</nazwa-urzadzenia>", File.ReadAllText(SerwisDoTestu.PlikUstawien));
                Assert.True(S.TestujUrzadzenie("Kasa-Glowna"));
                // Wywołanie bez nazwy trafia do nowego urządzenia domyślnego.
                Assert.True(S.TestujUrzadzenie(""));
                // The old name no longer exists after the rebuild, so reserving it throws.
                Assert.Throws<ArgumentException>(() => S.ZarezerwujUrzadzenie(U, "Kasa1"));
                // Stopping the server and starting it again with the current settings keeps the
                // renamed device.
                f.Kontroler.ZatrzymajSerwer();
                f.Kontroler.UruchomSerwer(f.Kontroler.PobierzUstawienia());
                Assert.True(S.TestujUrzadzenie("Kasa-Glowna"));
            }
            finally
            {
                // Restored in finally so the remaining tests of the shared fixture find Drukarka1
                // even when an assertion above failed.
                ustawienia.UstawieniaUrzadzen[0].NazwaUrzadzenia = U;
                f.Kontroler.ZmienUstawienia(ustawienia);
            }
        }
    }
}
