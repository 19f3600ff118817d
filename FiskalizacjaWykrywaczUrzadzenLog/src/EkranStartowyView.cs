/*
 * First wizard screen: two radio buttons with automatic preselected, and the choice exposed
 * through TypInstalacji. The Dalej and Anuluj buttons only raise events for a subscriber to act
 * on.
 */
using System;
using System.Windows.Forms;

namespace DfManager
{
	/// <summary>
	/// Ekran startowy kreatora: wybór instalacji automatycznej albo ręcznej.
	/// </summary>
	public class EkranStartowyView : EkranKreatoraView
	{
		public enum TypInstalacjiEnum
		{
			Automatyczna,
			Reczna
		}

		public event EventHandler OnDalej;
		public event EventHandler OnAnuluj;

		private readonly RadioButton automatyczna;

		public TypInstalacjiEnum TypInstalacji
		{
			// Both radio buttons sit in the same content panel, so they are mutually exclusive.
			// Anything other than automatic is reported as Reczna.
			get { return automatyczna.Checked ? TypInstalacjiEnum.Automatyczna : TypInstalacjiEnum.Reczna; }
		}

		public EkranStartowyView() : base("Konfiguracja urządzeń fiskalnych")
		{
			DodajDoTresci(new Label { Text = "Kreator zapisze ustawienia drukarek fiskalnych dla serwera fiskalizacji (plik sfisk.conf). Wybierz sposób instalacji:", Height = 50 });
			automatyczna = DodajDoTresci(new RadioButton { Name = "automatyczna", Text = "Automatyczna - wyszukanie urządzeń na wszystkich portach szeregowych", Checked = true, Height = 30 });
			DodajDoTresci(new RadioButton { Name = "reczna", Text = "Ręczna - wybór sterownika i ustawień portu", Height = 30 });
			// Added first, so Anuluj stands at the right edge, with Dalej to its left.
			DodajPrzycisk("anuluj", "Anuluj", (s, e) => OnAnuluj?.Invoke(this, e));
			DodajPrzycisk("dalej", "Dalej >", (s, e) => OnDalej?.Invoke(this, e));
		}
	}
}
