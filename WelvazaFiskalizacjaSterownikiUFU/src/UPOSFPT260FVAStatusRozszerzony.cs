/*
 * Wraps the 8 extended-status bytes from the printer and answers flag queries by mapping each enum
 * value to a fixed byte index and bit. The driver builds it from bytes 4 to 11 of a 12-byte reply,
 * then asks CzyFlagaUstawiona for paper-end, busy or open-receipt flags. CzyMoznaFiskalizowac
 * combines four of these flags into a yes-or-no answer for starting a sale.
 */
namespace Welvaza.Fiskalizacja.SterownikiUF.UPOS {
	#region Using directives

	using System;
	using System.Reflection;

	using log4net;

	#endregion

	/// <summary>
	/// Status rozszerzony dla sterownika UPOS FP-T260FVA. Na podstawie opisu statusu z poradnika projektowania z punktu widzenia Host'a.
	/// </summary>
	public class UPOSFPT260FVAStatusRozszerzony {
		/// <summary>
		/// The numeric values only name the flags and are never used as masks. The switch in
		/// CzyFlagaUstawiona translates each one, so KoniecPapieruKopii (0x11) tests byte 2, bit 1,
		/// which is mask 0x02.
		/// </summary>
		public enum UPOSFPT260FVAFlagaStatusuRozszerzonego : byte {
			BrakRozkazuKodreszt = 0x01,
			ParagonPodsumowany = 0x02,
			BrakZamknieciaTransakcji = 0x04,
			BrakZamknieciaWydrukuBiletu = 0x06,
			PrzetwarzanieRozkazuLubProceduraStartowaWTrakcie = 0x09,
			KoniecPapieruParagonu = 0x10,
			KoniecPapieruKopii = 0x11,
			BrakPapieruParagonu = 0x12,
			BrakPapieruKopii = 0x13,
			KoniecPraceDrukarki = 0x14,
			BrakKoniecPraceDrukarki = 0x15,
			PamiecFiskalnaSpelnionoWarunkiOstrzegawczeZbliza = 0x16,
			ParagonZawieraBledy = 0x17,
			ZapelnionePamiecFiskalna = 0x18,
			BlednyNip = 0x19,
			KlasteryAktywneNiePrzypisanoKasjeraDoWydrukuBiletu = 0x1A,
			BrakKasjeraKlaster = 0x1B,
			PrzekroczonaMaxIloscKsiazkWydrukojudzetu = 0x1C,
			BoxLubPivotOrazJednostkiEwidencjiObrotuNieSaWlaczone = 0x1D,
			JednostkaEwidencjiObrotuNiezarejestrowana = 0x1E,
			ModulFiskalnyNiezarejestrowany = 0x1F,
			ModulFiskalnyNieaktywnyBrakInicjalizacjiParakontrolna = 0x20,
			BrakBufora = 0x21,
			OtwartyParagon = 0x22,
			StanBlokadyModulu = 0x23,
			JednostkaEwidencjiObrotuRcUznalaModulZaSkradziony = 0x24,
			JestKomunikatDlaRc = 0x25,
			ZajetostJednostkiEwidencjiObrotu = 0x26,
			OczekiwanieWydrukBiletu = 0x27,
			KoniecPameciAkceptacjaPodzespolN3CzyN4 = 0x28,
			Stale0 = 0x29,
			Stale1 = 0x2A,
			MechanizmTnacyDrukarkiZablokowany = 0x2B,
			BladMechanizmuTnacego = 0x2C,
			BledyWewnetrzneDrukarki = 0x2D,
			SprawdzStatusDrukarki = 0x2E,
			KrytycznyBladPamieciFiskalnej = 0x2F,
			BladZapisuDoPamieciFiskalnej = 0x30,
			BladParakontrolny = 0x31,
			BladFormatuDanychLubPrzekroczenieLimitu = 0x32,
			BladWykonaniaRozkazu = 0x33,
			RozkazWykonanyPoprawnieLubPoprawnyOdczytWielkosci = 0x34,
		}

