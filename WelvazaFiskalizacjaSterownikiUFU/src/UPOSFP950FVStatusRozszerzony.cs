/*
 * Describes a fiscal printer's 8-byte extended status: a flags enum gives each of 44 named
 * conditions its own bit in a 64-bit value, and a static table pairs each bit of each status byte
 * with one of them. The table is filled once, in the static constructor, before the type is first
 * used. Reading statusy[byteIndex][bitIndex] gives the flag for one bit position, or Pusty where
 * that position has no meaning. Every one of the eight bytes carries at least one condition, with
 * the last byte holding two document-station states.
 */
using System;

namespace Welvaza.Fiskalizacja.SterownikiUF.UPOS
{
    public class UPOSFP950FVStatusRozszerzony
    {
        /// <summary>
        /// Sizes only the outer dimension of statusy, so byte indexes run 0 to 7; each row's length
        /// comes from its initializer, eight entries, one per bit.
        /// </summary>
        private const int LICZBA_BAJTOW_STATUSU = 8;

        /// <summary>
        /// The ulong base with [Flags] lets conditions be combined by bitwise OR; the named members
        /// use bits 1 to 44, each once, and bit 0 has no member.
        /// </summary>
        [Flags]
        private enum UPOSFP950FVFlagiStatusuRozszerzonego : ulong
        {
            /// <summary>
            /// Zero filler for table positions without a condition; OR-ing it adds nothing, and
            /// Enum.HasFlag with a zero argument returns true for any value, so it cannot be tested
            /// like the other members.
            /// </summary>
            Pusty = 0UL,
            /// <summary>
            /// Enum bits here sit one above the table position: statusy[0][0] is
            /// NaglowekWydrukowany = 1UL &lt;&lt; 1 = 2, and statusy[0][7] is
            /// DaneNabywcyWydrukowane = 1UL &lt;&lt; 8 = 256.
            /// </summary>
            NaglowekWydrukowany = 1UL << (1 + (8 * 0)),
            OtwartyOkresSprzedazy = 1UL << (2 + (8 * 0)),
            OtwartyParagon = 1UL << (3 + (8 * 0)),
            FazaRozliczaniaOpakowanZwrotnych = 1UL << (4 + (8 * 0)),
            ParagonPodsumowany = 1UL << (5 + (8 * 0)),
            OtwartaFaktura = 1UL << (6 + (8 * 0)),
            PodsumowanaFaktura = 1UL << (7 + (8 * 0)),
            DaneNabywcyWydrukowane = 1UL << (0 + (8 * 1)),
            DaneSprzetoweZapisane = 1UL << (1 + (8 * 1)),
            DaneProducentaZapisane = 1UL << (2 + (8 * 1)),
            NumerUnikatowyZapisany = 1UL << (3 + (8 * 1)),
            DrukarkaWTrybieFiskalnym = 1UL << (4 + (8 * 1)),
            TabelaStawekVATZapisana = 1UL << (5 + (8 * 1)),
            PamiecFiskalnaPrawiePelna = 1UL << (6 + (8 * 1)),
            PamiecFiskalnaPelna = 1UL << (7 + (8 * 1)),
            TrybFiskalny = 1UL << (0 + (8 * 2)),
            DrukarkaZajeta = 1UL << (1 + (8 * 2)),
            BladZegaraCzasuRzeczywistego = 1UL << (2 + (8 * 2)),
            SkasowanaPamiecFiskalna = 1UL << (3 + (8 * 2)),
            DokumentNiefiskalnyWTrakcieDruku = 1UL << (4 + (8 * 2)),
            NaglowekSklepuZdefiniowany = 1UL << (5 + (8 * 2)),
            RaportOkresowyWTrakcieDruku = 1UL << (6 + (8 * 2)),
            BuforDrukarkiNiePusty = 1UL << (7 + (8 * 2)),
            PamiecFiskalnaPodlaczona = 1UL << (0 + (8 * 3)),
            ZworaSerwisantaAktywna = 1UL << (1 + (8 * 3)),
            WyswietlaczPodlaczony = 1UL << (2 + (8 * 3)),
            WyswietlaczAlfanumeryczny = 1UL << (3 + (8 * 3)),
            ProtokolXonXoffWybrany = 1UL << (4 + (8 * 3)),
            SiecZasilajacaObecna = 1UL << (5 + (8 * 3)),
            /// <summary>
            /// From here values are plain shifts 30 to 44; the highest, at bit 44, still fits the
            /// ulong base with room to spare.
            /// </summary>
            SygnalOtwarciaSzuflady = 1UL << 30,
            DrukarkaOnline = 1UL << 31,
            PokrywaDrukarkiZamknieta = 1UL << 32,
            PrzyciskWysuwuPapieruPrzycisniety = 1UL << 33,
            BladObcinacza = 1UL << 34,
            BladFirmware = 1UL << 35,
            PrzegrzanaGlowica = 1UL << 36,
            BliskoKoncaPapieruKopii = 1UL << 37,
            BliskoKoncaPapieruParagonu = 1UL << 38,
            KoniecPapieruKopii = 1UL << 39,
            KoniecPapieruOryginalu = 1UL << 40,
            PapierWyjsciowyStacjiDokumentowObecny = 1UL << 41,
            PapierWejsciowyStacjiDokumentowObecny = 1UL << 42,
            StacjaDokumentowNieWybrana = 1UL << 43,
            NieMoznaRozpoczacWydrukuNaStacjiDokumentow = 1UL << 44
        };

