using System;
using System.IO;
using System.Reflection;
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

            public User(DBCustomer c) : base("\n\n\n\n") { m_Customer = c; }

            public override string ReadLine()
            {
                GrabberTests.WaitForTweets(m_Customer);
                return base.ReadLine();
            }
        }

        private void AssertCompleted(DBCustomer c, string firstTweet)
        {
            DBCustomer read = m_DBA.GetCustomer(c.ID);
            Assert.Equal(Status.Completed, read.Status);
            Assert.Equal(Stage.Evaluation, read.Stage);
            Assert.Equal(3, m_DBA.GetNumberOfStatusTweets(c));
            Assert.Contains(firstTweet, m_DBA.GetReport(c));
        }

        [Fact]
        public void ServiceRunsThePipelineForEveryNewSearch()
        {
            DBCustomer coffee = TestDatabase.Register("coffee", Classifier.SimpleClassifier);
            DBCustomer movie = TestDatabase.Register("movie", Classifier.SVM);
            SentimentAnalysisService service = new SentimentAnalysisService();
            foreach (string step in new[] { "Init", "DoSentimentAnalysis" })
                typeof(SentimentAnalysisService).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

            AssertCompleted(coffee, "<td>Best coffee in town, really happy with it</td>");
            AssertCompleted(movie, "<td>What a fantastic movie, I enjoyed every minute</td>");
            Assert.Equal(1.0, m_DBA.GetStatusTweet(400000000000000011L).Classification);
        }

        [Fact]
        public void ConsoleRunsThePipelineStepByStep()
        {
            DBCustomer phone = TestDatabase.Register("phone", Classifier.NaiveBayes);
            Console.SetIn(new User(phone));

            Assembly.Load("ZENTENOR.Console").GetType("ZENTENOR.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });

            AssertCompleted(phone, "<td>I love my new phone, the camera is amazing :)</td>");
            Assert.NotEqual(string.Empty, m_DBA.GetStatusTweet(400000000000000002L).TextProcessed);
        }
    }
}
