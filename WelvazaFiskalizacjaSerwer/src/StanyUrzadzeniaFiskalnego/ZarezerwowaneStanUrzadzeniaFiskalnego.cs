/*
 * Device reserved by one client, identified by a token handed out when the state is created.
 * Releasing with the matching token frees the device. Starting a receipt moves the device to
 * online fiscalizing, which later returns here.
 */
using System.Reflection;
using System.Threading;
using Welvaza.Fiskalizacja.Wspolne;

using log4net;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    public class ZarezerwowaneStanUrzadzeniaFiskalnego : AbstrakcyjnyStanUrzadzeniaFiskalnego
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by all instances, and Interlocked keeps tokens distinct across threads;
        /// incrementing and subtracting one gives tokens 0, 1, 2 in order.
        /// </summary>
        private static int nastepnyTokenRezerwacji;

        private int tokenRezerwacji;
        public int TokenRezerwacji
        {
            get { return tokenRezerwacji; }
        }

        public ZarezerwowaneStanUrzadzeniaFiskalnego(IStanUrzadzeniaFiskalnego stanPoprzedni)
            : base(stanPoprzedni.Urzadzenie)
        {
            tokenRezerwacji = Interlocked.Increment(ref nastepnyTokenRezerwacji) - 1;
        }

        public override void Zwolnij(int token)
        {
            if (token == tokenRezerwacji)
            {
                urzadzenie.Stan = new WolnyStanUrzadzeniaFiskalnego(urzadzenie);
            }
            else
            {
                // A wrong token leaves the reservation in place and throws nothing.
                log.Warn("Próba zwolnienia urządzenia niepoprawnym tokenem");
            }
        }

        public override void RozpocznijFiskalizacje(DokumentFiskalny dokument, int idParagonu)
        {
            // Here the state switches before the driver opens the receipt; if the driver throws,
            // the device is left in online fiscalizing.
            urzadzenie.Stan = new FiskalizowanieOnlineStanUrzadzeniaFiskalnego(this);
            urzadzenie.SterownikFiskalizacji.RozpocznijFiskalizacje(dokument, idParagonu);
        }

        public override void WykonajRaportDobowy()
        {
            urzadzenie.SterownikFiskalizacji.WykonajRaportDobowy();
        }

        public override void PrzejmijRezerwacje()
        {
        }

        public override void BladObslugowy()
        {
            urzadzenie.Stan = new WstrzymaneStanUrzadzeniaFiskalnego(this);
            urzadzenie.Wstrzymaj();
        }
    }
}
