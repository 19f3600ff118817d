using System;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera
{
    /// <summary>
    /// Builds a driver from an assembly-qualified type name kept in the settings.
    /// </summary>
    [Serializable]
    public class DynamicznaFabrykaSterownikowFiskalizacji : AbstrakcyjnaFabrykaSterownikowFiskalizacji 
    {
        /// <summary>
        /// Assembly-qualified type name of the driver class, which may carry a Version part.
        /// </summary>
        private string nazwaSterownika;

        public string NazwaSterownika
        {
            get { return nazwaSterownika; }
            set { nazwaSterownika = value; }
        }
        /// <summary>
        /// Pobiera sterownik fiskalny
        /// </summary>
        /// <returns>obiekt sterownika fiskalnego</returns>
        public override ISterownikFiskalizacji ZwrocSterownikFiskalizacji(System.IO.Ports.SerialPort port)
        {
            // Type.GetType returns null, without throwing, when the type or assembly cannot be
            // found.
            Type typ = Type.GetType(nazwaSterownika);
            //Jeżeli nie ma sterownika, zmieniamy wersję biblioteki
            if (typ == null)
            {
                typ = Type.GetType(nazwaSterownika);
                Regex wzorzecWersji = new Regex(@"Version=\d+\.\d+\.\d+\.\d+", RegexOptions.IgnoreCase);
                string wersja = string.Format("Version={0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                // The rewritten name is kept in the field, so later calls and saved settings use
                // the new version.
                this.nazwaSterownika = wzorzecWersji.Replace(this.nazwaSterownika, wersja);
                // If even the rewritten name is not found, GetType throws an error naming the driver.
                typ = Type.GetType(nazwaSterownika, true);
            }
            // The driver must have a constructor that takes the SerialPort.
            return (ISterownikFiskalizacji)Activator.CreateInstance(typ,port);
        }

        /// <summary>
        /// Two factories are equal when their driver type names are identical, compared with
        /// ordinal, case-sensitive equality.
        /// </summary>
        public override bool Equals(object obj)
        {
 	         return (obj is DynamicznaFabrykaSterownikowFiskalizacji) && 
                    ((DynamicznaFabrykaSterownikowFiskalizacji) obj).nazwaSterownika == this.nazwaSterownika;
        }

        /// <summary>
        /// Hashing the driver type name keeps GetHashCode consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return nazwaSterownika == null ? 0 : nazwaSterownika.GetHashCode();
        }
    }
}
