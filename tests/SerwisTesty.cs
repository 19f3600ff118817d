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
    public class SerwisTesty
    {
        private class SerwisDoTestu : SerwisFiskalizacji
        {
            public void Uruchom() { OnStart(new[] { "false" }); }
            public void Zatrzymaj() { OnStop(); }
        }

        [Fact]
        public void SerwisPublikujeSerwerIKontrolerNaPetliZwrotnej()
        {
            string plik = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sfisk.conf");
            var ustawienia = new UstawieniaSerweraFiskalizacji();
            // Urządzenie z nieznanym sterownikiem: serwis je pomija, ale ustawienia je zachowują.
            ustawienia.UstawieniaUrzadzen.Add(new UstawieniaUrzadzeniaFiskalnego
            {
                NazwaUrzadzenia = "Drukarka1",
                FabrykaPolaczenia = new FabrykaSztucznegoPolaczenia(),
                FabrykaSterownikow = new DynamicznaFabrykaSterownikowFiskalizacji { NazwaSterownika = "Brak.Sterownika, Brak" },
                CzyDomyslna = true
            });
            using (var strumien = new FileStream(plik, FileMode.Create))
                UstawieniaSerweraFiskalizacji.ZapiszDoStrumienia(ustawienia, strumien);

            var serwis = new SerwisDoTestu();
            serwis.Uruchom();
            try
            {
                var adres = AdresSerwisuFiskalizacji.Parsuj("127.0.0.1");
                var serwer = (ISerwerFiskalizacji)Activator.GetObject(typeof(ISerwerFiskalizacji), adres.AdresSerweraFiskalizacji);
                var kontroler = (IKontrolerSerweraFiskalizacji)Activator.GetObject(typeof(IKontrolerSerweraFiskalizacji), adres.AdresKontroleraSerweraFiskalizacji);

                Assert.True(serwer.TestujSerwer());
                Assert.Equal(File.ReadAllText(plik), kontroler.PobierzUstawieniaXML());
                var urzadzenie = Assert.Single(kontroler.PobierzUstawienia().UstawieniaUrzadzen);
                Assert.IsType<FabrykaSztucznegoPolaczenia>(urzadzenie.FabrykaPolaczenia);
                Assert.Equal("Brak.Sterownika, Brak", ((DynamicznaFabrykaSterownikowFiskalizacji)urzadzenie.FabrykaSterownikow).NazwaSterownika);
                Assert.False(serwer.TestujUrzadzenie("Drukarka1"));
            }
            finally
            {
                serwis.Zatrzymaj();
            }
        }
    }
}
