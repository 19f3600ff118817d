using System;

namespace Welvaza.Fiskalizacja.SterownikiUF.Thermal
{
    /// <summary>
    /// Wraps one status byte read from the printer. Subclasses check the byte's fixed prefix and
    /// expose its low bits as flags.
    /// </summary>
    abstract class ThermalStatus
    {
        private readonly byte status;

        public ThermalStatus(byte status)
        {
            this.status = status;
        }

        /// <summary>
        /// True only when every bit of the mask is set. Mask 0 instead asks whether the whole byte
        /// is zero. Example: status 0x76 with mask 6 gives true, with mask 5 false.
        /// </summary>
        protected bool MaskaPasuje(byte maska)
        {
            if (maska == 0) return status == 0;
            return (status & maska) == maska;
        }
    }

    class ThermalStatusDLE : ThermalStatus
    {
        public static readonly byte DLE = 0x10;

        private static readonly byte prefiksDLE = 0x0E;

        public ThermalStatusDLE(byte status) : base(status)
        {
            // The top five bits must equal 0x0E, so only bytes 0x70–0x77 are accepted and the low
            // three bits carry the flags. For example, 0x75 reads as online with a mechanism
            // fault.
            if ((status >> 3) != prefiksDLE)
            {
                throw new ArgumentException("status");
            }
        }

        //Mechanizm drukarki nie zasłania czujnika
        public bool JestOnline => MaskaPasuje(4);
        //Problem z zewnętrznym zasilaniem 12V lub słaby akumulator
        public bool BladPapieruAkumulatora => MaskaPasuje(2);
        //Brak odpowiedzi ze sterownika lub wyjęta karta SAMD lub kwota przekroczona 
        public bool BladMechanizmuSterownika => MaskaPasuje(1);
    }

    class ThermalStatusENQ : ThermalStatus
    {
        public const byte ENQ = 0x05;
        private const byte prefiksENQ = 0x06;

        public ThermalStatusENQ(byte status) : base(status)
        {
            // The high nibble must be 6, so only 0x60–0x6F are accepted. For example, 0x6C reads
            // as fiscal mode with the last command accepted.
            if ((status >> 4) != prefiksENQ)
            {
                // The rejected byte is logged in hex before throwing, since the exception message
                // holds only the parameter name.
                log.Error(status.ToString("x2"));
                throw new ArgumentException("status");
            }
        }

        //Urządzenie jest we właściwym trybie. Jeśli nie są zalegalizowane totalizery jest to ciągle tryb niezfiskalizowany.
        public bool JestWTrybieFiskalnym => MaskaPasuje(8);
        //Ostatnia komenda przyjęta poprawnie
        public bool OstatniRozkazPoprawny => MaskaPasuje(4);
        //Wykryto paragon otwarty (w trybie transakcji) lub nie zerowe totalizery. Poleceniem Kończ transakcję można uzyskać wspólny wydruk raportu dobowego i paragonu niefiskalnego
        public bool OtwartyParagon => MaskaPasuje(2);
        //Ostatni rozkaz (FS,or ZT) fiskalizacji (programowania PTU, logowania NIPu – identyfikatora kasy, integracji NIPu) wykonany poprawnie.
        public bool OstatniaFiskalizacjaPoprawna => MaskaPasuje(1);

        /// <summary>
        /// Static, so it is initialised before any constructor runs, even though it is declared
        /// below them.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
