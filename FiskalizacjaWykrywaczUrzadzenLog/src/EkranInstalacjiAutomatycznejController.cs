/*
 * Automatic detection step: when the view reports it has loaded, all device settings are cleared
 * and one thread per available COM port tries every combination of serial parameters and driver
 * until one driver confirms a connection. Found configurations go into the business-logic settings
 * and the view's list, and per-port progress is averaged into one progress value. A thread-pool
 * item joins all scan threads and then switches the wizard to the completion step. Przerwij clears
 * the shared skanowanie flag, which scan threads check before each attempt, and aborts any thread
 * still running after a one-second wait.
 */
using DfManager;
using Welvaza.Fiskalizacja.Serwer.Ustawienia;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Polaczenia;
using Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
	public class EkranInstalacjiAutomatycznejController : AbstrakcyjnyEkranKreatora
	{
		private readonly EkranInstalacjiAutomatycznejView ekranInstalacjiAutomatycznejView;
		private IDictionary<string,string> sterowniki;
		/// <summary>
		/// Per-port progress in percent, keyed by port name; guarded by lock because every scan
		/// thread writes to it.
		/// </summary>
		private Dictionary<string, int> postepy;
		/// <summary>
		/// Read by all scan threads before each attempt; setting it to false makes them stop at
		/// their next configuration.
		/// </summary>
		private bool skanowanie;
		private readonly List<Thread> watkiSkanujace = new List<Thread>();

		public EkranInstalacjiAutomatycznejController(KreatorKonfiguracjiController kontrolerKonfiguracji)
			: base(kontrolerKonfiguracji)
		{
			ekranInstalacjiAutomatycznejView = new EkranInstalacjiAutomatycznejView();
			PrzypiszZdarzenia();
		}

		private void PrzypiszZdarzenia()
		{
			ekranInstalacjiAutomatycznejView.OnEkranZaladowany += ekranInstalacjiAutomatycznejView_OnEkranZaladowany;
			ekranInstalacjiAutomatycznejView.OnDalej += ekranInstalacjiAutomatycznejView_OnDalej;
			ekranInstalacjiAutomatycznejView.OnPrzerwij += Przerwij;
		}

		private void Przerwij(object sender, EventArgs e)
		{
			// Joining the scan threads can block for a second per thread, so it runs on the thread
			// pool and not on the UI thread that raised the event.
			ThreadPool.QueueUserWorkItem(WatekPrzerywania);
		}
		
		private void WatekPrzerywania(object obj)
		{
			skanowanie = false;
			foreach (Thread watekSkanujacy in watkiSkanujace)
			{
				// Gives each thread up to one second to see the cleared flag and finish its
				// current test before it is aborted.
				if (!watekSkanujacy.Join(TimeSpan.FromSeconds(1)))
				{
					watekSkanujacy.Abort();
				}
			}
		}

		private void ekranInstalacjiAutomatycznejView_OnDalej(object sender, EventArgs e)
		{
			kontrolerKonfiguracji.Ekran = new PodsumowanieInstalacjiAutomatycznejController(kontrolerKonfiguracji);
		}

		private void ekranInstalacjiAutomatycznejView_OnEkranZaladowany(object sender, EventArgs e)
		{
			WyszukujUrzadzenia();
		}

		private void WyszukujUrzadzenia()
		{
			// Cleared first so the settings afterwards hold only devices found by this scan.
			kontrolerKonfiguracji.LogikaBiznesowa.UstawieniaSerweraFiskalizacji.UstawieniaUrzadzen.Clear();
			skanowanie = true;
			ekranInstalacjiAutomatycznejView.RozpoczetoSkanowanie();
			postepy = new Dictionary<string, int>();
			sterowniki = kontrolerKonfiguracji.LogikaBiznesowa.SlownikNazwSterownikow;
			foreach (string dostepnyPortCOM in kontrolerKonfiguracji.LogikaBiznesowa.DostepnePortyCOM)
			{
				Thread nowyWatek = new Thread(SkanujPort);
				nowyWatek.Start(dostepnyPortCOM);
				watkiSkanujace.Add(nowyWatek);
			}
			// Queued only after every thread is in watkiSkanujace, so the waiting item joins the
			// full set.
			ThreadPool.QueueUserWorkItem(CzekajNaZakonczenieSkanowania);
		}

		/// <summary>
		/// Runs on its own thread for one port and stops at the first configuration whose test
		/// succeeds, so at most one device is recorded per port.
		/// </summary>
		private void SkanujPort(object nazwaPortuObj)
		{
			try
			{
				string nazwaPortu = (string) nazwaPortuObj;
				var generatorKonfiguracjiPortu = new GeneratorKonfiguracjiPortu(nazwaPortu, sterowniki);
				int numer = 0;
				// Equals the number of items GenerujKonfiguracje yields, so
				// numer*100/liczbaKonfiguracji reaches 100 only after the last attempt.
				int liczbaKonfiguracji = generatorKonfiguracjiPortu.LiczbaKonfiguracji;
				var konfiguracje = generatorKonfiguracjiPortu.GenerujKonfiguracje();
				foreach (KonfiguracjaPortu konfiguracja in konfiguracje)
				{
					if (skanowanie)
					{
						UstawStatus(string.Format("Sprawdzanie konfiguracji {0}", konfiguracja));
						if (konfiguracja.Testuj())
						{
							ZnalezionoKonfiguracje(konfiguracja);
							AktualizujPostep(nazwaPortu, 100);
							return;
						}
						numer++;
						// Integer percentage: with 720 configurations, after 360 failed tests this
						// gives 50.
						AktualizujPostep(nazwaPortu, numer*100/liczbaKonfiguracji);
					}
					else
					{
						break;
					}
				}
				UstawStatus(string.Format("Nie znaleziono urządzenia na porcie {0}", nazwaPortu));
			}
			catch (ThreadAbortException)
			{}
		}

		private void UstawStatus(String komunikat)
		{}

		/// <summary>
		/// Averages over the ports that have reported so far: ports at 100 and 50 give 150/2 = 75.
		/// Invoke runs the view update on the UI thread and waits for it, while the lock is still
		/// held.
		/// </summary>
		private void AktualizujPostep(String nazwaPortu, int postep)
		{
			lock (postepy)
			{
				postepy[nazwaPortu] = postep;
				int suma = 0;
				foreach (int postepPortu in postepy.Values)
				{
					suma += postepPortu;
				}

				ekranInstalacjiAutomatycznejView.Invoke(new MethodInvoker(
					() => ekranInstalacjiAutomatycznejView.WartoscPostepu = suma/postepy.Count)
				);
			}
		}

		private void ZnalezionoKonfiguracje(KonfiguracjaPortu konfiguracja)
		{
			string komunikat = string.Format("Znaleziono urządzenie: {0}", konfiguracja);
			UstawStatus(komunikat);
			DodajDoListyZnalezionych(konfiguracja);
			// Settings are built from the tested port's parameters through the
			// UstawieniaUrzadzenia getter.
			kontrolerKonfiguracji.LogikaBiznesowa.DodajUstawieniaUrzadzenia(konfiguracja.UstawieniaUrzadzenia, true);
		}

		private void DodajDoListyZnalezionych(KonfiguracjaPortu konfiguracja)
		{
			ekranInstalacjiAutomatycznejView.Invoke(
				new MethodInvoker(() => ekranInstalacjiAutomatycznejView.DodajDoListyZnalezionych(konfiguracja.ToString()))
				);
		}

		/// <summary>
		/// Blocks until every scan thread ends, whether it found a device, ran out of
		/// configurations or was stopped, then moves to the completion step.
		/// </summary>
		public void CzekajNaZakonczenieSkanowania(object obj)
		{
			foreach (Thread watekSkanujacy in watkiSkanujace)
			{
				watekSkanujacy.Join();
			}
			KoniecSkanowania();
		}

		private void KoniecSkanowania()
		{
			// Changing the wizard step replaces the window's panel, so it must run on the UI
			// thread.
			ekranInstalacjiAutomatycznejView.Invoke(
				new MethodInvoker(() =>
					kontrolerKonfiguracji.Ekran = new ZakonczenieInstalacjiAutomatycznejController(kontrolerKonfiguracji))
				);
		}

		public override Control PanelEkranu
		{
			get { return ekranInstalacjiAutomatycznejView; }
		}

		/// <summary>
		/// One candidate: a configured, not yet opened SerialPort paired with a driver's display
		/// name and the type name used to create it.
		/// </summary>
		private class KonfiguracjaPortu
		{
			private readonly SerialPort port;
			private readonly string nazwaSterownika;
			private readonly string nazwaTypuSterownika;

			public SerialPort Port
			{
				get { return port; }
			}

			public string NazwaSterownika
			{
				get { return nazwaSterownika; }
			}

			public string NazwaTypuSterownika
			{
				get { return nazwaTypuSterownika; }
			}

			/// <summary>
			/// Builds a new settings object on every read, with connection and driver factories
			/// copied from this candidate.
			/// </summary>
			public UstawieniaUrzadzeniaFiskalnego UstawieniaUrzadzenia
			{
				get { return ZwrocUstawieniaUrzadzenia(); }
			}

			private UstawieniaUrzadzeniaFiskalnego ZwrocUstawieniaUrzadzenia()
			{
				return new UstawieniaUrzadzeniaFiskalnego
				{
					NazwaUrzadzenia = nazwaSterownika,
					NazwaPortuSzeregowego = port.PortName,
					FabrykaPolaczenia = TworzFabrykePolaczenia(),
					FabrykaSterownikow = TworzFabrykeSterownikow()
				};
			}

			private DynamicznaFabrykaSterownikowFiskalizacji TworzFabrykeSterownikow()
			{
				return new DynamicznaFabrykaSterownikowFiskalizacji
				{
					NazwaSterownika = nazwaTypuSterownika
				};
			}

			private FabrykaPolaczeniaPortuSzeregowego TworzFabrykePolaczenia()
			{
				var fabrykaPolaczenia = new FabrykaPolaczeniaPortuSzeregowego
				{
					NazwaPortu = port.PortName,
					BityStopu = port.StopBits,
					LiczbaBitow = port.DataBits,
					Parzystosc = port.Parity,
					SzybkoscPolaczenia = port.BaudRate,
					Kontroler = port.Handshake
				};
				// Read and write timeouts of the saved connection are set to 10, separately from
				// the 500 the scanning ports use.
				fabrykaPolaczenia.TimeoutOdczytu = fabrykaPolaczenia.TimeoutZapisu = 10;
				return fabrykaPolaczenia;
			}

			public KonfiguracjaPortu(SerialPort port, String nazwaSterownika, String nazwaTypuSterownika)
			{
				this.port = port;
				this.nazwaSterownika = nazwaSterownika;
				this.nazwaTypuSterownika = nazwaTypuSterownika;
			}

			/// <summary>
			/// Opens the port, creates the driver from its type name by reflection with the port as
			/// constructor argument, and returns its connection test. Any failure other than a
			/// thread abort counts as no device. The abort is rethrown so SkanujPort can end the
			/// thread. The port is closed in every case so the next candidate can open the same
			/// port.
			/// </summary>
			internal bool Testuj()
			{
				try
				{
					port.Open();
					var sterownikFiskalizacji =
						(ISterownikFiskalizacji) Activator.CreateInstance(Type.GetType(nazwaTypuSterownika), port);
					return sterownikFiskalizacji.TestujPolaczenie();
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					return false;
				}
				finally
				{
					if (port != null && port.IsOpen) port.Close();
				}
			}

			public override string ToString()
			{
				// Gives text such as "name na porcie COM1 (9600, None, 8, One)", used both for
				// status text and for the found-devices list.
				return string.Format("{0} na porcie {1}", nazwaSterownika, Port2String(port));
			}

			private string Port2String(SerialPort port)
			{
				return string.Format("{0} ({1}, {2}, {3}, {4})", port.PortName, port.BaudRate, port.Parity, port.DataBits,
					port.StopBits);
			}

		}

		/// <summary>
		/// Produces every combination for one port: 10 speeds × 3 parities × 1 data-bit size × 3
		/// stop-bit sizes × 4 handshakes × driver count, so 360 per driver.
		/// </summary>
		private class GeneratorKonfiguracjiPortu
		{
			private static readonly Int32[] zbiorSzybkosci = new Int32[] {9600, 115200, 57600, 38400, 28800, 19200, 14400, 4800, 2400, 1200};
			private static readonly Parity[] zbiorParzystosci = { Parity.None, Parity.Even, Parity.Odd };
			private static readonly Int32[] zbiorBitowDanych = {8};
			private static readonly StopBits[] zbiorBitowStopu = { StopBits.One, StopBits.OnePointFive, StopBits.Two };
			private static readonly Handshake[] zbiorKontroliTransmisji = { Handshake.None, Handshake.RequestToSend, Handshake.RequestToSendXOnXOff, Handshake.XOnXOff };
			private readonly String nazwaPortu;
			private readonly IDictionary<string, string> slownikSterownikow;
			private const int TIMEOUT = 500;

			public int LiczbaKonfiguracji
			{
				get
				{
					return zbiorSzybkosci.Length*zbiorParzystosci.Length*zbiorBitowDanych.Length*zbiorBitowStopu.Length*
					       slownikSterownikow.Count*zbiorKontroliTransmisji.Length;
				}
			}

			public GeneratorKonfiguracjiPortu(string nazwaPortu, IDictionary<string, string> slownikSterownikow)
			{
				this.nazwaPortu = nazwaPortu;
				this.slownikSterownikow = slownikSterownikow;
			}

			/// <summary>
			/// Lazily yields candidates with handshake varying slowest and driver fastest, so every
			/// driver is tried at a given setting before the next setting, and a SerialPort is
			/// created only when requested.
			/// </summary>
			public IEnumerable<KonfiguracjaPortu> GenerujKonfiguracje()
			{
				foreach (Handshake kontrolaTransmisji in zbiorKontroliTransmisji)
				{
					foreach (int szybkosc in zbiorSzybkosci)
					{
						foreach (Parity parzystosc in zbiorParzystosci)
						{
							foreach (StopBits bityStopu in zbiorBitowStopu)
							{
								foreach (int bityDanych in zbiorBitowDanych)
								{
									foreach (KeyValuePair<string, string> sterownik in slownikSterownikow)
									{
										var port = new SerialPort(nazwaPortu, szybkosc, parzystosc, bityDanych, bityStopu);
										port.Handshake = kontrolaTransmisji;
										port.ReadTimeout = port.WriteTimeout = TIMEOUT;
										string nazwaSterownika = sterownik.Key;
										string nazwaTypuSterownika = sterownik.Value;
										yield return new KonfiguracjaPortu(port, nazwaSterownika, nazwaTypuSterownika);
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
