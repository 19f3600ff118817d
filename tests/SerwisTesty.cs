/*
 * Starts the service with a settings file whose only device names a driver that cannot be loaded.
 * It then checks over loopback Remoting that the server answers and that the controller returns
 * the settings exactly as saved. The service is stopped in finally so the port and the settings
 * file are free for the next test of the serialized collection.
 */
using System;
using System.IO;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Serwis;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Polaczenia;
using Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera;
using Xunit;

namespace Welvaza.Fiskalizacja.Testy
{
    /// <summary>
    /// Serwis uruchomiony tak, jak robi to mono-service (konstruktor, potem OnStart), z sfisk.conf
    /// obok programu; klient .NET Remoting łączy się po 127.0.0.1:3542.
    /// </summary>
    [Collection("Serwis")]
    public class SerwisTesty
    {
        [Fact]
        public void SerwisPublikujeSerwerIKontrolerNaPetliZwrotnej()
        {
            string plik = SerwisDoTestu.PlikUstawien;
            var ustawienia = new UstawieniaSerweraFiskalizacji();
            // Urządzenie z nieznanym sterownikiem: serwis je pomija, ale ustawienia je zachowują.
            ustawienia.UstawieniaUrzadzen.Add(new UstawieniaUrzadzeniaFiskalnego
            {
                NazwaUrzadzenia = "Drukarka1",
                FabrykaPolaczenia = new FabrykaSztucznegoPolaczenia(),
                FabrykaSterownikow = new DynamicznaFabrykaSterownikowFiskalizacji { NazwaSterownika = "Brak.Sterownika, Brak" },
                CzyDomyslna = true
            });
            // Written before the service is created, so the service starts from these settings.
            SerwisDoTestu.ZapiszUstawienia(ustawienia);

            var serwis = new SerwisDoTestu();
            serwis.Uruchom();
            try
            {
                var adres = AdresSerwisuFiskalizacji.Parsuj("127.0.0.1");
                var serwer = SerwisDoTestu.Klient<ISerwerFiskalizacji>(adres.AdresSerweraFiskalizacji);
                var kontroler = SerwisDoTestu.Klient<IKontrolerSerweraFiskalizacji>(adres.AdresKontroleraSerweraFiskalizacji);

                Assert.True(serwer.TestujSerwer());
                // Klient z innego komputera nie dostaje szczegółów wyjątków serwera.
                Assert.True(System.Runtime.Remoting.RemotingConfiguration.CustomErrorsEnabled(false));
                // The controller returns the saved XML unchanged, equal as text to the file on
                // disk.
                Assert.Equal(File.ReadAllText(plik), kontroler.PobierzUstawieniaXML());
                var urzadzenie = Assert.Single(kontroler.PobierzUstawienia().UstawieniaUrzadzen);
                Assert.IsType<FabrykaSztucznegoPolaczenia>(urzadzenie.FabrykaPolaczenia);
                Assert.Equal("Brak.Sterownika, Brak", ((DynamicznaFabrykaSterownikowFiskalizacji)urzadzenie.FabrykaSterownikow).NazwaSterownika);
                // The device is kept in the settings but has no working driver, so testing it
                // returns false.
                Assert.False(serwer.TestujUrzadzenie("Drukarka1"));
            }
            finally
            {
                serwis.Zatrzymaj();
            }
        }
    }
}
