/*
 * Shows devices through PokazUrzadzenia and offers saving and finishing. The view writes nothing
 * itself: it raises ZapiszPlik and leaves the saving to the subscriber.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;

namespace DfManager
{
	/// <summary>
	/// Podsumowanie instalacji automatycznej: lista urządzeń, zapis pliku ustawień i wyjście.
	/// </summary>
	public class PodsumowanieInstalacjiAutomatycznejView : EkranKreatoraView
	{
		public event EventHandler<EventArgs> ZakonczClick;
		public event EventHandler<EventArgs> ZapiszPlik;

		private readonly ListView lista;
		private readonly Label stan;

		public List<UstawieniaUrzadzeniaFiskalnego> ListaUrzadzen
		{
			set { PokazUrzadzenia(lista, value); }
		}

		public PodsumowanieInstalacjiAutomatycznejView() : base("Podsumowanie")
		{
			DodajDoTresci(new Label { Text = "Urządzenia, które zostaną zapisane w pliku ustawień serwera fiskalizacji:", Height = 30 });
			lista = TworzListeUrzadzen();
			stan = DodajDoTresci(new Label { Name = "stan", Height = 30 });
			DodajPrzycisk("zakoncz", "Zakończ", (s, e) => ZakonczClick?.Invoke(this, e));
			// The status text is set once the event returns, whether or not a handler is attached.
			// An exception from a handler skips it.
			DodajPrzycisk("zapisz", "Zapisz", (s, e) => { ZapiszPlik?.Invoke(this, e); stan.Text = "Ustawienia zapisano."; });
		}
	}
}
