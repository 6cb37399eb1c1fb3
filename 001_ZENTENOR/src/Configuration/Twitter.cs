/*
 * Holds the six credentials used to sign in to Twitter: access token and secret, consumer key and
 * secret, account name and password. Its properties only store and return values; nothing is
 * derived or validated, so a change affects only later reads and later GetXMLConfig output.
 * GetXMLConfig serializes all six as children of a twitter element, using tag names from Constants
 * and escaping each value for XML.
 */
namespace ZENTENOR.Configuration
{
    public class Twitter
    {
        private string m_AccessToken = string.Empty;
        private string m_AccessTokenSecret = string.Empty;
        private string m_ConsumerKey = string.Empty;
        private string m_ConsumerSecret = string.Empty;
        private string m_AccountName = string.Empty;
        private string m_Password = string.Empty;

        /// <summary>
        /// Stores the arguments exactly as given, with no checks, so a field can end up null if the
        /// caller passes null.
        /// </summary>
        public Twitter(string accesstoken, string accesstokensecret, string consumerkey, string consumersecret, string accountname, string password)
        {
            m_AccessToken = accesstoken;
            m_AccessTokenSecret = accesstokensecret;
            m_ConsumerKey = consumerkey;
            m_ConsumerSecret = consumersecret;
            m_AccountName = accountname;
            m_Password = password;
        }

        /// <summary>
        /// A default instance has all six fields empty and serializes to six empty child elements
        /// inside the twitter element.
        /// </summary>
        public Twitter()
        {
            m_AccessToken = string.Empty;
            m_AccessTokenSecret = string.Empty;
            m_ConsumerKey = string.Empty;
            m_ConsumerSecret = string.Empty;
            m_AccountName = string.Empty;
            m_Password = string.Empty;
        }

        /// <summary>
        /// Builds the fragment line by line: opening tag, the six children in a fixed order,
        /// closing tag, each followed by "\n". No XML declaration is added. Escape returns null for
        /// a null field, and string.Format writes that as an empty element.
        /// </summary>
        public string GetXMLConfig()
        {
            string retVal = string.Empty;

            retVal += string.Format("<{0}>\n", Constants.XML_CONFIGURATION_TWITTER);
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_TWITTER_ACCESSTOKEN, System.Security.SecurityElement.Escape(m_AccessToken));
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_TWITTER_ACCESSTOKENSECRET, System.Security.SecurityElement.Escape(m_AccessTokenSecret));
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_TWITTER_CONSUMERKEY, System.Security.SecurityElement.Escape(m_ConsumerKey));
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_TWITTER_CONSUMERSECRET, System.Security.SecurityElement.Escape(m_ConsumerSecret));
            // Escaping keeps the fragment well-formed, e.g. account name "a&b" becomes
            // "<accountname>a&amp;b</accountname>".
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_TWITTER_ACCOUNTNAME, System.Security.SecurityElement.Escape(m_AccountName));
            // The tag name here is the same string as the database password tag in Constants, so
            // the two password elements are told apart only by their parent element.
            retVal += string.Format("<{0}>{1}</{0}>\n", Constants.XML_TWITTER_PASSWORD, System.Security.SecurityElement.Escape(m_Password));
            retVal += string.Format("</{0}>\n", Constants.XML_CONFIGURATION_TWITTER);

            return retVal;
        }

        /// <summary>
        /// Plain get and set with no side effects, unlike the Database setters, which rebuild a
        /// derived value.
        /// </summary>
        public string AccessToken
        {
            get
            {
                return m_AccessToken;
            }
            set
            {
                m_AccessToken = value;
            }
        }

        public string AccessTokenSecret
        {
            get
            {
                return m_AccessTokenSecret;
            }
            set
            {
                m_AccessTokenSecret = value;
            }
        }

        public string ConsumerKey
        {
            get
            {
                return m_ConsumerKey;
            }
            set
            {
                m_ConsumerKey = value;
            }
        }

        public string ConsumerSecret
        {
            get
            {
                return m_ConsumerSecret;
            }
            set
            {
                m_ConsumerSecret = value;
            }
        }

        public string AccountName
        {
            get
            {
                return m_AccountName;
            }
            set
            {
                m_AccountName = value;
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
            }
        }

    }
}
