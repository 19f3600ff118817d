// Zamiennik (stand-in) Common.FirewallManager producenta: zapora Windows nie istnieje w tym
// środowisku, więc wyjątki zapory są tylko zapisywane w logu.
using System.Reflection;
using log4net;

namespace Common
{
    public static class FirewallManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void DodajWyjatekZapory(string sciezkaProgramu, string nazwa)
        {
            log.InfoFormat("Wyjątek zapory dla {0} ({1}) - zamiennik bez zapory", sciezkaProgramu, nazwa);
        }

        public static void UsunWyjatekZapory(string sciezkaProgramu)
        {
            log.InfoFormat("Usunięcie wyjątku zapory dla {0} - zamiennik bez zapory", sciezkaProgramu);
        }
    }
}
