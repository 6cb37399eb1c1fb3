/*
 * Exercises DBAccess and the DBCustomer and DBStatusTweet records against a fresh database.
 * Customers and status tweets are saved, read, filtered, updated and deleted. Reports are stored
 * as bytes and read back as text, a search is exported as XML, and sentiment samples are fetched
 * under a limit.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZENTENOR.Tests
{
    public class DBAccessTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts on its own newly created
        /// database.
        /// </summary>
        private readonly DBAccess m_DBA = TestDatabase.Create();

        [Fact]
        public void CustomerRoundTrip()
        {
            DBCustomer c = TestDatabase.Register("phone", Classifier.SVM);
            Assert.True(c.ID > 0);
            // Register sets neither Status nor Stage, so a new customer is expected to default to
            // New and Streaming.
            Assert.Equal(new object[] { "ACME", "info@acme.test", "phone", Status.New, Stage.Streaming, Classifier.SVM, 3 },
                         new object[] { c.CompanyName, c.Email, c.Keyword, c.Status, c.Stage, c.Classifier, c.Limit });
            DBCustomer other = TestDatabase.Register("coffee", Classifier.NaiveBayes);
            other.Status = Status.Completed;
            other.CompanyName = "Other";
            other.Save();

            // Only c is still New, because other was saved as Completed; the keys of the returned
            // collection are customer IDs.
            Assert.Equal(new[] { c.ID }, m_DBA.GetCustomers(Status.New).Keys.Cast<long>());
            Assert.Equal(2, m_DBA.GetCustomers(Status.New, Status.Completed).Count);
            // Looked up by company name, with the result indexed by ID.
            Assert.Equal(Stage.Streaming, ((DBCustomer)m_DBA.GetCustomers("Other")[other.ID]).Stage);

            c.Stage = Stage.Evaluation;
            c.Status = Status.Processing;
            c.Save();
            DBCustomer read = m_DBA.GetCustomer(c.ID);
            Assert.Equal(Stage.Evaluation, read.Stage);
            Assert.Equal(Status.Processing, read.Status);

            // A customer with no stored report gives an empty string rather than null.
            Assert.Equal(string.Empty, m_DBA.GetReport(read));
            m_DBA.SaveReport(read, System.Text.Encoding.UTF8.GetBytes("<html>Bericht ü</html>"));
            Assert.Equal("<html>Bericht ü</html>", m_DBA.GetReport(read));
            // Saving an empty byte array reads back as an empty string again.
            m_DBA.SaveReport(read, new byte[0]);
            Assert.Equal(string.Empty, m_DBA.GetReport(read));

            read.Delete();
            // Reading a deleted customer yields a record whose ID is 0, not null.
            Assert.Equal(0, m_DBA.GetCustomer(c.ID).ID);
        }

        [Fact]
        public void StatusTweetRoundTrip()
        {
            DBCustomer c = TestDatabase.Register("phone", Classifier.NaiveBayes);
            DBStatusTweet tweet = TestDatabase.StatusTweet(1, c);
            tweet.Save();
            TestDatabase.StatusTweet(2, c).Save();

            DBStatusTweet read = m_DBA.GetStatusTweet(tweet.ID);
            Assert.Equal(400000000000000002, read.ID);
            Assert.Equal("I love my new phone, the camera is amazing :)", read.Text);
            Assert.Equal(new DateTime(2013, 5, 6, 17, 3, 0), read.CreatedAt);
            Assert.Equal(new object[] { "ben", "Ben", 1001L, 10L, 5L, 1L, "en", "medium", false, 0L, c.ID },
                         new object[] { read.UserScreenName, read.UserName, read.UserID, read.UserFollowersCount, read.UserFriendsCount, read.RetweetCount, read.Language, read.FilterLevel, read.Truncated, read.InReplyToStatusID, read.Customer.ID });
            Assert.Equal(2, m_DBA.GetNumberOfStatusTweets(c));

            read.TextProcessed = "love phone";
            read.Classification = 0.75;
            read.Save();
            read = m_DBA.GetStatusTweet(tweet.ID);
            Assert.Equal("love phone", read.TextProcessed);
            Assert.Equal(0.75, read.Classification);

            read.Delete();
            // After the line-1 tweet is deleted, only the line-2 status is left for c.
            Assert.Equal(new[] { 400000000000000003L }, m_DBA.GetStatusTweetIds(c));
        }

        [Fact]
        public void GetXmlDataWritesTheSearchWithItsTweets()
        {
            DBCustomer c = TestDatabase.Register("phone", Classifier.NaiveBayes);
            // With no tweets stored, a Tweet element still carries the search's fields such as
            // company_name, but it has no text element.
            string empty = m_DBA.GetXmlData(c, "empty.xml");
            Assert.Contains("<Tweets><Tweet><company_name>ACME</company_name>", empty);
            Assert.DoesNotContain("<text>", empty);

            DBStatusTweet tweet = TestDatabase.StatusTweet(1, c);
            tweet.Classification = 1;
            tweet.Save();
            string xml = m_DBA.GetXmlData(c, "report.xml");

            Assert.StartsWith("<report><Tweets><Tweet>", xml);
            Assert.Contains("<text>I love my new phone, the camera is amazing :)</text>", xml);
            // Dates are written in ISO form without a fraction, and booleans are written as 0 or
            // 1.
            Assert.Contains("<created_at>2013-05-06T17:03:00</created_at>", xml);
            Assert.Contains("<truncated>0</truncated>", xml);
            // The same XML is also written to the named file, followed by a newline.
            Assert.Equal(xml + Environment.NewLine, File.ReadAllText("report.xml"));
        }

        [Fact]
        public void SentimentSamplesHonourTheirLimit()
        {
            string[] two = m_DBA.GetSentimentSamplesArray(SentimentType.Positive, 2);
            // A limit of -1 means no limit, which gives all 20 negative samples.
            string[] all = m_DBA.GetSentimentSamplesArray(SentimentType.Negative, -1);
            // The array is sized to the limit of 50 but filled only as far as samples exist, here
            // 40, which leaves 10 null slots.
            string[] padded = m_DBA.GetSentimentSamplesArray(SentimentType.All, 50);

            Assert.Equal(new[] { "I love this, what a great day", "So happy with my new phone, it is awesome" }, two);
            Assert.Equal(20, all.Length);
            Assert.Equal(40, padded.Count(s => s != null));
            Assert.Equal(10, padded.Count(s => s == null));
            Assert.Equal(2, m_DBA.GetSentimentSamples(SentimentType.Negative, 2).Count);
            Assert.Equal("I hate this, what a terrible day", m_DBA.GetSentimentSample(2).Text);
        }
    }
}
