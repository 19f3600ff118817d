/*
 * Opening wizard step: Dalej goes to automatic detection or to manual setup depending on the
 * chosen install type, and Anuluj exits the application straight away.
 */
using DfManager;
using System;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
	public class EkranStartowyController : AbstrakcyjnyEkranKreatora
	{
		private readonly EkranStartowyView ekranStartowyView;

		public override Control PanelEkranu
		{
			get
			{
				return ekranStartowyView;
			}
		}

		public EkranStartowyController(KreatorKonfiguracjiController kontrolerKonfiguracji) : base(kontrolerKonfiguracji)
		{
			ekranStartowyView = new EkranStartowyView();
			ekranStartowyView.OnDalej += ekranStartowyView_OnDalej;
			ekranStartowyView.OnAnuluj += ekranStartowyView_OnAnuluj;
		}

		private void ekranStartowyView_OnAnuluj(object sender, EventArgs e)
		{
			Application.Exit();
		}

		private void ekranStartowyView_OnDalej(object sender, EventArgs e)
		{
			// Any value other than Automatyczna leads to manual setup.
			if (ekranStartowyView.TypInstalacji == EkranStartowyView.TypInstalacjiEnum.Automatyczna)
			{
				kontrolerKonfiguracji.Ekran = new EkranInstalacjiAutomatycznejController(kontrolerKonfiguracji);
			}
			else
			{
				kontrolerKonfiguracji.Ekran = new EkranInstalacjiRecznejController(kontrolerKonfiguracji);
			}
		}
	}
}
