/*
 * Windows service shell. Starting it creates a ServerHost, which opens the HTTP server in its own
 * constructor, and stopping it disposes that host.
 */
using System.ComponentModel;
using System.ServiceProcess;

namespace LormeDor.ScoreboardWinService
{
    public class ScoreboardService : ServiceBase
    {
        private ServerHost _server;
        private IContainer components = null;

        public ScoreboardService()
        {
            InitializeComponent();
            ServiceName = "ScoreboardService";
            CanStop = true;
            CanPauseAndContinue = false;
        }

        /// <summary>
        /// ServerHost logs startup failures instead of throwing them, so the service reports itself
        /// started even when the server did not open.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _server = new ServerHost();
        }

        protected override void OnStop()
        {
            _server?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            CanShutdown = true;
            ServiceName = "ScoreboardService";
        }
    }
}
