/*
 * Streams tweets that match a customer's keyword from the Twitter filter stream. It keeps only
 * those in a preferred language, saves each one to the database, and echoes it to the log and the
 * console until a set number is reached. A single shared instance is reached through Instance.
 * Init must run before GrabTweets, because it builds the Twitter context and the database access
 * that GrabTweets relies on. GrabTweets blocks inside the streaming query while a callback handles
 * each message, and a counter captured by that callback decides when the stream closes.
 */
using System;
using System.Linq;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using LinqToTwitter;

namespace ZENTENOR
{
    public class TweetGrabber
    {
        /// <summary>
        /// Created on the first read of Instance; the private constructor keeps this the only
        /// instance.
        /// </summary>
        static TweetGrabber m_Instance = null;
        private static readonly ILog logger = LogManager.GetLogger(typeof(TweetGrabber));

        private ConfigReader m_Cfg = null;
        private DBAccess m_DBA = null;

        private SingleUserAuthorizer m_Authorizer = new SingleUserAuthorizer();
        private TwitterContext m_TwitterContext = null;

        #region Properties
        /// <summary>
        /// Lazy initialization of the singleton instance.
        /// </summary>
        public static TweetGrabber Instance
        {
            get
            {
                if (TweetGrabber.m_Instance == null)
                {
                    TweetGrabber.m_Instance = new TweetGrabber();
                }
                return TweetGrabber.m_Instance;
            }
        }

        #endregion

        private TweetGrabber()
        {
            // Loads the log4net settings from the application configuration once, when the
            // instance is first built.
            log4net.Config.XmlConfigurator.Configure();
        }

        /// <summary>
        /// Builds the authorizer and context from cfg's Twitter settings, then initializes the
        /// shared DBAccess with cfg's database settings; without this call m_TwitterContext is null
        /// in GrabTweets.
        /// </summary>
        public void Init(ConfigReader cfg)
        {
            this.m_Cfg = cfg;
            this.m_Authorizer = new SingleUserAuthorizer
            {
                Credentials = new InMemoryCredentials
                {
                    ConsumerKey = m_Cfg.Twitter.ConsumerKey,
                    ConsumerSecret = m_Cfg.Twitter.ConsumerSecret,
                    OAuthToken = m_Cfg.Twitter.AccessToken,
                    AccessToken = m_Cfg.Twitter.AccessTokenSecret
                }
            };
            this.m_TwitterContext = new TwitterContext(m_Authorizer);

            logger.Info("Twitter API successfully initialized!");

            // Init database connection
            this.m_DBA = DBAccess.Instance;
            this.m_DBA.Init(m_Cfg.Database);

            logger.Info("Connection to database successfully established!");
        }

        public void GrabTweets(DBCustomer c, int max_tweets, string preferred_lang)
        {
            // Counts only saved tweets; the callback captures it, so the count carries across
            // messages.
            int counter = 0;
            try
            {
                // SingleOrDefault runs the query, which blocks while the callback fires once per
                // stream message until CloseStream is called.
                var strmResp =
                    (from strm in m_TwitterContext.Streaming
                     where
                         strm.Type == (int)StreamingType.Filter &&
                         strm.Track == c.Keyword
                     select strm)
                    .StreamingCallback(strm =>
                    {
                        if (strm.Status == TwitterErrorStatus.Success)
                        {
                            string content = strm.Content;
                            try
                            {
                                if (content != null && content != string.Empty)
                                {
                                    DBStatusTweet dbtweet = new DBStatusTweet(content, c, this.m_DBA);
                                    // Both sides are lowercased, so "EN" matches "en"; tweets in
                                    // other languages are parsed but neither saved nor counted.
                                    if (dbtweet.Language.ToLower().Equals(preferred_lang.ToLower()))
                                    {
                                        dbtweet.Save();
                                        string msg = string.Format("#{0} - {1} \"{2}\" tweeted at {3}: {4}", counter + 1, dbtweet.UserName, dbtweet.UserScreenName, dbtweet.CreatedAt, dbtweet.Text);
                                        logger.Info(msg);
                                        Console.WriteLine(msg);
                                        counter++;
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failure parsing or saving one tweet is logged and streaming
                                // goes on; counter is untouched because the increment follows
                                // Save.
                                logger.Error(ex.Message);
                            }

                            // close procedure after max entries
                            if (counter >= max_tweets)
                            {
                                // Checked after every successful message, including skipped ones,
                                // so a max_tweets of 0 closes the stream on the first such
                                // message.
                                strm.CloseStream();
                            }
                        }
                        else
                        {
                            // Error messages go only to the console and never count toward
                            // max_tweets.
                            Console.WriteLine(strm.Error.ToString());
                        }
                    })
                    .SingleOrDefault();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                // Rethrows the original exception after logging, keeping its stack trace for the
                // caller.
                throw;
            }
        }

        /// <summary>
        /// Frames msg between two separator lines in the error log.
        /// </summary>
        private void LogError(string msg)
        {
            logger.Error("=== ERROR ==============================");
            logger.Error(msg);
            logger.Error("========================================");
        }
    }
}
