/*
 * Windows service that hosts the fiscalization server through .NET Remoting. Construction builds
 * the controller from sfisk.conf next to the executable. It then registers a channel, either from
 * a remoting configuration file or as a default TCP channel. OnStart may wait a configured number
 * of seconds, starts the server through the controller and publishes the controller under a fixed
 * URI. OnStop reverses this: it disconnects the controller, stops the server and unregisters every
 * channel.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using Welvaza.Common;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Licencje.DostawcaManageraLicencji;
using System.Threading;

namespace Welvaza.Fiskalizacja.Serwis
{
    public partial class SerwisFiskalizacji : ServiceBase
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used only by the default channel, when no remoting configuration file exists.
        /// </summary>
        private static readonly int PORT = 3542;

        /// <summary>
        /// Obiekt <seealso cref="Welvaza.Fiskalizacja.Serwis.KontrolerSerweraFiskalizacji"/>
        /// serwujący funkcje kontrolne nad serwerem
        /// </summary>
        private readonly KontrolerSerweraFiskalizacji kontroler;

        /// <summary>
        /// Obiekt referencji do kontrolera serwera fiskalizacji
        /// </summary>
        private ObjRef referencjaDoKontroleraSerweraFiskalizacji;

        /// <summary>
        /// Nazwa pliku konfiguracyjnego kontrolera
        /// </summary>
        private static readonly string PLIK_KONFIGURACJI = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sfisk.conf");

        /// <summary>
        /// When this file exists, it replaces the default channel setup entirely.
        /// </summary>
        private static readonly string sciezkaKonfiguracjiRemotingu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ZenleZa\Subiekt Sprint\remoting.config.xml");

        public SerwisFiskalizacji()
        {
            log.Info("Inicjalizowanie serwisu fiskalizacji");
            InitializeComponent();
            // The constructor reads settings and loads drivers but does not start the server; that
            // waits for OnStart.
            kontroler = new KontrolerSerweraFiskalizacji(PLIK_KONFIGURACJI);
            // OtworzPolaczenie and its helpers log and rethrow every failure, so the error reaches
            // this helper.
            Narzedzia.WywolaniePowtarzane<Exception>(new Akcja(OtworzPolaczenie), 60, Narzedzia.Stale(1000));
        }

        protected override void OnStart(string[] args)
        {
            // If the first start argument is present it must be "true" or "false"; any other text
            // makes bool.Parse throw, and the start fails.
            bool uruchomicZOpoznieniem = true;
            if (args.Length > 0)
                uruchomicZOpoznieniem = bool.Parse(args[0]);

            Global.Inicjalizuj();
            // The delay file is optional, and only its first line is read, as a whole number of
            // seconds.
            FileInfo plik = new FileInfo(Global.PlikOpcjonalnyOpoznieniaStartuUslugi);
            int opoznienie = 0;
            if (plik.Exists)
            {
                System.IO.StreamReader sm = new System.IO.StreamReader(Global.PlikOpcjonalnyOpoznieniaStartuUslugi);
                string wartoscOpoznienia = sm.ReadLine();
                sm.Close();
                // An empty file gives null from ReadLine, and text that does not parse leaves 0,
                // so either case means no delay.
                if (wartoscOpoznienia != null)
                    int.TryParse(wartoscOpoznienia, out opoznienie);
            }

            // The wait happens only when the argument allows it and the value is positive. For
            // example, "15" sleeps 15000 ms, while "-3" starts at once.
            if (uruchomicZOpoznieniem && opoznienie > 0)
            {
                log.Info("Opóźnienie w starcie serwisu " + opoznienie);
                System.Threading.Thread.Sleep(opoznienie * 1000);
            }

            log.Info("Start serwisu");
            try
            {
                // The server is started and published before the controller, so a client that
                // reaches the controller finds a running server; any failure is rethrown and the
                // start fails.
                kontroler.UruchomSerwer();
                referencjaDoKontroleraSerweraFiskalizacji = RemotingServices.Marshal(kontroler, "KontrolerSerweraFiskalizacji");
            }
            catch (Exception e)
            {
                log.Fatal("Nie można opublikować obiektu serwera", e);
                throw;
            }
        }

        private static void OtworzPolaczenie()
        {
            if (File.Exists(sciezkaKonfiguracjiRemotingu))
            {
                OtworzPolaczenieZPliku(sciezkaKonfiguracjiRemotingu);
                return;
            }
            OtworzPolaczenieDomyslne();
        }

        private static void OtworzPolaczenieZPliku(string sciezkaKonfiguracjiRemotingu)
        {
            try
            {
                RemotingConfiguration.Configure(sciezkaKonfiguracjiRemotingu);
            }
            catch (Exception e)
            {
                log.Fatal("Nie udało się skonfigurować połączenia", e);
                throw;
            }
        }

        private static void OtworzPolaczenieDomyslne()
        {
            try
            {
                // With RemoteOnly, full exception details go only to callers on the same machine.
                RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.RemoteOnly;
                IDictionary<string, Object> channelProperties = new Dictionary<string, Object>();
                channelProperties["port"] = PORT;
                channelProperties["name"] = "kanal-serwera-fiskalizacji";
                // Passing null sink providers leaves the channel with its default formatter sinks.
                TcpChannel channel = new TcpChannel((System.Collections.IDictionary)channelProperties, null, null);
                ChannelServices.RegisterChannel(channel, false);
            }
            catch (Exception e)
            {
                log.Fatal("Błąd podczas otwierania kanału komunikacji", e);
                throw;
            }
        }


        protected override void OnStop()
        {
            log.Info("Stop serwisu");
            try
            {
                // The controller is disconnected first, so no remote management calls arrive while
                // the server is stopping.
                RemotingServices.Disconnect(kontroler);
                kontroler.ZatrzymajSerwer();
                ZamknijKanal();
            }
            catch (Exception e)
            {
                log.Fatal("Błąd podczas zamykania serwisu", e);
                throw;
            }
        }

        private void ZamknijKanal()
        {
            // This removes every registered channel, including any created from the configuration
            // file. A failure on one channel is logged and the loop goes on to the next.
            foreach (var kanal in ChannelServices.RegisteredChannels)
            {
                try
                {
                    ChannelServices.UnregisterChannel(kanal);
                }
                catch (Exception e)
                {
                    log.Error("Błąd podczas zamykania kanalow", e);
                }
            }
        }
    }
}
