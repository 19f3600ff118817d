/*
 * Keeps the configuration wizard's shared state: the fiscal server settings with their device
 * list, the wizard controller, and a per-prefix counter for generated names. The constructor loads
 * drivers from a "Sterowniki" folder next to the executable, creates an empty device list, and
 * then creates the wizard controller with this object as its provider. The wizard reads serial
 * port names and driver names through the two provider interfaces. Devices are added through
 * DodajUstawieniaUrzadzenia, which validates the name, can number it, makes the first device the
 * default, and throws if the name is rejected. Zapisz writes the whole settings object to
 * sfisk.conf next to the executable.
 */
using System;
using System.Collections.Generic;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Wspolne;
using System.IO;
using System.Windows.Forms;
using System.IO.Ports;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
    public class LogikaBiznesowa : IDostawcaListyPortowSzeregowych, IDostawcaNazwSterownikow
    {
        #region Propertisy
        private readonly UstawieniaSerweraFiskalizacji ustawieniaSerweraFiskalizacji;
        public UstawieniaSerweraFiskalizacji UstawieniaSerweraFiskalizacji { get { return ustawieniaSerweraFiskalizacji; } }
        private readonly KreatorKonfiguracjiController kreatorKonfiguracjiController;
        public KreatorKonfiguracjiController KreatorKonfiguracjiController { get { return kreatorKonfiguracjiController; } }
        /// <summary>
        /// Fixed path next to the executable; Zapisz opens it with FileMode.Create, so each save
        /// replaces the whole previous file.
        /// </summary>
        private readonly string plikKonfiguracyjny = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sfisk.conf");
        private readonly string katalogSterownikow = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sterowniki");

        /// <summary>
        /// Stores the last suffix handed out for each prefix by ZwrocUnikalnaNazwe; 0 means only
        /// the bare prefix has been returned so far.
        /// </summary>
        private Dictionary<string, int> slownikSufiksow = new Dictionary<string, int>();
        #endregion
        #region Konstruktor
        /// <summary>
        /// The device list is created before the controller, so any screen that reads
        /// UstawieniaUrzadzen through the controller finds a list and not null.
        /// </summary>
        public LogikaBiznesowa()
        {
            ManagerSterownikow.LadujSterowniki(katalogSterownikow);
            ustawieniaSerweraFiskalizacji = new UstawieniaSerweraFiskalizacji();
            ustawieniaSerweraFiskalizacji.UstawieniaUrzadzen = new List<UstawieniaUrzadzeniaFiskalnego>();
            kreatorKonfiguracjiController = new KreatorKonfiguracjiController(this);
        }
        #endregion
        #region IDostawcaListyPortowSzeregowych Members

        public ICollection<string> DostepnePortyCOM
        {
            // The port list is fetched again on every read. The returned array has a fixed size,
            // so calling Add or Remove on it through ICollection throws.
            get { return SerialPort.GetPortNames(); }
        }

        #endregion

        #region IDostawcaNazwSterownikow Members

        public IDictionary<string, string> SlownikNazwSterownikow
        {
            get { return ManagerSterownikow.ZwrocNazwySterownikow(); }
        }

        #endregion

        #region Metody
        public void Zapisz()
        {
            using (FileStream fs = new FileStream(plikKonfiguracyjny, FileMode.Create, FileAccess.Write))
            {
                UstawieniaSerweraFiskalizacji.ZapiszDoStrumienia(ustawieniaSerweraFiskalizacji, fs);
            }
        }

        /// <summary>
        /// Example: the first call with "Kasa" stores 0 and returns "Kasa", the next returns
        /// "Kasa1", then "Kasa2". It does not check the device list, and counters are kept for the
        /// lifetime of this object.
        /// </summary>
        public string ZwrocUnikalnaNazwe(string prefix)
        {
            if (slownikSufiksow.ContainsKey(prefix))
            {
                slownikSufiksow[prefix]++;
                return string.Format("{0}{1}", prefix, slownikSufiksow[prefix]);
            }
            slownikSufiksow[prefix] = 0;
            return prefix;
        }
        /// <summary>
        /// The object passed in is stored in the list as it is, so a renamed NazwaUrzadzenia is
        /// visible to the caller. If validation fails, the list is left unchanged and
        /// NiepoprawnaNazwaUrzadzeniaException is thrown.
        /// </summary>
        internal void DodajUstawieniaUrzadzenia(UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzeniaFiskalnego, bool czyDodacNumerLP)
        {
            if (WalidujUrzadzenie(ustawieniaUrzadzeniaFiskalnego, czyDodacNumerLP))
            {
                // Only the first device added to an empty list becomes the default.
                ustawieniaUrzadzeniaFiskalnego.CzyDomyslna = (this.ustawieniaSerweraFiskalizacji.UstawieniaUrzadzen.Count == 0);
                this.ustawieniaSerweraFiskalizacji.UstawieniaUrzadzen.Add(ustawieniaUrzadzeniaFiskalnego);
            }
            else
                throw new NiepoprawnaNazwaUrzadzeniaException();
        }
        internal void DodajUstawieniaUrzadzenia(UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzeniaFiskalnego)
        {
            DodajUstawieniaUrzadzenia(ustawieniaUrzadzeniaFiskalnego, false);

        }

        private bool WalidujUrzadzenie(UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzeniaFiskalnego, bool dodawacLp)
        {
            // Example: with the name "Posnet", it tries "Posnet 1", then "Posnet 2", and so on
            // while the name is taken. The loop stops at "Posnet 1000", so if all of those names
            // are used, the check below fails.
            if (dodawacLp)
            {
                int i = 1;
                string przedrostek = ustawieniaUrzadzeniaFiskalnego.NazwaUrzadzenia;
                ustawieniaUrzadzeniaFiskalnego.NazwaUrzadzenia = string.Format("{0} {1}", przedrostek, i);
                while (i < 1000 && !CzyNazwaWolna(ustawieniaUrzadzeniaFiskalnego))
                {
                    ustawieniaUrzadzeniaFiskalnego.NazwaUrzadzenia = string.Format("{0} {1}", przedrostek, ++i);
                }

            }
            // This check runs even when no numbering was asked for, so a duplicate name is
            // rejected unchanged.
            return ustawieniaUrzadzeniaFiskalnego != null
                && !string.IsNullOrEmpty(ustawieniaUrzadzeniaFiskalnego.NazwaUrzadzenia)
                 && CzyNazwaWolna(ustawieniaUrzadzeniaFiskalnego);
        }

        private bool WalidujUrzadzenie(UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzeniaFiskalnego)
        {
            return WalidujUrzadzenie(ustawieniaUrzadzeniaFiskalnego, false);
        }
        /// <summary>
        /// Returns false if this same object is already in the list, because it matches its own
        /// name.
        /// </summary>
        private bool CzyNazwaWolna(UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzeniaFiskalnego)
        {

            // Comparison is exact and case-sensitive.
            return ustawieniaSerweraFiskalizacji.UstawieniaUrzadzen.Find(u => u.NazwaUrzadzenia == ustawieniaUrzadzeniaFiskalnego.NazwaUrzadzenia) == null;

        }
        #endregion



    }
}
