using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.IO;
using System.Xml.Serialization;
using System.IO.Ports;
using System.Reflection;
using System.Linq.Expressions;
using log4net;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Serwer;
using Welvaza.Fiskalizacja.Wspolne;

namespace Welvaza.Fiskalizacja.Serwis
{
    /// <summary>
    /// Klasa służąca do zdalnego zarządzania serwerem <seealso cref="Welvaza.Fiskalizacja.Serwer.SerwerFiskalizacji"/>
    /// </summary>
    public class KontrolerSerweraFiskalizacji : MarshalByRefObject, IKontrolerSerweraFiskalizacji, IDostawcaListyPortowSzeregowych, IDostawcaNazwSterownikow
    {
        
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Ścieżka do katalogu, w którym przechowywane są sterowniki
        /// </summary>
        private static readonly string sciezkaKataloguSterownikow = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sterowniki");

        /// <summary>
        /// Obiekt <seealso cref="Welvaza.Fiskalizacja.Serwer.SerwerFiskalizacji"/>
        /// </summary>
        private SerwerFiskalizacji serwer;

        /// <summary>
        /// Ustawienia serwera
        /// </summary>
        private UstawieniaSerweraFiskalizacji ustawienia;

        /// <summary>
        /// Port, pod którym dostępny jest serwer
        /// </summary>
        private static readonly int PORT = 3542;

        /// <summary>
        /// Obiekt referencji do serwera fiskalizacji
        /// </summary>
        private ObjRef referencjaDoSerweraFiskalizacji;

        /// <summary>
        /// Slownik nazw sterowników po przetłumaczeniu
        /// </summary>
        private IDictionary<string, string> slownikNazwSterownikow = new Dictionary<string, string>();

        /// <summary>
        /// Kolekcja dostepnych portów COM
        /// </summary>
        private ICollection<string> dostepnePortyCOM;

        /// <summary>
        /// Nazwa pliku konfiguracyjnego
        /// </summary>
        private string nazwaPlikuKonfiguracyjnego;


        public KontrolerSerweraFiskalizacji(String nazwaPlikuKonfiguracyjnego)
        {
            log.InfoFormat("Tworzenie kontrolera fiskalizacji z pliku {0}", nazwaPlikuKonfiguracyjnego);
            this.nazwaPlikuKonfiguracyjnego = nazwaPlikuKonfiguracyjnego;
            ustawienia = WczytajUstawienia(nazwaPlikuKonfiguracyjnego);
            LadujSterowniki(sciezkaKataloguSterownikow);
            dostepnePortyCOM = SerialPort.GetPortNames();
        }

        private void LadujSterowniki(string katalogSterownikow)
        {
            try
            {
                ManagerSterownikow.LadujSterowniki(katalogSterownikow);
                slownikNazwSterownikow.Clear();
                foreach(var wpis in ManagerSterownikow.ZwrocNazwySterownikow())
                {
                    slownikNazwSterownikow.Add(wpis);
                }
            }
            catch (Exception e)
            {
                log.Error("Nie udało się załadować sterowników", e);
            }
        }

        /// <summary>
        /// Wczytanie ustawień serwera z pliku
        /// </summary>
        /// <param name="nazwaPlikuKonfiguracyjnego">Ścieżka do pliku konfiguracyjnego</param>
        /// <returns>Obiekt z ustawieniami</returns>
        private UstawieniaSerweraFiskalizacji WczytajUstawienia(String nazwaPlikuKonfiguracyjnego)
        {
            try
            {
                using (Stream zrodlo = new FileStream(nazwaPlikuKonfiguracyjnego, FileMode.Open, FileAccess.Read))
                {
                    return UstawieniaSerweraFiskalizacji.WczytajZeStrumienia(zrodlo);
                }
            }
            catch (Exception e)
            {
                log.Error("Nie można odczytać pliku konfiguracyjnego", e);
                return new UstawieniaSerweraFiskalizacji();
            }
        }

        /// <summary>
        /// Zapisanie ustawień serwera do pliku
        /// </summary>
        /// <param name="nazwaPlikuKonfiguracyjnego">Ścieżka do pliku</param>
        private void ZapiszUstawienia(String nazwaPlikuKonfiguracyjnego)
        {
            log.DebugFormat("Zapisywanie ustawień do pliku {0}", nazwaPlikuKonfiguracyjnego);
            try
            {
                using (Stream plik = new FileStream(nazwaPlikuKonfiguracyjnego, FileMode.Create, FileAccess.Write))
                {
                    UstawieniaSerweraFiskalizacji.ZapiszDoStrumienia(ustawienia, plik);
                }
            }
            catch (Exception e)
            {
                log.Error("Nie udany zapis ustawień serwera", e);
            }
        }

        /// <summary>
        /// Zatrzymanie serwera
        /// </summary>
        public void ZatrzymajSerwer()
        {
            serwer.Stop();
            RemotingServices.Disconnect(serwer);
        }

