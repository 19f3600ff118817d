/*
 * Edits one device's settings object in place. Assigning UstawieniaUrzadzeniaFiskalnego fills the
 * driver combo, name box and property grid. After that, each user edit is written straight back
 * into that same object before the matching event is raised. The wypelnianie flag marks changes
 * made by the view itself, so the handlers skip them. The property must be assigned before the
 * user touches any control, because the handlers dereference the stored settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Welvaza.Fiskalizacja.KomponentyGraficzne;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Wspolne.Polaczenia;
using Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera;

namespace DfManager
{
	/// <summary>
	/// Ekran instalacji ręcznej: edytuje jedne ustawienia urządzenia - sterownik (z listy
	/// UstawieniaEdytorow.DostawcaNazwSterownikow), nazwę i ustawienia portu szeregowego w edytorze
	/// właściwości (konwertery z atrybutów FabrykaPolaczeniaPortuSzeregowego).
	/// </summary>
	public class EkranInstalacjiRecznejView : EkranKreatoraView
	{
		public event EventHandler AnulujClick;
		public event EventHandler WsteczClick;
		public event EventHandler TestClick;
		public event EventHandler DalejClick;
		public event EventHandler NazwaSterownikaChanged;
		public event EventHandler NazwaUrzadzeniaChanged;

		/// <summary>
		/// Maps display name to driver type name: the keys fill the combo box, and the values are
		/// matched against the factory's driver name to pick an entry.
		/// </summary>
		private readonly IDictionary<string, string> sterowniki = UstawieniaEdytorow.DostawcaNazwSterownikow.SlownikNazwSterownikow;
		private readonly ComboBox sterownik;
		private readonly TextBox nazwa;
		private readonly PropertyGrid ustawieniaPortu;
		private UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzeniaFiskalnego;
		/// <summary>
		/// Zmiany pól robione przez sam widok nie są zmianami użytkownika i nie wywołują zdarzeń.
		/// </summary>
		private bool wypelnianie;

		public UstawieniaUrzadzeniaFiskalnego UstawieniaUrzadzeniaFiskalnego
		{
			get { return ustawieniaUrzadzeniaFiskalnego; }
			// The value's FabrykaSterownikow must be a DynamicznaFabrykaSterownikowFiskalizacji or
			// the cast throws. If several keys map to the same type name, the last one enumerated
			// stays selected.
			set
			{
				ustawieniaUrzadzeniaFiskalnego = value;
				wypelnianie = true;
				string nazwaTypu = ((DynamicznaFabrykaSterownikowFiskalizacji)value.FabrykaSterownikow).NazwaSterownika;
				// Clearing first means a driver missing from the map leaves nothing selected,
				// instead of keeping the previous device's driver.
				sterownik.SelectedIndex = -1;
				foreach (KeyValuePair<string, string> para in sterowniki)
					if (para.Value == nazwaTypu)
						sterownik.SelectedItem = para.Key;
				nazwa.Text = value.NazwaUrzadzenia;
				// The grid edits the connection factory object itself, so property changes land
				// directly in these settings.
				ustawieniaPortu.SelectedObject = value.FabrykaPolaczenia;
				wypelnianie = false;
			}
		}

		public EkranInstalacjiRecznejView() : base("Instalacja ręczna")
		{
			DodajDoTresci(new Label { Text = "Sterownik:", Height = 20 });
			sterownik = DodajDoTresci(new ComboBox { Name = "sterownik", DropDownStyle = ComboBoxStyle.DropDownList });
			foreach (string nazwaSterownika in sterowniki.Keys)
				sterownik.Items.Add(nazwaSterownika);
			DodajDoTresci(new Label { Text = "Nazwa urządzenia:", Height = 24, TextAlign = System.Drawing.ContentAlignment.BottomLeft });
			nazwa = DodajDoTresci(new TextBox { Name = "nazwa" });
			DodajDoTresci(new Label { Text = "Ustawienia portu szeregowego:", Height = 24, TextAlign = System.Drawing.ContentAlignment.BottomLeft });
			ustawieniaPortu = DodajDoTresci(new PropertyGrid { Name = "ustawieniaPortu", ToolbarVisible = false, HelpVisible = false, PropertySort = PropertySort.Alphabetical });
			// Overrides the Top dock set by DodajDoTresci, so the grid takes whatever height is
			// left below the earlier controls.
			ustawieniaPortu.Dock = DockStyle.Fill;
			sterownik.SelectedIndexChanged += sterownik_SelectedIndexChanged;
			nazwa.TextChanged += nazwa_TextChanged;
			// Copies the port name edited in the grid into NazwaPortuSzeregowego after every
			// property change, not only changes to the name. The connection factory must be a
			// FabrykaPolaczeniaPortuSzeregowego.
			ustawieniaPortu.PropertyValueChanged += (s, e) => ustawieniaUrzadzeniaFiskalnego.NazwaPortuSzeregowego = ((FabrykaPolaczeniaPortuSzeregowego)ustawieniaUrzadzeniaFiskalnego.FabrykaPolaczenia).NazwaPortu;
			// Buttons flow right to left, so Anuluj ends up rightmost and Wstecz leftmost.
			DodajPrzycisk("anuluj", "Anuluj", (s, e) => AnulujClick?.Invoke(this, e));
			DodajPrzycisk("dalej", "Dalej >", (s, e) => DalejClick?.Invoke(this, e));
			DodajPrzycisk("test", "Test", (s, e) => TestClick?.Invoke(this, e));
			DodajPrzycisk("wstecz", "< Wstecz", (s, e) => WsteczClick?.Invoke(this, e));
		}

		/// <summary>
		/// Kontroler może na zmianę sterownika nadać urządzeniu nazwę, więc pole nazwy jest potem
		/// czytane z ustawień.
		/// </summary>
		private void sterownik_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem is null after the setter resets SelectedIndex to -1 and finds no match.
			if (wypelnianie || sterownik.SelectedItem == null)
				return;
			((DynamicznaFabrykaSterownikowFiskalizacji)ustawieniaUrzadzeniaFiskalnego.FabrykaSterownikow).NazwaSterownika = sterowniki[(string)sterownik.SelectedItem];
			// Raised after the driver name is written, so the handler already sees the new driver.
			// The name is then re-read under wypelnianie, so the refresh does not call
			// nazwa_TextChanged back.
			NazwaSterownikaChanged?.Invoke(this, e);
			wypelnianie = true;
			nazwa.Text = ustawieniaUrzadzeniaFiskalnego.NazwaUrzadzenia;
			wypelnianie = false;
		}

		private void nazwa_TextChanged(object sender, EventArgs e)
		{
			if (wypelnianie)
				return;
			// Runs on every keystroke, so the settings always hold the current text.
			ustawieniaUrzadzeniaFiskalnego.NazwaUrzadzenia = nazwa.Text;
			NazwaUrzadzeniaChanged?.Invoke(this, e);
		}
	}
}
