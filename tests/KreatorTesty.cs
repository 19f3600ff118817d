/*
 * Drives the configuration wizard window built by LogikaBiznesowa as a user would, through named
 * controls on the current screen panel, and checks the sfisk.conf it writes. Clicks run
 * synchronously and then pump the message queue; modal messages are closed by a timer that reports
 * their title, and long scans are awaited by polling with a deadline. Every test starts with no
 * settings file and its own printer, and the settings file is deleted again on disposal.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DfManager;
using Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Polaczenia;
using Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera;
using Xunit;

namespace Welvaza.Fiskalizacja.Testy
{
    /// <summary>
    /// Kreator konfiguracji tak, jak go łączy LogikaBiznesowa: okno z kontrolerami
    /// ekranów, klikane przez przyciski widoków. Okna potrzebują ekranu X, więc testy uruchamia się
    /// pod xvfb-run -a. Plik sfisk.conf powstaje obok biblioteki testów, tak jak w SerwisTesty,
    /// stąd wspólna kolekcja (bez równoległego uruchamiania).
    /// </summary>
    [Collection("Serwis")]
    public class KreatorTesty : IDisposable
    {
        private const string Posnet = "Zgodny z protokołem POSNET";
        private readonly string plikUstawien = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sfisk.conf");
        /// <summary>
        /// Created per test by xUnit's new instance per test, so every test gets its own port and
        /// log.
        /// </summary>
        private readonly DrukarkaZastepcza drukarka = new DrukarkaZastepcza("posnet");
        private readonly KreatorKonfiguracjiView okno;

        public KreatorTesty()
        {
            // Kreator szuka sterowników obok siebie; testy biorą je z bin/sterowniki.
            DrukarkaZastepcza.FabrykaSterownika(Posnet);
            // Removes any sfisk.conf left behind so the wizard starts from an empty configuration.
            File.Delete(plikUstawien);
            // Show must come before any click, since the controls and their handlers belong to
            // this window.
            okno = new LogikaBiznesowa().KreatorKonfiguracjiController.KreatorKonfiguracji;
            okno.Show();
        }

        public void Dispose()
        {
            okno.Dispose();
            drukarka.Dispose();
            File.Delete(plikUstawien);
        }

        /// <summary>
        /// Przekaźnik przed drukarką zastępczą: przepuszcza do niej polecenia tylko przy włączonej na
        /// porcie kontroli RTS/CTS, jak drukarka, która bez kontroli transmisji nie odpowiada.
        /// </summary>
        private const string PrzekaznikRtsCts = @"
import os, sys, select, termios, tty
m, s = os.openpty(); tty.setraw(s); os.symlink(os.ttyname(s), sys.argv[2])
d = os.open(sys.argv[1], os.O_RDWR | os.O_NOCTTY); tty.setraw(d)
while True:
    for f in select.select([m, d], [], [])[0]:
        try: dane = os.read(f, 4096)
        except OSError: continue
        if f == d: os.write(m, dane)
        elif termios.tcgetattr(s)[2] & termios.CRTSCTS: os.write(d, dane)
";

        [Fact]
        public void InstalacjaAutomatycznaZnajdujeDrukarkeIZapisujeUstawienia()
        {
            // Skanowanie bierze porty z SerialPort.GetPortNames, więc przekaźnik dostaje nazwę /dev/ttyUSB*.
            string port = "/dev/ttyUSB" + new Random().Next(50, 99);
            // A stale link under the same name would make the wait below succeed before the relay
            // is ready.
            File.Delete(port);
            // The relay opens its own pseudo-terminal, links it to the /dev/ttyUSB name, always
            // passes printer replies back, but forwards commands to the printer only while RTS/CTS
            // flow control is set on the port, so detection succeeds only with that handshake.
            var przekaznik = Process.Start("python3", string.Format("-c \"{0}\" \"{1}\" {2}", PrzekaznikRtsCts, drukarka.Port, port));
            for (int i = 0; i < 100 && !File.Exists(port); i++)
                Thread.Sleep(50);
            try
            {
                Kliknij("dalej");
                // Kontrolę RTS/CTS skanowanie próbuje po wszystkich ustawieniach bez kontroli.
                Czekaj(() => Pole<ListBox>("znalezione").Items.Count > 0, 180);
                // Random(50, 99) yields 50 to 98, so the name is unique per run; the expected
                // entry lists the driver, port and serial settings found.
                Assert.Equal(string.Format("{0} na porcie {1} (9600, None, 8, One)", Posnet, port), Pole<ListBox>("znalezione").Items[0]);
                // Inne porty (np. /dev/ttyS0) skanowałyby się długo: użytkownik przerywa.
                Kliknij("przerwij");
                Czekaj(() => okno.PanelEkranu is ZakonczenieInstalacjiAutomatycznejView, 30);
                Kliknij("dalej");
                Kliknij("zapisz");
            }
            finally
            {
                przekaznik.Kill();
                File.Delete(port);
            }
            var urzadzenie = WczytajUstawienia().Single();
            Assert.Equal(Posnet + " 1", urzadzenie.NazwaUrzadzenia);
            Assert.Equal(port, ((FabrykaPolaczeniaPortuSzeregowego)urzadzenie.FabrykaPolaczenia).NazwaPortu);
            // Confirms the saved settings are the ones under which the relay let commands through.
            Assert.Equal(Handshake.RequestToSend, ((FabrykaPolaczeniaPortuSzeregowego)urzadzenie.FabrykaPolaczenia).Kontroler);
            // Compares with a freshly built factory for the same driver name.
            Assert.Equal(DrukarkaZastepcza.FabrykaSterownika(Posnet), urzadzenie.FabrykaSterownikow);
            Assert.True(urzadzenie.CzyDomyslna);
        }

        [Fact]
        public void InstalacjaRecznaTestujeDodajeEdytujeIZapisuje()
        {
            WybierzInstalacjeReczna();
            Pole<ComboBox>("sterownik").SelectedItem = Posnet;
            var port = UstawieniaPortu();
            // Domyślne bity stopu (None) port odrzuca; test to mówi.
            Assert.Equal("Konfiguracja niepoprawna", KliknijZKomunikatem("test"));
            port.NazwaPortu = drukarka.Port;
            port.BityStopu = StopBits.One;
            Assert.Equal("Konfiguracja poprawna", KliknijZKomunikatem("test"));
            Kliknij("dalej");
            Kliknij("dodajKolejne");
            Pole<ComboBox>("sterownik").SelectedItem = Posnet;
            Pole<TextBox>("nazwa").Text = "Kasa 2";
            Kliknij("dalej");

            var lista = Pole<ListView>("listaUrzadzen");
            // The first device keeps the name filled in from the driver, the second the typed Kasa
            // 2.
            Assert.Equal(new[] { Posnet, "Kasa 2" }, lista.Items.Cast<ListViewItem>().Select(e => e.Text));
            // Dwukrotne kliknięcie: edycja urządzenia w miejscu, bez dodawania.
            lista.Items[0].Selected = true;
            // ListView has no public way to raise activation, so its protected OnItemActivate is
            // invoked by reflection to open the selected item for editing.
            typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lista, new object[] { EventArgs.Empty });
            Assert.Equal(Posnet, Pole<TextBox>("nazwa").Text);
            Pole<TextBox>("nazwa").Text = "Kasa 1";
            Kliknij("dalej");
            Kliknij("zakoncz");

            var urzadzenia = WczytajUstawienia();
            Assert.Equal(new[] { "Kasa 1", "Kasa 2" }, urzadzenia.Select(u => u.NazwaUrzadzenia));
            Assert.Equal(drukarka.Port, ((FabrykaPolaczeniaPortuSzeregowego)urzadzenia[0].FabrykaPolaczenia).NazwaPortu);
            // Only the first device is default, and the edit replaced it in place instead of
            // adding a third.
            Assert.Equal(new[] { true, false }, urzadzenia.Select(u => u.CzyDomyslna));
        }

        [Fact]
        public void NazwaUrzadzeniaIdzieZaSterownikiemIMusiBycUnikalna()
        {
            WybierzInstalacjeReczna();
            Assert.Equal("Niepoprawna nazwa", KliknijZKomunikatem("dalej"));
            Pole<ComboBox>("sterownik").SelectedItem = Posnet;
            Assert.Equal(Posnet, Pole<TextBox>("nazwa").Text);
            Kliknij("dalej");

            Kliknij("dodajKolejne");
            Pole<ComboBox>("sterownik").SelectedItem = Posnet;
            // The suggested name for a second device with the same driver gets 1 appended
            // directly, without a space, unlike the automatic scan's naming.
            Assert.Equal(Posnet + "1", Pole<TextBox>("nazwa").Text);
            Pole<TextBox>("nazwa").Text = Posnet;
            // Nazwa wpisana przez użytkownika nie idzie już za sterownikiem.
            Pole<ComboBox>("sterownik").SelectedIndex = -1;
            Pole<ComboBox>("sterownik").SelectedItem = Posnet;
            Assert.Equal(Posnet, Pole<TextBox>("nazwa").Text);
            // A duplicate name and an empty name are both refused, and the wizard stays on the
            // manual screen.
            Assert.Equal("Niepoprawna nazwa", KliknijZKomunikatem("dalej"));
            Pole<TextBox>("nazwa").Text = "";
            Assert.Equal("Niepoprawna nazwa", KliknijZKomunikatem("dalej"));
            Assert.IsType<EkranInstalacjiRecznejView>(okno.PanelEkranu);
        }

        private void WybierzInstalacjeReczna()
        {
            Pole<RadioButton>("reczna").Checked = true;
            Kliknij("dalej");
        }

        private FabrykaPolaczeniaPortuSzeregowego UstawieniaPortu()
        {
            return (FabrykaPolaczeniaPortuSzeregowego)Pole<PropertyGrid>("ustawieniaPortu").SelectedObject;
        }

        private T Pole<T>(string nazwa) where T : Control
        {
            // Searches the current screen panel recursively; Single throws if the name is missing
            // or appears twice, which catches a wrong screen early.
            return (T)okno.PanelEkranu.Controls.Find(nazwa, true).Single();
        }

        private void Kliknij(string przycisk)
        {
            Pole<Button>(przycisk).PerformClick();
            // Lets handlers that post work to the message queue run before the next step reads the
            // UI.
            Application.DoEvents();
        }

        /// <summary>
        /// Kontroler pokazuje komunikat modalnie; zegar zamyka go i oddaje jego tytuł.
        /// </summary>
        private string KliknijZKomunikatem(string przycisk)
        {
            string tytul = null;
            using (var zegar = new System.Windows.Forms.Timer { Interval = 100 })
            {
                zegar.Tick += (s, e) =>
                {
                    // Ticks run inside the modal message's own loop, so any open form other than
                    // the wizard is the message; if none appears, the method returns null.
                    Form komunikat = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != okno);
                    if (komunikat == null)
                        return;
                    zegar.Stop();
                    tytul = komunikat.Text;
                    komunikat.Close();
                };
                zegar.Start();
                Kliknij(przycisk);
            }
            return tytul;
        }

        private static void Czekaj(Func<bool> warunek, int sekundy)
        {
            // Pumps messages every 20 ms until the condition holds or the deadline passes; the
            // final assert reports a timeout as a failed condition.
            for (DateTime koniec = DateTime.Now.AddSeconds(sekundy); !warunek() && DateTime.Now < koniec; Thread.Sleep(20))
                Application.DoEvents();
            Assert.True(warunek());
        }

        private System.Collections.Generic.List<UstawieniaUrzadzeniaFiskalnego> WczytajUstawienia()
        {
            using (var strumien = File.OpenRead(plikUstawien))
                return UstawieniaSerweraFiskalizacji.WczytajZeStrumienia(strumien).UstawieniaUrzadzen;
        }
    }
}
