/*
 * Wizard controller that owns the window, the business logic and the current step; assigning Ekran
 * swaps the step shown. It starts on the opening step.
 */
using System;
using System.IO;
using DfManager;
using Welvaza.Fiskalizacja.Wspolne;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
	public class KreatorKonfiguracjiController
	{
		private readonly KreatorKonfiguracjiView kreatorKonfiguracji;
		private AbstrakcyjnyEkranKreatora ekran;
		private readonly LogikaBiznesowa logikaBiznesowa;
		/// <summary>
		/// Resolves to the Sterowniki subfolder of the application's base directory.
		/// </summary>
		private static readonly string katalogSterownikow = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sterowniki");

		public KreatorKonfiguracjiView KreatorKonfiguracji
		{
			get
			{
				return kreatorKonfiguracji;
			}
		}

		public AbstrakcyjnyEkranKreatora Ekran
		{
			get
			{
				return ekran;
			}
			set
			{
				UstawEkran(value);
			}
		}

		/// <summary>
		/// Keeps the step for the Ekran getter and swaps the window's panel to it.
		/// </summary>
		private void UstawEkran(AbstrakcyjnyEkranKreatora ekran)
		{
			this.ekran = ekran;
			kreatorKonfiguracji.PanelEkranu = ekran.PanelEkranu;
		}

		public LogikaBiznesowa LogikaBiznesowa
		{
			get
			{
				return logikaBiznesowa;
			}
		}

		public KreatorKonfiguracjiController(LogikaBiznesowa logikaBiznesowa)
		{
			this.logikaBiznesowa = logikaBiznesowa;
			// The view must exist before Ekran is set, because setting it writes the step's panel
			// into this view.
			kreatorKonfiguracji = new KreatorKonfiguracjiView(this);
			Ekran = new EkranStartowyController(this);
		}
	}
}
