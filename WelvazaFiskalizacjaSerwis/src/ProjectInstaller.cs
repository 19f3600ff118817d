/*
 * Installer found by the installation tools through RunInstaller(true). After the service is
 * installed, it adds a firewall exception for the executing assembly. After uninstall, it removes
 * that exception using the same assembly path.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.Reflection;
using Common;

namespace Welvaza.Fiskalizacja.Serwis
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            // The assembly location is the key that removal uses later, so both handlers must
            // resolve the same path.
            FirewallManager.DodajWyjatekZapory(Assembly.GetExecutingAssembly().Location, "ZenleZa Subiekt Sprint Serwer drukarek fiskalnych");
        }

        private void serviceInstaller1_AfterUninstall(object sender, InstallEventArgs e)
        {
            FirewallManager.UsunWyjatekZapory(Assembly.GetExecutingAssembly().Location);
        }
    }
}
