/*
 * Registers a Windows service named "SentimentAnalysis", the same name SentimentAnalysisService
 * sets, to run under the LocalService account and start automatically; the RunInstaller attribute
 * lets installer tools find this class.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TweetGrabberService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller SentimentAnalysis;
        private IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Both installers are added to Installers, so one install run registers the process
        /// account and the service entry.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.SentimentAnalysis = new ServiceInstaller();

            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;

            // 
            // SentimentAnalysis
            // 
            this.SentimentAnalysis.ServiceName = "SentimentAnalysis";
            this.SentimentAnalysis.StartType = ServiceStartMode.Automatic;

            // projectInstaller
            this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.SentimentAnalysis });
        }
    }
}