        /// <summary>
        /// The outer index is the status byte and the inner the bit within it, both 0 to 7;
        /// anything outside throws IndexOutOfRangeException. Each of the 44 flags appears exactly
        /// once, all other positions hold Pusty.
        /// </summary>
        private static readonly UPOSFP950FVFlagiStatusuRozszerzonego[][] statusy;

        /// <summary>
        /// Runs once before the type is first used; an exception here would make every later use of
        /// the type throw TypeInitializationException.
        /// </summary>
        static UPOSFP950FVStatusRozszerzony()
        {
            // Only the outer array is created here; each row stays null until assigned below, so
            // all eight rows must be filled.
            statusy = new UPOSFP950FVFlagiStatusuRozszerzonego[LICZBA_BAJTOW_STATUSU][];
            statusy[0] = new UPOSFP950FVFlagiStatusuRozszerzonego[] { UPOSFP950FVFlagiStatusuRozszerzonego.NaglowekWydrukowany, UPOSFP950FVFlagiStatusuRozszerzonego.OtwartyOkresSprzedazy, UPOSFP950FVFlagiStatusuRozszerzonego.OtwartyParagon, UPOSFP950FVFlagiStatusuRozszerzonego.FazaRozliczaniaOpakowanZwrotnych, UPOSFP950FVFlagiStatusuRozszerzonego.ParagonPodsumowany, UPOSFP950FVFlagiStatusuRozszerzonego.OtwartaFaktura, UPOSFP950FVFlagiStatusuRozszerzonego.PodsumowanaFaktura, UPOSFP950FVFlagiStatusuRozszerzonego.DaneNabywcyWydrukowane };
            statusy[1] = new UPOSFP950FVFlagiStatusuRozszerzonego[] { UPOSFP950FVFlagiStatusuRozszerzonego.DaneSprzetoweZapisane, UPOSFP950FVFlagiStatusuRozszerzonego.DaneProducentaZapisane, UPOSFP950FVFlagiStatusuRozszerzonego.NumerUnikatowyZapisany, UPOSFP950FVFlagiStatusuRozszerzonego.DrukarkaWTrybieFiskalnym, UPOSFP950FVFlagiStatusuRozszerzonego.TabelaStawekVATZapisana, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.PamiecFiskalnaPrawiePelna, UPOSFP950FVFlagiStatusuRozszerzonego.PamiecFiskalnaPelna };
            statusy[2] = new UPOSFP950FVFlagiStatusuRozszerzonego[] { UPOSFP950FVFlagiStatusuRozszerzonego.TrybFiskalny, UPOSFP950FVFlagiStatusuRozszerzonego.DrukarkaZajeta, UPOSFP950FVFlagiStatusuRozszerzonego.BladZegaraCzasuRzeczywistego, UPOSFP950FVFlagiStatusuRozszerzonego.SkasowanaPamiecFiskalna, UPOSFP950FVFlagiStatusuRozszerzonego.DokumentNiefiskalnyWTrakcieDruku, UPOSFP950FVFlagiStatusuRozszerzonego.NaglowekSklepuZdefiniowany, UPOSFP950FVFlagiStatusuRozszerzonego.RaportOkresowyWTrakcieDruku, UPOSFP950FVFlagiStatusuRozszerzonego.BuforDrukarkiNiePusty };
            // Bits 0 and 7 of byte 3 carry no condition, so Pusty keeps the six flags at bits 1 to
            // 6.
            statusy[3] = new UPOSFP950FVFlagiStatusuRozszerzonego[] { UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.PamiecFiskalnaPodlaczona, UPOSFP950FVFlagiStatusuRozszerzonego.ZworaSerwisantaAktywna, UPOSFP950FVFlagiStatusuRozszerzonego.WyswietlaczPodlaczony, UPOSFP950FVFlagiStatusuRozszerzonego.WyswietlaczAlfanumeryczny, UPOSFP950FVFlagiStatusuRozszerzonego.ProtokolXonXoffWybrany, UPOSFP950FVFlagiStatusuRozszerzonego.SiecZasilajacaObecna, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty };
            statusy[4] = new UPOSFP950FVFlagiStatusuRozszerzonego[] { UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.SygnalOtwarciaSzuflady, UPOSFP950FVFlagiStatusuRozszerzonego.DrukarkaOnline, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.PokrywaDrukarkiZamknieta, UPOSFP950FVFlagiStatusuRozszerzonego.PrzyciskWysuwuPapieruPrzycisniety, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty };
            // Byte 5 reports three conditions, at bits 3, 5 and 6; PrzegrzanaGlowica is 1UL << 36
            // and sits at statusy[5][6].
            statusy[5] = new UPOSFP950FVFlagiStatusuRozszerzonego[] { UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.BladObcinacza, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.BladFirmware, UPOSFP950FVFlagiStatusuRozszerzonego.PrzegrzanaGlowica, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty };
            statusy[6] = new UPOSFP950FVFlagiStatusuRozszerzonego[] { UPOSFP950FVFlagiStatusuRozszerzonego.BliskoKoncaPapieruKopii, UPOSFP950FVFlagiStatusuRozszerzonego.BliskoKoncaPapieruParagonu, UPOSFP950FVFlagiStatusuRozszerzonego.KoniecPapieruKopii, UPOSFP950FVFlagiStatusuRozszerzonego.KoniecPapieruOryginalu, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.PapierWyjsciowyStacjiDokumentowObecny, UPOSFP950FVFlagiStatusuRozszerzonego.PapierWejsciowyStacjiDokumentowObecny, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty };
            // Only bits 0 and 1 of byte 7 carry a condition, the two document-station states at
            // 1UL << 43 and 1UL << 44; the remaining six positions map to Pusty.
            statusy[7] = new UPOSFP950FVFlagiStatusuRozszerzonego[] { UPOSFP950FVFlagiStatusuRozszerzonego.StacjaDokumentowNieWybrana, UPOSFP950FVFlagiStatusuRozszerzonego.NieMoznaRozpoczacWydrukuNaStacjiDokumentow, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty, UPOSFP950FVFlagiStatusuRozszerzonego.Pusty };
        }
    }
}
