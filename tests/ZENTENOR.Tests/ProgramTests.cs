/*
 * Drives the Windows service's worker through reflection, and the console program through its Main
 * with scripted console input. Each run is checked to leave its searches Completed in the
 * Evaluation stage, with their tweets stored and a report that holds an expected tweet. One test
 * also covers the service when its database is not at hand.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Xunit;

namespace ZENTENOR.Tests
{
    /// <summary>The service's worker and the console program, each taking new searches through every stage.</summary>
    public class ProgramTests
    {
        private readonly DBAccess m_DBA = TestDatabase.Create();

        /// <summary>Presses Enter once the search has its tweets, as a user at the console does.</summary>
        private class User : StringReader
        {
            private readonly DBCustomer m_Customer;

            /// <summary>
            /// Holds four empty lines. Each ReadLine blocks until the search has its tweets, then
            /// returns one of them; once all four are used, ReadLine returns null.
            /// </summary>
            public User(DBCustomer c) : base("\n\n\n\n") { m_Customer = c; }

            public override string ReadLine()
            {
                GrabberTests.WaitForTweets(m_Customer);
                return base.ReadLine();
            }
        }

        /// <summary>
        /// The default of 3 equals the Limit that TestDatabase.Register sets.
        /// </summary>
        private void AssertCompleted(DBCustomer c, string firstTweet, int tweets = 3)
        {
            DBCustomer read = m_DBA.GetCustomer(c.ID);
            Assert.Equal(Status.Completed, read.Status);
            Assert.Equal(Stage.Evaluation, read.Stage);
            Assert.Equal(tweets, m_DBA.GetNumberOfStatusTweets(c));
            Assert.Contains(firstTweet, m_DBA.GetReport(c));
        }

        private static void Invoke(SentimentAnalysisService service, string method, params object[] args)
        {
            // Calls a non-public instance method by name; any exception it throws arrives wrapped
            // in a TargetInvocationException.
            typeof(SentimentAnalysisService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        [Fact]
        public void ServiceRunsThePipelineForEveryNewSearch()
        {
            DBCustomer coffee = TestDatabase.Register("coffee", Classifier.SimpleClassifier);
            DBCustomer movie = TestDatabase.Register("movie", Classifier.SVM);
            movie.Limit = 5; // one more than the stream has: the service goes on when it runs dry
            movie.Save();
            SentimentAnalysisService service = new SentimentAnalysisService();
            Invoke(service, "Init");
            // DoWork runs on a background thread, so the test can fire a second tick while the
            // first is still busy.
            Thread tick = new Thread(() => Invoke(service, "DoWork", (object)null)) { IsBackground = true };
            // The loop after this line waits until the worker has taken at least one of the two
            // New searches.
            tick.Start();
            while (m_DBA.GetCustomers(Status.New).Count == 2) Thread.Sleep(10);

            // the next tick comes while the first still works, and is skipped
            Stopwatch watch = Stopwatch.StartNew();
            Invoke(service, "DoWork", (object)null);
            // Returning within a second shows the second tick did not wait for the first.
            Assert.True(watch.ElapsedMilliseconds < 1000);
            // Join returns false if the first tick has not finished within 30 seconds.
            Assert.True(tick.Join(30000));

            AssertCompleted(coffee, "<td>Best coffee in town, really happy with it</td>");
            // Four tweets are expected because the stream holds one fewer matching status than the
            // limit of 5.
            AssertCompleted(movie, "<td>What a fantastic movie, I enjoyed every minute</td>", 4);
            // The movie search uses the SVM classifier, so its tweet is scored exactly 1.0.
            Assert.Equal(1.0, m_DBA.GetStatusTweet(400000000000000011L).Classification);
        }

        [Fact]
        public void ServiceWithoutItsDatabaseFailsToStartAndOutlivesATick()
        {
            SentimentAnalysisService service = new SentimentAnalysisService();
            Invoke(service, "Init");
            // The current folder is switched to a new empty one, away from the database that
            // TestDatabase created there.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zentenor-" + Guid.NewGuid())).FullName;

            // A tick that fails is expected not to throw out of DoWork.
            Invoke(service, "DoWork", (object)null);
            // OnStart does throw here; reflection wraps the exception in a
            // TargetInvocationException.
            Assert.Throws<TargetInvocationException>(() => Invoke(new SentimentAnalysisService(), "OnStart", (object)new string[0]));
        }

        [Fact]
        public void ConsoleRunsThePipelineStepByStep()
        {
            DBCustomer phone = TestDatabase.Register("phone", Classifier.NaiveBayes);
            Console.SetIn(new User(phone));

            // Main is a non-public static method of the console assembly, which is loaded by name.
            Assembly.Load("ZENTENOR.Console").GetType("ZENTENOR.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });

            AssertCompleted(phone, "<td>I love my new phone, the camera is amazing :)</td>");
            // The console run is also expected to fill in the processed text of the tweets it
            // handled.
            Assert.NotEqual(string.Empty, m_DBA.GetStatusTweet(400000000000000002L).TextProcessed);
        }
    }
}
