/*
 * Exposes a sentiment-analysis pipeline as SOAP web methods, and each method works on a customer
 * record identified by a long ID. A client first registers a search and then calls GrabTweets,
 * DoPreProcessing and DoSentimentAnalysis. CreateSentimentAnalysisReport or GetSentimentReport
 * then reads back the results. Each step records its progress by setting the customer's Stage, and
 * sometimes its Status, before saving. Every method reloads settings.xml from the assembly folder
 * and re-initialises the process-wide singletons it uses, such as ConfigReader, DBAccess, the
 * tokenizer and the classifiers. Calls from different requests share that state. PreProcessTweet
 * and ClassifyTweet work on raw strings without storing anything.
 */
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Reflection;
using log4net;

using ZENTENOR.Classification;

namespace ZENTENOR
{
    /// <summary>
    /// Summary description for SentimentAnalysisWS
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class SentimentAnalysisWS : System.Web.Services.WebService
    {
        private static readonly log4net.ILog logger = LogManager.GetLogger(typeof(SentimentAnalysisWS));

        [WebMethod]
        public long RegisterSentimentSearch(string sCustomerName, string sEmail, string sKeyword, int limit, Classifier classifier)
        {
            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            // Every web method builds this same path, the folder of this assembly plus
            // settings.xml, and loads it again on each call.
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);

            DBCustomer customer = new DBCustomer(da);
            customer.CompanyName = sCustomerName;
            customer.Email = sEmail;
            customer.Classifier = classifier;
            customer.Keyword = sKeyword;
            customer.Limit = limit;
            customer.Save();
            return customer.ID;
        }

        [WebMethod]
        public long GrabTweets(long sCustomerId)
        {
            long tweetCount = 0;

            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);


            TweetGrabber tg = TweetGrabber.Instance;
            tg.Init(conf);


            DBCustomer customer = da.GetCustomer(sCustomerId);
            // The grabber is only started here. This method learns about progress solely by
            // polling the database count below.
            tg.GrabTweets(customer, customer.Limit, "en");

            // wait for the tweets, until none has come for a while
            int idle = 0;
            // Every 100 ms the stored count is read again. Growth resets idle to 0, and no growth
            // adds 100. For example, counts 3, 7, 7, 7 give idle values 0, 0, 100, 200. The loop
            // ends once idle reaches GRAB_IDLE_TIMEOUT or the count reaches customer.Limit.
            while (tweetCount < customer.Limit && idle < Constants.GRAB_IDLE_TIMEOUT)
            {
                System.Threading.Thread.Sleep(100);
                long count = da.GetNumberOfStatusTweets(customer);
                idle = count > tweetCount ? 0 : idle + 100;
                tweetCount = count;
            }

