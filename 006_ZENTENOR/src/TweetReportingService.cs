/*
 * Produces a per-customer HTML report through one lazily created shared instance. Init stores the
 * configuration and initializes the shared DBAccess, so it must run before Report. Report has
 * DBAccess write the customer's XML to a temp file and transforms it with the given XSLT
 * stylesheet into a temp HTML file. It then stores that HTML in the database, deletes both temp
 * files and returns the HTML text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Xsl;

namespace ZENTENOR
{
    /// <summary>
    /// Singleton for generation of overview.
    /// </summary>
    public class TweetReportingService
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static TweetReportingService m_Instance = null;
        private ConfigReader m_Cfg = null;
        private DBAccess m_DBA = null;

        private TweetReportingService()
        {
            log4net.Config.XmlConfigurator.Configure();
        }

        public static TweetReportingService Instance
        {
            get
            {
                // The instance is created on first access and reused afterwards.
                if (m_Instance == null)
                {
                    m_Instance = new TweetReportingService();
                }
                return m_Instance;
            }
        }

        public void Init(ConfigReader cfg)
        {
            m_Cfg = cfg;

            m_DBA = DBAccess.Instance;
            // m_DBA stays null until this runs, so Report depends on Init.
            m_DBA.Init(m_Cfg.Database);

            logger.Info("Connection to database successfully established!");
        }

        public string Report(DBCustomer c, string xslt_report)
        {
            string xslt_html = string.Empty;
            // A GUID-based name gives each call its own pair of temp files, e.g.
            // "<temp><guid>.xml" and "<temp><guid>.html".
            string temp_file = Path.GetTempPath() + Guid.NewGuid();
            string xslt_data = String.Format("{0}.xml", temp_file); 
            string xslt_result = String.Format("{0}.html", temp_file);
            
            m_DBA.GetXmlData(c, xslt_data);

            // Passing true enables stylesheet debugging.
            XslCompiledTransform myXslTrans = new XslCompiledTransform(true);
            myXslTrans.Load(xslt_report);
            myXslTrans.Transform(xslt_data, xslt_result);
            
            #region html reading
            StreamReader fs = new StreamReader(xslt_result);
            xslt_html = fs.ReadToEnd();
            fs.Close();
            #endregion

            #region report saving
            // The HTML is read a second time, as raw bytes for storage, while the text read above
            // is what gets returned.
            byte[] html_bytes = File.ReadAllBytes(xslt_result);
            m_DBA.SaveReport(c, html_bytes);
            #endregion

            File.Delete(xslt_data);
            File.Delete(xslt_result);

            return xslt_html;
        }

        private void LogError(string msg)
        {
            logger.Error("=== ERROR ==============================");
            logger.Error(msg);
            logger.Error("========================================");
        }
    }
}
