/*
 * Runs a Windows service that, on a timer, moves each new or open customer registration through a
 * staged pipeline. Each customer streams tweets until its limit is reached or the stream goes
 * idle, has every tweet stemmed, has every tweet classified with its chosen classifier, and is
 * then reported on and marked completed. OnStart runs Init, which loads settings.xml and
 * initializes the singleton components in order; only then is the timer created, and its callback
 * DoWork runs DoSentimentAnalysis under a lock. Stage and Status are saved after each step, so an
 * interrupted or failed stage resumes on a later tick instead of restarting the customer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using log4net;
using ZENTENOR.Classification;

namespace ZENTENOR
{
    public class SentimentAnalysisService : ServiceBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SentimentAnalysisService));
        private IContainer components = null;
        /// <summary>
        /// These components are shared singletons fetched in Init and stay null until Init runs.
        /// </summary>
        private ConfigReader m_Cfg = null;
        private DBAccess m_DBA = null;
        private TweetGrabber m_Grabber = null;
        private TweetTokenizer m_Tokenizer = null;
        private NaiveBayesClassifier m_NaiveBayesClassifier = null;
        private SVMClassifier m_SVMClassifier = null;
        private SimpleClassifier m_SimpleClassifier = null;
        private TweetReportingService m_Reporter = null;

        private EventLog m_EventLog = new EventLog();
        /// <summary>
        /// Created in OnStart after Init succeeds and disposed in OnStop.
        /// </summary>
        private Timer m_Timer = null;
        /// <summary>
        /// Lock guarding DoSentimentAnalysis; only DoWork takes it, so at most one pass runs at a
        /// time.
        /// </summary>
        private readonly object m_Running = new object();

        public SentimentAnalysisService()
        {
            // Sets up log4net from the application's XML configuration before any logger call in
            // this service produces output.
            log4net.Config.XmlConfigurator.Configure();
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

        private void InitializeComponent()
        {
            this.ServiceName = "SentimentAnalysis";
        }

        /// <summary>
        /// If Init throws, the error is logged and rethrown, so the service control manager sees
        /// the start fail and no timer is ever created.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                logger.Info("Sentiment analysis service is starting...");
                // Once Init returns, a System.Threading.Timer calls DoWork on a thread-pool
                // thread, first after 30000 ms and then every 30000 ms.
                Init();

                //start sentiment analysis worker thread
                m_Timer = new Timer(DoWork, null, 30000, 30000);

                logger.Info("Sentiment analysis service has been started successfully.");
            }
            catch (Exception ex)
            {
                this.LogError(String.Format("Error starting sentiment analysis service!\nError: {0}\nStacktrace:{1}", ex.Message, ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Settings load first because every later Init receives m_Cfg, with DBAccess getting only
        /// its Database part; components start one after another, so a failure skips the rest and
        /// is rethrown to OnStart.
        /// </summary>
        private void Init()
        {
            try
            {
                logger.Info("Initializing components...");
                logger.Info("--------------------------------------");

                // retrieve service configuration
                String configFile = String.Format("{0}\\settings.xml", Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisService)).Location));

                // settings.xml is read from the directory containing this assembly, not from the
                // process working directory.
                m_Cfg = ConfigReader.Instance;
                m_Cfg.Load(configFile);

                logger.Info("Initializing TweetGrabber - establishing connection to Twitter Streaming API...");
                m_Grabber = TweetGrabber.Instance;
                m_Grabber.Init(m_Cfg);
                logger.Info("Connection to Twitter Streaming API successfully initialized.");

                logger.Info("Initializing Tokenizer...");
                m_Tokenizer = TweetTokenizer.Instance;
                m_Tokenizer.Init(m_Cfg);
                logger.Info("Tokenizer (Porter2-Stemmer) has been successfully initialized.");

                logger.Info("Initializing classifier...");
                m_SimpleClassifier = SimpleClassifier.Instance;
                m_SimpleClassifier.Init(m_Cfg);
                logger.Info("Simple classifier successfully initialized.");

                m_NaiveBayesClassifier = NaiveBayesClassifier.Instance;
                m_NaiveBayesClassifier.Init(m_Cfg);
                logger.Info("Naive Bayes classifier successfully initialized.");

                m_SVMClassifier = SVMClassifier.Instance;
                m_SVMClassifier.Init(m_Cfg);
                logger.Info("SVM classifier successfully initialized.");

                logger.Info("Initializing reporting service...");
                m_Reporter = TweetReportingService.Instance;
                m_Reporter.Init(m_Cfg);
                logger.Info("Reporting service has been successfully initialized.");

                logger.Info("Establishing connection to SQL server database...");
                m_DBA = DBAccess.Instance;
                m_DBA.Init(m_Cfg.Database);
                logger.Info("Connection to database successfully established.");

                logger.Info("--------------------------------------");
                logger.Info("All components successfully initialized - Hey! Ho! Let's go!!!");
            }
            catch (Exception ex)
            {
                this.LogError(String.Format("Error initializing components!\nError: {0}\nStacktrace:{1}", ex.Message, ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// The timer passes null as state; errors are logged and swallowed here so later ticks
        /// still run.
        /// </summary>
        private void DoWork(Object state)
        {
            // a tick that comes while the previous run still works is skipped
            if (!Monitor.TryEnter(m_Running))
                return;

            try
            {
                //grab new tweets - tokenize - stem - store
                this.DoSentimentAnalysis();
            }
            catch (Exception ex)
            {
                this.LogError(String.Format("Error while running sentiment analysis!\nError: {0}\nStacktrace:{1}", ex.Message, ex.StackTrace));
            }
            finally
            {
                // Reached only after TryEnter succeeded, since the early return lies outside the
                // try.
                Monitor.Exit(m_Running);
            }
        }

        protected override void OnStop()
        {
            try
            {
                logger.Info("Shutdown all components, please wait...");
                // Disposing the timer stops future ticks; a DoWork pass already running is not
                // waited for here.
                m_Timer.Dispose();

                base.OnStop();

                logger.Info("Sentiment analysis service has been shutdown successfully.");
            }
            catch (Exception ex)
            {
                this.LogError(String.Format("Error stopping components!\nError: {0}\nStacktrace:{1}", ex.Message, ex.StackTrace));
            }
        }

        /*
         * WORKER THREAD
         */

        private void DoSentimentAnalysis()
        {
            // One pass fetches every customer in New or Processing status, then runs in order
            // whichever stages each customer's saved Stage and Status allow.
            logger.Info("Checking database for new registrations...");
            Hashtable customers = this.m_DBA.GetCustomers(Status.New, Status.Processing);
            logger.Info(String.Format("{0} new or open customer registrations found.", customers.Count));

            DBCustomer aCustomer;
            long currentNum;

            // ReSharper disable LoopCanBeConvertedToQuery

            foreach (long key in customers.Keys)
            {
                // Hashtable keys are customer keys typed long, and each value is read back as a
                // DBCustomer.
                aCustomer = customers[key] as DBCustomer;

                // New customers start at Streaming, while Processing ones keep their saved Stage
                // so the pass resumes where an earlier one stopped; Save persists this before any
                // long work begins.
                if (aCustomer.Status == Status.New)
                    aCustomer.Stage = Stage.Streaming;
                aCustomer.Status = Status.Processing;
                aCustomer.Save();

                // Seeds the wait loop below, so tweets stored in earlier passes count toward
                // Limit.
                currentNum = this.m_DBA.GetNumberOfStatusTweets(aCustomer);
                logger.Info(
                    String.Format(
                        "Processing customer \"{0}\" ({1}) having already collected {2} of {3} tweets...",
                        aCustomer.CompanyName, aCustomer.ID, currentNum, aCustomer.Limit));

                // Each stage block checks Stage and Status and moves Stage on only after success;
                // if a stage throws, Stage stays unchanged, the later blocks' checks fail, and the
                // next tick retries that stage.
                if (aCustomer.Stage == Stage.Streaming &&
                    aCustomer.Status == Status.Processing)
                    try
                    {
                        // grabbing new tweets if necessary
                    logger.Info(string.Format(
                            "Grabbing new tweets for customer customer \"{0}\" ({1})", aCustomer.CompanyName, aCustomer.ID));
                    m_Grabber.GrabTweets(aCustomer, aCustomer.Limit, "en");

                    // idle rises by 100 per poll without new tweets and resets to 0 whenever the
                    // stored count grows; counts 40, 41, 41, 41 give idle 0, 100, 200, and the
                    // loop ends once currentNum reaches Limit or idle reaches GRAB_IDLE_TIMEOUT.
                    int idle = 0;
                    while (currentNum < aCustomer.Limit && idle < Constants.GRAB_IDLE_TIMEOUT)
                    {
                        // wait for TwitterAPI gathering more tweets, until none has come for a while
                        Thread.Sleep(100);

                        long num = this.m_DBA.GetNumberOfStatusTweets(aCustomer);
                        idle = num > currentNum ? 0 : idle + 100;
                        currentNum = num;
                        logger.Info(
                            String.Format(
                                "Already collected {2} of {3} tweets for customer \"{0}\" ({1})...",
                                aCustomer.CompanyName, aCustomer.ID, currentNum, aCustomer.Limit));
                    }

                    // Reached after the idle timeout too, so a customer may move on with fewer
                    // tweets than Limit.
                    aCustomer.Stage = Stage.Tokenization;
                    aCustomer.Save();

                    logger.Info("Enough tweets grabbed. Processing will continue with tokenization applying a stemming algorithm.");
                }
                catch (Exception ex)
                {
                    this.LogError(String.Format(
                        "Error while grabbing new tweets! Processing will continue.\nError: {0}\nStacktrace:{1}",
                        ex.Message, ex.StackTrace));
                }

                // Ids are fetched once and reused by both tokenization and classification, so a
                // customer resuming at a later stage still gets its full tweet list.
                long[] res = m_DBA.GetStatusTweetIds(aCustomer);
                logger.Info(String.Format("{2} status tweets have been collected for customer customer \"{0}\" ({1})",
                    aCustomer.CompanyName, aCustomer.ID, res.Count()));

                if (aCustomer.Stage == Stage.Tokenization &&
                    aCustomer.Status == Status.Processing)
                    try
                    {
                        foreach (long id in res)
                        {
                            logger.Info("Applying stemmer...");
                            // Each tweet is loaded and saved on its own; if one throws, the
                            // earlier ones stay saved, and the retry processes every id again.
                            DBStatusTweet aTweet = m_DBA.GetStatusTweet(id);

                            // apply stemming algorithm
                            aTweet.TextProcessed = m_Tokenizer.DoPreProcessing(aTweet.Text,
                                aTweet.Language);
                            aTweet.Save();

                            logger.Info(String.Format("Status tweet \"{0}\" transformed to \"{1}\"",
                                aTweet.Text, aTweet.TextProcessed));
                        }

                        // Set only after every tweet is stemmed, so classification never sees a
                        // partly tokenized customer.
                        aCustomer.Stage = Stage.Classification;
                        aCustomer.Save();
                    }
                    catch (Exception ex)
                    {
                        this.LogError(String.Format(
                            "Error while applying stemmer! Processing will continue.\nError: {0}\nStacktrace:{1}",
                            ex.Message, ex.StackTrace));
                    }

                if (aCustomer.Stage == Stage.Classification &&
                    aCustomer.Status == Status.Processing)
                    try
                    {
                        foreach (long id in res)
                        {
                            logger.Info("Classify tweet...");
                            // Reloaded from the database, so the TextProcessed saved during
                            // tokenization, in this pass or an earlier one, is what gets
                            // classified.
                            DBStatusTweet aTweet = this.m_DBA.GetStatusTweet(id);

                            // Any Classifier value not matched below falls back to Naive Bayes in
                            // the final else.
                            if (aCustomer.Classifier == Classifier.SimpleClassifier)
                                // classify against pre-defined most common terms
                                aTweet.Classification = this.m_SimpleClassifier.Classify(aTweet.TextProcessed);
                            else if (aCustomer.Classifier == Classifier.NaiveBayes)
                                // classify using naive bayes on tweet terms
                                aTweet.Classification = this.m_NaiveBayesClassifier.Classify(aTweet.TextProcessed);
                            else if (aCustomer.Classifier == Classifier.SVM)
                                // classify using SVM on tweet terms
                                aTweet.Classification = this.m_SVMClassifier.Classify(aTweet.TextProcessed);
                            else
                                aTweet.Classification = this.m_NaiveBayesClassifier.Classify(aTweet.TextProcessed);

                            aTweet.Save();

                            logger.Info(
                                String.Format("Status tweet \"{0}\" has been classified to {1}",
                                    aTweet.TextProcessed, aTweet.Classification));
                        }

                        aCustomer.Stage = Stage.Evaluation;
                        aCustomer.Save();
                    }
                    catch (Exception ex)
                    {
                        this.LogError(String.Format(
                            "Error while running classification! Processing will continue.\nError: {0}\nStacktrace:{1}",
                            ex.Message, ex.StackTrace));
                    }

                if (aCustomer.Stage == Stage.Evaluation &&
                    aCustomer.Status == Status.Processing)
                    try
                    {
                        logger.Info("Creating HTML report...");
                        // The XSLT template named by Constants.XSLT_REPORT is expected next to
                        // this assembly, like settings.xml.
                        String xsltFile = String.Format("{0}\\{1}", Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisService)).Location), Constants.XSLT_REPORT);
                        String html = this.m_Reporter.Report(aCustomer, xsltFile);
                        // Completed is not among the statuses passed to GetCustomers, so later
                        // passes leave this customer out.
                        aCustomer.Status = Status.Completed;
                        aCustomer.Save();

                        logger.Info("Report successfully saved in database.");
                    }
                    catch (Exception ex)
                    {
                        this.LogError(String.Format(
                            "Error while creating reporting aggregating final results! Processing will continue.\nError: {0}\nStacktrace:{1}",
                            ex.Message, ex.StackTrace));
                    }
            }

            // ReSharper restore LoopCanBeConvertedToQuery
        }

        /// <summary>
        /// Wraps the message in Error-level banner lines; every failure path in this class reports
        /// through it.
        /// </summary>
        private void LogError(String msg)
        {
            logger.Error("=== ERROR ==============================");
            logger.Error(msg);
            logger.Error("========================================");
        }
    }
}
