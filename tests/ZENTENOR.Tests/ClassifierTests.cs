/*
 * Trains each of the three classifiers on the sample dataset that TestDatabase loads, then checks
 * that a sentence of positive words scores on the positive side and a sentence of negative words
 * on the negative side. The simple and naive Bayes classifiers are also expected to give 0.5 for a
 * term they never saw.
 */
using Xunit;
using ZENTENOR.Classification;

namespace ZENTENOR.Tests
{
    /// <summary>Each classifier trains on the sample dataset that TestDatabase puts in the database.</summary>
    public class ClassifierTests
    {
        private readonly string m_Positive;
        private readonly string m_Negative;

        public ClassifierTests()
        {
            TestDatabase.Create();
            TweetTokenizer tokenizer = TweetTokenizer.Instance;
            tokenizer.Init(ConfigReader.Instance);
            // Classify receives the pre-processed token text, not the raw sentence, so the
            // tokenizer must be initialised before the classifiers are used.
            m_Positive = tokenizer.DoPreProcessing("I love this great phone, so happy", "en");
            m_Negative = tokenizer.DoPreProcessing("I hate this awful phone, so sad", "en");
        }

        [Fact]
        public void SimpleClassifierCountsTheCommonTermsOfEachSentiment()
        {
            SimpleClassifier classifier = SimpleClassifier.Instance;
            classifier.Init(ConfigReader.Instance);

            Assert.True(classifier.Classify(m_Positive) > 0.5);
            Assert.True(classifier.Classify(m_Negative) < 0.5);
            // A term that appears in no training sample is expected to give exactly 0.5, with no
            // lean either way.
            Assert.Equal(0.5, classifier.Classify("zebra"));
        }

        [Fact]
        public void NaiveBayesGivesTheProbabilityOfPositive()
        {
            NaiveBayesClassifier classifier = NaiveBayesClassifier.Instance;
            classifier.Init(ConfigReader.Instance);

            Assert.True(classifier.Classify(m_Positive) > 0.8);
            Assert.True(classifier.Classify(m_Negative) < 0.2);
            // The value is compared to 6 decimal places because it comes out of floating-point
            // arithmetic and may not be exactly 0.5.
            Assert.Equal(0.5, classifier.Classify("zebra"), 6);
        }

        [Fact]
        public void SVMPutsEachTweetOnItsSide()
        {
            SVMClassifier classifier = SVMClassifier.Instance;
            classifier.Init(ConfigReader.Instance);

            // The SVM gives only the side of the boundary, exactly 1.0 or 0.0, rather than a
            // probability.
            Assert.Equal(1.0, classifier.Classify(m_Positive));
            Assert.Equal(0.0, classifier.Classify(m_Negative));
        }
    }
}
