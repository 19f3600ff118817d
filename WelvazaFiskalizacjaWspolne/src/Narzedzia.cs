using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Narzędzia pomocnicze: wywołanie akcji ponawiane po błędzie i ciągi opóźnień między próbami.
    /// </summary>
    public static class Narzedzia
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Wywołuje akcję co najwyżej liczbaProb razy. Po wyjątku typu TException czeka kolejne
        /// opóźnienie (ms) i próbuje ponownie; po ostatniej nieudanej próbie wyjątek wychodzi do
        /// wołającego. Inne wyjątki nie są ponawiane.
        /// </summary>
        public static void WywolaniePowtarzane<TException>(Akcja akcja, int liczbaProb, IEnumerable<int> opoznienia)
            where TException : Exception
        {
            using (IEnumerator<int> opoznienie = opoznienia.GetEnumerator())
            {
                for (int proba = 1; ; proba++)
                {
                    try
                    {
                        akcja();
                        return;
                    }
                    catch (TException e)
                    {
                        if (proba >= liczbaProb)
                        {
                            log.Error(string.Format("Nieudana próba {0} z {1}, rezygnacja", proba, liczbaProb), e);
                            throw;
                        }
                        log.Warn(string.Format("Nieudana próba {0} z {1}", proba, liczbaProb), e);
                        if (opoznienie.MoveNext())
                        {
                            Thread.Sleep(opoznienie.Current);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nieskończony ciąg jednakowych opóźnień.
        /// </summary>
        public static IEnumerable<int> Stale(int opoznienie)
        {
            while (true)
            {
                yield return opoznienie;
            }
        }

        /// <summary>
        /// Nieskończony ciąg opóźnień rosnących liniowo: poczatek, poczatek + krok, ...
        /// </summary>
        public static IEnumerable<int> Liniowe(int poczatek, int krok)
        {
            for (int opoznienie = poczatek; ; opoznienie += krok)
            {
                yield return opoznienie;
            }
        }
    }
}
