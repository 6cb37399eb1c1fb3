/*
 * Trains a multinomial naive Bayes model from the TrainingSet's tokenised samples and scores new
 * tweets with it. Init counts how often each term occurs in the positive and in the negative
 * samples, and sets a smoothed prior. Classify then adds the log probabilities of the tweet's
 * known terms for each side and turns the difference into a probability of positive. Init must run
 * before Classify; before that, every tweet scores 0.5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace ZENTENOR.Classification
{
  /// <summary>
  /// Multinomial naive Bayes over the terms of a tweet, with add-one smoothing
  /// </summary>
  public class NaiveBayesClassifier
  {
    /// <summary>
    /// Created on first use by Instance; Init fills it with the trained counts.
    /// </summary>
    private static NaiveBayesClassifier m_Instance = null;

    private static readonly ILog logger = LogManager.GetLogger(typeof(NaiveBayesClassifier));

    private Dictionary<string, int> m_PositiveCounts = new Dictionary<string, int>();
    private Dictionary<string, int> m_NegativeCounts = new Dictionary<string, int>();
    private HashSet<string> m_Vocabulary = new HashSet<string>();
    private int m_PositiveTerms = 0;
    private int m_NegativeTerms = 0;
    /// <summary>
    /// Stays at 0.5 until Init runs; with an empty vocabulary, Classify then returns exactly this
    /// prior.
    /// </summary>
    private double m_PositivePrior = 0.5;

    private NaiveBayesClassifier()
    {
      log4net.Config.XmlConfigurator.Configure();
    }

    /// <summary>
    /// Singleton
    /// </summary>
    public static NaiveBayesClassifier Instance
    {
      get
      {
        if (m_Instance == null)
        {
          m_Instance = new NaiveBayesClassifier();
        }
        return m_Instance;
      }
    }

    /// <summary>
    /// Count the terms of the positive and of the negative samples
    /// </summary>
    /// <param name="cfg">configuration reader</param>
    public void Init(ConfigReader cfg)
    {
      try
      {
        TrainingSet samples = new TrainingSet(cfg, Constants.DEFAULT_SAMPLE_SIZE);
        m_PositiveCounts = Count(samples.Positive);
        m_NegativeCounts = Count(samples.Negative);
        // The union of both sides' terms; its size is added to each denominator in Classify for
        // add-one smoothing.
        m_Vocabulary = new HashSet<string>(m_PositiveCounts.Keys.Concat(m_NegativeCounts.Keys));
        m_PositiveTerms = m_PositiveCounts.Values.Sum();
        m_NegativeTerms = m_NegativeCounts.Values.Sum();
        // Add-one smoothing of the prior. For example, 3 positive and 1 negative sample give
        // (3+1)/(4+2) = 0.667, and no samples at all give 0.5.
        m_PositivePrior = (samples.Positive.Length + 1.0) / (samples.Positive.Length + samples.Negative.Length + 2.0);
        logger.Info(String.Format("Naive Bayes classifier trained on {0} positive and {1} negative samples.", samples.Positive.Length, samples.Negative.Length));
      }
      catch (Exception ex)
      {
        this.LogError(String.Format("{0}\nStacktrace: {1}", ex.Message, ex.StackTrace));
        // Rethrown after logging; any counts already replaced before the failure keep their new
        // values.
        throw;
      }
    }

    /// <summary>
    /// The probability that the tweet is positive
    /// </summary>
    /// <param name="preProcessedTweet">pre-processed tweet</param>
    /// <returns>sentiment from 0 (negative) to 1 (positive)</returns>
    public double Classify(string preProcessedTweet)
    {
      double positive = Math.Log(m_PositivePrior);
      double negative = Math.Log(1 - m_PositivePrior);

      // Terms outside the vocabulary are skipped, and a repeated term is counted once for each
      // time it occurs.
      foreach (string term in TrainingSet.Terms(preProcessedTweet).Where(m_Vocabulary.Contains))
      {
        // For example, a term seen 2 times among 10 positive terms, with a vocabulary of 5, adds
        // log(3/15).
        positive += Math.Log((Get(m_PositiveCounts, term) + 1.0) / (m_PositiveTerms + m_Vocabulary.Count));
        negative += Math.Log((Get(m_NegativeCounts, term) + 1.0) / (m_NegativeTerms + m_Vocabulary.Count));
      }

      // Equals e^positive / (e^positive + e^negative), which keeps the result from underflowing
      // when both log sums are very negative.
      return 1.0 / (1.0 + Math.Exp(negative - positive));
    }

    private static Dictionary<string, int> Count(string[][] tweets)
    {
      return tweets.SelectMany(t => t).GroupBy(t => t).ToDictionary(g => g.Key, g => g.Count());
    }

    private static int Get(Dictionary<string, int> counts, string term)
    {
      int n;
      return counts.TryGetValue(term, out n) ? n : 0;
    }

    private void LogError(string msg)
    {
      logger.Error("=== ERROR ==============================");
      logger.Error(msg);
      logger.Error("========================================");
    }
  }
}
