/*
 * Summary screen of the manual installation. It shows the shared device list and moves the wizard
 * on by setting kontrolerKonfiguracji.Ekran. Adding a device opens an empty manual-setup screen.
 * Double-clicking a device opens that screen for the selected settings object. Finishing saves the
 * configuration and then closes the application.
 */
using System;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
    public class PodsumowanieInstalacjiRecznejController:AbstrakcyjnyEkranKreatora
    {
        private readonly DfManager.PodsumowanieInstalacjiRecznejView ekran;
        public PodsumowanieInstalacjiRecznejController(KreatorKonfiguracjiController kontrolerKonfiguracji)
            : base(kontrolerKonfiguracji)
        {
            this.ekran = new DfManager.PodsumowanieInstalacjiRecznejView();
            // The view shows the live list held in LogikaBiznesowa, so devices added on other
            // screens appear here.
            ekran.ListaUrzadzen = kontrolerKonfiguracji.LogikaBiznesowa.UstawieniaSerweraFiskalizacji.UstawieniaUrzadzen;
            ekran.DodajKolejnaClick += new EventHandler<EventArgs>(ekran_DodajKolejnaClick);
            ekran.ZakonczClick += new EventHandler<EventArgs>(ekran_ZakonczClick);
            ekran.ListaUrzadzenDoubleClick += new EventHandler<DfManager.PodsumowanieInstalacjiRecznejView.ListaUrzadzenDblClickEventArgs>(ekran_ListaUrzadzenDoubleClick);
        }

        void ekran_ListaUrzadzenDoubleClick(object sender, DfManager.PodsumowanieInstalacjiRecznejView.ListaUrzadzenDblClickEventArgs e)
        {
            // Passes the selected settings object itself, so changes made on the manual screen
            // apply to the entry already in the list.
            kontrolerKonfiguracji.Ekran = new EkranInstalacjiRecznejController(this.kontrolerKonfiguracji, e.UstawieniaUrzadzenia);
        }

        void ekran_ZakonczClick(object sender, EventArgs e)
        {
           // The save runs before Application.Exit, so the file is written before the application
           // starts closing.
           kontrolerKonfiguracji.LogikaBiznesowa.Zapisz();
           System.Windows.Forms.Application.Exit();
        }

        void ekran_DodajKolejnaClick(object sender, EventArgs e)
        {
            // Opens the manual-setup screen without existing settings, to define another device.
            kontrolerKonfiguracji.Ekran = new EkranInstalacjiRecznejController(kontrolerKonfiguracji);
        }
        

        public override System.Windows.Forms.Control PanelEkranu
        {
            get { return this.ekran; }
        }
    }
}
