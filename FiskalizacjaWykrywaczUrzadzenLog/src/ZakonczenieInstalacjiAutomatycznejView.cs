/*
 * Shows the outcome of a search: the found devices, or a hint when there are none. Five buttons
 * forward their clicks as events, so the subscriber decides which screen comes next.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;

namespace DfManager
{
	/// <summary>
	/// Ekran po zakończeniu wyszukiwania: znalezione urządzenia i wybór dalszej drogi.
	/// </summary>
	public class ZakonczenieInstalacjiAutomatycznejView : EkranKreatoraView
	{
		public event EventHandler<EventArgs> AnulujClick;
		public event EventHandler<EventArgs> DalejClick;
		public event EventHandler<EventArgs> WsteczClick;
		public event EventHandler<EventArgs> WyszukajPonownieClick;
		public event EventHandler<EventArgs> WyszukajRecznieClick;

		private readonly Label opis;
		private readonly ListView lista;

		public List<UstawieniaUrzadzeniaFiskalnego> ListaUrzadzen
		{
			set
			{
				// For example, an empty list shows the hint about searching again or configuring
				// manually. A list of two devices shows the header and two rows.
				opis.Text = value.Count > 0 ? "Znalezione urządzenia:" : "Nie znaleziono żadnego urządzenia. Można wyszukać ponownie albo skonfigurować urządzenie ręcznie.";
				PokazUrzadzenia(lista, value);
			}
		}

		public ZakonczenieInstalacjiAutomatycznejView() : base("Wyszukiwanie zakończone")
		{
			opis = DodajDoTresci(new Label { Height = 36 });
			lista = TworzListeUrzadzen();
			// Buttons flow right to left: Anuluj ends up rightmost and Wyszukaj ponownie leftmost.
			DodajPrzycisk("anuluj", "Anuluj", (s, e) => AnulujClick?.Invoke(this, e));
			DodajPrzycisk("dalej", "Dalej >", (s, e) => DalejClick?.Invoke(this, e));
			DodajPrzycisk("wstecz", "< Wstecz", (s, e) => WsteczClick?.Invoke(this, e));
			DodajPrzycisk("wyszukajRecznie", "Konfiguruj ręcznie", (s, e) => WyszukajRecznieClick?.Invoke(this, e));
			DodajPrzycisk("wyszukajPonownie", "Wyszukaj ponownie", (s, e) => WyszukajPonownieClick?.Invoke(this, e));
		}
	}
}
