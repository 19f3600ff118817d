using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Welvaza.Fiskalizacja.Wspolne
{
    public class AdresSerwisuFiskalizacji
    {
        private string protokol;

        private string adresSieciowyKomputera;

        /// <summary>
        /// Null means no port was given, so Url uses 3542 and ToString omits the port.
        /// </summary>
        private int? port;

        public string Protokol
        {
            get { return protokol; }
            set { protokol = value; }
        }

        public string AdresSieciowyKomputera
        {
            get { return adresSieciowyKomputera; }
            set { adresSieciowyKomputera = value; }
        }

        public int? Port
        {
            get { return port; }
            set { port = value; }
        }

        public AdresSerwisuFiskalizacji() {}

        public AdresSerwisuFiskalizacji(string protokol, string adresSieciowyKomputera, int? port)
        {
            this.protokol = protokol;
            this.adresSieciowyKomputera = adresSieciowyKomputera;
            this.port = port;
        }

        public string AdresSerweraFiskalizacji
        {
            get
            {
                return string.Format("{0}/SerwerFiskalizacji", Url);
            }
        }

        public string AdresKontroleraSerweraFiskalizacji
        {
            get
            {
                return string.Format("{0}/KontrolerSerweraFiskalizacji", Url);
            }
        }

        public string Url
        {
            get
            {
                var result = "{0}://{1}:{2}";
                string resultProtokol = protokol ?? "tcp";
                string resultAdresy = adresSieciowyKomputera;
                var resultPort = port ?? 3542;
                result = string.Format(result, resultProtokol, resultAdresy, resultPort);
                return result;
            }
        }

        private static readonly Regex szablonAdresu = new Regex(@"^(?:(?<protokol>[^:]+)://)?(?<adres>[^:^/]+)(?::(?<port>\d+))?$");

        public static AdresSerwisuFiskalizacji Parsuj(string adresString)
        {
            // A null string makes Match throw ArgumentNullException rather than the
            // FormatException below.
            Match dopasowanie = szablonAdresu.Match(adresString);
            if (dopasowanie.Success)
            {
                string protokol = null;
                if (dopasowanie.Groups["protokol"].Success)
                    protokol = dopasowanie.Groups["protokol"].Value;
                string adres = dopasowanie.Groups["adres"].Value;
                int? port = null;
                if (dopasowanie.Groups["port"].Success)
                    port = int.Parse(dopasowanie.Groups["port"].Value);

                return new AdresSerwisuFiskalizacji(protokol, adres, port);
            }
            else
                throw new FormatException("adresString");
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            // Only parts that are set are written, so an address from Parsuj prints back as its
            // input text.
            if (protokol != null)
                result.AppendFormat("{0}://", protokol);

            result.Append(adresSieciowyKomputera);

            if (port.HasValue)
                result.AppendFormat(":{0}", port);

            return result.ToString();
        }
    }
}
