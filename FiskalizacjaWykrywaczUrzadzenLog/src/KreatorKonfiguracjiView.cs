using System.Drawing;
using System.Windows.Forms;
using Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa;

namespace DfManager
{
	/// <summary>
	/// Okno kreatora konfiguracji urządzeń fiskalnych. Pokazuje panel bieżącego ekranu, który
	/// ustawia KreatorKonfiguracjiController.
	/// </summary>
	public class KreatorKonfiguracjiView : Form
	{
		private readonly KreatorKonfiguracjiController kontroler;
		private Control panelEkranu;

		public KreatorKonfiguracjiView(KreatorKonfiguracjiController kontroler)
		{
			this.kontroler = kontroler;
			Text = "Kreator konfiguracji urządzeń fiskalnych";
			ClientSize = new Size(760, 460);
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
		}

		/// <summary>
		/// Poprzedni panel jest tylko zdejmowany, nie zwalniany: wątki jego kontrolera mogą jeszcze
		/// wołać na nim Invoke.
		/// </summary>
		public Control PanelEkranu
		{
			get { return panelEkranu; }
			set
			{
				if (panelEkranu != null)
					Controls.Remove(panelEkranu);
				panelEkranu = value;
				panelEkranu.Dock = DockStyle.Fill;
				Controls.Add(panelEkranu);
			}
		}
	}
}
