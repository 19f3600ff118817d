/*
 * Final screen of the automatic installation. It shows the device list held in LogikaBiznesowa,
 * writes the configuration when the view raises ZapiszPlik, and closes the application when the
 * view raises ZakonczClick. Closing does not save, so the configuration file changes only after a
 * ZapiszPlik event.
 */
using System;
using System.Windows.Forms;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
    public class PodsumowanieInstalacjiAutomatycznejController : AbstrakcyjnyEkranKreatora
    {
        private DfManager.PodsumowanieInstalacjiAutomatycznejView ekran;
	    public PodsumowanieInstalacjiAutomatycznejController(KreatorKonfiguracjiController kontroler) : base (kontroler)
        {
	        ekran = new DfManager.PodsumowanieInstalacjiAutomatycznejView();
            // The view gets the same list instance the settings hold, not a copy.
            ekran.ListaUrzadzen = kontroler.LogikaBiznesowa.UstawieniaSerweraFiskalizacji.UstawieniaUrzadzen;
	        ekran.ZakonczClick += new EventHandler<EventArgs>(ekran_ZakonczClick);
	        ekran.ZapiszPlik += new EventHandler<EventArgs>(ekran_ZapiszPlik);
        }

        void ekran_ZapiszPlik(object sender, EventArgs e)
        {
            kontrolerKonfiguracji.LogikaBiznesowa.Zapisz();
        }

        /// <summary>
        /// Exits without saving; anything not written through ZapiszPlik is lost.
        /// </summary>
        void ekran_ZakonczClick(object sender, EventArgs e)
        {
            Application.Exit();
        }

        public override System.Windows.Forms.Control PanelEkranu
        {
            get { return ekran; }
        }
    }

  
}
