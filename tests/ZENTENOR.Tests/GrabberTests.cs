/*
 * Runs TweetGrabber against the statuses file that the stub stream reads, then checks which
 * statuses end up in the database for a search. It also checks that GrabTweets throws when that
 * file is missing. WaitForTweets is shared with ProgramTests.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ZENTENOR.Tests
{
    public class GrabberTests
    {
        private readonly DBAccess m_DBA = TestDatabase.Create();

        /// <summary>Polls the database, as the programs do, until the search has its tweets.</summary>
        internal static void WaitForTweets(DBCustomer c)
        {
            // Polls every 100 ms until the count reaches the customer's Limit or 20 seconds pass.
            // A timeout returns quietly, so the caller's assertions report the shortfall.
            Stopwatch watch = Stopwatch.StartNew();
            while (DBAccess.Instance.GetNumberOfStatusTweets(c) < c.Limit && watch.ElapsedMilliseconds < 20000) Thread.Sleep(100);
        }

        [Fact]
        public void GrabTweetsStoresTheMatchingEnglishStatuses()
        {
            DBCustomer c = TestDatabase.Register("phone", Classifier.NaiveBayes);
            TweetGrabber grabber = TweetGrabber.Instance;
            grabber.Init(ConfigReader.Instance);

            grabber.GrabTweets(c, c.Limit, "en");
            WaitForTweets(c);
            // Waiting one more second lets any tweet stored beyond the limit show up and fail the
            // exact assertion below.
            Thread.Sleep(1000);

            // The IDs are sorted because the order of storage is not under test.
            Assert.Equal(new[] { 400000000000000002L, 400000000000000003L, 400000000000000005L }, m_DBA.GetStatusTweetIds(c).OrderBy(id => id));
            DBStatusTweet tweet = m_DBA.GetStatusTweet(400000000000000005L);
            // The keyword "phone" matched "PHONE", so the match ignores case.
            Assert.Equal("Great battery life on this PHONE!!! @techguy", tweet.Text);
            Assert.Equal("emma", tweet.UserScreenName);
            Assert.Equal("en", tweet.Language);
        }

        [Fact]
        public void GrabTweetsFailsWhenTheStreamCannotBeOpened()
        {
            DBCustomer c = TestDatabase.Register("phone", Classifier.NaiveBayes);
            TweetGrabber grabber = TweetGrabber.Instance;
            grabber.Init(ConfigReader.Instance);
            string file = Path.Combine(TestDatabase.BinDir, "statuses.jsonl");
            // Moving the file away makes the stub's FileStream fail to open it, and the finally
            // block puts it back for the other tests.
            File.Move(file, file + ".away");
            try
            {
                // The exception surfaces from GrabTweets itself, on the calling thread, before any
                // background streaming begins.
                Assert.Throws<FileNotFoundException>(() => grabber.GrabTweets(c, c.Limit, "en"));
            }
            finally
            {
                File.Move(file + ".away", file);
            }
        }
    }
}