            // Marks the customer as Streaming and Completed whichever exit condition ended the
            // loop.
            customer.Stage = Stage.Streaming;
            customer.Status = Status.Completed;
            customer.Save();
            return tweetCount;
        }

        [WebMethod]
        public string CreateSentimentAnalysisReport(long sCustomerId)
        {
            string report = string.Empty;
            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);

            TweetReportingService ts = TweetReportingService.Instance;
            ts.Init(conf);

            DBCustomer customer = da.GetCustomer(sCustomerId);

            string templateFile = string.Format("{0}\\{1}", programDirectory, Constants.XSLT_REPORT);
            report = ts.Report(customer, templateFile);

            // After reporting, the record moves to Evaluation with Status Processing.
            customer.Stage = Stage.Evaluation;
            customer.Status = Status.Processing;
            customer.Save();
            return report;
        }

        [WebMethod]
        public string DoPreProcessing(long sCustomerId)
        {
            string report = "<html><head>Tweets</head><body><table><th>Text</th><th>Processed</th>";
            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);

            TweetTokenizer tp = TweetTokenizer.Instance;
            tp.Init(conf);

            DBCustomer customer = da.GetCustomer(sCustomerId);
            long[] statusTweetIds = da.GetStatusTweetIds(customer);

            foreach (long stId in statusTweetIds)
            {
                DBStatusTweet tweet = da.GetStatusTweet(stId);

                // Each tweet is processed with its own stored language, and it is saved one at a
                // time, so an exception part-way leaves the earlier tweets updated.
                tweet.TextProcessed = tp.DoPreProcessing(tweet.Text, tweet.Language);
                tweet.Save();
                // HtmlEncode keeps markup inside tweet text from breaking the table.
                report += string.Format("<tr><td>{0}</td><td>{1}</td></tr>", HttpUtility.HtmlEncode(tweet.Text), HttpUtility.HtmlEncode(tweet.TextProcessed));
            }
            report += "</table></body></html>";

            // Only the Stage changes here; Status keeps its previous value.
            customer.Stage = Stage.Tokenization;
            customer.Save();
            return report;
        }

        [WebMethod]
        public string DoSentimentAnalysis(long sCustomerId)
        {
            string report = "<html><head>Tweets</head><body><table><tr><th>Text</th><th>Processed</th><th>Rating</th></tr>";
            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);

            DBCustomer customer = da.GetCustomer(sCustomerId);
            long[] statusTweetIds = da.GetStatusTweetIds(customer);
   
            // All three singletons are fetched, but only the one chosen below is initialised.
            SimpleClassifier sc = SimpleClassifier.Instance;
            NaiveBayesClassifier nbc = NaiveBayesClassifier.Instance;
            SVMClassifier svmc = SVMClassifier.Instance;

            // Any classifier value other than the three named ones falls back to Naive Bayes, and
            // the same fallback is repeated in the loop.
            if (customer.Classifier == Classifier.SimpleClassifier)
            {
                sc.Init(conf);
            }
            else if (customer.Classifier == Classifier.NaiveBayes)
            {
                nbc.Init(conf);
            }
            else if (customer.Classifier == Classifier.SVM)
            {
                svmc.Init(conf);
            }
            else
            {
                nbc.Init(conf);
            }

            // Classification reads TextProcessed, so it relies on DoPreProcessing having filled
            // that field first.
            foreach (long stId in statusTweetIds)
            {
                DBStatusTweet tweet = da.GetStatusTweet(stId);

                double rating = 0;
                if (customer.Classifier == Classifier.SimpleClassifier)
                {
                    rating = sc.Classify(tweet.TextProcessed);
                    tweet.Classification = rating;
                }
                else if (customer.Classifier == Classifier.NaiveBayes)
                {
                    rating = nbc.Classify(tweet.TextProcessed);
                    tweet.Classification = rating;
                }
                else if (customer.Classifier == Classifier.SVM)
                {
                    rating = svmc.Classify(tweet.TextProcessed);
                    tweet.Classification = rating;
                }
                else
                {
                    rating = nbc.Classify(tweet.TextProcessed);
                    tweet.Classification = rating;
                }
                tweet.Save();
                // The rating is formatted with the server's current culture.
                report += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", HttpUtility.HtmlEncode(tweet.Text), HttpUtility.HtmlEncode(tweet.TextProcessed), rating);
            }
            report += "</table></body></html>";


            customer.Stage = Stage.Classification;
            customer.Save();
            return report;
        }

        [WebMethod]
        public string PreProcessTweet(string sTweet, string lang)
        {
            string sPreProcessedTweet = sTweet;
            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);

            TweetTokenizer tp = TweetTokenizer.Instance;
            tp.Init(conf);

            sPreProcessedTweet = tp.DoPreProcessing(sTweet, lang);
            return sPreProcessedTweet;
        }

        [WebMethod]
        public double ClassifyTweet(string sPreProcessedTweet, Classifier classifier)
        {
            double sentiment = 0.0;

            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);

            if (classifier == Classifier.SimpleClassifier)
            {
                SimpleClassifier sc = SimpleClassifier.Instance;
                sc.Init(conf);
                sentiment = sc.Classify(sPreProcessedTweet);

            }
            else if (classifier == Classifier.NaiveBayes)
            {
                NaiveBayesClassifier nbc = NaiveBayesClassifier.Instance;
                nbc.Init(conf);
                sentiment = nbc.Classify(sPreProcessedTweet);

            }
            else if (classifier == Classifier.SVM)
            {
                SVMClassifier svmc = SVMClassifier.Instance;
                svmc.Init(conf);
                sentiment = svmc.Classify(sPreProcessedTweet);
            }
            else
            {
                NaiveBayesClassifier nbc = NaiveBayesClassifier.Instance;
                nbc.Init(conf);
                sentiment = nbc.Classify(sPreProcessedTweet);
            }
            
            return sentiment;
        }

        [WebMethod]
        public string GetSentimentReport(long sCustomerId)
        {
            string report = string.Empty;
            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);

            DBCustomer customer = da.GetCustomer(sCustomerId);
            report = da.GetReport(customer);
            return report;
        }
    }
}
