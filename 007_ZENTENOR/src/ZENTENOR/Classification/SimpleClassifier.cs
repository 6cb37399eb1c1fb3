using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace ZENTENOR.Classification
{
  /// <summary>
  /// Classifies a tweet against the most common terms of the positive and of the negative samples
  /// </summary>
  public class SimpleClassifier
  {
    private static SimpleClassifier m_Instance = null;

    private static readonly ILog logger = LogManager.GetLogger(typeof(SimpleClassifier));

    // number of most common terms kept for each sentiment
    private const int TERM_COUNT = 100;

    private HashSet<string> m_PositiveTerms = new HashSet<string>();
    private HashSet<string> m_NegativeTerms = new HashSet<string>();

    private SimpleClassifier()
    {
      log4net.Config.XmlConfigurator.Configure();
    }

    /// <summary>
    /// Singleton
    /// </summary>
    public static SimpleClassifier Instance
    {
      get
      {
        if (m_Instance == null)
        {
          m_Instance = new SimpleClassifier();
        }
        return m_Instance;
      }
    }

    /// <summary>
    /// Find the most common terms of the positive and of the negative samples
    /// </summary>
    /// <param name="cfg">configuration reader</param>
    public void Init(ConfigReader cfg)
    {
      try
      {
        TrainingSet samples = new TrainingSet(cfg, Constants.SIMPLE_SAMPLE_SIZE);
        m_PositiveTerms = MostCommonTerms(samples.Positive);
        m_NegativeTerms = MostCommonTerms(samples.Negative);
        logger.Info(String.Format("Simple classifier trained on {0} positive and {1} negative samples.", samples.Positive.Length, samples.Negative.Length));
      }
      catch (Exception ex)
      {
        this.LogError(String.Format("{0}\nStacktrace: {1}", ex.Message, ex.StackTrace));
        throw;
      }
    }

    /// <summary>
    /// The share of the tweet's hits that are positive terms, 0.5 where none hits
    /// </summary>
    /// <param name="preProcessedTweet">pre-processed tweet</param>
    /// <returns>sentiment from 0 (negative) to 1 (positive)</returns>
    public double Classify(string preProcessedTweet)
    {
      string[] terms = TrainingSet.Terms(preProcessedTweet);
      int positive = terms.Count(m_PositiveTerms.Contains);
      int negative = terms.Count(m_NegativeTerms.Contains);

      return positive + negative == 0 ? 0.5 : (double)positive / (positive + negative);
    }

    private static HashSet<string> MostCommonTerms(string[][] tweets)
    {
      return new HashSet<string>(tweets.SelectMany(t => t).GroupBy(t => t)
                                       .OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.Ordinal)
                                       .Take(TERM_COUNT).Select(g => g.Key));
    }

    private void LogError(string msg)
    {
      logger.Error("=== ERROR ==============================");
      logger.Error(msg);
      logger.Error("========================================");
    }
  }
}
