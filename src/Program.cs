using System.ServiceProcess;

namespace LormeDor.ScoreboardWinService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Runs the service under the service control manager; started from a console it will
            // not run as a normal program.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new ScoreboardService() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
