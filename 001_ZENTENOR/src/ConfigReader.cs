/*
 * Keeps one shared set of Twitter and database settings for the program. Load reads them from an
 * XML file and remembers that file's path. Save builds one XML string from each settings object's
 * own GetXMLConfig output, parses it and writes it back to that remembered path, so Load has to
 * run first for Save to know its target. Both methods log their progress through log4net, and any
 * exception is logged via LogError and then rethrown to the caller.
 */
using System;
using System.Xml;

// log4Net
using log4net;
using log4net.Config;

namespace ZENTENOR
{
    /// <summary>
    /// Settings live in two replaceable objects, m_TwitterCfg and m_DatabaseCfg, which start as
    /// default-constructed instances until Load or a property setter replaces them.
    /// </summary>
    public class ConfigReader
    {
        #region Variablen ---------------------

        /// <summary>
        /// "Instance" for the Singelton-Pattern
        /// </summary>
        static private ConfigReader m_Instance = null;

        /// <summary>
        /// The Logger for the ConfigReader
        /// </summary>
        static private readonly ILog logger = LogManager.GetLogger(typeof(ConfigReader));

        /// <summary>
        /// The configuration file
        /// </summary>
        private string m_Cfg = string.Empty;

        /// <summary>
        /// Database-Configuration
        /// </summary>
        private Configuration.Database m_DatabaseCfg = new Configuration.Database();

        /// <summary>
        /// Twitter-Configuration
        /// </summary>
        private Configuration.Twitter m_TwitterCfg = new Configuration.Twitter();

        #endregion

        #region Konstruktoren -----------------

        /// <summary>
        /// Constructor.
        /// Hidden because of Singelton-Pattern.
        /// </summary>
        private ConfigReader()
        {
            // Sets up log4net from the application configuration once, when the single instance is
            // first created, so the log calls in Load and Save have a configured logger.
            XmlConfigurator.Configure();
        }

        #endregion

        #region Properties --------------------

