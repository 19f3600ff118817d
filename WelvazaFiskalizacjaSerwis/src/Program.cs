/*
 * Sets up log4net from a file under the common application data folder, with the file name chosen
 * by the licensed edition, and watches that file for changes. It then logs any unhandled exception
 * as fatal and hands control to the service runtime with one SerwisFiskalizacji instance.
 */
using log4net;
using System;
using System.ServiceProcess;
using System.Reflection;
using System.IO;
using log4net.Config;
using Welvaza.Common;
using Welvaza.Licencje;
using Common;

namespace Welvaza.Fiskalizacja.Serwis
{
    static class Program
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Punkt wejścia dla głównego wątku aplikacji.
        /// </summary>
        static void Main()
        {
            string nazwaLog4net = null;

            // Only the Gastronomia edition gets the first file name; every other edition falls
            // through to the second.
            if (Licencje.DostawcaManageraLicencji.ManagerLicencji.WersjaSprinta == WersjaSprintaEnum.Gastronomia)
                nazwaLog4net = "serwis-fiskalizacji.gt.config.log4net";
            else
                nazwaLog4net = "serwis-fiskalizacji.nv.config.log4net";

            string katalogKonfiguracjiAplikacji = string.Format(@"ZenleZa\{0}\{1}", Welvaza.Common.Global.ApplicationName, nazwaLog4net);

            FileInfo fileInfo = new FileInfo(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), katalogKonfiguracjiAplikacji));
            log4net.Config.XmlConfigurator.ConfigureAndWatch(fileInfo);
            // This is subscribed before ServiceBase.Run, so failures while the service object is
            // being built are logged too. That construction loads settings and opens the remoting
            // channel.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            ServiceBase.Run(new ServiceBase[] { new SerwisFiskalizacji() });
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The handler only logs; it does not keep the process alive after an unhandled
            // exception.
            log.Fatal("Awaryjne zatrzymanie serwisu fiskalizacji", (Exception)e.ExceptionObject);
        }
    }
}
