// Zamiennik (stand-in) zewnętrznej biblioteki producenta Welvaza.Common.Global, której żaden rejestr
// pakietów nie udostępnia: tylko składowe wołane przez serwis. Ścieżki leżą we wspólnym katalogu
// danych aplikacji.
using System;
using System.IO;

namespace Welvaza.Common
{
    public static class Global
    {
        /// <summary>
        /// Nazwa katalogu aplikacji w danych wspólnych.
        /// </summary>
        public static string ApplicationName
        {
            get { return "Fiskalizacja"; }
        }

        public static string KatalogDanych
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationName); }
        }

        /// <summary>
        /// Plik opcjonalny: pierwsza linia to opóźnienie startu usługi w sekundach.
        /// </summary>
        public static string PlikOpcjonalnyOpoznieniaStartuUslugi
        {
            get { return Path.Combine(KatalogDanych, "opoznienie-startu-uslugi.txt"); }
        }

        /// <summary>
        /// Zakłada katalog danych aplikacji, jeśli go nie ma.
        /// </summary>
        public static void Inicjalizuj()
        {
            Directory.CreateDirectory(KatalogDanych);
        }
    }
}