        /// <summary>
        /// "Instance" for the Singelton-Pattern
        /// </summary>
        static public ConfigReader Instance
        {
            get
            {
                // The instance is created on the first read of this property and every later read
                // returns that same object, so all callers share one set of settings.
                if (m_Instance == null)
                {
                    m_Instance = new ConfigReader();
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Twitter-Configuration
        /// </summary>
        public Configuration.Twitter Twitter
        {
            get { return m_TwitterCfg; }
            // Replaces the whole Twitter object, and a later Save writes whatever object is
            // assigned here.
            set { m_TwitterCfg = value; }
        }

        /// <summary>
        /// Database-Configuration
        /// </summary>
        public Configuration.Database Database
        {
            get { return m_DatabaseCfg; }
            // Replaces the whole database object, and a later Save writes whatever object is
            // assigned here.
            set { m_DatabaseCfg = value; }
        }

        #endregion

        #region Methoden ----------------------

        /// <summary>
        /// A method to save the current configuration to the loaded configuration file.
        /// </summary>
        public void Save()
        {
            try
            {
                logger.Info("Updating configuration settings...");
                logger.Info("----------");

                // Parsing the built string into an XmlDocument before saving means a malformed
                // fragment throws here, before doc.Save, and the file on disk is left untouched.
                string strConfig = GetXMLConfig();
                XmlDocument doc = new XmlDocument();
                doc.InnerXml = strConfig;
                // Overwrites the file whose path the most recent Load stored.
                doc.Save(this.m_Cfg);

                logger.Info(String.Format("Settings successfully saved to \"{0}\".", this.m_Cfg));
            }
            catch (Exception ex)
            {
                String message = String.Format("{0}\nStacktrace: {1}", ex.Message, ex.StackTrace);
                this.LogError(message);
                // A bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }
        }

        /// <summary>
        /// A method to load an existing configuration for a Twitter account.
        /// </summary>
        /// <param name="cfg">The path to the XML-configuration file</param>
        public void Load(string cfg)
        {
            // The path is stored before the try, so it is kept even if reading the file then
            // fails, and a later Save targets it.
            this.m_Cfg = cfg;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external resources referenced by the document, such as a DTD,
                // are not fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(this.m_Cfg);

                // Twitter-Konfiguration ermitteln.
                logger.Info("Reading Twitter settings...");
                logger.Info("----------");

                // The absolute XPath selects Twitter nodes under the root configuration element,
                // and the break means only the first match is used. If nothing matches,
                // m_TwitterCfg keeps its earlier value.
                foreach (XmlNode node in xmlDoc.DocumentElement.SelectNodes(String.Format(@"/{0}/{1}",
                                                                                          Constants.XML_CONFIGURATION,
                                                                                          Constants.XML_CONFIGURATION_TWITTER)))
                {
                    // Werte aus dem Knoten ziehen.
                    string accessToken = node.SelectSingleNode(Constants.XML_TWITTER_ACCESSTOKEN).InnerText;
                    // If a child element is missing, SelectSingleNode returns null and reading
                    // InnerText throws, which the catch logs and rethrows.
                    string accessTokenSecret = node.SelectSingleNode(Constants.XML_TWITTER_ACCESSTOKENSECRET).InnerText;
                    string consumerKey = node.SelectSingleNode(Constants.XML_TWITTER_CONSUMERKEY).InnerText;
                    string consumerSecret = node.SelectSingleNode(Constants.XML_TWITTER_CONSUMERSECRET).InnerText;
                    string accountName = node.SelectSingleNode(Constants.XML_TWITTER_ACCOUNTNAME).InnerText;
                    string pwd = node.SelectSingleNode(Constants.XML_TWITTER_PASSWORD).InnerText;

                    // Objekt erzeugen ...
                    this.m_TwitterCfg = new Configuration.Twitter(accessToken, accessTokenSecret, consumerKey, consumerSecret, accountName, pwd);

                    logger.Info("Twitter settings successfully loaded.");
                    break;
                }
                logger.Info("----------");

                // Datenbank-Konfiguration ermitteln.
                logger.Info("Reading database settings...");
                logger.Info("----------");

                // Works like the Twitter block. Only the first database node is read, and with no
                // match m_DatabaseCfg is left unchanged.
                foreach (XmlNode node in xmlDoc.DocumentElement.SelectNodes(String.Format(@"/{0}/{1}",
                                                                                          Constants.XML_CONFIGURATION,
                                                                                          Constants.XML_CONFIGURATION_DATABASE)))
                {
                    // Werte aus dem Knoten ziehen.
                    string server = node.SelectSingleNode(Constants.XML_DATABASE_DBSERVER).InnerText;
                    string database = node.SelectSingleNode(Constants.XML_DATABASE_DBNAME).InnerText;
                    string username = node.SelectSingleNode(Constants.XML_DATABASE_USERNAME).InnerText;
                    string pwd = node.SelectSingleNode(Constants.XML_DATABASE_PASSWORD).InnerText;

                    // Objekt erzeugen ...
                    this.m_DatabaseCfg = new Configuration.Database(server, database, username, pwd);

                    logger.Info("Database settings successfully loaded.");
                    break;
                }
                logger.Info("----------");
            }
            catch (Exception ex)
            {
                String message = String.Format("{0}\nStacktrace: {1}", ex.Message, ex.StackTrace);
                this.LogError(message);
                throw;
            }
        }

        #region Helferfunktionen

        /// <summary>
        /// This method returns the whole configuration as valid XML.
        /// </summary>
        /// <returns>The XML-representation of the configuration</returns>
        private string GetXMLConfig()
        {
            string result = String.Empty;

            // Writes the header, opens the root element, appends the Twitter fragment and then the
            // database fragment, and closes the root at the end. This produces the root-and-child
            // shape that Load's XPath queries expect.
            result += String.Format("{0}\n", Constants.XML_HEADER);
            result += String.Format("<{0}>\n", Constants.XML_CONFIGURATION);

            result += this.m_TwitterCfg.GetXMLConfig();
            result += this.m_DatabaseCfg.GetXMLConfig();

            result += String.Format("</{0}>\n", Constants.XML_CONFIGURATION);

            return result;
        }

        /// <summary>
        /// Helper function for error display.
        /// </summary>
        /// <param name="msg">Message to display</param>
        private void LogError(string msg)
        {
            // Frames each message between separator lines so that multi-line messages with stack
            // traces stand out in the log.
            logger.Error("=== ERROR ==============================");
            logger.Error(msg);
            logger.Error("========================================");
        }

        #endregion

        #endregion
    }
}
