using System;
using System.Collections.Generic;
using System.Linq;

namespace Welvaza.Fiskalizacja.SterownikiUF.UPOS
{
	/// <summary>
	/// Zawiera dane o statusie dokonania zleconej operacji UPOS.
	/// </summary>
	public class UPOSStatus
	{
		/// <summary>
		/// Reprezentuje flagi statusu UPOS.
		/// </summary>
		[Flags]
		public enum FlagiStatusuUPOS : int
		{
			Pusty                  = 0,
			OtwartaSzuflada        = (1 << 0),
			OnLine                 = (1 << 1),
			CzekaNaOdzyskanieOnLine= (1 << 2),
			BliskoKoncaPapieruKopii    = (1 << 3),
			BliskoKoncaPapieruParagonu = (1 << 4),
			KoniecPapieruKopii         = (1 << 5),
			KoniecPapieruParagonu      = (1 << 6)
		}

		readonly byte status;
		readonly byte kodBledu;
		readonly FlagiStatusuUPOS flagiStatusu;

		/// <summary>
		/// Pobiera wartość pola STATUS.
		/// </summary>
		public byte Status
		{
			get { return this.status; }
		}

		/// <summary>
		/// Pobiera wartość pola ERRORCODE statusu UPOS.
		/// </summary>
		public byte KodBledu
		{
			get { return this.kodBledu; }
		}

		/// <summary>
		/// Pobiera tekstowy opis pola ERRORCODE statusu UPOS.
		/// </summary>
		public string KodBleduString
		{
			get { return KodyBledowUPOS.ZwrocBladZKodu(kodBledu); }
		}

		public FlagiStatusuUPOS FlagiStatusu
		{
			get { return this.flagiStatusu; }
		}

		/// <summary>
		/// Tworzy wystąpienie klasy <see cref="UPOSStatus"/>.
		/// </summary>
		/// <param name="status">Wartość pola STATUS.</param>
		/// <param name="kodBledu">Wartość pola ERRORCODE.</param>
		public UPOSStatus(byte status, byte kodBledu)
		{
			this.status = status;
			this.flagiStatusu = ZwrocFlagiStatusu(status);
			this.kodBledu = kodBledu;
		}

		/// <summary>
		/// Zwraca flagi statusu odpowiadające wartości pola STATUS.
		/// </summary>
		/// <param name="status">Wartość pola STATUS.</param>
		FlagiStatusuUPOS ZwrocFlagiStatusu(byte status)
		{
			FlagiStatusuUPOS flagi = FlagiStatusuUPOS.Pusty;

			// Bit 0x10 selects how the low bits are read. When it is set, 0x04 means drawer open,
			// 0x08 means online and 0x20 means waiting to come back online. When it is clear, 0x01
			// to 0x08 are the paper sensors. For example, 0x18 gives OnLine, while 0x08 gives
			// KoniecPapieruParagonu.
			if (MaskaPasuje(status, 16))
			{
				if (MaskaPasuje(status, 4))
				{
					flagi |= FlagiStatusuUPOS.OtwartaSzuflada;
				}

				if (MaskaPasuje(status, 8))
				{
					flagi |= FlagiStatusuUPOS.OnLine;
				}

				if (MaskaPasuje(status, 32))
				{
					flagi |= FlagiStatusuUPOS.CzekaNaOdzyskanieOnLine;
				}
			}
			else
			{
				// Bit 0x20 is not examined in this branch.
				if (MaskaPasuje(status, 1))
				{
					flagi |= FlagiStatusuUPOS.BliskoKoncaPapieruKopii;
				}

				if (MaskaPasuje(status, 2))
				{
					flagi |= FlagiStatusuUPOS.BliskoKoncaPapieruParagonu;
				}

				if (MaskaPasuje(status, 4))
				{
					flagi |= FlagiStatusuUPOS.KoniecPapieruKopii;
				}

				if (MaskaPasuje(status, 8))
				{
					flagi |= FlagiStatusuUPOS.KoniecPapieruParagonu;
				}
			}

			return flagi;
		}

		static bool MaskaPasuje(byte bajt, byte maska)
		{
			if (maska == 0)
				return bajt == 0;

			return (bajt & maska) == maska;
		}

		/// <summary>
		/// Pobiera flagę wyznaczającą, czy na drukarce można wykonać operację fiskalną.
		/// </summary>
		public bool CzyMoznaFiskalizowac
		{
			get { return SprawdzCzyMoznaFiskalizowac(); }
		}

		public bool FlagaStatusuUPOSUstawiona(FlagiStatusuUPOS flagi)
		{
			return flagi == 0 ? flagiStatusu == 0 : (flagiStatusu & flagi) == flagi;
		}

		/// <summary>
		/// Only the online flag decides here. It can be set only when bit 0x10 of STATUS is
		/// present.
		/// </summary>
		bool SprawdzCzyMoznaFiskalizowac()
		{
			return FlagaStatusuUPOSUstawiona(FlagiStatusuUPOS.OnLine);
		}

		/// <summary>
		/// Zwraca tekstowy opis statusu.
		/// </summary>
		public override string ToString()
		{
			List<string> wykrytePola = new List<string>();

			foreach (FlagiStatusuUPOS flaga in Enum.GetValues(typeof(FlagiStatusuUPOS)))
			{
				if (FlagaStatusuUPOSUstawiona(flaga))
					wykrytePola.Add(Enum.GetName(typeof(FlagiStatusuUPOS), flaga));
			}

			string flagi = String.Join(" | ", wykrytePola.ToArray());

			// The error code is shown as two uppercase hex digits; for example, 10 prints as "0A".
			return String.Format("Błąd: {0:X2}; {1}", this.kodBledu, flagi);
		}
	}
}
