/*
 * Manual configuration step: the user edits one device's settings in the view, can test them
 * against the device, and moves on to the summary. A new device starts from empty factories and is
 * added to the business-logic settings on Dalej. An existing device is edited in place. While the
 * user has not typed a device name, choosing a driver fills in a unique name derived from that
 * driver.
 */
using DfManager;
using Welvaza.Fiskalizacja.KomponentyGraficzne;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Wspolne.Polaczenia;
using Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
	public class EkranInstalacjiRecznejController : AbstrakcyjnyEkranKreatora
	{
		private EkranInstalacjiRecznejView ekranInstalacjiRecznej;
		private UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzenia;
		private bool czyNoweUrzadzenie;
		/// <summary>
		/// Set once the user edits the name; from then on a driver change no longer overwrites it.
		/// </summary>
		private bool uzytkownikWpisalNazweUrzadzenia;

		public EkranInstalacjiRecznejController(KreatorKonfiguracjiController kontrolerKonfiguracji)
			: base(kontrolerKonfiguracji)
		{
			Inicjalizuj(ZwrocUstawieniaUrzadzeniaNowego());
			czyNoweUrzadzenie = true;
		}

		public EkranInstalacjiRecznejController(KreatorKonfiguracjiController kontrolerKonfiguracji, UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzenia)
			: base(kontrolerKonfiguracji)
		{
			Inicjalizuj(ustawieniaUrzadzenia);
			czyNoweUrzadzenie = false;
		}

		private void Inicjalizuj(UstawieniaUrzadzeniaFiskalnego ustawieniaUrzadzenia)
		{
			// These are static, so every editor built after this point uses this wizard's business
			// logic for the port and driver lists.
			UstawieniaEdytorow.DostawcaListyPortowSzeregowych = kontrolerKonfiguracji.LogikaBiznesowa;
			UstawieniaEdytorow.DostawcaNazwSterownikow = kontrolerKonfiguracji.LogikaBiznesowa;
			this.ustawieniaUrzadzenia = ustawieniaUrzadzenia;
			ekranInstalacjiRecznej = new EkranInstalacjiRecznejView();
			ekranInstalacjiRecznej.UstawieniaUrzadzeniaFiskalnego = ustawieniaUrzadzenia;
			ekranInstalacjiRecznej.AnulujClick += ekranInstalacjiRecznej_AnulujClick;
			ekranInstalacjiRecznej.WsteczClick += ekranInstalacjiRecznej_WsteczClick;
			ekranInstalacjiRecznej.TestClick += ekranInstalacjiRecznej_TestClick;
			ekranInstalacjiRecznej.DalejClick += ekranInstalacjiRecznej_DalejClick;
			ekranInstalacjiRecznej.NazwaSterownikaChanged += ekranInstalacjiRecznej_NazwaSterownikaChanged;
			ekranInstalacjiRecznej.NazwaUrzadzeniaChanged += ekranInstalacjiRecznej_NazwaUrzadzeniaChanged;
		}

		private void ekranInstalacjiRecznej_NazwaUrzadzeniaChanged(object sender, EventArgs e)
		{
			uzytkownikWpisalNazweUrzadzenia = true;
		}

		private void ekranInstalacjiRecznej_NazwaSterownikaChanged(object sender, EventArgs e)
		{
			if (!uzytkownikWpisalNazweUrzadzenia)
			{
				// Reverse lookup: the factory stores the driver type name, and the display name is
				// the first dictionary key with that value, or an empty string if none matches.
				string nazwaTypuSterownika = ((DynamicznaFabrykaSterownikowFiskalizacji) ustawieniaUrzadzenia.FabrykaSterownikow).NazwaSterownika;
				string nazwaSterownika = ZwrocNazweSterownikaNaPodstawieTypu(nazwaTypuSterownika);
				ustawieniaUrzadzenia.NazwaUrzadzenia = kontrolerKonfiguracji.LogikaBiznesowa.ZwrocUnikalnaNazwe(nazwaSterownika);
			}
		}

		private string ZwrocNazweSterownikaNaPodstawieTypu(string nazwaTypuSterownika)
		{
			foreach (KeyValuePair<string, string> para in kontrolerKonfiguracji.LogikaBiznesowa.SlownikNazwSterownikow)
			{
				if (para.Value == nazwaTypuSterownika)
				{
					return para.Key;
				}
			}
			return string.Empty;
		}

		private UstawieniaUrzadzeniaFiskalnego ZwrocUstawieniaUrzadzeniaNowego()
		{
			return new UstawieniaUrzadzeniaFiskalnego
			{
				FabrykaPolaczenia = new FabrykaPolaczeniaPortuSzeregowego(),
				FabrykaSterownikow = new DynamicznaFabrykaSterownikowFiskalizacji(),
				CzyDomyslna = true
			};
		}

		/// <summary>
		/// Only a new device is added; an edited one is already in the settings. A rejected name
		/// shows a message and keeps the user on this step.
		/// </summary>
		private void ekranInstalacjiRecznej_DalejClick(object sender, EventArgs e)
		{
			try
			{
				if (czyNoweUrzadzenie)
				{
					kontrolerKonfiguracji.LogikaBiznesowa.DodajUstawieniaUrzadzenia(ustawieniaUrzadzenia);
				}
				kontrolerKonfiguracji.Ekran = new PodsumowanieInstalacjiRecznejController(kontrolerKonfiguracji);
			}
			catch (NiepoprawnaNazwaUrzadzeniaException)
			{
				MessageBox.Show(
					"Wprowadzona nazwa urządzenia fiskalnego jest niepoprawna.",
					"Niepoprawna nazwa",
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
			}
		}

		private void ekranInstalacjiRecznej_TestClick(object sender, EventArgs e)
		{
			Testuj(ustawieniaUrzadzenia);
		}

		private void ekranInstalacjiRecznej_AnulujClick(object sender, EventArgs e)
		{
			if (MessageBox.Show(
				"Czy na pewno chcesz zakończyć pracę wykrywacza?",
				"Koniec?",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question) == DialogResult.Yes)
			{
				Application.Exit();
			}
		}

		private void ekranInstalacjiRecznej_WsteczClick(object sender, EventArgs e)
		{
			kontrolerKonfiguracji.Ekran = new EkranStartowyController(kontrolerKonfiguracji);
		}

		/// <summary>
		/// The port from the connection factory is disposed after the test. Any exception while
		/// connecting or testing gets the same "configured incorrectly" message as a failed test.
		/// </summary>
		private void Testuj(UstawieniaUrzadzeniaFiskalnego ustawienia)
		{
			try
			{
				using (SerialPort port = ustawienia.FabrykaPolaczenia.ZwrocPolaczenie())
				{
					if (ustawienia.FabrykaSterownikow.ZwrocSterownikFiskalizacji(port).TestujPolaczenie())
					{
						MessageBox.Show(
							string.Format("Urządzenie \"{0}\" zostało skonfigurowane poprawnie", ustawienia.NazwaUrzadzenia),
							"Konfiguracja poprawna",
							MessageBoxButtons.OK,
							MessageBoxIcon.Asterisk);
					}
					else
					{
						MessageBox.Show(
							string.Format("Urządzenie \"{0}\" zostało skonfigurowane niepoprawnie", ustawienia.NazwaUrzadzenia),
							"Konfiguracja niepoprawna",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(
					string.Format("Urządzenie \"{0}\" zostało skonfigurowane niepoprawnie", ustawienia.NazwaUrzadzenia),
					"Konfiguracja niepoprawna",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
			}
		}

		public override Control PanelEkranu
		{
			get { return ekranInstalacjiRecznej; }
		}
	}
}
