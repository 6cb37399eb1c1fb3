/*
 * Holds the four settings needed to reach a database server and keeps a ready-made connection
 * string in step with them. Both constructors and every property setter call GetConnectionString,
 * which rebuilds m_ConnectionString from the current four fields, so the read-only
 * ConnectionString reflects the latest values without any extra call. GetXMLConfig writes the four
 * raw values, XML-escaped, as children of a database element whose tag names come from Constants.
 */
namespace ZENTENOR.Configuration
{
    public class Database
    {
        private string m_Server = string.Empty;
        private string m_Database = string.Empty;
        private string m_Username = string.Empty;
        private string m_Password = string.Empty;
        /// <summary>
        /// Cached output of GetConnectionString; it is written only by that method and read through
        /// ConnectionString.
        /// </summary>
        private string m_ConnectionString = string.Empty;

        public Database(string server, string database, string username, string password)
        {
            m_Server = server;
            m_Database = database;
            m_Username = username;
            m_Password = password;
            // Builds the string once here so ConnectionString is usable straight after
            // construction.
            this.GetConnectionString();
        }

        public Database()
        {
            m_Server = string.Empty;
            m_Database = string.Empty;
            m_Username = string.Empty;
            m_Password = string.Empty;
            // With all four parts empty this yields "Server=;Database=;User Id=;Password=;".
            this.GetConnectionString();
        }

        public string DBServer
        {
            get
            {
                return m_Server;
            }
            set
            {
                m_Server = value;
                // Each setter regenerates the cached string immediately, so changing one part
                // never leaves a stale ConnectionString.
                this.GetConnectionString();
            }
        }

        public string DBName
        {
            get
            {
                return m_Database;
            }
            set
            {
                m_Database = value;
                this.GetConnectionString();

            }
        }

        public string Username
        {
            get
            {
                return m_Username;
            }
            set
            {
                m_Username = value;
                this.GetConnectionString();

            }
        }

        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
                this.GetConnectionString();

            }
        }

        public string ConnectionString
        {
            get
            {
                return m_ConnectionString;
            }
        }

        /// <summary>
        /// Inserts the fields as-is in a fixed key order; for server "db1", database "sales", user
        /// "app" and password "pw" the result is "Server=db1;Database=sales;User
        /// Id=app;Password=pw;". A null field is formatted as an empty value.
        /// </summary>
        private string GetConnectionString()
        {
            this.m_ConnectionString = string.Format("Server={0};Database={1};User Id={2};Password={3};",
                                                    m_Server, m_Database, m_Username, m_Password);

            return this.m_ConnectionString;  
        }

        /// <summary>
        /// Returns a fragment with no XML declaration, one element per line, each line ending in
        /// "\n". SecurityElement.Escape turns characters such as &lt; and &amp; into entities, so a
        /// password "a&lt;b" is written as "a&amp;lt;b".
        /// </summary>
        public string GetXMLConfig()
        {
            string retVal = string.Empty;
            retVal += string.Format("<{0}>\n", Constants.XML_CONFIGURATION_DATABASE);
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_DATABASE_DBSERVER, System.Security.SecurityElement.Escape(m_Server));
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_DATABASE_DBNAME, System.Security.SecurityElement.Escape(m_Database));
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_DATABASE_USERNAME, System.Security.SecurityElement.Escape(m_Username));
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_DATABASE_PASSWORD, System.Security.SecurityElement.Escape(m_Password));
            retVal += string.Format("</{0}>\n", Constants.XML_CONFIGURATION_DATABASE);
            return retVal;
        }

    }
}
