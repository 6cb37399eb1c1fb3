/*
 * Shared values for the rest of the program: XML element names used by the configuration classes
 * when they serialize, sample sizes, a timeout for grabbing tweets, key material for CryptoHelper,
 * command-line argument prefixes, an XSLT file name and a message text. Every field is public
 * static and not readonly, so any code can reassign one at runtime and every later reader sees the
 * new value. Nothing in the class holds instance state.
 */
using System;

namespace ZENTENOR
{
    public class Constants
    {
        /// <summary>
        /// All members are static, so an instance carries no data of its own.
        /// </summary>
        public Constants()
        {
        }

        // XML STUFF
        public static String XML_HEADER = @"<?xml version=""1.0"" encoding=""utf-8"" ?>";

        /// <summary>
        /// The twitter and database names match the parent elements written by Twitter.GetXMLConfig
        /// and Database.GetXMLConfig.
        /// </summary>
        public static String XML_CONFIGURATION = "configuration";
        public static String XML_CONFIGURATION_TWITTER = "twitter";
        public static String XML_CONFIGURATION_DATABASE = "database";

        // Analyzer Constants
        public static int DEFAULT_SAMPLE_SIZE = 1000;
        public static int SIMPLE_SAMPLE_SIZE = 10000;
        public static int SVM_SAMPLE_SIZE = 1000;

        public static String FOO = "new";

        // Tweet grabbing: milliseconds without a new tweet after which waiting for more stops
        public static int GRAB_IDLE_TIMEOUT = 30000;

        // Twitter XML Configuration
        public static String XML_TWITTER_ACCESSTOKEN = "accesstoken";
        public static String XML_TWITTER_ACCESSTOKENSECRET = "accesstokensecret";
        public static String XML_TWITTER_CONSUMERKEY = "consumerkey";
        public static String XML_TWITTER_CONSUMERSECRET = "consumersecret";
        public static String XML_TWITTER_ACCOUNTNAME = "accountname";
        /// <summary>
        /// Same string as XML_DATABASE_PASSWORD; the two are distinguished only by their parent
        /// element.
        /// </summary>
        public static String XML_TWITTER_PASSWORD = "password";

        // Database XML Configuration
        public static String XML_DATABASE_DBSERVER = "dbserver";
        public static String XML_DATABASE_DBNAME = "dbname";
        public static String XML_DATABASE_USERNAME = "user";
        public static String XML_DATABASE_PASSWORD = "password";
        public static String XML_DATABASE_CONNECTIONSTRING = "connectionstring";

        // Crypto
        public static String CRYPTO_PASSWORD = "<CRYPTO_PASSWORD>";
        /// <summary>
        /// CryptoHelper uses this and CRYPTO_PASSWORD to derive the TripleDES key and IV, so
        /// changing either value means strings encrypted before the change can no longer be
        /// decrypted.
        /// </summary>
        public static String CRYPTO_SALT = "<CRYPTO_SALT>";

        // Thread Cmd Arguments
        public static String CMDARG_COMPANYNAME = "-companyname=";
        /// <summary>
        /// Each of these prefixes includes its trailing equals sign.
        /// </summary>
        public static String CMDARG_EMAIL = "-email=";
        public static String CMDARG_KEYWORD = "-keyword=";
        public static String CMDARG_LIMIT = "-limit=";

        // XSLT Files
        public static String XSLT_REPORT = "Report.xslt";

        // Messages
        public static String MSG_001 = "error";
    }
}
