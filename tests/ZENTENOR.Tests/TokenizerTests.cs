/*
 * Checks tweet pre-processing through the shared TweetTokenizer: marker words, emoticons, dropped
 * links and mentions, and stemming per language.
 */
using Xunit;

namespace ZENTENOR.Tests
{
    public class TokenizerTests
    {
        private readonly TweetTokenizer m_Tokenizer = TweetTokenizer.Instance;

        public TokenizerTests()
        {
            // xUnit builds a new instance for each test, so the database is recreated first and
            // the singleton is then re-initialised before every test.
            TestDatabase.Create();
            m_Tokenizer.Init(ConfigReader.Instance);
        }

        [Fact]
        public void EnglishTweetIsMarkedCleanedAndStemmed()
        {
            Assert.Equal("love ALL_CAPS phonePUNCT SMILE USER ", m_Tokenizer.DoPreProcessing("I LOVE this phone!!! :) @bob http://t.co/x1", "en"));
            // An unrecognised language code still yields stemmed words.
            Assert.Equal("Run dog ", m_Tokenizer.DoPreProcessing("Running dogs", "xx"));
        }

        [Fact]
        public void EmoticonsAreWholeWordsInAnyCase()
        {
            Assert.Equal("funni SMILE SMILE ", m_Tokenizer.DoPreProcessing("so funny XD :D", "en"));
            // An emoticon glued to a word, as in video:), yields no SMILE marker.
            Assert.Equal("Bravo great video ", m_Tokenizer.DoPreProcessing("Bravo: great video:)", "en"));
        }

        [Fact]
        public void OtherLanguagesUseTheirOwnStemmer()
        {
            Assert.Equal("Die Haus sind schon ", m_Tokenizer.DoPreProcessing("Die Häuser sind schön", "de"));
        }
    }
}
