using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace ZENTENOR.Classification
{
  /// <summary>
  /// Linear support vector machine over the terms of a tweet (term presence and a bias),
  /// trained by dual coordinate descent on the hinge loss
  /// </summary>
  public class SVMClassifier
  {
    private static SVMClassifier m_Instance = null;

    private static readonly ILog logger = LogManager.GetLogger(typeof(SVMClassifier));

    // penalty of a margin violation, passes over the samples, the bias feature
    private const double C = 1.0;
    private const int PASSES = 50;
    private const string BIAS = " ";

    private Dictionary<string, double> m_Weights = new Dictionary<string, double>();

    private SVMClassifier()
    {
      log4net.Config.XmlConfigurator.Configure();
    }

    /// <summary>
    /// Singleton
    /// </summary>
    public static SVMClassifier Instance
    {
      get
      {
        if (m_Instance == null)
        {
          m_Instance = new SVMClassifier();
        }
        return m_Instance;
      }
    }

    /// <summary>
    /// Train the separating hyperplane on the positive and negative samples
    /// </summary>
    /// <param name="cfg">configuration reader</param>
    public void Init(ConfigReader cfg)
    {
      try
      {
        TrainingSet samples = new TrainingSet(cfg, Constants.SVM_SAMPLE_SIZE);
        string[][] x = samples.Positive.Concat(samples.Negative).Select(Features).ToArray();
        int[] y = samples.Positive.Select(t => 1).Concat(samples.Negative.Select(t => -1)).ToArray();
        double[] alpha = new double[x.Length];

        m_Weights = new Dictionary<string, double>();
        for (int pass = 0; pass < PASSES; pass++)
        {
          for (int i = 0; i < x.Length; i++)
          {
            double gradient = y[i] * Score(x[i]) - 1;
            double old = alpha[i];
            alpha[i] = Math.Min(Math.Max(alpha[i] - gradient / x[i].Length, 0), C);
            foreach (string f in x[i])
              m_Weights[f] = Weight(f) + (alpha[i] - old) * y[i];
          }
        }
        logger.Info(String.Format("SVM classifier trained on {0} positive and {1} negative samples.", samples.Positive.Length, samples.Negative.Length));
      }
      catch (Exception ex)
      {
        this.LogError(String.Format("{0}\nStacktrace: {1}", ex.Message, ex.StackTrace));
        throw;
      }
    }

    /// <summary>
    /// The side of the hyperplane that the tweet lies on
    /// </summary>
    /// <param name="preProcessedTweet">pre-processed tweet</param>
    /// <returns>1 positive, 0 negative</returns>
    public double Classify(string preProcessedTweet)
    {
      return Score(Features(TrainingSet.Terms(preProcessedTweet))) >= 0 ? 1.0 : 0.0;
    }

    private static string[] Features(string[] terms)
    {
      return terms.Distinct().Concat(new[] { BIAS }).ToArray();
    }

    private double Score(string[] features)
    {
      return features.Sum(f => Weight(f));
    }

    private double Weight(string feature)
    {
      double w;
      return m_Weights.TryGetValue(feature, out w) ? w : 0;
    }

    private void LogError(string msg)
    {
      logger.Error("=== ERROR ==============================");
      logger.Error(msg);
      logger.Error("========================================");
    }
  }
}
