// Zamiennik (stand-in) menedżera licencji producenta (Welvaza.Licencje): nie przyznaje żadnej
// licencjonowanej edycji. Domyślnie zwraca Brak; inną wartość może ustawić tylko test.
namespace Welvaza.Licencje
{
    public enum WersjaSprintaEnum
    {
        Brak,
        Gastronomia
    }
}

namespace Welvaza.Licencje.DostawcaManageraLicencji
{
    public static class ManagerLicencji
    {
        private static WersjaSprintaEnum wersjaSprinta = WersjaSprintaEnum.Brak;

        public static WersjaSprintaEnum WersjaSprinta
        {
            get { return wersjaSprinta; }
            internal set { wersjaSprinta = value; }
        }
    }
}
