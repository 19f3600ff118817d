/*
 * Describes a fiscal printer's 8-byte extended status: a flags enum gives each named condition its
 * own bit in a 64-bit value, and a static table pairs each bit of each status byte with one of
 * those conditions. The table is filled once, in the static constructor, before the type is first
 * used. Reading statusy[byteIndex][bitIndex] turns one bit position of the raw status into its
 * named flag, or into Pusty where that position has no meaning.
 */
using System;

namespace Welvaza.Fiskalizacja.SterownikiUF.UPOS
{
    public class UPOSFP2005FVAStatusRozszerzony
    {
        /// <summary>
        /// Sizes only the outer dimension of statusy, so byte indexes run 0 to 7; each row's length
        /// comes from its initializer, eight entries, one per bit.
        /// </summary>
        private const int LICZBA_BAJTOW_STATUSU = 8;

        /// <summary>
        /// The ulong base with [Flags] lets conditions be combined by bitwise OR; each named member
        /// holds one distinct bit, 0 to 38, so all 39 fit in 64 bits.
        /// </summary>
        [Flags]
        private enum UPOSFP2005FVAFlagiStatusuRozszerzonego : ulong
        {
            /// <summary>
            /// Zero filler for table positions without a condition; OR-ing it adds nothing, and
            /// Enum.HasFlag with a zero argument returns true for any value, so it cannot be tested
            /// like the other members.
            /// </summary>
            Pusty = 0UL,
            /// <summary>
            /// For byte 0 the enum bit equals the table position, e.g. OtwartyParagon is 1UL
            /// &lt;&lt; 2 = 4 and sits at statusy[0][2].
            /// </summary>
            NaglowekWydrukowany = 1UL << (0 + (8 * 0)),
            OtwartyOkresSprzedazy = 1UL << (1 + (8 * 0)),
            OtwartyParagon = 1UL << (2 + (8 * 0)),
            FazaRozliczeniaOpakowanZwrotnych = 1UL << (3 + (8 * 0)),
            ParagonPodsumowany = 1UL << (4 + (8 * 0)),
            OtwartaFaktura = 1UL << (5 + (8 * 0)),
            PodsumowanaFaktura = 1UL << (6 + (8 * 0)),
            DaneNabywcyWydrukowane = 1UL << (7 + (8 * 0)),
            DaneSprzetoweZapisane = 1UL << (0 + (8 * 1)),
            DaneProducentaZapisane = 1UL << (1 + (8 * 1)),
            NumerUnikatowyZapisany = 1UL << (2 + (8 * 1)),
            DrukarkaWTrybieFiskalnym = 1UL << (3 + (8 * 1)),
            TabelaVATZapisana = 1UL << (4 + (8 * 1)),
            /// <summary>
            /// From here the values are consecutive shifts 13 to 38 and do not follow bit + 8 *
            /// byte; the byte and bit reporting a condition come only from its place in statusy,
            /// e.g. PamiecFiskalnaPrawiePelna is 1UL &lt;&lt; 13 but sits at statusy[1][6].
            /// </summary>
            PamiecFiskalnaPrawiePelna = 1UL << 13,
            PamiecFiskalnaPelna = 1UL << 14,
            TrybFiskalny = 1UL << 15,
            DrukarkaJestZajeta = 1UL << 16,
            BladZegaraCzasuRzeczywistego = 1UL << 17,
            SkasowanaPamiecFiskalnaRAM = 1UL << 18,
            DokumentNiefiskalnyWTrakcieDruku = 1UL << 19,
            NaglowekSklepuZdefiniowany = 1UL << 20,
            RaportOkresowyWTrakcieDruku = 1UL << 21,
            BuforDrukarkiNiePusty = 1UL << 22,
            PamiecFiskalnaPodlaczona = 1UL << 23,
            ZworaSerwisantaAktywna = 1UL << 24,
            WyswietlaczPodlaczony = 1UL << 25,
            WyswietlaczAlfanumeryczny = 1UL << 26,
            ProtokolXonXoffWybrany = 1UL << 27,
            SiecZasilajacaObecna = 1UL << 28,
            SygnalOtwarciaSzuflady = 1UL << 29,
            DrukarkaOnline = 1UL << 30,
            PokrywaDrukarkiZamknieta = 1UL << 31,
            PrzyciskWysuwuPapieruPrzycisniety = 1UL << 32,
            BladObcinacza = 1UL << 33,
            BladFirmware = 1UL << 34,
            BliskoKoncaPapieruKopii = 1UL << 35,
            BliskoKoncaPapieruParagonu = 1UL << 36,
            KoniecPapieruKopii = 1UL << 37,
            KoniecPapieruParagonu = 1UL << 38
        };

        /// <summary>
        /// The outer index is the status byte and the inner the bit within it, both 0 to 7;
        /// anything outside throws IndexOutOfRangeException. Each of the 39 flags appears exactly
        /// once, all other positions hold Pusty.
        /// </summary>
        private static readonly UPOSFP2005FVAFlagiStatusuRozszerzonego[][] statusy;

