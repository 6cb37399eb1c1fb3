/*
 * Drives the sentiment web service end to end on a fresh test database. It registers a search,
 * then grabs, pre-processes, rates and reports tweets in order, and also covers the single-tweet
 * methods.
 */
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace ZENTENOR.Tests
{
    /// <summary>SentimentAnalysisWS's web methods, with settings.xml beside its assembly.</summary>
    public class WebServiceTests
    {
        private readonly SentimentAnalysisWS m_Service = new SentimentAnalysisWS();

        /// <summary>
        /// Mono's System.Web puts its web configuration in place of the program's when HttpUtility is first
        /// used; outside a web server that has no appSettings, so the test host's own is put back.
        /// </summary>
        static WebServiceTests()
        {
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object own = configSystem.GetValue(null);
            // Any HttpUtility call is enough to trigger the replacement.
            HttpUtility.HtmlEncode("<>");
            configSystem.SetValue(null, own);
        }

        public WebServiceTests()
        {
            TestDatabase.Create();
        }

        [Fact]
        public void RegisterSentimentSearchThroughToGetSentimentReport()
        {
            long id = m_Service.RegisterSentimentSearch("ACME", "info@acme.test", "movie", 3, Classifier.NaiveBayes);
            // With a limit of 3, GrabTweets returns the number of tweets it stored.
            Assert.Equal(3, m_Service.GrabTweets(id));

            // Each stage is called in pipeline order for the same id and returns HTML table rows
            // with the original tweet beside its result.
            string processed = m_Service.DoPreProcessing(id);
            Assert.Contains("<tr><td>What a fantastic movie, I enjoyed every minute</td><td>What fantast movi ", processed);
            string rated = m_Service.DoSentimentAnalysis(id);
            Assert.Contains("<tr><td>That movie was boring and way too long :(</td>", rated);
            string report = m_Service.CreateSentimentAnalysisReport(id);
            Assert.Contains("<td>Great movie night with friends, loved it!!!</td>", report);

            // The stored report equals the returned one once its leading byte-order mark is
            // trimmed.
            Assert.Equal(report, m_Service.GetSentimentReport(id).TrimStart('\uFEFF'));
            DBCustomer customer = DBAccess.Instance.GetCustomer(id);
            // After the report, the customer is at the evaluation stage with status still
            // processing.
            Assert.Equal(Stage.Evaluation, customer.Stage);
            Assert.Equal(Status.Processing, customer.Status);
        }

        [Fact]
        public async Task GrabTweetsReturnsWhenTheStreamRunsDry()
        {
            long id = m_Service.RegisterSentimentSearch("ACME", "info@acme.test", "movie", 5, Classifier.NaiveBayes);
            Task<long> grab = Task.Run(() => m_Service.GrabTweets(id));

            // The 20-second delay caps the wait. If GrabTweets keeps waiting for more tweets,
            // WhenAny returns the delay task and the assertion fails instead of hanging.
            Assert.Same(grab, await Task.WhenAny(grab, Task.Delay(20000)));
            // Only 4 tweets come back, short of the limit of 5.
            Assert.Equal(4, await grab);
        }

        [Fact]
        public void PreProcessTweetAndClassifyTweet()
        {
            string positive = m_Service.PreProcessTweet("I love this great day, so happy", "en");
            string negative = m_Service.PreProcessTweet("I hate this terrible day, so sad", "en");

            Assert.Equal("love great day happi ", positive);
            foreach (Classifier classifier in new[] { Classifier.SimpleClassifier, Classifier.NaiveBayes, Classifier.SVM })
            {
                // Every classifier must score the positive text at 0.5 or more and above the
                // negative one.
                Assert.True(m_Service.ClassifyTweet(positive, classifier) >= 0.5);
                Assert.True(m_Service.ClassifyTweet(positive, classifier) > m_Service.ClassifyTweet(negative, classifier));
            }
        }
    }
}
