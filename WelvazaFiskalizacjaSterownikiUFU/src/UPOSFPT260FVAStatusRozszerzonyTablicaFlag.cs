/*
 * Turns the 8-byte extended status read from a fiscal printer into one 64-bit flag set and answers
 * questions about it. The static constructor builds a lookup table once, indexed by byte and bit.
 * Each instance constructor walks its input through that table, OR-ing in the flag of every set
 * bit, and stores the result, which nothing changes afterwards. CzyFlagaUstawiona is the one test
 * used by both the fiscalization check and ToString, so both follow its rule that a query for no
 * flags matches only an empty status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welvaza.Fiskalizacja.SterownikiUF.UPOS
{
	/// <summary>
	/// Reprezentuje Status Rozszerzony UPOS dla drukarek ToledoFiscal
	/// </summary>
	public class UPOSFPT260FVAStatusRozszerzony
	{
		/// <summary>
		/// Flagi statusu rozszerzonego.
		/// </summary>
		[Flags]
		public enum UPOSFPT260FVAFlagaStatusuRozszerzonego : ulong
		{ 
			/// <summary>
			/// Pusty also fills the lookup table for bits that carry no meaning; OR-ing it into a
			/// result changes nothing.
			/// </summary>
			Pusty = 0,
			NaglowekSklepuWydrukowany = 1 << 0,
			OtwartyOkresSprzedazy	= 1 << 1,
			OtwartyParagon			= 1 << 2,
			ParagonPodsumowany		= 1 << 3,
			OtwartyKwitZwrotu		= 1 << 4,
			PodsumowanyKwitZwrotu	= 1 << 5,
			DaneSprzetoweWPamieciFiskalnej	= 1 << 6,
			DaneProducentaWPamieciFiskalnej	= 1 << 7,
			NumerUnikatowyWPamieciFiskalnej	= 1 << 8,
			DrukarkaWTrybieFiskalnym		= 1 << 9,
			TabelaVatWPamieciFiskalnej		= 1 << 10,
			PamiecFiskalnaPrawiePelna		= 1 << 11,
			PamiecFiskalnaPelna				= 1 << 12,
			TrybFiskalny					= 1 << 13,
			PrzetwarzanieRozkazuLubProceduraStartowaWTrakcie = 1 << 14,
			BladZegaraRTC					= 1 << 15,
			SkasowanaPamiecFiskalnaRAM		= 1 << 16,
			RaportDrukowanyZAplikacjiWTrakcie = 1 << 17,
			NaglowekSklepuZdefiniowany		= 1 << 18,
			PrzetwarzanieRaportuOkresowegoWTrakcie = 1 << 19,
			BuforDanychWejsciowychDrukarkiParagonowPelny = 1 << 20,
			/// <summary>
			/// From here on the shift is done on a ulong, because an int shift count is taken
			/// modulo 32, so an int 1 &lt;&lt; 32 would give 1 and collide with
			/// NaglowekSklepuWydrukowany.
			/// </summary>
			PamiecFiskalnaPodlaczona		= (ulong)1 << 21,
			ZworaSerwisantaAktywna			= (ulong)1 << 22,
			WyswietlaczPodlaczony			= (ulong)1 << 23,
			WyswietlaczAlfanumeryczny		= (ulong)1 << 24,
			ProtokolXON_XOFF				= (ulong)1 << 25,
			SiecZasilajacaObecna			= (ulong)1 << 26,
			SygnalOtwarciaSzuflady			= (ulong)1 << 27,
			DrukarkaOnline					= (ulong)1 << 28,
			OtwartaPokrywaDrukarki			= (ulong)1 << 29,
			BladObcinaczaPapieru			= (ulong)1 << 30,
			BladKrytyczny					= (ulong)1 << 31,
			BliskoKoncaPapieruKopii			= (ulong)1 << 32,
			BliskoKoncaPapieruParagonu		= (ulong)1 << 33,
			KoniecPapieruKopii				= (ulong)1 << 34,
			KoniecPapieruParagonu			= (ulong)1 << 35,
		}

		/// <summary>
		/// Both the number of status bytes decoded and the number of rows in statusy; input shorter
		/// than this throws IndexOutOfRangeException while decoding, and extra bytes are ignored.
		/// </summary>
		const int LICZBA_BAJTOW_STATUSU = 8;
		const int LICZBA_BITOW = 8;

		/// <summary>
		/// Decoded result, assigned once in the constructor; no member changes it afterwards.
		/// </summary>
		UPOSFPT260FVAFlagaStatusuRozszerzonego flagi;
		/// <summary>
		/// Row is the index of the status byte, column is the bit number with 0 as the least
		/// significant bit, and each cell is the flag that bit sets, or Pusty.
		/// </summary>
		static readonly UPOSFPT260FVAFlagaStatusuRozszerzonego[][] statusy;

		/// <summary>
		/// Pobiera flagę wyznaczającą, czy na drukarce można wykonać operację fiskalną.
		/// </summary>
		public bool CzyMoznaFiskalizowac
		{
			get { return SprawdzCzyMoznaFiskalizowac(); }
		}

		/// <summary>
		/// Requires both PamiecFiskalnaPodlaczona and WyswietlaczPodlaczony and none of the seven
		/// other listed flags; the near-end-of-paper flags do not block. Example: all bytes zero
		/// except byte 3 = 0x0A (bits 1 and 3) give exactly the two required flags, so the result
		/// is true.
		/// </summary>
		bool SprawdzCzyMoznaFiskalizowac()
		{
			return CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.ZworaSerwisantaAktywna) == false
				&& CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.BladZegaraRTC) == false
				&& CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.PamiecFiskalnaPodlaczona) == true
				&& CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.WyswietlaczPodlaczony) == true
				&& CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.OtwartaPokrywaDrukarki) == false
				&& CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.BladObcinaczaPapieru) == false
				&& CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.BladKrytyczny) == false
				&& CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii) == false
				&& CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) == false
				;
		}

		/// <summary>
		/// Runs once before the type is first used, so every instance reads the same table.
		/// </summary>
		static UPOSFPT260FVAStatusRozszerzony()
		{
			statusy = new UPOSFPT260FVAFlagaStatusuRozszerzonego[LICZBA_BAJTOW_STATUSU][];
			statusy[0] = new[]{
				UPOSFPT260FVAFlagaStatusuRozszerzonego.NaglowekSklepuWydrukowany,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.OtwartyOkresSprzedazy,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.OtwartyParagon,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.ParagonPodsumowany,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.OtwartyKwitZwrotu,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.PodsumowanyKwitZwrotu,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
			};
			statusy[1] = new[]{
				UPOSFPT260FVAFlagaStatusuRozszerzonego.DaneSprzetoweWPamieciFiskalnej,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.DaneProducentaWPamieciFiskalnej,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.NumerUnikatowyWPamieciFiskalnej,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.DrukarkaWTrybieFiskalnym,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.TabelaVatWPamieciFiskalnej,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.PamiecFiskalnaPrawiePelna,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.PamiecFiskalnaPelna,
			};
			statusy[2] = new[]{
				UPOSFPT260FVAFlagaStatusuRozszerzonego.TrybFiskalny,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.PrzetwarzanieRozkazuLubProceduraStartowaWTrakcie,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.BladZegaraRTC,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.SkasowanaPamiecFiskalnaRAM,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.RaportDrukowanyZAplikacjiWTrakcie,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.NaglowekSklepuZdefiniowany,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.PrzetwarzanieRaportuOkresowegoWTrakcie,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.BuforDanychWejsciowychDrukarkiParagonowPelny,
			};
			statusy[3] = new[]{
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.PamiecFiskalnaPodlaczona,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.ZworaSerwisantaAktywna,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.WyswietlaczPodlaczony,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.WyswietlaczAlfanumeryczny,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.ProtokolXON_XOFF,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.SiecZasilajacaObecna,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
			};
			statusy[4] = new[]{
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.SygnalOtwarciaSzuflady,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.DrukarkaOnline,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.OtwartaPokrywaDrukarki,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
			};
			statusy[5] = new[]{
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.BladObcinaczaPapieru,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.BladKrytyczny,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
			};
			statusy[6] = new[]{
				UPOSFPT260FVAFlagaStatusuRozszerzonego.BliskoKoncaPapieruKopii,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.BliskoKoncaPapieruParagonu,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
				UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty,
			};
			// Left at default values, which are all Pusty, so bits in the last status byte add no
			// flags.
			statusy[7] = new UPOSFPT260FVAFlagaStatusuRozszerzonego[LICZBA_BITOW];
		}

		/// <summary>
		/// Odkoduje status rozszerzony z danej tablicy.
		/// </summary>
		/// <param name="bajtyStatusu">Tablica bajtow statusu rozszerzonego. Musi miec 8 bajtow.</param>
		public UPOSFPT260FVAStatusRozszerzony(byte[] bajtyStatusu)
		{
			// A null array fails here with NullReferenceException as soon as the decoder reads its
			// first byte.
			flagi = OdkodujFlagi(bajtyStatusu);
		}

		/// <summary>
		/// Tests every bit of every byte and ORs in the mapped flag. Example: byte 0 = 0x05 sets
		/// bits 0 and 2, giving NaglowekSklepuWydrukowany | OtwartyParagon; a set bit 3 of that
		/// byte maps to Pusty and is dropped.
		/// </summary>
		UPOSFPT260FVAFlagaStatusuRozszerzonego OdkodujFlagi(byte[] bajtyStatusu)
		{
			UPOSFPT260FVAFlagaStatusuRozszerzonego wynik = UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty;

			for (int i = 0; i < LICZBA_BAJTOW_STATUSU; i++)
			{
				byte maska = 1;

				for (int j = 0; j < LICZBA_BITOW; j++)
				{
					if (MaskaPasuje(bajtyStatusu[i], maska))
						wynik |= statusy[i][j];

					// After bit 7 the byte shift wraps the mask to 0, but the loop ends before
					// that value is used.
					maska <<= 1;
				}
			}

			return wynik;
		}

		static bool MaskaPasuje(byte bajt, byte maska)
		{
			// A zero mask means the byte must be empty; OdkodujFlagi never passes zero, since its
			// mask runs from 1 to 128.
			if (maska == 0)
				return bajt == 0;

			return (bajt & maska) == maska;
		}

		/// <summary>
		/// Sprawdza, czy dana flaga statusu rozszerzonego jest ustawiona.
		/// </summary>
		/// <param name="flaga">Flaga statusu rozszerzonego.</param>
		/// <returns>Zwraca <see langword="true"/>, gdy dana flaga jest ustawiona.</returns>
		public bool CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego flaga)
		{
			// A query for Pusty is true only when no flag at all is set, whereas the AND test
			// below would be true for any status.
			if (flaga == 0)
				return flagi == UPOSFPT260FVAFlagaStatusuRozszerzonego.Pusty;

			// For a combined query every one of its bits must be present, not just one of them.
			return (flagi & flaga) == flaga;
		}

		/// <summary>
		/// Przedstawia status rozszerzony w postaci tekstowej.
		/// </summary>
		/// <returns>Zwraca opis statusu rozszerzonego.</returns>
		public override string ToString()
		{
			List<string> wykrytePola = new List<string>();

			// Enum.GetValues returns the values sorted by unsigned magnitude, so names come out in
			// bit order, and Pusty appears only for an empty status.
			foreach (UPOSFPT260FVAFlagaStatusuRozszerzonego flaga in Enum.GetValues(typeof(
				UPOSFPT260FVAFlagaStatusuRozszerzonego)))
			{
				if (CzyFlagaUstawiona(flaga))
					wykrytePola.Add(Enum.GetName(
						typeof(UPOSFPT260FVAFlagaStatusuRozszerzonego), flaga));
			}

			// Example: a status with OtwartyParagon and DrukarkaOnline gives "OtwartyParagon |
			// DrukarkaOnline", and an empty status gives "Pusty".
			return String.Join(" | ", wykrytePola.ToArray());
		}

		/// <summary>
		/// Exposes the raw decoded flags for callers that want to test bits themselves rather than
		/// one flag at a time.
		/// </summary>
		public UPOSFPT260FVAFlagaStatusuRozszerzonego Flagi
		{
			get { return this.flagi; }
		}
	}
}
