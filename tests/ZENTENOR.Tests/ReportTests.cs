/*
 * Stores two tweets with hand-set classifications, runs TweetReportingService.Report with the
 * shipped XSLT, and checks both the HTML it returns and the copy saved in the database.
 */
using System.IO;
using Xunit;

namespace ZENTENOR.Tests
{
    public class ReportTests
    {
        [Fact]
        public void ReportTurnsTheClassifiedTweetsIntoTheStoredHtml()
        {
            DBAccess dba = TestDatabase.Create();
            DBCustomer c = TestDatabase.Register("phone", Classifier.NaiveBayes);
            DBStatusTweet love = TestDatabase.StatusTweet(1, c);
            love.TextProcessed = "love phone";
            love.Classification = 1;
            love.Save();
            DBStatusTweet crash = TestDatabase.StatusTweet(2, c);
            crash.Classification = 0.5;
            crash.Save();
            TweetReportingService reporter = TweetReportingService.Instance;
            reporter.Init(ConfigReader.Instance);

            string html = reporter.Report(c, Path.Combine(TestDatabase.BinDir, Constants.XSLT_REPORT));

            Assert.Contains("<td>I love my new phone, the camera is amazing :)</td>", html);
            // The processed text appears in the report next to the original text.
            Assert.Contains("<td>love phone</td>", html);
            Assert.Contains("<td>This phone keeps crashing, worst purchase ever :(</td>", html);
            Assert.Contains("Keyword: phone", html);
            // The average of the two classifications: (1 + 0.5) / 2 = 0.75.
            Assert.Contains("Average classification: 0.75</p>", html);
            // The stored report may begin with a byte-order mark, so that mark is trimmed before
            // comparing.
            Assert.Equal(html, dba.GetReport(c).TrimStart('\uFEFF'));
        }
    }
}
