/*
 * Registers the service with Windows when an installer tool runs this assembly, which finds this
 * class through RunInstaller(true). The process runs under LocalSystem, and the service starts
 * automatically with a delay after boot.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace LormeDor.ScoreboardWinService
{
    [RunInstaller(true)]
    public class ScoreboardServiceInstaller : Installer
    {
        private readonly ServiceProcessInstaller _processInstaller;
        private readonly ServiceInstaller _serviceInstaller;

        public ScoreboardServiceInstaller()
        {
            InitializeComponent();

            _serviceInstaller = new ServiceInstaller();
            _processInstaller = new ServiceProcessInstaller();

            _processInstaller.Account = ServiceAccount.LocalSystem;

            _serviceInstaller.StartType = ServiceStartMode.Automatic;
            _serviceInstaller.ServiceName = "ScoreBoard Service";
            _serviceInstaller.DisplayName = "ScoreBoard Service";
            _serviceInstaller.Description = "Служба для управления табло IT-LINE";
            _serviceInstaller.DelayedAutoStart = true;
            // The service is only created if both installers are added here. The process installer
            // carries the account, and the service installer carries the name, description and
            // start mode.
            Installers.Add(_processInstaller);
            Installers.Add(_serviceInstaller);
        }

        #region Required by Designer

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
