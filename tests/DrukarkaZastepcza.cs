/*
 * Test fixture that starts the python printer script drukarka.py on a pseudo-terminal in a fresh
 * temporary directory and builds drivers against it the same way the service does. Tests drive it
 * through Przelacz, which turns printer faults on or off by creating or deleting files, and read
 * Wydruk, the script's print log. Dispose kills the process and deletes the directory, so each
 * instance must sit in a using block or be disposed by its owning test class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Polaczenia;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;
using Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera;

namespace Welvaza.Fiskalizacja.Testy
{
    /// <summary>
    /// Uruchamia drukarkę zastępczą (stubs/drukarka/drukarka.py) na pseudoterminalu i tworzy
    /// sterownik tak, jak serwis: ManagerSterownikow z bin/sterowniki, fabryka dynamiczna, port
    /// z FabrykaPolaczeniaPortuSzeregowego. Proces testów musi mieć LD_PRELOAD z libmodemshim.so.
    /// </summary>
    public sealed class DrukarkaZastepcza : IDisposable
    {
        /// <summary>
        /// Computed once per test run by walking up from the test binary's folder; null if no
        /// solution file is found, and then every path built from it throws.
        /// </summary>
        public static readonly string KatalogRepozytorium = ZnajdzRepozytorium();

        private readonly Process proces;
        private readonly string katalog;

        public string Port { get; }
        public string PlikLogu { get; }
        public string Przelaczniki { get; }

        public DrukarkaZastepcza(string protokol, string stawki = "A=23,B=8,C=5,D=0,E=zw")
        {
            // A Guid-named directory keeps the port, log and switch files of parallel or leftover
            // printers from colliding.
            katalog = Path.Combine(Path.GetTempPath(), "drukarka-" + Guid.NewGuid().ToString("N"));
            Przelaczniki = Path.Combine(katalog, "przelaczniki");
            Directory.CreateDirectory(Przelaczniki);
            Port = Path.Combine(katalog, "tty");
            PlikLogu = Path.Combine(katalog, "wydruk.log");
            proces = Process.Start(new ProcessStartInfo("python3",
                $"\"{Path.Combine(KatalogRepozytorium, "stubs", "drukarka", "drukarka.py")}\" --port \"{Port}\" --protokol {protokol} --log \"{PlikLogu}\" --stawki {stawki} --przelaczniki \"{Przelaczniki}\"")
            { UseShellExecute = false });
            // Polls for at most 100 × 50 ms = 5 s for the script to create the port; if it never
            // appears the constructor still returns and the first connection attempt fails
            // instead.
            for (int i = 0; i < 100 && !File.Exists(Port); i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// A switch is on while an empty file of that name exists in Przelaczniki, so switching on
        /// twice or off twice has the same effect as once.
        /// </summary>
        public void Przelacz(string nazwa, bool wlaczony)
        {
            string plik = Path.Combine(Przelaczniki, nazwa);
            if (wlaczony) File.WriteAllText(plik, "");
            else File.Delete(plik);
        }

        public string Wydruk
        {
            // Returns an empty string before the script has printed anything, so asserts see no
            // text rather than a missing-file error.
            get { return File.Exists(PlikLogu) ? File.ReadAllText(PlikLogu) : ""; }
        }

        public FabrykaPolaczeniaPortuSzeregowego FabrykaPolaczenia
        {
            // Builds a new factory on each read, with the same port name and both timeouts set to
            // 3.
            get { return new FabrykaPolaczeniaPortuSzeregowego { NazwaPortu = Port, TimeoutOdczytu = 3, TimeoutZapisu = 3 }; }
        }

        /// <summary>
        /// Nazwa typu sterownika, którą serwis zapisuje w sfisk.conf, po nazwie z atrybutu.
        /// </summary>
        public static DynamicznaFabrykaSterownikowFiskalizacji FabrykaSterownika(string nazwaWyswietlana)
        {
            // Drivers are loaded on every call; the display name from the driver's attribute is
            // then mapped to the type name the service stores in sfisk.conf.
            ManagerSterownikow.LadujSterowniki(Path.Combine(KatalogRepozytorium, "bin", "sterowniki"));
            return new DynamicznaFabrykaSterownikowFiskalizacji { NazwaSterownika = ManagerSterownikow.ZwrocNazwySterownikow()[nazwaWyswietlana] };
        }

        public ISterownikFiskalizacji TworzSterownik(string nazwaWyswietlana)
        {
            return FabrykaSterownika(nazwaWyswietlana).ZwrocSterownikFiskalizacji(FabrykaPolaczenia.ZwrocPolaczenie());
        }

        /// <summary>
        /// Pozycja towarowa do testów (jednostka "szt").
        /// </summary>
        public static TowarDokumentFiskalny Towar(string nazwa, decimal cena, decimal ilosc, AbstrakcyjnaStawkaVAT stawka,
            TowarDokumentFiskalny.RodzajRabatuEnum rodzaj = TowarDokumentFiskalny.RodzajRabatuEnum.BrakRabatu, decimal rabat = 0)
        {
            return new TowarDokumentFiskalny { Nazwa = nazwa, Cena = cena, Ilosc = ilosc, JednostkaMiary = "szt", StawkaVAT = stawka, RodzajRabatu = rodzaj, RabatKwotowy = rabat };
        }

        public static TowarDokumentFiskalny Towar(string nazwa, decimal cena, decimal ilosc, decimal stawka,
            TowarDokumentFiskalny.RodzajRabatuEnum rodzaj = TowarDokumentFiskalny.RodzajRabatuEnum.BrakRabatu, decimal rabat = 0)
        {
            // Wraps a numeric rate such as 0.23m in ProcentowaStawkaVAT, so it matches the
            // printer's percentage rates such as A=23.
            return Towar(nazwa, cena, ilosc, new ProcentowaStawkaVAT(stawka), rodzaj, rabat);
        }

        public void Dispose()
        {
            // Kill only if still running, then wait at most 2 s; InvalidOperationException, which
            // Process throws when there is no running process to act on, is ignored so disposal
            // continues to directory cleanup.
            try { if (!proces.HasExited) proces.Kill(); proces.WaitForExit(2000); } catch (InvalidOperationException) { }
            try { Directory.Delete(katalog, true); } catch (IOException) { }
        }

        private static string ZnajdzRepozytorium()
        {
            // Stops at the first ancestor holding Fiskalizacja.slnx, so running from any bin
            // subfolder works.
            var katalog = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (katalog != null && !File.Exists(Path.Combine(katalog.FullName, "Fiskalizacja.slnx")))
                katalog = katalog.Parent;
            return katalog?.FullName;
        }
    }
}
