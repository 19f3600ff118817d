/*
 * Base for one wizard step: holds the shared wizard controller and exposes the control the wizard
 * window shows for that step.
 */
using System.Windows.Forms;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
	public abstract class AbstrakcyjnyEkranKreatora
	{
		protected readonly KreatorKonfiguracjiController kontrolerKonfiguracji;

		public AbstrakcyjnyEkranKreatora(KreatorKonfiguracjiController kontrolerKonfiguracji)
		{
			this.kontrolerKonfiguracji = kontrolerKonfiguracji;
		}
		
		public abstract Control PanelEkranu { get; }
	}
}