        /// <summary>
        /// Zwraca ustawienia serwera
        /// </summary>
        /// <returns> Obiekt z ustawieniami serwera </returns>
        public UstawieniaSerweraFiskalizacji ZwrocUstawieniaSerwera()
        {
            return ustawienia;
        }

        /// <summary>
        /// Uruchomienie serwera z ustawieniami przechowywanymi w lokalnej zmiennej
        /// </summary>
        public void UruchomSerwer()
        {
            UruchomSerwer(ustawienia);
        }

        /// <summary>
        /// Uruchomienie serwera z podanymi ustawieniami
        /// </summary>
        /// <param name="ustawienia">Obiekt <seealso cref="UstawieniaSerweraFiskalizacji"/> z ustawieniami dla serwera</param>
        public void UruchomSerwer(UstawieniaSerweraFiskalizacji ustawienia)
        {
            InicjalizujSerwer(ustawienia);
            serwer.Start();
            referencjaDoSerweraFiskalizacji = RemotingServices.Marshal(serwer, "SerwerFiskalizacji");
        }

        /// <summary>
        /// Utworzenie obiektu serwera ze wskazanych ustawień
        /// </summary>
        /// <param name="ustawienia"></param>
        private void InicjalizujSerwer(UstawieniaSerweraFiskalizacji ustawienia)
        {
            IDictionary<string, UrzadzenieFiskalne> slownikUrzadzen = BudujSlownikUrzadzen(ustawienia);
            try
            {
                serwer = new SerwerFiskalizacji(slownikUrzadzen);
            }
            catch (Exception e)
            {
                log.Fatal("Nie udało się utworzyć serwera fiskalizacji", e);
                throw;
            }
        }

        /// <summary>
        /// Inicjalizacja słowników dla serwera na podstawie przekazanych ustawień
        /// </summary>
        private IDictionary<string, UrzadzenieFiskalne> BudujSlownikUrzadzen(UstawieniaSerweraFiskalizacji ustawienia)
        {
            IDictionary<string, UrzadzenieFiskalne> slownikUrzadzen = new Dictionary<string, UrzadzenieFiskalne>();
            foreach (UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzenia in ustawienia.UstawieniaUrzadzen)
            {
                try
                {
                    var urzadzenie = TworzUrzadzenie(ustawieniaUrzadzenia);
                    slownikUrzadzen[ustawieniaUrzadzenia.NazwaUrzadzenia] = urzadzenie;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Nie udana próba inicjalizacji urządzenia {0}\n{1}", ustawieniaUrzadzenia.NazwaUrzadzenia, e);
                }
            }
            return slownikUrzadzen;
        }

        private UrzadzenieFiskalne TworzUrzadzenie(UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzenia)
        {
            var nazwaUrzadzenia = ustawieniaUrzadzenia.NazwaUrzadzenia;
            var polaczenie = ustawieniaUrzadzenia.FabrykaPolaczenia.ZwrocPolaczenie();
            var sterownik = ustawieniaUrzadzenia.FabrykaSterownikow.ZwrocSterownikFiskalizacji(polaczenie);
            return new UrzadzenieFiskalne(sterownik, nazwaUrzadzenia, ustawieniaUrzadzenia.CzyDomyslna);
        }

        /// <summary>
        /// Zwraca ustawienia serwera
        /// </summary>
        /// <returns> Obiekt z ustawieniami serwera </returns>
        public UstawieniaSerweraFiskalizacji PobierzUstawienia()
        {
            return ustawienia;
        }


        /// <summary>
        /// Zwraca ustawienia serwera w formacie XML
        /// </summary>
        public string PobierzUstawieniaXML()
        {
            return UstawieniaSerweraFiskalizacji.PobierzTrescXML(ustawienia);
        }

        /// <summary>
        /// Zmiana ustawień serwera
        /// </summary>
        /// <param name="ustawienia"></param>
        public void ZmienUstawienia(UstawieniaSerweraFiskalizacji ustawienia)
        {
            serwer.Stop();
            IDictionary<string, UrzadzenieFiskalne> slownikUrzadzen = BudujSlownikUrzadzen(ustawienia);
            serwer.AktualizujUstawieniaUrzadzen(slownikUrzadzen);
            serwer.Start();
            this.ustawienia = ustawienia;
            ZapiszUstawienia(nazwaPlikuKonfiguracyjnego);
        }


        /// <summary>
        /// Istotne, aby serwer żył, dopóki żyje Windows
        /// </summary>
        /// <returns></returns>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }


        #region implementacja IDostawcaNazwSterownikow
        public IDictionary<string, string> SlownikNazwSterownikow
        {
            get
            {
                return slownikNazwSterownikow;
            }
        }
        #endregion


        #region implementacja IDostawcaListyPortowSzeregowych

        public ICollection<string> DostepnePortyCOM
        {
            get
            {
                return dostepnePortyCOM;
            }
        }

        #endregion

    }
}
