/*
 * Lists the manually configured devices and turns item activation into ListaUrzadzenDoubleClick.
 * The event carries the device's settings, taken from the item's Tag, where PokazUrzadzenia stored
 * them. The other two buttons only forward clicks as events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;

namespace DfManager
{
	/// <summary>
	/// Podsumowanie instalacji ręcznej: lista urządzeń (dwukrotne kliknięcie otwiera edycję),
	/// dodanie kolejnego urządzenia albo zakończenie z zapisem.
	/// </summary>
	public class PodsumowanieInstalacjiRecznejView : EkranKreatoraView
	{
		/// <summary>
		/// Event data for list activation: the selected device's settings, fixed at construction.
		/// </summary>
		public class ListaUrzadzenDblClickEventArgs : EventArgs
		{
			private readonly UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzenia;

			public UstawieniaUrzadzeniaFiskalnego UstawieniaUrzadzenia
			{
				get { return ustawieniaUrzadzenia; }
			}

			public ListaUrzadzenDblClickEventArgs(UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzenia)
			{
				this.ustawieniaUrzadzenia = ustawieniaUrzadzenia;
			}
		}

		public event EventHandler<EventArgs> DodajKolejnaClick;
		public event EventHandler<EventArgs> ZakonczClick;
		public event EventHandler<ListaUrzadzenDblClickEventArgs> ListaUrzadzenDoubleClick;

		private readonly ListView lista;

		/// <summary>
		/// Write-only: each assignment clears the list and rebuilds it from the given devices.
		/// </summary>
		public List<UstawieniaUrzadzeniaFiskalnego> ListaUrzadzen
		{
			set { PokazUrzadzenia(lista, value); }
		}

		public PodsumowanieInstalacjiRecznejView() : base("Podsumowanie")
		{
			DodajDoTresci(new Label { Text = "Skonfigurowane urządzenia. Dwukrotne kliknięcie urządzenia pozwala zmienić jego ustawienia; Zakończ zapisuje plik ustawień.", Height = 36 });
			lista = TworzListeUrzadzen();
			// Aktywacja elementu to dwukrotne kliknięcie (albo Enter na zaznaczonym).
			lista.ItemActivate += (s, e) =>
			{
				// TworzListeUrzadzen turns off MultiSelect, so at most one item is selected. The
				// check covers activation with nothing selected.
				if (lista.SelectedItems.Count > 0)
					ListaUrzadzenDoubleClick?.Invoke(this, new ListaUrzadzenDblClickEventArgs((UstawieniaUrzadzeniaFiskalnego)lista.SelectedItems[0].Tag));
			};
			DodajPrzycisk("zakoncz", "Zakończ", (s, e) => ZakonczClick?.Invoke(this, e));
			// Added after Zakończ, so it stands to its left.
			DodajPrzycisk("dodajKolejne", "Dodaj kolejne", (s, e) => DodajKolejnaClick?.Invoke(this, e));
		}
	}
}
