using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Polaczenia;
using Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera;

namespace DfManager
{
	/// <summary>
	/// Wspólny układ ekranów kreatora: nagłówek u góry, treść pośrodku, przyciski u dołu od
	/// prawej, oraz lista urządzeń pokazywana na ekranach końcowych.
	/// </summary>
	public class EkranKreatoraView : UserControl
	{
		protected readonly Panel Tresc = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12, 4, 12, 4) };
		private readonly FlowLayoutPanel przyciski = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };

		public EkranKreatoraView(string naglowek)
		{
			// Dokowanie idzie od ostatnio dodanej kontrolki, więc treść (Fill) jest dodana pierwsza.
			Controls.Add(Tresc);
			Controls.Add(new Label { Text = naglowek, Dock = DockStyle.Top, Height = 40, Padding = new Padding(12, 12, 0, 0), Font = new Font(Font.FontFamily, 12f, FontStyle.Bold) });
			Controls.Add(przyciski);
		}

		/// <summary>
		/// Przycisk dodany wcześniej stoi bardziej z prawej.
		/// </summary>
		protected Button DodajPrzycisk(string nazwa, string tekst, EventHandler obsluga)
		{
			var przycisk = new Button { Name = nazwa, Text = tekst, AutoSize = true, MinimumSize = new Size(90, 26) };
			przycisk.Click += obsluga;
			przyciski.Controls.Add(przycisk);
			return przycisk;
		}

		/// <summary>
		/// Kontrolki treści układane kolejno od góry.
		/// </summary>
		protected T DodajDoTresci<T>(T kontrolka) where T : Control
		{
			kontrolka.Dock = DockStyle.Top;
			Tresc.Controls.Add(kontrolka);
			kontrolka.BringToFront();
			return kontrolka;
		}

		protected ListView TworzListeUrzadzen()
		{
			var lista = new ListView { Name = "listaUrzadzen", View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, Height = 220 };
			lista.Columns.Add("Nazwa urządzenia", 200);
			lista.Columns.Add("Sterownik", 180);
			lista.Columns.Add("Port", 270);
			lista.Columns.Add("Domyślne", 70);
			return DodajDoTresci(lista);
		}

		/// <summary>
		/// Sterownik pokazany pod nazwą z atrybutu, gdy jest załadowany; ustawienia urządzenia w Tag.
		/// </summary>
		protected static void PokazUrzadzenia(ListView lista, List<UstawieniaUrzadzeniaFiskalnego> urzadzenia)
		{
			IDictionary<string, string> sterowniki = ManagerSterownikow.ZwrocNazwySterownikow();
			lista.Items.Clear();
			foreach (UstawieniaUrzadzeniaFiskalnego urzadzenie in urzadzenia)
			{
				var fabrykaSterownikow = urzadzenie.FabrykaSterownikow as DynamicznaFabrykaSterownikowFiskalizacji;
				string sterownik = fabrykaSterownikow != null ? fabrykaSterownikow.NazwaSterownika : null;
				foreach (KeyValuePair<string, string> para in sterowniki)
					if (para.Value == sterownik)
						sterownik = para.Key;
				var port = urzadzenie.FabrykaPolaczenia as FabrykaPolaczeniaPortuSzeregowego;
				string opisPortu = port == null ? "" : string.Format("{0} ({1}, {2}, {3}, {4}, {5})",
					port.NazwaPortu, port.SzybkoscPolaczenia, port.Parzystosc, port.LiczbaBitow, port.BityStopu, port.Kontroler);
				lista.Items.Add(new ListViewItem(new[] { urzadzenie.NazwaUrzadzenia, sterownik, opisPortu, urzadzenie.CzyDomyslna ? "tak" : "" }) { Tag = urzadzenie });
			}
		}
	}
}
