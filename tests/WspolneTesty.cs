/*
 * Unit tests check three shared helpers: parsing and formatting of a fiscal service address, a
 * retry wrapper that gives up after a set number of attempts, and the mapping of thermal printer
 * error codes to messages. The tests share no state.
 */
using System;
using Welvaza.Fiskalizacja.SterownikiUF.Thermal;
using Welvaza.Fiskalizacja.Wspolne;
using Xunit;

namespace Welvaza.Fiskalizacja.Testy
{
    public class WspolneTesty
    {
        [Fact]
        public void AdresSerwisuParsujeIFormatuje()
        {
            var pelny = AdresSerwisuFiskalizacji.Parsuj("tcp://kasa1:4000");
            Assert.Equal("tcp://kasa1:4000/SerwerFiskalizacji", pelny.AdresSerweraFiskalizacji);
            Assert.Equal("tcp://kasa1:4000", pelny.ToString());

            var samHost = AdresSerwisuFiskalizacji.Parsuj("kasa1");
            Assert.Equal("kasa1", samHost.ToString());
            // A host-only address keeps its short form in ToString, yet the derived controller
            // address uses port 3542.
            Assert.Equal("tcp://kasa1:3542/KontrolerSerweraFiskalizacji", samHost.AdresKontroleraSerweraFiskalizacji);

            // A non-numeric port makes parsing throw FormatException.
            Assert.Throws<FormatException>(() => AdresSerwisuFiskalizacji.Parsuj("kasa1:port"));
        }

        [Fact]
        public void WywolaniePowtarzaneRezygnujePoPodanejLiczbieProb()
        {
            int proby = 0;
            Assert.Throws<InvalidOperationException>(() =>
                Narzedzia.WywolaniePowtarzane<InvalidOperationException>(() => { proby++; throw new InvalidOperationException(); }, 3, Narzedzia.Stale(1)));
            // With every call failing, the wrapper makes exactly three attempts and then lets the
            // last exception through.
            Assert.Equal(3, proby);

            proby = 0;
            Narzedzia.WywolaniePowtarzane<InvalidOperationException>(() => { if (++proby < 2) throw new InvalidOperationException(); }, 3, Narzedzia.Stale(1));
            // Success on the second attempt stops retrying, so a third call never happens.
            Assert.Equal(2, proby);
        }

        [Fact]
        public void KomunikatBleduThermal()
        {
            Assert.Equal("Błąd operacji - niezerowe totalizery !", new ThermalException(8).Message);
            // Code 10 has no mapped text, so the message falls back to a generic one that includes
            // the number.
            Assert.Equal("Nieznany błąd: 10", new ThermalException(10).Message);
        }
    }
}
