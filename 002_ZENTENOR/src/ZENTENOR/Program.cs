/*
 * Starts the process as a Windows service hosting the single SentimentAnalysisService.
 */
using System.ServiceProcess;

namespace ZENTENOR
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
			            { 
				            new SentimentAnalysisService() 
			            };
            // Blocks while the service control manager calls OnStart and OnStop.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
