using System;
using System.IO;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Serwis;
using Welvaza.Fiskalizacja.Wspolne;
using Xunit;

namespace Welvaza.Fiskalizacja.Testy
{
    /// <summary>
    /// Serwis uruchomiony tak, jak robi to mono-service (konstruktor, potem OnStart), z sfisk.conf
    /// obok programu; klient .NET Remoting łączy się po 127.0.0.1:3542.
    /// </summary>
    [Collection("sfisk.conf obok testów")]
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
                Assert.Empty(kontroler.PobierzUstawienia().UstawieniaUrzadzen);
            }
            finally
            {
                serwis.Zatrzymaj();
            }
        }
    }
}
