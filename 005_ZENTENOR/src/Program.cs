/*
 * Runs a batch pipeline over customer registrations. It loads settings.xml from the assembly's
 * folder, hands that configuration to each singleton service, then takes every customer whose
 * status is New or Processing through four stages: streaming tweets, stemming, classification and
 * an HTML report. Each stage runs only when the customer's saved Stage matches it. On success the
 * stage advances the Stage and saves it, so a later run resumes where an earlier one stopped. A
 * failing stage is logged through LogError and leaves the Stage unchanged, which skips that
 * customer's later stages in this run.
 */
using System;
using log4net;
using System.Collections;
using TweetTokenizer;
using System.IO;
using System.Reflection;
using ZENTENOR.Classification;
using System.Linq;

namespace ZENTENOR
{
    class Program
    {
        /// <summary>
        /// Shared by Main and LogError, and named after the Program type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(Program));

        static void Main(string[] args)
        {
            // do not change location of the settings file
            string settingsFile = String.Format("{0}\\settings.xml", Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location));
            // The configuration must be loaded first, because every Init call below reads from it.
            ConfigReader config = ConfigReader.Instance;
            config.Load(settingsFile);

            TweetGrabber grabber = TweetGrabber.Instance;
            grabber.Init(config);

            TweetTokenizer tokenizer = TweetTokenizer.Instance;
            tokenizer.Init(config);

            SimpleClassifier sClassifier = SimpleClassifier.Instance;
            sClassifier.Init(config);

            NaiveBayesClassifier nbClassifier = NaiveBayesClassifier.Instance;
            nbClassifier.Init(config);

            SVMClassifier svmClassifier = SVMClassifier.Instance;
            svmClassifier.Init(config);

            TweetReportingService tReportService = TweetReportingService.Instance;
            tReportService.Init(config);

            DBAccess db = DBAccess.Instance;
            // The database layer gets only the Database part of the configuration, not the whole
            // reader.
            db.Init(config.Database);

            logger.Info("Checking database for new registrations...");
            // The Hashtable keys are read as long and its values as DBCustomer in the loop below.
            Hashtable customers = db.GetCustomers(Status.New, Status.Processing);
            logger.Info(String.Format("{0} new or open customer registrations found.", customers.Count));

