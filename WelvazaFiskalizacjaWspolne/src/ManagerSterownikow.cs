using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Ładuje biblioteki sterowników z katalogu i podaje słownik: nazwa z atrybutu
    /// [SterownikFiskalizacji] -> nazwa typu z nazwą biblioteki. Pod tą nazwą Type.GetType znajduje
    /// załadowany sterownik, także spoza katalogu aplikacji.
    /// </summary>
    public static class ManagerSterownikow
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly object syncRoot = new object();
        private static readonly Dictionary<string, Assembly> bibliotekiSterownikow = new Dictionary<string, Assembly>();
        private static readonly Dictionary<string, string> nazwySterownikow = new Dictionary<string, string>();

        static ManagerSterownikow()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ZnajdzBiblioteke;
        }

        private static Assembly ZnajdzBiblioteke(object sender, ResolveEventArgs args)
        {
            lock (syncRoot)
            {
                Assembly biblioteka;
                bibliotekiSterownikow.TryGetValue(new AssemblyName(args.Name).Name, out biblioteka);
                return biblioteka;
            }
        }

        /// <summary>
        /// Ładuje wszystkie biblioteki *.dll z katalogu. Wielkość liter w nazwie katalogu nie ma
        /// znaczenia, jak w Windows. Brak katalogu lub biblioteka bez sterowników nie są błędem.
        /// </summary>
        public static void LadujSterowniki(string katalog)
        {
            katalog = ZnajdzKatalog(katalog);
            if (katalog == null)
            {
                log.Warn("Brak katalogu sterowników");
                return;
            }
            foreach (string plik in Directory.GetFiles(katalog, "*.dll"))
            {
                try
                {
                    Assembly biblioteka = Assembly.LoadFrom(plik);
                    foreach (Type typ in biblioteka.GetTypes())
                    {
                        var atrybut = (SterownikFiskalizacjiAttribute)Attribute.GetCustomAttribute(typ, typeof(SterownikFiskalizacjiAttribute));
                        if (atrybut == null || typ.IsAbstract || !typeof(ISterownikFiskalizacji).IsAssignableFrom(typ))
                            continue;
                        lock (syncRoot)
                        {
                            bibliotekiSterownikow[biblioteka.GetName().Name] = biblioteka;
                            nazwySterownikow[atrybut.Nazwa] = typ.AssemblyQualifiedName;
                        }
                        log.InfoFormat("Załadowano sterownik {0}: {1}", atrybut.Nazwa, typ.AssemblyQualifiedName);
                    }
                }
                catch (Exception e)
                {
                    log.Warn(string.Format("Nie udało się załadować biblioteki {0}", plik), e);
                }
            }
        }

        private static string ZnajdzKatalog(string katalog)
        {
            if (Directory.Exists(katalog))
                return katalog;
            string nadrzedny = Path.GetDirectoryName(katalog);
            if (string.IsNullOrEmpty(nadrzedny) || !Directory.Exists(nadrzedny))
                return null;
            return Directory.GetDirectories(nadrzedny).FirstOrDefault(
                k => string.Equals(Path.GetFileName(k), Path.GetFileName(katalog), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Kopia słownika: nazwa widoczna w UI -> nazwa typu sterownika z nazwą biblioteki.
        /// </summary>
        public static IDictionary<string, string> ZwrocNazwySterownikow()
        {
            lock (syncRoot)
            {
                return new Dictionary<string, string>(nazwySterownikow);
            }
        }
    }
}