        static UPOSFP2005FVAStatusRozszerzony()
        {
            // Only the outer array is created here; each row stays null until assigned below, so
            // all eight rows must be filled.
            statusy = new UPOSFP2005FVAFlagiStatusuRozszerzonego[LICZBA_BAJTOW_STATUSU][];
            statusy[0] = new UPOSFP2005FVAFlagiStatusuRozszerzonego[] { UPOSFP2005FVAFlagiStatusuRozszerzonego.NaglowekWydrukowany, UPOSFP2005FVAFlagiStatusuRozszerzonego.OtwartyOkresSprzedazy, UPOSFP2005FVAFlagiStatusuRozszerzonego.OtwartyParagon, UPOSFP2005FVAFlagiStatusuRozszerzonego.FazaRozliczeniaOpakowanZwrotnych, UPOSFP2005FVAFlagiStatusuRozszerzonego.ParagonPodsumowany, UPOSFP2005FVAFlagiStatusuRozszerzonego.OtwartaFaktura, UPOSFP2005FVAFlagiStatusuRozszerzonego.PodsumowanaFaktura, UPOSFP2005FVAFlagiStatusuRozszerzonego.DaneNabywcyWydrukowane };
            // The Pusty at bit 5 keeps the two fiscal-memory flags at bits 6 and 7; dropping it
            // would shift them and leave a seven-entry row.
            statusy[1] = new UPOSFP2005FVAFlagiStatusuRozszerzonego[] { UPOSFP2005FVAFlagiStatusuRozszerzonego.DaneSprzetoweZapisane, UPOSFP2005FVAFlagiStatusuRozszerzonego.DaneProducentaZapisane, UPOSFP2005FVAFlagiStatusuRozszerzonego.NumerUnikatowyZapisany, UPOSFP2005FVAFlagiStatusuRozszerzonego.DrukarkaWTrybieFiskalnym, UPOSFP2005FVAFlagiStatusuRozszerzonego.TabelaVATZapisana, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.PamiecFiskalnaPrawiePelna, UPOSFP2005FVAFlagiStatusuRozszerzonego.PamiecFiskalnaPelna };
            statusy[2] = new UPOSFP2005FVAFlagiStatusuRozszerzonego[] { UPOSFP2005FVAFlagiStatusuRozszerzonego.TrybFiskalny, UPOSFP2005FVAFlagiStatusuRozszerzonego.DrukarkaJestZajeta, UPOSFP2005FVAFlagiStatusuRozszerzonego.BladZegaraCzasuRzeczywistego, UPOSFP2005FVAFlagiStatusuRozszerzonego.SkasowanaPamiecFiskalnaRAM, UPOSFP2005FVAFlagiStatusuRozszerzonego.DokumentNiefiskalnyWTrakcieDruku, UPOSFP2005FVAFlagiStatusuRozszerzonego.NaglowekSklepuZdefiniowany, UPOSFP2005FVAFlagiStatusuRozszerzonego.RaportOkresowyWTrakcieDruku, UPOSFP2005FVAFlagiStatusuRozszerzonego.BuforDrukarkiNiePusty };
            statusy[3] = new UPOSFP2005FVAFlagiStatusuRozszerzonego[] { UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.PamiecFiskalnaPodlaczona, UPOSFP2005FVAFlagiStatusuRozszerzonego.ZworaSerwisantaAktywna, UPOSFP2005FVAFlagiStatusuRozszerzonego.WyswietlaczPodlaczony, UPOSFP2005FVAFlagiStatusuRozszerzonego.WyswietlaczAlfanumeryczny, UPOSFP2005FVAFlagiStatusuRozszerzonego.ProtokolXonXoffWybrany, UPOSFP2005FVAFlagiStatusuRozszerzonego.SiecZasilajacaObecna, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty };
            statusy[4] = new UPOSFP2005FVAFlagiStatusuRozszerzonego[] { UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.SygnalOtwarciaSzuflady, UPOSFP2005FVAFlagiStatusuRozszerzonego.DrukarkaOnline, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.PokrywaDrukarkiZamknieta, UPOSFP2005FVAFlagiStatusuRozszerzonego.PrzyciskWysuwuPapieruPrzycisniety, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty };
            statusy[5] = new UPOSFP2005FVAFlagiStatusuRozszerzonego[] { UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.BladObcinacza, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.BladFirmware, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty };
            statusy[6] = new UPOSFP2005FVAFlagiStatusuRozszerzonego[] { UPOSFP2005FVAFlagiStatusuRozszerzonego.BliskoKoncaPapieruKopii, UPOSFP2005FVAFlagiStatusuRozszerzonego.BliskoKoncaPapieruParagonu, UPOSFP2005FVAFlagiStatusuRozszerzonego.KoniecPapieruKopii, UPOSFP2005FVAFlagiStatusuRozszerzonego.KoniecPapieruParagonu, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty };
            // Byte 7 defines no condition, yet the row is still allocated so reading any of its
            // bits yields Pusty instead of a null reference.
            statusy[7] = new UPOSFP2005FVAFlagiStatusuRozszerzonego[] { UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty, UPOSFP2005FVAFlagiStatusuRozszerzonego.Pusty };
        }
    }
}
