/*
 * Screen shown after automatic device detection. It displays the shared device list and moves the
 * wizard on by replacing kontrolerKonfiguracji.Ekran with a new controller for the chosen step:
 * manual search, another automatic search, the start screen, or the automatic summary. Cancel
 * closes the application without saving. Nothing here clears the device list, so devices found
 * earlier stay in it when the user goes back or searches again.
 */
using System;
using Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
    public class ZakonczenieInstalacjiAutomatycznejController : AbstrakcyjnyEkranKreatora
    {
        private readonly DfManager.ZakonczenieInstalacjiAutomatycznejView ekran;
        public ZakonczenieInstalacjiAutomatycznejController(KreatorKonfiguracjiController kontroler)
            : base(kontroler)
        {
            ekran = new DfManager.ZakonczenieInstalacjiAutomatycznejView();
            ekran.AnulujClick += new EventHandler<EventArgs>(ekran_AnulujClick);
            ekran.DalejClick += new EventHandler<EventArgs>(ekran_DalejClick);
            ekran.WsteczClick += new EventHandler<EventArgs>(ekran_WsteczClick);
            ekran.WyszukajPonownieClick += new EventHandler<EventArgs>(ekran_WyszukajPonownieClick);
            ekran.WyszukajRecznieClick += new EventHandler<EventArgs>(ekran_WyszukajRecznieClick);
            // Gives the view the same list instance held by the settings, so it shows the devices
            // found so far.
            ekran.ListaUrzadzen = kontrolerKonfiguracji.LogikaBiznesowa.UstawieniaSerweraFiskalizacji.UstawieniaUrzadzen;

        }

        void ekran_WyszukajRecznieClick(object sender, EventArgs e)
        {
            kontrolerKonfiguracji.Ekran = new EkranInstalacjiRecznejController(kontrolerKonfiguracji);
        }

        void ekran_WyszukajPonownieClick(object sender, EventArgs e)
        {
            // Starts a fresh automatic-detection screen; devices already in the shared list stay
            // there.
            kontrolerKonfiguracji.Ekran = new EkranInstalacjiAutomatycznejController(kontrolerKonfiguracji);
        }

        void ekran_WsteczClick(object sender, EventArgs e)
        {
            kontrolerKonfiguracji.Ekran = new EkranStartowyController(kontrolerKonfiguracji);
        }

        void ekran_DalejClick(object sender, EventArgs e)
        {
            // Moves to the summary screen, where the configuration can be saved.
            kontrolerKonfiguracji.Ekran = new PodsumowanieInstalacjiAutomatycznejController(kontrolerKonfiguracji);
        }

        void ekran_AnulujClick(object sender, EventArgs e)
        {
            // Closes the application without writing the configuration file.
            System.Windows.Forms.Application.Exit();
        }

        public override System.Windows.Forms.Control PanelEkranu
        {
            get { return ekran; }
        }
    }
}
