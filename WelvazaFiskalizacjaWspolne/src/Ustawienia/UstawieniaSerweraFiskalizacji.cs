using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welvaza.Fiskalizacja.Serwer.Ustawienia
{
    /// <summary>
    /// Ustawienia serwera fiskalizacji (plik sfisk.conf): lista urządzeń. Czytane i zapisywane jako
    /// XML przez XmlSerializer; przechodzą przez .NET Remoting, dlatego są [Serializable].
    /// </summary>
    [Serializable]
    [XmlRoot("ustawienia-serwera-fiskalizacji")]
    public class UstawieniaSerweraFiskalizacji
    {
        private static readonly XmlSerializer serializator = new XmlSerializer(typeof(UstawieniaSerweraFiskalizacji));

        private List<UstawieniaUrzadzeniaFiskalnego> ustawieniaUrzadzen = new List<UstawieniaUrzadzeniaFiskalnego>();

        [XmlArray("urzadzenia")]
        [XmlArrayItem("urzadzenie")]
        public List<UstawieniaUrzadzeniaFiskalnego> UstawieniaUrzadzen
        {
            get { return ustawieniaUrzadzen; }
            set { ustawieniaUrzadzen = value; }
        }

        public static UstawieniaSerweraFiskalizacji WczytajZeStrumienia(Stream zrodlo)
        {
            return (UstawieniaSerweraFiskalizacji)serializator.Deserialize(zrodlo);
        }

        public static void ZapiszDoStrumienia(UstawieniaSerweraFiskalizacji ustawienia, Stream cel)
        {
            serializator.Serialize(cel, ustawienia);
        }

        /// <summary>
        /// Ta sama treść XML, którą ZapiszDoStrumienia zapisuje do pliku.
        /// </summary>
        public static string PobierzTrescXML(UstawieniaSerweraFiskalizacji ustawienia)
        {
            using (MemoryStream strumien = new MemoryStream())
            {
                ZapiszDoStrumienia(ustawienia, strumien);
                return new UTF8Encoding(false).GetString(strumien.ToArray()).TrimStart('\uFEFF');
            }
        }
    }
}