		/// <summary>
		/// Every byte except byte 3 is 0xff, so every flag mapped to bytes 0 to 2 and 4 to 6 reads
		/// as set. This includes both paper-end flags, so CzyMoznaFiskalizowac is false for this
		/// status.
		/// </summary>
		public static UPOSFPT260FVAStatusRozszerzony StatusBrakPapieru {
			get {
				var statusElements = new byte[8];

				for ( var i = 0; i < statusElements.Length; i++ ) {
					statusElements[i] = 0xff;
				}

				statusElements[3] = 0x95; // koniec papieru

				return new UPOSFPT260FVAStatusRozszerzony(statusElements);
			}
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Holds the array passed to the constructor without copying it. The driver passes a
		/// freshly built array each time.
		/// </summary>
		private readonly byte[] rawStatusElements;

		/// <summary>
		/// Anything other than exactly 8 bytes is rejected, which keeps indexes 0 to 7 valid in
		/// ToString and FlagaUstawiona.
		/// </summary>
		public UPOSFPT260FVAStatusRozszerzony(byte[] statusElements) {
			if ( statusElements.Length != 8 )
				throw new ArgumentException("Status elements powinny mieć 8 bajtów");

			rawStatusElements = statusElements;

			// The status is logged at debug level each time an instance is created, so every
			// status poll leaves a log line.
			log.DebugFormat("Komenda statusu rozszerzonego {0}", ToString());
		}

		/// <summary>
		/// Prints the eight bytes as two-digit hex values separated by spaces, which is the format
		/// the constructor logs.
		/// </summary>
		public override string ToString() {
			return String.Format("{0:x02} {1:x02} {2:x02} {3:x02} {4:x02} {5:x02} {6:x02} {7:x02}", rawStatusElements[0], rawStatusElements[1], rawStatusElements[2], rawStatusElements[3], rawStatusElements[4], rawStatusElements[5], rawStatusElements[6], rawStatusElements[7]);
		}

		/// <summary>
		/// Metoda służąca do zbadania statusu rozszerzonego na podstawie flagi, do której jest sztywno bitowo nadany bit jeden.
		/// </summary>
		/// <remarks>Ta tablica będzie rozbudowywana o poszczególne bity do momentu pełnego określenia statusu rozszerzonego</remarks>
		/// <param name="flagaStatusu">Sztywno bitowo nadany bit jeden w jednym z bajtów w określonej flagi statusu rozszerzonego</param>
		/// <returns>prawda jeśli określona flaga statusu rozszerzonego jest ustawiona</returns>
		public bool CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego flagaStatusu) {
			// Each case fixes one byte and bit. Bytes 2 to 6 are filled bit by bit from 0 to 7;
			// byte 0 uses bits 0 to 3, byte 1 only bit 0, byte 6 only bits 0 to 4, and byte 7 is
			// never tested.
			switch ( flagaStatusu ) {
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BrakRozkazuKodreszt: //0x01
					// Same test as FlagaUstawiona(0, 0), written as a direct mask.
					return (rawStatusElements[0] & 1) != 0;
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.ParagonPodsumowany://0x02
					return FlagaUstawiona(0, 1);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BrakZamknieciaTransakcji://0x04
					return FlagaUstawiona(0, 2);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BrakZamknieciaWydrukuBiletu://0x06
					return FlagaUstawiona(0, 3);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.PrzetwarzanieRozkazuLubProceduraStartowaWTrakcie://0x09
					return FlagaUstawiona(1, 0);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu://0x10
					return FlagaUstawiona(2, 0);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii: //0x11
					return FlagaUstawiona(2, 1);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BrakPapieruParagonu://0x12
					return FlagaUstawiona(2, 2);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BrakPapieruKopii://0x13
					return FlagaUstawiona(2, 3);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPraceDrukarki://0x14
					return FlagaUstawiona(2, 4);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BrakKoniecPraceDrukarki://0x15
					return FlagaUstawiona(2, 5);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.PamiecFiskalnaSpelnionoWarunkiOstrzegawczeZbliza: //0x16
					return FlagaUstawiona(2, 6);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.ParagonZawieraBledy://0x17
					return FlagaUstawiona(2, 7);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.ZapelnionePamiecFiskalna://0x18
					return FlagaUstawiona(3, 0);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BlednyNip://0x19
					return FlagaUstawiona(3, 1);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.KlasteryAktywneNiePrzypisanoKasjeraDoWydrukuBiletu://0x1a
					return FlagaUstawiona(3, 2);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BrakKasjeraKlaster://0x1b
					return FlagaUstawiona(3, 3);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.PrzekroczonaMaxIloscKsiazkWydrukojudzetu://0x1c
					return FlagaUstawiona(3, 4);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BoxLubPivotOrazJednostkiEwidencjiObrotuNieSaWlaczone://0x1d
					return FlagaUstawiona(3, 5);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.JednostkaEwidencjiObrotuNiezarejestrowana://0x1e
					return FlagaUstawiona(3, 6);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.ModulFiskalnyNiezarejestrowany://0x1f
					return FlagaUstawiona(3, 7);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.ModulFiskalnyNieaktywnyBrakInicjalizacjiParakontrolna://0x20
					return FlagaUstawiona(4, 0);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BrakBufora://0x21
					return FlagaUstawiona(4, 1);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.OtwartyParagon://0x22
					return FlagaUstawiona(4, 2);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.StanBlokadyModulu://0x23
					return FlagaUstawiona(4, 3);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.JednostkaEwidencjiObrotuRcUznalaModulZaSkradziony://0x24
					return FlagaUstawiona(4, 4);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.JestKomunikatDlaRc://0x25
					return FlagaUstawiona(4, 5);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.ZajetostJednostkiEwidencjiObrotu://0x26
					return FlagaUstawiona(4, 6);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.OczekiwanieWydrukBiletu://0x27
					return FlagaUstawiona(4, 7);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPameciAkceptacjaPodzespolN3CzyN4://0x28
					return FlagaUstawiona(5, 0);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.Stale0://0x29
					return FlagaUstawiona(5, 1);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.Stale1://0x2a
					return FlagaUstawiona(5, 2);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.MechanizmTnacyDrukarkiZablokowany://0x2b
					return FlagaUstawiona(5, 3);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BladMechanizmuTnacego://0x2c
					return FlagaUstawiona(5, 4);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BledyWewnetrzneDrukarki://0x2d
					return FlagaUstawiona(5, 5);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.SprawdzStatusDrukarki://0x2e
					return FlagaUstawiona(5, 6);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.KrytycznyBladPamieciFiskalnej://0x2f
					return FlagaUstawiona(5, 7);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BladZapisuDoPamieciFiskalnej://0x30
					return FlagaUstawiona(6, 0);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BladParakontrolny://0x31
					return FlagaUstawiona(6, 1);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BladFormatuDanychLubPrzekroczenieLimitu://0x32
					return FlagaUstawiona(6, 2);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.BladWykonaniaRozkazu://0x33
					return FlagaUstawiona(6, 3);
				case UPOSFPT260FVAFlagaStatusuRozszerzonego.RozkazWykonanyPoprawnieLubPoprawnyOdczytWielkosci://0x34
					return FlagaUstawiona(6, 4);
				// Reached only when a byte value is cast to the enum without matching any member,
				// in which case the flag reads as not set.
				default:
					return false;
			}
		}

		/// <summary>
		/// Masks one bit of one byte. For example, byte 2 = 0x03 with bit 1 gives 0x03 &amp; 0x02 =
		/// 0x02, so the flag is set.
		/// </summary>
		private bool FlagaUstawiona(int bajt, Int32 bit) {
			return (rawStatusElements[bajt] & (1 << bit)) != 0;
		}

		/// <summary>
		/// Only four flags block a sale: paper end on the original, paper end on the copy, busy,
		/// and the NIP flag. An open receipt alone does not block one, so RozpocznijFiskalizacje
		/// cancels an open receipt only when one of these four flags is also set.
		/// </summary>
		public bool CzyMoznaFiskalizowac {
			get {
				return !CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) //brak papieru oryginału
				       && !CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)  //brak papieru kopii
				       && !CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.PrzetwarzanieRozkazuLubProceduraStartowaWTrakcie) //procedura automatyczna (start sterownika) lub przetwarzanie ostatniego rozkazu w trakcie
				       && !CzyFlagaUstawiona(UPOSFPT260FVAFlagaStatusuRozszerzonego.BlednyNip);//blad danych - sprawdzic czy adresem ip gada strzałem
			}
		}
	}
}