            // Grab and process tweets for all new customers.
            foreach (long key in customers.Keys)
            {
                DBCustomer cust = customers[key] as DBCustomer;

                // fix database status in case something unexpected happened!
                if (cust.Status == Status.New)
                    cust.Stage = Stage.Streaming;
                // The Status check above has to run before Status is overwritten. A New customer
                // starts at Streaming, while a Processing customer keeps its saved Stage so it can
                // resume. Saving at once records that the customer has been picked up.
                cust.Status = Status.Processing;
                cust.Save();

                // This count is used only in the progress message.
                long count = db.GetNumberOfStatusTweets(cust);
                logger.Info(String.Format("Processing customer \"{0}\" ({1}) having already collected {2} of {3} tweets...", cust.CompanyName, cust.ID, count, cust.Limit));

                if (cust.Stage == Stage.Streaming && cust.Status == Status.Processing)
                {
                    try
                    {
                        logger.Info(String.Format("Grabbing new tweets for customer customer \"{0}\" ({1})", cust.CompanyName, cust.ID));
                        // The call gets the customer's limit and the "en" language code.
                        // Console.ReadLine then holds the pipeline until the operator enters a
                        // line, and only after that is Stage moved to Tokenization.
                        grabber.GrabTweets(cust, cust.Limit, "en");
                        Console.WriteLine("Step 1: Press any key to stop grabbing tweets.");
                        Console.ReadLine();
                        cust.Stage = Stage.Tokenization;
                        cust.Save();
                        logger.Info("Enough tweets grabbed. Processing will continue with tokenization applying a stemming algorithm.");
                    }
                    catch (Exception e)
                    {
                        LogError(String.Format("Error while grabbing new tweets! Processing will continue.\nError: {0}\nStacktrace:{1}", e.Message, e.StackTrace));
                    }
                }

                // The ids are read after streaming, so they include tweets collected in this run.
                // Both the stemming and classification loops reuse them.
                long[] ids = db.GetStatusTweetIds(cust);
                logger.Info(String.Format("{2} status tweets have been collected for customer customer \"{0}\" ({1})", cust.CompanyName, cust.ID, ids.Count()));

                if (cust.Stage == Stage.Tokenization && cust.Status == Status.Processing)
                {
                    try
                    {
                        foreach (long id in ids)
                        {
                            logger.Info("Applying stemmer...");
                            DBStatusTweet t = db.GetStatusTweet(id);
                            // Classification reads TextProcessed, which is why this stage has to
                            // come before it.
                            t.TextProcessed = tokenizer.DoPreProcessing(t.Text, t.Language);
                            t.Save();
                            logger.Info(String.Format("Status tweet \"{0}\" transformed to \"{1}\"", t.Text, t.TextProcessed));
                        }

                        Console.WriteLine("Step 2: Tokenization finished.");
                        Console.ReadLine();
                        // If any tweet throws, the loop stops and Stage stays at Tokenization. The
                        // next run then reprocesses every tweet.
                        cust.Stage = Stage.Classification;
                        cust.Save();
                    }
                    catch (Exception e)
                    {
                        LogError(String.Format("Error while applying stemmer! Processing will continue.\nError: {0}\nStacktrace:{1}", e.Message, e.StackTrace));
                    }
                }

                if (cust.Stage == Stage.Classification && cust.Status == Status.Processing)
                {
                    try
                    {
                        foreach (long id in ids)
                        {
                            logger.Info("Classify tweet...");
                            // Each tweet is reloaded from the database so it carries the
                            // TextProcessed value saved by the stemming stage.
                            DBStatusTweet t = db.GetStatusTweet(id);

                            // The customer's Classifier setting picks the engine. Any value other
                            // than the three named ones falls back to Naive Bayes, the same as
                            // NaiveBayes itself.
                            if (cust.Classifier == Classifier.SimpleClassifier)
                                t.Classification = sClassifier.Classify(t.TextProcessed);
                            else if (cust.Classifier == Classifier.NaiveBayes)
                                t.Classification = nbClassifier.Classify(t.TextProcessed);
                            else if (cust.Classifier == Classifier.SVM)
                                t.Classification = svmClassifier.Classify(t.TextProcessed);
                            else
                                t.Classification = nbClassifier.Classify(t.TextProcessed);

                            t.Save();
                            logger.Info(String.Format("Status tweet \"{0}\" has been classified to {1}", t.TextProcessed, t.Classification));
                        }

                        Console.WriteLine("Step 3: Classification finished.");
                        Console.ReadLine();
                        cust.Stage = Stage.Evaluation;
                        cust.Save();
                    }
                    catch (Exception e)
                    {
                        LogError(String.Format("Error while running classification! Processing will continue.\nError: {0}\nStacktrace:{1}", e.Message, e.StackTrace));
                    }
                }

                if (cust.Stage == Stage.Evaluation && cust.Status == Status.Processing)
                {
                    try
                    {
                        logger.Info("Creating HTML report...");
                        // The XSLT template is found the same way as settings.xml, in the folder
                        // of the running assembly.
                        string xsltfile = String.Format("{0}\\{1}", Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location), Constants.XSLT_REPORT);
                        string html = tReportService.Report(cust, xsltfile);
                        Console.WriteLine("Step 4: Report generation finished.");
                        Console.ReadLine();
                        // Setting Status to Completed, rather than advancing Stage, takes the
                        // customer out of later GetCustomers(New, Processing) queries.
                        cust.Status = Status.Completed;
                        cust.Save();
                        logger.Info("Report successfully saved in database.");
                    }
                    catch (Exception e)
                    {
                        LogError(String.Format("Error while creating reporting aggregating final results! Processing will continue.\nError: {0}\nStacktrace:{1}", e.Message, e.StackTrace));
                    }
                }
            }
        }

        /// <summary>
        /// Puts a banner line before and after the message so errors stand out in the log.
        /// </summary>
        private static void LogError(string msg)
        {
            logger.Error("=== ERROR ==============================");
            logger.Error(msg);
            logger.Error("========================================");
        }
    }
}
