using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENTENOR.Tests
{
    /// <summary>
    /// A new database from the shipped schema and sample dataset, in a folder of its own that becomes
    /// the current folder, with settings.xml (database zentenor.db) loaded as the programs load it.
    /// </summary>
    public static class TestDatabase
    {
        public static readonly string BinDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static DBAccess Create()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zentenor-" + Guid.NewGuid())).FullName;
            foreach (string script in new[] { "schema.sql", "TwitterDataset.sql" })
                SqlServer.StandIn.SqlCmd.Main(new[] { "-d", "zentenor.db", "-i", Path.Combine(BinDir, "sql", script) });

            Constants.GRAB_IDLE_TIMEOUT = 2000;
            ConfigReader.Instance.Load(Path.Combine(BinDir, "settings.xml"));
            DBAccess.Instance.Init(ConfigReader.Instance.Database);
            return DBAccess.Instance;
        }

        public static DBCustomer Register(string keyword, Classifier classifier)
        {
            DBCustomer customer = new DBCustomer(DBAccess.Instance) { CompanyName = "ACME", Email = "info@acme.test", Keyword = keyword, Classifier = classifier, Limit = 3 };
            customer.Save();
            return DBAccess.Instance.GetCustomer(customer.ID);
        }

        /// <summary>The status on the given line of the shipped statuses file, for the customer.</summary>
        public static DBStatusTweet StatusTweet(int line, DBCustomer customer)
        {
            return new DBStatusTweet(File.ReadLines(Path.Combine(BinDir, "statuses.jsonl")).ElementAt(line), customer, DBAccess.Instance);
        }
    }
}
